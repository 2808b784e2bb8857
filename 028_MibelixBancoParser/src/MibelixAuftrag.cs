using System;
using System.Collections.Generic;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Daten eines Zahlungs- oder Abrufauftrags, wie sie in der Tabelle Aufträge stehen
    /// (Kennung, Konto, Empfänger, Betrag, Verwendungszweck, Termine, Mandat) und wie die
    /// SEPA-Parser sie füllen. Alle Texte beginnen leer, Konto, Gegenkonto und Betrag sind
    /// angelegt, damit Aufrufer die Felder direkt setzen können.
    /// Mehrzeilige Texte (Name, Verwendungszweck) trennen ihre Zeilen wie in der Datenbank
    /// mit Tabulator.
    /// </summary>
    public class MibelixAuftrag
    {
        #region Konstanten
        private const char ZEILEN_TRENNER = '\t';
        #endregion

        #region Konstruktor
        public MibelixAuftrag()
        {
            Konto = new MibelixKonto();
            GegenKonto = new MibelixKonto();
            Betrag = new MibelixSaldo();
            Kennung = "";
            Name = "";
            AuftragGeber = "";
            Empfaenger = "";
            Verwendungszweck = "";
            EndToEndID = "";
            TextSchl = "";
            PurposeCode = "";
            AusfDatum = "";
            AusfTag = "";
            ZeitEinheit = "";
            Turnus = "";
            ErstmalsAusf = "";
            LetztmalsAusf = "";
            Faellig = "";
            AuftragsId = "";
            RefNr = "";
            Mandatsref = "";
            DtOfSgntr = "";
            GläubigerID = "";
            SequenceTyp = "";
            AuftragTyp = "";
            MsgId = "";
            PmtInfId = "";
            XML = "";
            Land = "";
            Strasse = "";
            PLZ = "";
            Stadt = "";
            EmpfBankName = "";
            EmpfBankOrt = "";
            LfdNr = "";
            Notiz = "";
            KategorieString = "";
        }
        #endregion

        #region Konten und Betrag
        /// <summary>Konto des Auftraggebers</summary>
        public MibelixKonto Konto { get; set; }
        /// <summary>Konto des Empfängers (bei Lastschrift des Zahlungspflichtigen)</summary>
        public MibelixKonto GegenKonto { get; set; }
        /// <summary>Betrag und Währung</summary>
        public MibelixSaldo Betrag { get; set; }
        #endregion

        #region Auftragsdaten
        /// <summary>Segmentkennung des Auftrags (z.B. HKCCS) oder Art der Datei</summary>
        public string Kennung { get; set; }
        /// <summary>Name (Kontoinhaber, Sammler-Name oder Betreff einer Kundenmeldung)</summary>
        public string Name { get; set; }
        public string AuftragGeber { get; set; }
        public string Empfaenger { get; set; }
        public string Verwendungszweck { get; set; }
        public string EndToEndID { get; set; }
        public string TextSchl { get; set; }
        public string PurposeCode { get; set; }
        /// <summary>Auftrags-ID der Bank (bei Termin-, Dauer- und Sammelaufträgen)</summary>
        public string AuftragsId { get; set; }
        public string RefNr { get; set; }
        /// <summary>Lastschriftart aus der Datei (CORE, B2B, COR1)</summary>
        public string AuftragTyp { get; set; }
        /// <summary>Sammelauftrag (Anzahl steht dann in Turnus)</summary>
        public bool Sammel { get; set; }
        public bool BtchBookg { get; set; }
        public bool InstantPayment { get; set; }
        #endregion

        #region Termine
        /// <summary>Ausführungsdatum JJJJMMTT</summary>
        public string AusfDatum { get; set; }
        /// <summary>Ausführungstag, bei Kontoauszügen die Auszugsnummer</summary>
        public string AusfTag { get; set; }
        public string ZeitEinheit { get; set; }
        public string Turnus { get; set; }
        public string ErstmalsAusf { get; set; }
        public string LetztmalsAusf { get; set; }
        public string Faellig { get; set; }
        #endregion

        #region SEPA-Lastschrift
        public string Mandatsref { get; set; }
        public string DtOfSgntr { get; set; }
        public string GläubigerID { get; set; }
        public string SequenceTyp { get; set; }
        #endregion

        #region SEPA-Datei
        public string MsgId { get; set; }
        public string PmtInfId { get; set; }
        /// <summary>Die SEPA-XML, aus der der Auftrag gelesen wurde</summary>
        public string XML { get; set; }
        /// <summary>Nummer der Datei bzw. des Auftraggeberkontos innerhalb der Datei</summary>
        public int DateiNr { get; set; }
        #endregion

        #region Anschrift des Empfängers
        public string Land { get; set; }
        public string Strasse { get; set; }
        public string PLZ { get; set; }
        public string Stadt { get; set; }
        public string EmpfBankName { get; set; }
        public string EmpfBankOrt { get; set; }
        #endregion

        #region Import
        public string LfdNr { get; set; }
        public string Notiz { get; set; }
        public int Kategorie { get; set; }
        public string KategorieString { get; set; }
        #endregion

        #region Zeilen
        /// <summary>
        /// Zeile nr des Auftraggebers, leer wenn es sie nicht gibt.
        /// </summary>
        public string getAuftragGeber(int nr)
        {
            return Zeile(AuftragGeber, nr);
        }

        /// <summary>
        /// Zeile nr des Empfängers, leer wenn es sie nicht gibt.
        /// </summary>
        public string getEmpfaenger(int nr)
        {
            return Zeile(Empfaenger, nr);
        }

        /// <summary>
        /// Zeile nr des Verwendungszwecks, leer wenn es sie nicht gibt.
        /// </summary>
        public string getVerwendungszweck(int nr)
        {
            return Zeile(Verwendungszweck, nr);
        }

        /// <summary>
        /// Anzahl der Verwendungszweck-Zeilen; ein leerer Verwendungszweck hat eine leere Zeile.
        /// </summary>
        public int getVWZCount()
        {
            return Zeilen(Verwendungszweck).Count;
        }

        /// <summary>
        /// Alle Verwendungszweck-Zeilen in der Form der Datenbank (durch Tabulator getrennt).
        /// </summary>
        public string GetAllVWZ()
        {
            return string.Join(ZEILEN_TRENNER.ToString(), Zeilen(Verwendungszweck));
        }

        private static string Zeile(string text, int nr)
        {
            List<string> zeilen = Zeilen(text);
            if (nr < 0 || nr >= zeilen.Count) return "";
            return zeilen[nr];
        }

        private static List<string> Zeilen(string text)
        {
            // Zeilenumbrüche aus Dateien zählen wie der Tabulator der Datenbank.
            string s = (text ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Replace('\n', ZEILEN_TRENNER);
            return new List<string>(s.Split(ZEILEN_TRENNER));
        }
        #endregion
    }
}
