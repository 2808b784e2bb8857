namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Archiv: die Zeilen der Tabelle Daten mit dem Typ ArchivEinstell beschreiben den Inhalt des
    /// Archivs (eine Zeile je Eintrag); das Archiv-Modul liest dieselben Zeilen mit Typ 99.
    /// </summary>
    public static class clsArchiv
    {
        public enum GridTyp
        {
            ArchivEinstell = 99
        }
    }
}
