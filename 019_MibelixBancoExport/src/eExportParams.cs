namespace Mibelix.Banco.Export
{
    /// <summary>
    /// Aufrufart des Export-Assistenten (MibelixExport.SetParams verteilt sie auf die Global-Flags).
    /// Die Namen der Aufrufer sind andere Schreibweisen derselben Art: StartAuto ist der automatische
    /// ADO-Export beim Start, EndAuto der automatische Export beim Beenden, Clipboard und
    /// exUmsClipboard der Export in die Zwischenablage. AlleKonten und exUmsSelect öffnen den Assistenten.
    /// </summary>
    public enum eExportParams
    {
        none = 0,
        auto,
        autoado,
        clipboard,
        sofort,
        sql,
        AlleKonten,
        exUmsSelect,

        StartAuto = autoado,
        EndAuto = auto,
        Clipboard = clipboard,
        exUmsClipboard = clipboard,
    }
}
