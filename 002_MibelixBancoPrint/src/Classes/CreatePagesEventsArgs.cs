using System;

namespace Mibelix.Banco.Print.Classes
{
	/// <summary>
	/// Fortschritt des Seitenaufbaus: Count von Total Blöcken sind verteilt.
	/// </summary>
	public class CreatePagesEventsArgs : EventArgs
	{
		public CreatePagesEventsArgs(int count, int total)
		{
			Count = count;
			Total = total;
		}

		public int Count { get; private set; }
		public int Total { get; private set; }
	}
}
