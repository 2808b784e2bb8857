namespace Mibelix.Banco.DockControls
{
	/// <summary>
	/// Statische Definitionen für Keys (XmlId) in den all5-Files für Split-Elemente
	/// </summary>
	public static class clsKeys
	{
		// ## Voreinstellungen im dockPanel ##
		public const string EL_START_AUSW = "Grafik";
		/// <summary>
		/// These values are keys in stored files; changing one stops existing entries from
		/// matching.
		/// </summary>
		public const string EL_START_HINW = "Hinweise";
		public const string EL_START_KONT = "Konten";
		public const string EL_START_GRID = "Daten1";
		public const string EL_START_GRD2 = "Daten2";
		public const string EL_START_GRD3 = "Daten3";
		public const string EL_START_ZAHL = "Zahlung";
	}
	//====================================================
	public enum DockAlign
	{
		/// <summary>
		/// Explicit numbers keep each member's integer value when members are reordered.
		/// </summary>
		Top = 0,
		Left = 1,
		Right = 2,
		Bottom = 3,
		Column3 = 4
	}
	//====================================================
	public enum DockState
	{
		Open = 0,
		Closed = 1,
		Hidden = 2,
		dtsActive = Open,		// pageUmsaetze: aktiv (sichtbar)
		dtsHide = Hidden,		// pageUmsaetze: passiv (ausgeblendet)
	}
}
