/*
 * Holds one static cancel callback; CancelDialog invokes it if one is set and otherwise does
 * nothing.
 */
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Hbci
{
	public static class PublicEvents
	{
		public delegate void CancelDelegate();
		public static CancelDelegate CancelSend = null;

		public static void RegisterDialog()
		{
		}

		public static void CancelDialog()
		{
			if (CancelSend != null)
				CancelSend();
		}
	}
}
