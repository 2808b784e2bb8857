namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Untermodus des Exports, als Zahl in den Export-Parametern übergeben: ChipXML ist der
    /// XML-Export (Format XML des Export-Moduls).
    /// </summary>
    public enum eSubModus
    {
        ChipXML = (int)Mibelix.Banco.Export.Global.eFormat.XML
    }
}
