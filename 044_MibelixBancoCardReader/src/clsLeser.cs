/*
 * Row model of a found card reader: the text properties are plain, while each of the five flag
 * properties raises PropertyChanged with its own name when set, so bound check boxes and the list
 * stay in step.
 */
using System.ComponentModel;

namespace Mibelix.Banco.CardReader
{
	/// <summary>
	/// Eine Zeile der gefundenen Kartenleser (Liste der Erkennung); die Häkchen sind gebunden und
	/// melden Änderungen an die Liste.
	/// </summary>
	public class clsLeser : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private bool mStandard, mSecurePIN, mSecoder, mHBCI, mChipTAN;

		public string Reader { get; set; } = "";
		public string Driver { get; set; } = "";
		/// <summary>
		/// Defaults to "1"; WriteSerializer also falls back to port 1 when this text does not
		/// parse.
		/// </summary>
		public string Port { get; set; } = "1";
		public string Hersteller { get; set; } = "";

		/// <summary>
		/// The event is raised on every set, even when the value does not change.
		/// </summary>
		public bool isStandard { get { return mStandard; } set { mStandard = value; Geaendert("isStandard"); } }
		public bool isSecurePIN { get { return mSecurePIN; } set { mSecurePIN = value; Geaendert("isSecurePIN"); } }
		public bool IsSecoder { get { return mSecoder; } set { mSecoder = value; Geaendert("IsSecoder"); } }
		public bool IsHBCI { get { return mHBCI; } set { mHBCI = value; Geaendert("IsHBCI"); } }
		public bool IsChipTAN { get { return mChipTAN; } set { mChipTAN = value; Geaendert("IsChipTAN"); } }

		private void Geaendert(string name)
		{
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
	}
}
