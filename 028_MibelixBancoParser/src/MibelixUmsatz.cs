using System.Collections.Generic;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Ein Umsatz, wie ihn die Parser (MT940, MT942, CAMT, Import, Scraping, PayPal) liefern und
    /// MibelixWriteToDB in die Tabelle Umsätze schreibt. Datumsangaben im HBCI-Format JJJJMMTT,
    /// Beträge als MibelixSaldo (Wert als Text mit Komma, negativ mit "-").
    /// Texte und Saldo-Objekte sind nach dem Erzeugen nie null, damit die Parser ihre Felder
    /// direkt füllen können.
    /// </summary>
    public class MibelixUmsatz
    {
        #region Enums
        /// <summary>Bits der Spalte EditStatus.</summary>
        public enum Cedit_Status
        {
            ED_Keine = 0,
            ED_Geaendert = 1,
            ED_Splitt = BanCoKonstanten.UMS_EDITSTATUS_SPLIT
        }

        /// <summary>Werte der Spalte Typ der Tabelle Bestand (Abgleich beim Schreiben).</summary>
        public enum BestType
        {
            /// <summary>Ab hier Einzüge (SEPA-Lastschrift 5, Lastschrift 16/17); darunter Ausgänge mit positivem Betrag.</summary>
            BT_Abbuchung = 5,
            /// <summary>Geplante Zahlungen 32 (Eingang), 40 (Ausgang), 41 (Lastschrift).</summary>
            BT_Planung = 32,
            /// <summary>Legitimierter Empfänger.</summary>
            BT_LegEmpf = 48
        }

        /// <summary>Werte der Spalte Typ der Tabelle UmsZusatz.</summary>
        public enum Zusatz_Type
        {
            ZT_Split = BanCoKonstanten.UMSZUS_TYP_SPLIT
        }
        #endregion

        #region Variablen
        private List<MibelixUmsatzSplit> mSplitt = new List<MibelixUmsatzSplit>();
        #endregion

        #region Konstruktor
        public MibelixUmsatz()
        {
            Konto = new MibelixKonto();
            GegenKonto = new MibelixKonto();
            Betrag = new MibelixSaldo();
            AnfangsSaldo = new MibelixSaldo();
            SchlussSaldo = new MibelixSaldo();
            Netto = new MibelixSaldo();
            Gebuehr = new MibelixSaldo();
            Name = new MibelixHbciText();
            VWZ = new MibelixHbciText();
            Name_Original = new MibelixHbciText();
            Vwz_Original = new MibelixHbciText();
            Buchungsdatum = "";
            Wertstellungsdatum = "";
            AuswDatum = "";
            Buchungstext = "";
            BuchungsID = "";
            KategorieString = "";
            Notiz = "";
            Regeln = "";
            Datei = "";
            Primanota = "";
            Key = "";
            GVCode = "";
            EndToEndID = "";
            MandatsRef = "";
            GlaubigerID = "";
            SEPADaten = "";
            LaufNr = "";
            AuszugNr = "";
            Ref = "";
            BankRef = "";
            Buchungskey = "";
            Auftragsreferenz = "";
            Bezugsreferenz = "";
        }
        #endregion

        #region Konten und Beträge
        /// <summary>Eigenes Konto (aus :25: bzw. dem Auszug).</summary>
        public MibelixKonto Konto { get; set; }
        /// <summary>Konto des Zahlungspartners.</summary>
        public MibelixKonto GegenKonto { get; set; }
        public MibelixSaldo Betrag { get; set; }
        public MibelixSaldo AnfangsSaldo { get; set; }
        public MibelixSaldo SchlussSaldo { get; set; }
        public MibelixSaldo Netto { get; set; }
        public MibelixSaldo Gebuehr { get; set; }
        #endregion

        #region Texte
        public MibelixHbciText Name { get; set; }
        public MibelixHbciText VWZ { get; set; }
        public MibelixHbciText Name_Original { get; set; }
        public MibelixHbciText Vwz_Original { get; set; }
        public string Buchungstext { get; set; }
        public string Notiz { get; set; }
        #endregion

        #region Datum und Schlüssel
        public int ID { get; set; }
        public string BuchungsID { get; set; }
        public string Buchungsdatum { get; set; }
        public string Wertstellungsdatum { get; set; }
        /// <summary>Datum für Auswertungen; leer = Buchungsdatum.</summary>
        public string AuswDatum { get; set; }
        public string LaufNr { get; set; }
        public int Auszug { get; set; }
        public string AuszugNr { get; set; }
        public int Seite { get; set; }
        public string Primanota { get; set; }
        public string Key { get; set; }
        public string GVCode { get; set; }
        public string Buchungskey { get; set; }
        public string Ref { get; set; }
        public string BankRef { get; set; }
        public string Auftragsreferenz { get; set; }
        public string Bezugsreferenz { get; set; }
        #endregion

        #region SEPA
        public string EndToEndID { get; set; }
        public string MandatsRef { get; set; }
        public string GlaubigerID { get; set; }
        /// <summary>Weitere SEPA-Felder "Kennung:Text", getrennt durch clsGlobal.DB_SPLIT.</summary>
        public string SEPADaten { get; set; }
        #endregion

        #region Kategorie und Status
        public int Kategorie { get; set; }
        /// <summary>Kategorie als Name (Import); nicht leer: die Kategorie wird beim Schreiben gesucht oder angelegt.</summary>
        public string KategorieString { get; set; }
        public int Kostenstelle { get; set; }
        public int Steuer { get; set; }
        public int Status { get; set; }
        /// <summary>0 = ungelesen, 1 = gelesen, 2 = Korrektur.</summary>
        public int LeseStatus { get; set; }
        public int EditStatus { get; set; }
        public int Flags { get; set; }
        public int UmbID { get; set; }
        public int AuftID { get; set; }
        public string Datei { get; set; }
        /// <summary>Kürzel der angewendeten Regeln, jeweils mit "+" abgeschlossen.</summary>
        public string Regeln { get; set; }
        public bool RegelAngewendet { get; set; }
        public bool RegelAnwendenVorschau { get; set; }
        /// <summary>Der Umsatz steht schon in der Datenbank.</summary>
        public bool IsInUms { get; set; }
        /// <summary>Vorgemerkter (noch nicht gebuchter) Umsatz.</summary>
        public bool Vorgemerkt { get; set; }
        #endregion

        #region Splittbuchungen
        /// <summary>Anzahl der Splittbuchungen.</summary>
        public int Count()
        {
            return mSplitt.Count;
        }

        /// <summary>Fügt eine Splittbuchung (Teilbetrag mit eigener Kategorie) hinzu.</summary>
        public void Add(MibelixUmsatzSplit Split)
        {
            mSplitt.Add(Split);
        }

        public List<MibelixUmsatzSplit> SplittBuchungen()
        {
            return mSplitt;
        }
        #endregion
    }
}
