namespace Mibelix.Banco.Print
{
	#region Enums

	/// <summary>
	/// Horizontale Ausrichtung einer Spalte oder Zelle. Die Namen mit "ha" stammen aus der älteren
	/// Schnittstelle und bedeuten dasselbe.
	/// </summary>
	public enum eHorizontalAlignment
	{
		Left = 0,
		Center = 1,
		Right = 2,
		haLeft = Left,
		haCenter = Center,
		haRight = Right
	}

	/// <summary>
	/// Vertikale Ausrichtung einer Spalte oder Zelle; VCenter und vaCenter sind Center.
	/// </summary>
	public enum eVerticalAlignment
	{
		Top = 0,
		Center = 1,
		Bottom = 2,
		VCenter = Center,
		vaCenter = Center,
		vaTop = Top,
		vaBottom = Bottom
	}

	/// <summary>
	/// Schrift einer Zelle. Default erbt die Schrift von Zeile bzw. Tabelle; die übrigen Werte
	/// leiten sich von der Schrift des Tabellen-Stils ab, die Arial_x-Werte sind feste Schriften.
	/// </summary>
	public enum eFont
	{
		Default = 0,
		Normal,
		Normal_Bold,
		Important,
		Small,
		Statistics,
		foNormal,
		foBold,
		foItalic,
		Arial_8_Bold,
		Arial_8_Italic,
		Arial_9_Bold
	}

	/// <summary>
	/// Rahmenlinien einer Zelle zusätzlich zum Tabellenrahmen.
	/// </summary>
	public enum eBorderStyle
	{
		None = 0,
		Bottom,
		Top,
		All
	}

	/// <summary>
	/// Inhalt einer Tabellenzelle.
	/// </summary>
	public enum TableCellType
	{
		Text = 0,
		Image
	}

	/// <summary>
	/// Ausgaben ohne Dialog aus XML-Daten (PrintDirector.doBlindOutput).
	/// </summary>
	public enum eBlindOutput
	{
		eProtocol,
		eEsis,
		eEsisTPlan
	}

	/// <summary>
	/// Wohin gedruckt wird.
	/// </summary>
	public enum ePrintDestination
	{
		Printer,
		Pdf,
		Image,
		WordProcessing
	}

	#endregion
}
