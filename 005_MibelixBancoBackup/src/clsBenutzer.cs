using System;

namespace Mibelix.Banco.Backup
{
    /// <summary>
    /// Ein Benutzer aus Userdat10.udb (Zeile der Benutzer-Seite, Liste der Wiederherstellung)
    /// </summary>
    public class clsBenutzer
    {
        public int ID { get; set; }
        public string Benutzer { get; set; }
        public string Path { get; set; }
        public string INIFile { get; set; }

        public override string ToString()
        {
            return Benutzer;
        }
    }

    /// <summary>
    /// Eine gefundene Sicherung (Zeile der Datei-Seite)
    /// </summary>
    public class AutoRestore
    {
        public string File { get; set; }
        public DateTime FileDateTime { get; set; }
        public string Path { get; set; }
        public string Art { get; set; }
    }
}
