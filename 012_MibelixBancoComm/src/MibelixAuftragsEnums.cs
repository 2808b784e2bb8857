namespace Mibelix.Banco.Comm
{
	/// <summary>
	/// Spalte Typ der Tabelle Aufträge: 0 = offener Auftrag, 1 = gesendeter (archivierter) Auftrag.
	/// </summary>
	public enum mibelixAuftragsTyp
	{
		Einzel = 0,
		Zahlung = Einzel
	}

	/// <summary>
	/// Spalte Status der Tabelle Aufträge (0 = sendebereit). 5 markiert Aufträge, die beim
	/// nächsten Senden als "nur neue" mitgehen (DoSend mit Status 5); 6 dasselbe für Aufträge
	/// aus dem automatischen Bezahlen. NeueAuftraegeOK setzt beide wieder auf 0.
	/// </summary>
	public enum mibelixAufStat
	{
		NeuOnline = 5,
		NeuAutopay = 6
	}
}
