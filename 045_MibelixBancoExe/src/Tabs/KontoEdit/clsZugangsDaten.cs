using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Tabs.KontoEdit {
    /// <summary>
    /// Access data for one account, combining values from the bank and account tables with values
    /// taken from the GUI controls.
    /// </summary>
    public class clsZugangsDaten {
        // Grunddaten zum Zugang

        // Aus Tabelle Banken
        public int BankID;
        public HbSecModus Modus;             // Modus

        // Daten aus Tabelle Konten
        public HbMedium Medium;              // HBMedium
        /// <summary>
        /// Set when a new data set is read in.
        /// </summary>
        public bool KontoDaten;              // wird ein neues Set eingelesen?
        public int KontoID;


        // Aus den GUI-Controls 
        public HbSecModus ModusNeu;             // Modus

        public int KeyLenNeu;

        public bool SscKonto;

        public mibelixKontoTyp KontoTyp;

        public string Medien;

        public string Kartenleser;
    }
}
