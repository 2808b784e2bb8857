/*
 * Holds one user's bank access data as public fields. Text fields start empty except URL, which
 * starts null, and Zugang starts as a new MibelixZugang.
 */
using Mibelix.Banco.Parser;


namespace Mibelix.Banco.Scraping
{
    public class clsUserDaten
    {
        // Daten
        public string URL;
        public string BankName = "";
        public string Benutzer = "";
        public string BLZOnline = "";
        public string LogFileName = "";
        public string SubAccountNr = "";

        public string KontoName = "";

        public MibelixZugang Zugang = new MibelixZugang();

        public string AccountNr = "";
        public string Branch = "";
        public string Passwort = "";
        public string KontoNr = "";
    }
}
