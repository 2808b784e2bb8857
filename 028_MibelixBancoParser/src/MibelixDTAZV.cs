/*
 * Converts between a MibelixDTAZVDaten transfer and fixed-width DTAZV text, which consists of a
 * 256-character Q header, a 768-character T payment record and a 256-character Z trailer. When
 * built from data, the constructor runs Data2DTAZV. That method normalises the fields in place,
 * writes the three records and exposes the result through DTAZV. When built from text, Parse walks
 * the string with the shared cursor mPos and fills the Q, T and Z record objects; DTAZV2Data then
 * maps their fields back into a fresh data object. The amount's whole part passes from the T
 * record to the Z record through mGesBetrag.
 */
using System;
using System.Windows;
using Mibelix.Banco.Option;
using System.IO;
using System.Reflection;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Parser
    {
    /// <summary>
    /// Die Basisklasse für die Datensätze b. Überweisungen und Lastschriften
    /// </summary>
    public class MibelixDTAZV
        {
        /// <summary>
        /// Read cursor into the DTAZV text. GetLenArt and GetSubstring consume from it and advance
        /// it, and Parse resets it to zero.
        /// </summary>
        private int mPos = 0;
        private long dtazvLength = 0;
        private MibelixDTAZV_Q Q;
        private MibelixDTAZV_T T;
        private MibelixDTAZV_Z Z;
        private MibelixDTAZVDaten zvData;
        /// <summary>
        /// Whole part of the amount, zero-padded to 14 digits. DTAZVBetrag sets it while the T
        /// record is built, and the Z record total reads it afterwards.
        /// </summary>
        private string mGesBetrag = "";
        private string mDTAZV = "";
        /// <summary>
        /// Only gates the message boxes in Parse; the Data2DTAZV error box is shown regardless.
        /// </summary>
        private bool mVerbose = true;

        /// <summary>
        /// ÜWT ausgeben
        /// </summary>
        /// <param name="zv"></param>
        public MibelixDTAZV(MibelixDTAZVDaten zv)
            {
            zvData = zv;
            // Data2DTAZV catches any failure itself and its result is not checked, so an error
            // shows up as an empty DTAZV property.
            Data2DTAZV();
            }

        /// <summary>
        /// ÜWT einlesen
        /// </summary>
        /// <param name="sDTAZV"></param>
        public MibelixDTAZV(string sDTAZV)
            {
            // DTAZV2Data runs only after a successful parse and is not wrapped in a try, so a
            // field it cannot cut or a date it cannot convert throws out of the constructor.
            if (Parse(sDTAZV)) DTAZV2Data();
            else zvData = new MibelixDTAZVDaten();
            // The raw input is kept on the data object whether or not parsing succeeded.
            zvData.DTAZVString = sDTAZV;
            }

        /// <summary>
        /// Same as the single-argument constructor, but passing false suppresses the format error
        /// boxes.
        /// </summary>
        public MibelixDTAZV(string sDTAZV, bool bVerbose)
            {
            mVerbose = bVerbose;
            if (Parse(sDTAZV)) DTAZV2Data();
            else zvData = new MibelixDTAZVDaten();
            zvData.DTAZVString = sDTAZV;
            }

        /// <summary>
        /// Gibt den Inhalt als Klasse zurück
        /// </summary>
        public MibelixDTAZVDaten Data
            {
            get
                {
                return zvData;
                }
            }

        /// <summary>
        /// Gibt den ÜWT String zurück
        /// </summary>
        public string DTAZV
            {
            get
                {
                return mDTAZV;
                }
            }

        /// <summary>
        /// Gibt die Klasse mit den Q-Daten zurück
        /// </summary>
        public MibelixDTAZV_Q GetQ
            {
            get
                {
                return Q;
                }
            }

        /// <summary>
        /// Gibt die Klasse mit den T-Daten zurück
        /// </summary>
        public MibelixDTAZV_T GetT
            {
            get
                {
                return T;
                }
            }

        /// <summary>
        /// Gibt den Klasse mit den Z-Daten
        /// </summary>
        public MibelixDTAZV_Z GetZ
            {
            get
                {
                return Z;
                }
            }

        /// <summary>
        /// Zerlegen des ÜWT-Strings in seine Elemente
        /// </summary>
        /// <param name="sDTAZV"></param>
        /// <returns></returns>
        private bool Parse(string sDTAZV)
            {
            string slen;
            string sart;
            string sdat;
            long dtazvLen = sDTAZV.Length;

            mPos = 0;
            try
                {
                dtazvLength = dtazvLen;
                GetLenArt(sDTAZV, out slen, out sart);
                // Reads the first 5 characters. The record is rejected only when the type letter
                // is not Q and the length text is not 0256 at the same time. The empty record
                // objects set here keep GetQ, GetT and GetZ non-null.
                if ((sart[0] != 'Q') && slen != "0256")
                    {
                    if (mVerbose) MessageBox.Show("Diese Datei hat kein DTAZV Format und kann nicht geparst werden", "DTAZV Datei parsen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    Q = new MibelixDTAZV_Q();
                    T = new MibelixDTAZV_T();
                    Z = new MibelixDTAZV_Z();
                    return false;
                    }
                // Length and type already took 5 characters, so 251 more complete the
                // 256-character Q record that MibelixDTAZV_Q cuts up.
                sdat = slen + sart + GetSubstring(sDTAZV, 251);
                Q = new MibelixDTAZV_Q(sdat);

                GetLenArt(sDTAZV, out slen, out sart);
                // Unlike the Q and Z checks, this one looks only at the type letter.
                if (sart[0] != 'T')
                    {
                    if (mVerbose) MessageBox.Show("Diese Datei hat kein DTAZV Format und kann nicht geparst werden", "DTAZV Datei parsen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    T = new MibelixDTAZV_T();
                    Z = new MibelixDTAZV_Z();
                    return false;
                    }
                // Each T record is 5 + 763 = 768 characters. Every pass replaces T, so with
                // several T records only the last is kept. The loop ends holding the length and
                // type of the record that follows.
                while (sart[0] == 'T')
                    {
                    sdat = slen + sart + GetSubstring(sDTAZV, 763);
                    T = new MibelixDTAZV_T(sdat);
                    GetLenArt(sDTAZV, out slen, out sart);
                    }
                // Same combined condition as for Q: a record is rejected only if it is neither
                // typed Z nor 0256 long.
                if ((sart[0] != 'Z') && slen != "0256")
                    {
                    if (mVerbose) MessageBox.Show("Diese Datei hat kein DTAZV Format und kann nicht geparst werden", "DTAZV Datei parsen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    Z = new MibelixDTAZV_Z();
                    return false;
                    }
                sdat = slen + sart + GetSubstring(sDTAZV, 251);
                Z = new MibelixDTAZV_Z(sdat);
                }
            catch
                {
                // After an exception zvData is reset, and missing records are set empty as in the
                // format checks above; the constructor then skips DTAZV2Data.
                if (mVerbose) MessageBox.Show("Diese Datei hat kein DTAZV Format und kann nicht geparst werden", "DTAZV Datei parsen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                zvData  = new MibelixDTAZVDaten();
                if (Q == null) Q = new MibelixDTAZV_Q();
                if (T == null) T = new MibelixDTAZV_T();
                if (Z == null) Z = new MibelixDTAZV_Z();
                return false;
                }

            return true;
            }

        /// <summary>
        /// Returns the next len characters and advances mPos. When the text is too short, Substring
        /// throws ArgumentOutOfRangeException, which Parse turns into its failure path.
        /// </summary>
        private string GetSubstring(string sDTA, int len)
            {
            string zwErg = sDTA.Substring(mPos, len);
            mPos += len;
            return zwErg;
            }

        /// <summary>
        /// Get Datenlänge und DTAZV-Artbuchstaben
        /// </summary>
        /// <param name="sDTA"></param>
        /// <param name="len"></param>
        /// <param name="art"></param>
        private void GetLenArt(string sDTA, out string len, out string art)
            {
            // Every record starts with a four-character length followed by a one-character type
            // letter, read here in that order.
            len = sDTA.Substring(mPos, 4);
            mPos += 4;
            art = sDTA.Substring(mPos, 1);
            mPos += 1;
            }

        /// <summary>
        /// ÜWT-Daten von einer Klasse in zvData schreiben
        /// </summary>
        private void DTAZV2Data()
            {
            string dateString = "";

            zvData = new MibelixDTAZVDaten();

            // Q fields 3 and 4 come from offsets 5 and 13, where Data2DTAZV writes the bank code
            // and the account number.
            zvData.Konto.BLZ = Q.Get(MibelixConstants.DTAZV_Q_3);
            zvData.Konto.Nummer = Q.Get(MibelixConstants.DTAZV_Q_4);

            // Q field 5 holds four 35-character lines. The name spans the first two, which are
            // trimmed and joined without a separator; street and town follow. This mirrors the
            // name split in Data2DTAZV.
            zvData.Auftraggeber.Name = Q.Get(MibelixConstants.DTAZV_Q_5).Substring(0, 35).Trim();
            zvData.Auftraggeber.Name += Q.Get(MibelixConstants.DTAZV_Q_5).Substring(35, 35).Trim();
            zvData.Auftraggeber.Strasse = Q.Get(MibelixConstants.DTAZV_Q_5).Substring(70, 35).Trim();
            zvData.Auftraggeber.Ort = Q.Get(MibelixConstants.DTAZV_Q_5).Substring(105, 35).Trim();

            // Q field 8 is yyMMdd and is rearranged to dd.MM.20yy, so years are always read as
            // 2000 to 2099. Convert.ToDateTime then parses the text with the current culture.
            dateString = Q.Get(MibelixConstants.DTAZV_Q_8).Substring(4, 2) + "." +
                        Q.Get(MibelixConstants.DTAZV_Q_8).Substring(2, 2) + ".20" +
                        Q.Get(MibelixConstants.DTAZV_Q_8).Substring(0, 2);
            zvData.AusfDatum = Convert.ToDateTime(dateString);

            zvData.Konto.Waehrung = T.Get(MibelixConstants.DTAZV_T_4a);
            // The bank block in T field 9b uses the same four-line layout as Q field 5, but only
            // the first name line is read.
            zvData.GegenBank.Name = T.Get(MibelixConstants.DTAZV_T_9b).Substring(0, 35).Trim();
            zvData.GegenBank.Name = zvData.GegenBank.Name ?? "";
            zvData.GegenBank.Strasse = T.Get(MibelixConstants.DTAZV_T_9b).Substring(70, 35).Trim();
            zvData.GegenBank.Ort = T.Get(MibelixConstants.DTAZV_T_9b).Substring(105, 35).Trim();
            zvData.GegenBank.Land = T.Get(MibelixConstants.DTAZV_T_9a).Trim();
            // Every slash is removed from the BIC and the IBAN; Data2DTAZV writes the IBAN behind
            // a leading slash.
            zvData.GegenKonto.BIC = T.Get(MibelixConstants.DTAZV_T_8).Replace("/", "");
            zvData.GegenKonto.IBAN = T.Get(MibelixConstants.DTAZV_T_12).Replace("/", "");
            zvData.Empfaenger.Name = T.Get(MibelixConstants.DTAZV_T_10b).Substring(0, 35).Trim(); 
            zvData.Empfaenger.Name += T.Get(MibelixConstants.DTAZV_T_10b).Substring(35, 35).Trim();
            zvData.Empfaenger.Strasse = T.Get(MibelixConstants.DTAZV_T_10b).Substring(70, 35).Trim();
            zvData.Empfaenger.Ort = T.Get(MibelixConstants.DTAZV_T_10b).Substring(105, 35).Trim();
            zvData.Empfaenger.Land = T.Get(MibelixConstants.DTAZV_T_10a).Trim();
            zvData.ZahlungsartCls.Ordervermerk = T.Get(MibelixConstants.DTAZV_T_11);
            zvData.ZahlungsartCls.Weisungsschluessel1 = T.Get(MibelixConstants.DTAZV_T_16);
            zvData.ZahlungsartCls.Weisungsschluessel2 = T.Get(MibelixConstants.DTAZV_T_17);
            zvData.ZahlungsartCls.Weisungsschluessel3 = T.Get(MibelixConstants.DTAZV_T_18);
            zvData.ZahlungsartCls.Weisungsschluessel4 = T.Get(MibelixConstants.DTAZV_T_19);
            zvData.ZahlungsartCls.Zusatz = T.Get(MibelixConstants.DTAZV_T_20);
            zvData.ZahlungsartCls.Kennzeichnung = T.Get(MibelixConstants.DTAZV_T_22);
            // Both the payment kind and the marking that selects the order-note branch in
            // Data2DTAZV come from T field 22.
            zvData.Zahlungsart = T.Get(MibelixConstants.DTAZV_T_22);
            zvData.Betrag.Waehrung = T.Get(MibelixConstants.DTAZV_T_13);
            // The amount is stored as text: the whole part without leading zeros, a comma, then
            // the decimals without trailing zeros. For example, 14a 00000000000123 with 14b 450
            // gives 123,45, and a zero whole part leaves nothing before the comma.
            zvData.Betrag.Wert = T.Get(MibelixConstants.DTAZV_T_14a).TrimStart('0') + "," + T.Get(MibelixConstants.DTAZV_T_14b).TrimEnd('0');
            zvData.VWZ.Add(T.Get(MibelixConstants.DTAZV_T_15), 35);
            zvData.Entgelt = T.Get(MibelixConstants.DTAZV_T_21);
            }

        /// <summary>
        /// zvData in der DTAZV-String umwandeln
        /// </summary>
        /// <returns></returns>
        private bool Data2DTAZV()
            {
            try
                {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                Logger.Clear();
                Logger.CheckIfLog(false);
                Logger.WriteLog("", false);
                Logger.WriteLog("###### Set DTAZV ###################################", false);

                // For account numbers longer than 10 characters the first three characters are
                // dropped, so 13 digits shrink to 10 and fit the 10-digit field.
                if (zvData.Konto.Nummer.Length > 10)
                    zvData.Konto.Nummer = zvData.Konto.Nummer.Substring(3);

                // CheckText recodes the name, address and purpose texts before the length checks
                // below, so those checks see the recoded text.
                CheckText();

                //Q-Block
                string q = "0256Q";
                // The Q record is 5 + 8 + 10 + 4×35 + 6 + 2 + 6 + 1 + 2 + 8 + 68 = 256 characters.
                // PadLeft and PadRight only pad, so each part must already fit its width or every
                // later field shifts.
                q += zvData.Konto.BLZ.PadLeft(8, '0');
                q += zvData.Konto.Nummer.PadLeft(10, '0');
                string name = "";
                string strasse = "";
                // The normalised value is written back into zvData, so Data afterwards holds the
                // uppercased, shortened text. A name over 35 characters continues in the second
                // 35-character line, so at most 70 characters are kept.
                zvData.Auftraggeber.Name = zvData.Auftraggeber.Name.Replace("\t", "").Replace("&", "").Trim().ToUpper();
                if (zvData.Auftraggeber.Name.Length > 70) zvData.Auftraggeber.Name = zvData.Auftraggeber.Name.Substring(0, 70);
                if (zvData.Auftraggeber.Name.Length > 35)
                    {
                    name = zvData.Auftraggeber.Name.Substring(0, 35);
                    strasse = zvData.Auftraggeber.Name.Substring(35);
                    }
                else
                    {
                    name = zvData.Auftraggeber.Name;
                    // With a short name, the second line gets clsGlobal.DTAUS_LEER padded to 35.
                    strasse = clsGlobal.DTAUS_LEER;
                    }
                q += name.PadRight(35, ' ');
                q += strasse.PadRight(35, ' ');
                zvData.Auftraggeber.Strasse = zvData.Auftraggeber.Strasse.Trim().Replace("&", "").ToUpper();
                if (zvData.Auftraggeber.Strasse.Length > 35) zvData.Auftraggeber.Strasse = zvData.Auftraggeber.Strasse.Substring(0, 35);
                if (zvData.Auftraggeber.Strasse.Length < 1) name = clsGlobal.DTAUS_LEER; else name = zvData.Auftraggeber.Strasse;
                q += name.PadRight(35, ' ');
                zvData.Auftraggeber.Ort = zvData.Auftraggeber.Ort.Trim().ToUpper();
                if (zvData.Auftraggeber.Ort.Length > 35) zvData.Auftraggeber.Ort = zvData.Auftraggeber.Ort.Substring(0, 35);
                if (zvData.Auftraggeber.Ort.Length < 1) name = clsGlobal.DTAUS_LEER; else name = zvData.Auftraggeber.Ort;
                q += name.PadRight(35, ' ');
                // The creation date comes first, then the requested execution date, which
                // DTAZV2Data reads back from Q field 8.
                q += ConvDate2AZV(DateTime.Now);
                q += "01";
                q += ConvDate2AZV(zvData.AusfDatum);
                q += "N";       // N=mit Referenz/J=mit Belegdaten
                q += "00";
                q += "00000000";
                q += "".PadRight(68, ' ');

                //T-Block
                string t = "0768T";
                // The T record adds up to 768 characters when each value fits its width: 5 header,
                // 48 account and date, 11 BIC, 3 plus 140 for the bank, 3 plus 140 for the
                // recipient, 70 order note, 35 IBAN, 3 currency, 17 amount, 140 purpose, 8
                // instruction keys, 25 extra text, 2 fee, 2 payment kind and 116 trailing filler
                // and markers.
                t += zvData.Konto.BLZ.PadLeft(8, '0');
                t += zvData.Konto.Waehrung.PadRight(3, ' ');
                t += zvData.Konto.Nummer.PadLeft(10, '0');
                t += ConvDate2AZV(zvData.AusfDatum);
                t += "00000000";
                t += "   ";
                t += "0000000000";
                // With a BIC, the bank country, name and address are left blank as 3 plus 140
                // spaces. Without one, the empty BIC is padded to 11 spaces and the bank's country
                // and address follow, normalised like the ordering party's.
                if (zvData.GegenKonto.BIC != "")
                    {
                    t += zvData.GegenKonto.BIC.PadRight(11, ' ');
                    t += "".PadRight(3, ' ');
                    t += "".PadRight(35, ' ');
                    t += "".PadRight(35, ' ');
                    t += "".PadRight(35, ' ');
                    t += "".PadRight(35, ' ');
                    }
                else
                    {
                    t += zvData.GegenKonto.BIC.PadRight(11, ' ');
                    t += zvData.GegenBank.Land.PadRight(3, ' ');
                    zvData.GegenBank.Name = zvData.GegenBank.Name.Replace("\t", "").Replace("&", "").Trim().ToUpper();
                    if (zvData.GegenBank.Name.Length > 70) zvData.GegenBank.Name = zvData.GegenBank.Name.Substring(0, 70);
                    if (zvData.GegenBank.Name.Length > 35)
                        {
                        name = zvData.GegenBank.Name.Substring(0, 35);
                        strasse = zvData.GegenBank.Name.Substring(35);
                        }
                    else
                        {
                        name = zvData.GegenBank.Name;
                        strasse = clsGlobal.DTAUS_LEER;
                        }
                    t += name.PadRight(35, ' ');
                    t += strasse.PadRight(35, ' ');
                    zvData.GegenBank.Strasse = zvData.GegenBank.Strasse.Replace("&", "").Trim().ToUpper();
                    if (zvData.GegenBank.Strasse.Length > 35) zvData.GegenBank.Strasse = zvData.GegenBank.Strasse.Substring(0, 35);
                    if (zvData.GegenBank.Strasse.Length < 1) name = clsGlobal.DTAUS_LEER; else name = zvData.GegenBank.Strasse;
                    t += name.PadRight(35, ' ');
                    zvData.GegenBank.Ort = zvData.GegenBank.Ort.Trim().ToUpper();
                    if (zvData.GegenBank.Ort.Length > 35) zvData.GegenBank.Ort = zvData.GegenBank.Ort.Substring(0, 35);
                    if (zvData.GegenBank.Ort.Length < 1) name = clsGlobal.DTAUS_LEER; else name = zvData.GegenBank.Ort;
                    t += name.PadRight(35, ' ');
                    }
                // The recipient block uses the same name split, uppercasing and 35-character
                // limits as the Q record.
                t += zvData.Empfaenger.Land.PadRight(3, ' ');
                zvData.Empfaenger.Name = zvData.Empfaenger.Name.Replace("\t", "").Replace("&", "").Trim().ToUpper();
                if (zvData.Empfaenger.Name.Length > 70) zvData.Empfaenger.Name = zvData.Empfaenger.Name.Substring(0, 70);
                if (zvData.Empfaenger.Name.Length > 35)
                    {
                    name = zvData.Empfaenger.Name.Substring(0, 35);
                    strasse = zvData.Empfaenger.Name.Substring(35);
                    }
                else
                    {
                    name = zvData.Empfaenger.Name;
                    strasse = clsGlobal.DTAUS_LEER;
                    }
                t += name.PadRight(35, ' ');
                t += strasse.PadRight(35, ' ');
                zvData.Empfaenger.Strasse = zvData.Empfaenger.Strasse.Replace("&", "").Trim().ToUpper();
                if (zvData.Empfaenger.Strasse.Length > 35) zvData.Empfaenger.Strasse = zvData.Empfaenger.Strasse.Substring(0, 35);
                if (zvData.Empfaenger.Strasse.Length < 1) name = clsGlobal.DTAUS_LEER; else name = zvData.Empfaenger.Strasse;
                t += name.PadRight(35, ' ');
                zvData.Empfaenger.Ort = zvData.Empfaenger.Ort.Trim().ToUpper();
                if (zvData.Empfaenger.Ort.Length > 35) zvData.Empfaenger.Ort = zvData.Empfaenger.Ort.Substring(0, 35);
                if (zvData.Empfaenger.Ort.Length < 1) name = clsGlobal.DTAUS_LEER; else name = zvData.Empfaenger.Ort;
                t += name.PadRight(35, ' ');

                // For these markings the order note fills the 70-character slot; PadRight does not
                // shorten it, so a longer note lengthens the record. Any other marking gets 70
                // spaces.
                switch (zvData.ZahlungsartCls.Kennzeichnung)
                    {
                    case "20": // Überweisung
                    case "21": // Gehalt/Rente
                    case "22": // Sammelüberweisung
                    case "23": // Vermögenswirksame Leistungen
                    case "30": // Lastschrift
                    case "31": // Abbuchung
                    case "32": // Einzugs-Scheckverfahren -> EDS
                    case "33": // Abbuchungsverfahren -> EDS
                        t += zvData.ZahlungsartCls.Ordervermerk.PadRight(70, ' ');
                        break;
                    default:
                        t += "".PadRight(35, ' ');
                        t += "".PadRight(35, ' ');
                        break;
                    }
                // The slash counts toward the 35 characters, leaving 34 for the IBAN.
                t += ("/" + zvData.GegenKonto.IBAN).PadRight(35, ' ');
                t += zvData.Betrag.Waehrung.PadRight(3, ' ');
                // DTAZVBetrag also sets mGesBetrag, which the Z record needs, so this call must
                // come before the Z block.
                t += DTAZVBetrag();
                // Tabs become spaces and the text is cut or padded to exactly 140 characters, so
                // this field never shifts the record.
                string vwz = zvData.VWZ.AsString.Replace('\t', ' ').Trim();
                if (vwz.Length > 140)
                    vwz = vwz.Substring(0, 140);
                else
                    vwz = vwz.PadRight(140, ' ');
                t += vwz;
                Logger.WriteLog(">" + vwz + "<", false);
                Logger.WriteLog("VWZ Länge : " + vwz.Length, false);
                
                // Keys are padded on the right with zeros, so a one-character key 5 becomes 50 and
                // an empty key becomes 00.
                t += zvData.ZahlungsartCls.Weisungsschluessel1.PadRight(2, '0');
                Logger.WriteLog("Weisungsschluessel1 : " + zvData.ZahlungsartCls.Weisungsschluessel1, false);

                t += zvData.ZahlungsartCls.Weisungsschluessel2.PadRight(2, '0');
                Logger.WriteLog("Weisungsschluessel2 : " + zvData.ZahlungsartCls.Weisungsschluessel2, false);
                
                t += zvData.ZahlungsartCls.Weisungsschluessel3.PadRight(2, '0');
                Logger.WriteLog("Weisungsschluessel3 : " + zvData.ZahlungsartCls.Weisungsschluessel3, false);
                
                t += zvData.ZahlungsartCls.Weisungsschluessel4.PadRight(2, '0');
                Logger.WriteLog("Weisungsschluessel4 : " + zvData.ZahlungsartCls.Weisungsschluessel4, false);
                
                t += zvData.ZahlungsartCls.Zusatz.PadRight(25, ' ');
                Logger.WriteLog("Zusatz : " + zvData.ZahlungsartCls.Zusatz, false);
                
                // The fee is padded on the left instead, so 1 becomes 01.
                t += zvData.Entgelt.PadLeft(2, '0');
                t += zvData.Zahlungsart.PadRight(2, ' ');
                t += "".PadRight(27, ' ');
                t += "".PadRight(35, ' ');
                t += "0"; // 0=Deutsches Kreditinstitut/ 1=Kreditinstitut m. Sitz im Ausland
                t += "".PadRight(51, ' ');
                t += "00"; //2xZ. Verfügungszwecktyp der Original-Verwendungszweck-Erweiterung
                
                //Z-Block
                string z = "0256Z";
                // The Z record is 5 + 15 + 15 + 221 = 256 characters. The first total is the
                // amount's whole part from DTAZVBetrag, widened from 14 to 15 digits, so decimals
                // do not count. The second field is always 1 padded to 15 digits.
                z += mGesBetrag.PadLeft(15, '0');
                z += "1".PadLeft(15, '0');
                z += "".PadRight(221, ' ');

                //zusammensetzen
                mDTAZV = q + t + z;

                // The log is appended to Parser.log. Its path is the SolutionPath setting joined
                // directly to the file name, so the setting needs a trailing separator.
                if (!string.IsNullOrEmpty(Logger.Log))
                    {
                    string FilePath = BralaLia.GetSetting(BralaLia.mibelixSettings.SolutionPath);
                    StreamWriter sw = new StreamWriter(FilePath + "Parser.log", true);
                    sw.WriteLine(Logger.Log);
                    sw.Close();
                    }

                }
            catch (Exception e)
                {
                // On any exception the output is cleared and the full exception text is shown;
                // zvData may already be partly normalised.
                mDTAZV = "";
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + e.ToString(), "Generiere DTAZV", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
                }

            return true;
            }

        /// <summary>
        /// Passes the name, street and town of all three parties, plus the tab-joined purpose
        /// lines, through clsGlobal.GetDTAZVCoding. The purpose is then rebuilt as a new
        /// MibelixHbciText from the recoded text.
        /// </summary>
        private void CheckText()
            {
            zvData.Auftraggeber.Name = clsGlobal.GetDTAZVCoding(zvData.Auftraggeber.Name);
            zvData.Auftraggeber.Ort = clsGlobal.GetDTAZVCoding(zvData.Auftraggeber.Ort);
            zvData.Auftraggeber.Strasse = clsGlobal.GetDTAZVCoding(zvData.Auftraggeber.Strasse);

            zvData.Empfaenger.Name = clsGlobal.GetDTAZVCoding(zvData.Empfaenger.Name);
            zvData.Empfaenger.Ort = clsGlobal.GetDTAZVCoding(zvData.Empfaenger.Ort);
            zvData.Empfaenger.Strasse = clsGlobal.GetDTAZVCoding(zvData.Empfaenger.Strasse);

            zvData.GegenBank.Name = clsGlobal.GetDTAZVCoding(zvData.GegenBank.Name);
            zvData.GegenBank.Ort = clsGlobal.GetDTAZVCoding(zvData.GegenBank.Ort);
            zvData.GegenBank.Strasse = clsGlobal.GetDTAZVCoding(zvData.GegenBank.Strasse);

            zvData.VWZ = new MibelixHbciText(clsGlobal.GetDTAZVCoding(zvData.VWZ.GetAll('\t')));
            }

        /// <summary>
        /// Wandelt ein Datum in das DTAZV Datumsformat um
        /// 
        /// TT.MM.JJ JJMMTT
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        private string ConvDate2AZV(DateTime d)
            {
            // Two-digit year, month and day without separators give six characters, matching the
            // date slots in Q and T.
            return string.Format("{0:yyMMdd}", d);
            }

        /// <summary>
        /// Splits the amount text at the first comma, or at the first dot if there is no comma. The
        /// whole part is zero-padded to 14 digits and the decimal part right-padded to 3. For
        /// example, 123,45 gives 00000000000123450 and 500 gives 00000000000500000. Longer parts
        /// are not cut, so the 17-character slot assumes at most 14 whole and 3 decimal digits.
        /// </summary>
        private string DTAZVBetrag()
            {
            string s = "";
            string d = "";
            int p = zvData.Betrag.Wert.IndexOf(',');
            if (p < 0)
                {
                s = zvData.Betrag.Wert.PadLeft(14, '0');
                d = "000";
                p = zvData.Betrag.Wert.IndexOf('.');
                if (p < 0)
                    {
                    s = zvData.Betrag.Wert.PadLeft(14, '0');
                    d = "000";
                    }
                else
                    {
                    s = zvData.Betrag.Wert.Substring(0, p).PadLeft(14, '0');
                    d = zvData.Betrag.Wert.Substring(p + 1).PadRight(3, '0');
                    }
                }
            else
                {
                s = zvData.Betrag.Wert.Substring(0, p).PadLeft(14, '0');
                d = zvData.Betrag.Wert.Substring(p + 1).PadRight(3, '0');
                }
            // Only the whole part is kept for the Z record total.
            mGesBetrag = s;
            return (s + d);
            }
        }
    }
