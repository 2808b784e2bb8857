using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Gemeinsame Hilfen der Parser: Datums- und Betragsformate (HBCI "JJJJMMTT", MT940, SEPA),
    /// Zeichensätze (SEPA, DTAZV, DTA-Umlaute), XML-Hilfen für pain-Dateien, die Zerlegung der
    /// SEPA-Verwendungszwecke sowie die gemeinsamen Objekte (Kategorien, Grid-Farben,
    /// Fortschrittsanzeige).
    /// </summary>
    public static class clsGlobal
    {
        #region Konstanten und gemeinsame Daten
        /// <summary>Trennzeichen mehrzeiliger Texte in der Datenbank (Name, Vwz, SEPA).</summary>
        public const char DB_SPLIT = '\t';
        /// <summary>Inhalt eines leeren DTAUS/DTAZV-Textfeldes (wird auf Feldlänge aufgefüllt).</summary>
        public const string DTAUS_LEER = " ";
        /// <summary>Laufende Nummer für Message-IDs der SEPA-Dateien.</summary>
        public static int SEPAMessageSequence = 0;
        /// <summary>Die zuletzt mit GetXMLVersion ermittelte Version ist pain.001.001.09.</summary>
        public static bool bPain119 = false;
        /// <summary>Kategorien für Konverter und Regel-Vorschau.</summary>
        public static MibelixKategorien mKat = null;
        /// <summary>Farben der Grids (Regel-Vorschau, BetragColorConverter).</summary>
        public static clsCustomGrid grdCustom = null;
        /// <summary>In der Fortschrittsanzeige wurde "Abbrechen" gedrückt.</summary>
        public static bool bPrgCancel = false;

        private static readonly CultureInfo mDe = new CultureInfo("de-DE");
        private const string SEPA_ZEICHEN = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789/-?:().,'+ ";
        private const string SEPA_ZEICHEN_DK = "&*$%ÄÖÜäöüß";
        private const string DTAZV_ZEICHEN = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789 .,&-/+*$%";
        #endregion

        #region Datum
        /// <summary>
        /// Wandelt ein Datum im angegebenen Format in ein HBCI-Datum (JJJJMMTT), z.B. "231231" mit
        /// "YYMMDD" in "20231231". Bei "MMDD" kommt das Jahr aus Jahr (JJJJ). Zweistellige Jahre
        /// ab 80 gelten als 19xx.
        /// </summary>
        public static string Date2HBCI(string Datum, string Format, string Jahr = "")
        {
            if (string.IsNullOrEmpty(Datum)) return "";
            switch (Format)
            {
                case "YYMMDD":
                    if (Datum.Length < 6) return Datum;
                    int yy = MibelixProcs.StringToInt(Datum.Substring(0, 2));
                    return (yy >= 80 ? "19" : "20") + Datum.Substring(0, 6);
                case "MMDD":
                    if (string.IsNullOrEmpty(Jahr)) Jahr = DateTime.Today.Year.ToString();
                    return Jahr + Datum.Substring(0, Math.Min(4, Datum.Length));
                case "DD.MM.YYYY":
                    if (Datum.Length < 10) return Datum;
                    return Datum.Substring(6, 4) + Datum.Substring(3, 2) + Datum.Substring(0, 2);
                default:
                    return Datum;
            }
        }

        /// <summary>HBCI-Datum JJJJMMTT als TT.MM.JJJJ.</summary>
        public static string HBCI2Date(string Datum)
        {
            if (string.IsNullOrEmpty(Datum) || Datum.Length < 8) return Datum ?? "";
            return Datum.Substring(6, 2) + "." + Datum.Substring(4, 2) + "." + Datum.Substring(0, 4);
        }

        /// <summary>
        /// Gibt ein Datum (HBCI JJJJMMTT oder TT.MM.JJJJ) im Format aus, z.B. "YYYY-MM-DD".
        /// Nicht lesbare Daten kommen unverändert zurück.
        /// </summary>
        public static string FormatDateOut(string Datum, string Format)
        {
            DateTime d;
            if (!LiesDatum(Datum, out d)) return Datum ?? "";
            string f = Format.Replace("YYYY", "yyyy").Replace("YY", "yy").Replace("DD", "dd");
            return d.ToString(f, CultureInfo.InvariantCulture);
        }

        /// <summary>Datum für SEPA-XML (JJJJ-MM-TT).</summary>
        public static string GetSEPADate(DateTime Datum)
        {
            return Datum.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>Datum für SEPA-XML aus HBCI-Datum (oder TT.MM.JJJJ); leer bleibt leer.</summary>
        public static string GetSEPADate(string Datum)
        {
            DateTime d;
            if (!LiesDatum(Datum, out d)) return Datum ?? "";
            return GetSEPADate(d);
        }

        /// <summary>Uhrzeit für SEPA-XML (hh:mm:ss).</summary>
        public static string GetSEPATime(DateTime Zeit)
        {
            return Zeit.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
        }

        private static bool LiesDatum(string Datum, out DateTime d)
        {
            d = DateTime.MinValue;
            if (string.IsNullOrEmpty(Datum)) return false;
            string s = Datum.Trim();
            if (s.Length == 8 && isNumeric(s))
                return DateTime.TryParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
            if (s.Length >= 10 && s[4] == '-')
                return DateTime.TryParseExact(s.Substring(0, 10), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
            return DateTime.TryParse(s, mDe, DateTimeStyles.None, out d);
        }
        #endregion

        #region Beträge und Zahlen
        /// <summary>Betrag ohne Vorzeichen für MT940 (das Vorzeichen steht als C/D davor).</summary>
        public static string MTBetrag(string sBetrag)
        {
            if (sBetrag.Length < 1) return "";
            else if (sBetrag.Substring(0, 1) == "-") return sBetrag.Substring(1);
            else return sBetrag;
        }

        /// <summary>
        /// Betrag mit fester Zahl Nachkommastellen, Komma als Dezimalzeichen, ohne Tausenderpunkte,
        /// z.B. ("12,5", 2) = "12,50".
        /// </summary>
        public static string FormatOut(string Betrag, int Stellen)
        {
            double d = MibelixProcs.BetragWert(Betrag);
            return d.ToString("F" + Stellen.ToString(), mDe);
        }

        /// <summary>true, wenn der Text nur aus Ziffern besteht (und nicht leer ist).</summary>
        public static bool isNumeric(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            foreach (char c in s)
                if (c < '0' || c > '9') return false;
            return true;
        }
        #endregion

        #region Zeichensätze
        /// <summary>Umlaute und ß als zwei Buchstaben (Ä = Ae, ß = ss).</summary>
        public static string ReplaceUmlaute(string Text)
        {
            if (string.IsNullOrEmpty(Text)) return Text ?? "";
            return Text.Replace("Ä", "Ae").Replace("Ö", "Oe").Replace("Ü", "Ue")
                       .Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue").Replace("ß", "ss");
        }

        /// <summary>
        /// Text im SEPA-Zeichensatz: mit bUmlaute bleiben Umlaute und &amp;*$% (DK-Zeichensatz),
        /// sonst werden Umlaute umschrieben; andere Zeichen werden Leerzeichen. MaxLen > 0 kürzt.
        /// </summary>
        public static string GetSEPACoding(string Text, bool bUmlaute, int MaxLen)
        {
            if (string.IsNullOrEmpty(Text)) return "";
            string s = bUmlaute ? Text : ReplaceUmlaute(Text);
            StringBuilder sb = new StringBuilder();
            foreach (char c in s.Replace("\t", " ").Replace("\r\n", " ").Replace("\n", " "))
            {
                if (SEPA_ZEICHEN.IndexOf(c) >= 0 || (bUmlaute && SEPA_ZEICHEN_DK.IndexOf(c) >= 0)) sb.Append(c);
                else if (c == '&') sb.Append('+');
                else sb.Append(' ');
            }
            s = sb.ToString();
            if (MaxLen > 0 && s.Length > MaxLen) s = s.Substring(0, MaxLen);
            return s;
        }

        /// <summary>
        /// Referenzen (EndToEndId, Mandatsreferenz): nur A-Z, a-z, 0-9 und +?/-:().,' ohne
        /// Leerzeichen, höchstens 35 Zeichen.
        /// </summary>
        public static string GetSEPACodingMandat(string Text)
        {
            if (string.IsNullOrEmpty(Text)) return "";
            StringBuilder sb = new StringBuilder();
            foreach (char c in ReplaceUmlaute(Text.Trim()))
                if (c != ' ' && SEPA_ZEICHEN.IndexOf(c) >= 0) sb.Append(c);
            string s = sb.ToString();
            return s.Length > 35 ? s.Substring(0, 35) : s;
        }

        /// <summary>
        /// Prüft einen Text auf SEPA-Zeichen (mit Umlauten und &amp;*$%, @ für Platzhalter nur mit
        /// PlatzhalterErlaubt). Gefiltert erhält den Text ohne die ungültigen Zeichen, Ungueltig
        /// die ungültigen Zeichen, jedes mit ", " abgeschlossen. true = alles gültig.
        /// </summary>
        public static bool CheckSepaString(ref string Text, ref string Gefiltert, ref string Ungueltig, bool PlatzhalterErlaubt = false)
        {
            StringBuilder sbOk = new StringBuilder();
            StringBuilder sbFalsch = new StringBuilder();
            foreach (char c in Text ?? "")
            {
                if (SEPA_ZEICHEN.IndexOf(c) >= 0 || SEPA_ZEICHEN_DK.IndexOf(c) >= 0 || (PlatzhalterErlaubt && c == '@'))
                    sbOk.Append(c);
                else if (sbFalsch.ToString().IndexOf(c + ", ") < 0)
                    sbFalsch.Append(c).Append(", ");
            }
            Gefiltert = sbOk.ToString();
            Ungueltig = sbFalsch.ToString();
            return Ungueltig.Length == 0;
        }

        /// <summary>
        /// Text im DTAZV-Zeichensatz: Großbuchstaben, Umlaute umschrieben (AE, OE, UE, SS), andere
        /// Zeichen werden Leerzeichen.
        /// </summary>
        public static string GetDTAZVCoding(string Text)
        {
            if (string.IsNullOrEmpty(Text)) return "";
            StringBuilder sb = new StringBuilder();
            foreach (char c in ReplaceUmlaute(Text).ToUpper())
            {
                if (c == '\t') sb.Append('\t');
                else sb.Append(DTAZV_ZEICHEN.IndexOf(c) >= 0 ? c : ' ');
            }
            return sb.ToString();
        }

        /// <summary>
        /// DTA-Felder: Umlaute stehen im 7-Bit-Code (DIN 66003) als [ \ ] ~ für Ä Ö Ü ß.
        /// </summary>
        public static string decodeDTACode(string Text)
        {
            if (string.IsNullOrEmpty(Text)) return Text ?? "";
            return Text.Replace('[', 'Ä').Replace('\\', 'Ö').Replace(']', 'Ü').Replace('~', 'ß');
        }

        /// <summary>
        /// Texte aus MT940/MT942-Feldern: Zeilenumbrüche innerhalb eines Feldes fallen weg,
        /// Umlaute im 7-Bit-Code (DIN 66003: [ \ ] { | } ~) werden zurückgewandelt.
        /// </summary>
        public static string decodeChars(string Text)
        {
            if (string.IsNullOrEmpty(Text)) return Text ?? "";
            string s = Text.Replace("\r\n", "").Replace("\n", "").Replace("\r", "");
            s = decodeDTACode(s);
            return s.Replace('{', 'ä').Replace('|', 'ö').Replace('}', 'ü');
        }

        /// <summary>
        /// Bereitet empfangenes XML zum Parsen vor: alles vor dem ersten '&lt;' (Bytefolgen-Marke,
        /// HBCI-Längenangabe "@n@") und nach dem letzten '&gt;' fällt weg. Als ISO-8859-1 gelesene
        /// UTF-8-Bytes (camt, pain) werden als UTF-8 zurückgewandelt.
        /// </summary>
        public static string DecodeText(string sXML)
        {
            if (string.IsNullOrEmpty(sXML)) return sXML ?? "";
            int a = sXML.IndexOf('<');
            int e = sXML.LastIndexOf('>');
            if (a < 0 || e < a) return sXML;
            sXML = sXML.Substring(a, e - a + 1);
            try
            {
                return new UTF8Encoding(false, true).GetString(Encoding.GetEncoding("iso-8859-1", EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback).GetBytes(sXML));
            }
            catch (ArgumentException)
            {
                return sXML;
            }
        }

        /// <summary>Entfernt Zeilenumbrüche und Einrückungen zwischen den XML-Elementen.</summary>
        public static string RemoveWhitespace(string sXML)
        {
            if (string.IsNullOrEmpty(sXML)) return sXML ?? "";
            StringBuilder sb = new StringBuilder();
            foreach (string z in sXML.Replace("\r\n", "\n").Split('\n'))
                sb.Append(z.Trim());
            return sb.ToString();
        }
        #endregion

        #region MT940
        /// <summary>
        /// Zeilentrenner einer MT-Nachricht: CRLF, LF oder "@@" (einige Banken); leer, wenn keiner
        /// vorkommt.
        /// </summary>
        public static string GetDelimiter(string sMT)
        {
            if (string.IsNullOrEmpty(sMT)) return "";
            if (sMT.IndexOf("\r\n") >= 0) return "\r\n";
            if (sMT.IndexOf("@@") >= 0) return "@@";
            if (sMT.IndexOf("\n") >= 0) return "\n";
            return "";
        }

        /// <summary>
        /// Verwendungszweck aus der Datenbank (Zeilen durch Tab getrennt) in Zeilen zu höchstens 27
        /// Zeichen für die Unterfelder ?20-?29/?60-?63 umbrechen.
        /// </summary>
        public static string RewriteVWZ(string Vwz)
        {
            if (string.IsNullOrEmpty(Vwz)) return "";
            List<string> lZeilen = new List<string>();
            foreach (string z in Vwz.Split(DB_SPLIT))
            {
                string s = z;
                while (s.Length > 27)
                {
                    lZeilen.Add(s.Substring(0, 27));
                    s = s.Substring(27);
                }
                if (s.Length > 0) lZeilen.Add(s);
            }
            return string.Join(DB_SPLIT.ToString(), lZeilen);
        }

        /// <summary>
        /// Geschäftsvorfallcode aus dem Buchungstext, wenn die Bank keinen liefert
        /// (z.B. "SEPA-LASTSCHRIFT" = 105, "GUTSCHRIFT" = 166); sonst leer.
        /// </summary>
        public static string GetGVCodeFromBuchungstext(string Buchungstext)
        {
            string s = (Buchungstext ?? "").ToUpper();
            if (s.Contains("LASTSCHRIFT")) return s.Contains("FIRMEN") ? "107" : "105";
            if (s.Contains("DAUERAUFTRAG")) return "117";
            if (s.Contains("GUTSCHRIFT") || s.Contains("ZAHLUNGSEINGANG")) return "166";
            if (s.Contains("ÜBERWEISUNG") || s.Contains("UEBERWEISUNG")) return "116";
            if (s.Contains("GELDAUTOMAT") || s.Contains("AUSZAHLUNG")) return "083";
            if (s.Contains("EINZAHLUNG")) return "082";
            if (s.Contains("ZINS")) return "814";
            if (s.Contains("ENTGELT") || s.Contains("GEBÜHR") || s.Contains("ABSCHLUSS")) return "805";
            return "";
        }

        /// <summary>
        /// Zerlegt den Verwendungszweck nach SEPA-Schlüsseln (EREF+, MREF+, CRED+, SVWZ+, IBAN+,
        /// BIC+ ...); die Arbeit macht MibelixMT942.CheckSEPAVWZ.
        /// </summary>
        public static void CheckSEPAVWZ(MibelixUmsatz ums)
        {
            new MibelixMT942().CheckSEPAVWZ(ums);
        }
        #endregion

        #region XML
        /// <summary>
        /// Legt ein Element mit verschachtelten Unterelementen an: alle Namen bis auf den letzten
        /// Eintrag sind Elemente, der letzte ist der Wert, z.B. ("PmtId", "EndToEndId", "X") =
        /// &lt;PmtId&gt;&lt;EndToEndId&gt;X&lt;/EndToEndId&gt;&lt;/PmtId&gt;.
        /// </summary>
        public static XElement CreateElement(XNamespace xNS, params string[] NamenUndWert)
        {
            int n = NamenUndWert.Length;
            if (n < 2) return new XElement(xNS + NamenUndWert[0]);
            XElement x = new XElement(xNS + NamenUndWert[n - 2], NamenUndWert[n - 1] ?? "");
            for (int i = n - 3; i >= 0; i--)
                x = new XElement(xNS + NamenUndWert[i], x);
            return x;
        }

        /// <summary>
        /// Text des Elements auf dem Pfad der lokalen Namen (jeweils der erste Treffer unterhalb
        /// des vorigen); leer, wenn nicht gefunden.
        /// </summary>
        public static string GetInnerText(XElement xElement, params string[] Pfad)
        {
            XElement x = xElement;
            foreach (string name in Pfad)
            {
                x = x.Descendants().FirstOrDefault(d => d.Name.LocalName == name);
                if (x == null) return "";
            }
            return x.Value;
        }

        /// <summary>Gläubiger-ID aus CdtrSchmeId (Id/PrvtId/Othr/Id) unterhalb von element; sonst leer.</summary>
        public static string GetGlaubigerID(XElement element, XNamespace xNS)
        {
            XElement x = element.Name.LocalName == "CdtrSchmeId" ? element
                : element.Descendants().FirstOrDefault(d => d.Name.LocalName == "CdtrSchmeId");
            if (x == null) return "";
            XElement othr = x.Descendants().FirstOrDefault(d => d.Name.LocalName == "Othr");
            if (othr == null) return "";
            XElement id = othr.Elements().FirstOrDefault(d => d.Name.LocalName == "Id");
            return id == null ? "" : id.Value.Trim();
        }

        /// <summary>
        /// Ordnet die pain-Version (z.B. "pain.001.001.03" oder die URN) der Version der
        /// DK-Anlage 3 zu; Kennung wird Gutschrift (pain.001) oder Lastschrift (pain.008).
        /// Unbekannt: anlage_3_3_1. Setzt bPain119 für pain.001.001.09.
        /// </summary>
        public static mibelixXMLVersion GetXMLVersion(string Version, ref mibelixGutLastKennung Kennung)
        {
            string v = Version ?? "";
            Kennung = v.Contains("pain.008") ? mibelixGutLastKennung.mibelixParserLastschrift : mibelixGutLastKennung.mibelixParserGutschrift;
            bPain119 = v.Contains("pain.001.001.09");
            if (v.Contains("pain.001.001.02") || v.Contains("pain.008.001.01")) return mibelixXMLVersion.anlage_3_2_3;
            if (v.Contains("pain.001.002.02") || v.Contains("pain.008.002.01")) return mibelixXMLVersion.anlage_3_2_4;
            if (v.Contains("pain.001.002.03") || v.Contains("pain.008.002.02")) return mibelixXMLVersion.anlage_3_2_5;
            if (v.Contains("pain.001.003.03") || v.Contains("pain.008.003.02")) return mibelixXMLVersion.anlage_3_2_9;
            if (v.Contains("pain.001.001.09") || v.Contains("pain.008.001.08")) return mibelixXMLVersion.anlage_3_3_7;
            return mibelixXMLVersion.anlage_3_3_1;
        }
        #endregion

        #region Fortschritt
        /// <summary>Zeigt die Fortschrittsanzeige (MibelixProgress) und setzt bPrgCancel zurück.</summary>
        public static void NewProgress(string Titel, string Text, bool bCancel)
        {
            Fortschritt.Neu(Titel, Text, bCancel);
        }

        public static void SetProgress(int Prozent, string Text)
        {
            Fortschritt.Setzen(Prozent, Text);
        }

        public static void CloseProgress()
        {
            Fortschritt.Schliessen();
        }

        /// <summary>Hält das Fenster, damit clsGlobal selbst keine WPF-Typen nennt.</summary>
        private static class Fortschritt
        {
            private static MibelixProgress mPrg;

            public static void Neu(string Titel, string Text, bool bCancel)
            {
                Schliessen();
                bPrgCancel = false;
                mPrg = new MibelixProgress();
                mPrg.Cancel += () => bPrgCancel = true;
                mPrg.Show(Titel, Text, bCancel);
            }

            public static void Setzen(int Prozent, string Text)
            {
                if (mPrg == null) return;
                mPrg.Text = Text;
                mPrg.Progress = Prozent;
            }

            public static void Schliessen()
            {
                if (mPrg == null) return;
                mPrg.Close();
                mPrg = null;
            }
        }
        #endregion
    }
}
