namespace Mibelix.Banco.Procs
{
    using Mibelix.Banco.Db;
    using Mibelix.Banco.Option;
    using Mibelix.Banco.Sepa;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows.Media;

    /// <summary>
    /// Allgemeine Hilfsfunktionen. Beträge stehen in der Datenbank als Text mit Komma und ohne
    /// Tausenderpunkt ("-1234,56"), Daten als HBCI-Datum "yyyyMMdd", Uhrzeiten als "HHmmss".
    /// </summary>
    public static class MibelixProcs
    {
        private static readonly CultureInfo mDeutsch = new CultureInfo("de-DE");

        #region Aufzählungen
        /// <summary>
        /// Spalte Typ der Tabelle UmsZusatz: 0 = Bearbeitung eines Umsatzes, 1 = Teil einer Splitbuchung.
        /// </summary>
        public enum mibelixUmsTyp
        {
            Split = BanCoKonstanten.UMSZUS_TYP_SPLIT
        }

        /// <summary>
        /// Bits der Spalte EditStatus der Tabelle Umsätze: Bit 1 Name geändert, Bit 2 Zusätze in
        /// UmsZusatz (Split), deren Kategorien zur Buchung gehören.
        /// </summary>
        public enum editStatus
        {
            kategorie = BanCoKonstanten.UMS_EDITSTATUS_SPLIT
        }

        /// <summary>
        /// Spalte Typ der Tabelle Daten für allgemeine Einträge (Spalte Daten: Texte mit Tab getrennt).
        /// </summary>
        public enum eDatAllg
        {
            Textbausteine = 14
        }

        /// <summary>
        /// Spalte Typ der Tabelle Daten für Datumswerte je Konto (BankID = KontoID, Daten = Datum).
        /// </summary>
        public enum xDatum
        {
            DDLetzterExport = 15
        }

        /// <summary>
        /// Spalte Typ der Tabelle Bestand für SEPA-Aufträge (wie in pageZahlung und clsUmsVorschau:
        /// 12 Dauerauftrag, 13 Terminüberweisung, 14 bis 17 Terminlastschriften, 14 und 16 wiederholt).
        /// </summary>
        public enum BestandTyp
        {
            HKCDE = BanCoKonstanten.BE_TYP_SEPA_DA_MANUELL,
            HKCSE = BanCoKonstanten.BE_TYP_SEPA_TU_MANUELL,
            HKDSE = BanCoKonstanten.BE_TYP_SEPA_LAS_TU_MAN,
            HKDDE = BanCoKonstanten.BE_TYP_SEPA_LAS_DA_MAN
        }

        /// <summary>
        /// Spalte Typ der Tabelle Zahlungen: 0 = Zahlung eines Empfängers (Betrag, Vwz).
        /// </summary>
        public enum eZahlTyp
        {
            Buchung = BanCoKonstanten.ZAHL_TYP_EMPF
        }
        #endregion

        #region Beträge
        /// <summary>
        /// Liest einen Betrag als Zahl. Mit Komma gilt es als Dezimalzeichen und Punkte als
        /// Tausendertrennung ("1.234,56"); ohne Komma gilt der Punkt als Dezimalzeichen. Leer oder
        /// nicht lesbar ergibt 0.
        /// </summary>
        public static double BetragWert(string Betrag)
        {
            if (string.IsNullOrEmpty(Betrag)) return 0;
            string s = Betrag.Replace(" ", "").Trim();
            if (s.Contains(","))
                s = s.Replace(".", "").Replace(',', '.');
            double wert;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out wert))
                return wert;
            return 0;
        }

        /// <summary>
        /// Betrag im Datenbank-Format: zwei Nachkommastellen, Komma, kein Tausenderpunkt.
        /// </summary>
        public static string Betrag2String(double Betrag)
        {
            return Math.Round(Betrag, 2).ToString("0.00", mDeutsch);
        }

        /// <summary>
        /// Bringt einen eingegebenen Betrag ins Datenbank-Format; leer bleibt leer.
        /// </summary>
        public static string FormatBetrag(string Betrag)
        {
            if (string.IsNullOrEmpty(Betrag) || Betrag.Trim() == "") return "";
            return Betrag2String(BetragWert(Betrag));
        }

        /// <summary>
        /// Betrag zur Anzeige mit Tausenderpunkt, z.B. "1.234,56"; leer bleibt leer.
        /// </summary>
        public static string FormatBetragOut(string Betrag)
        {
            return FormatBetragOut(Betrag, 2);
        }
        public static string FormatBetragOut(string Betrag, int Stellen)
        {
            if (string.IsNullOrEmpty(Betrag) || Betrag.Trim() == "") return "";
            return FormatBetragOut(BetragWert(Betrag), Stellen);
        }
        public static string FormatBetragOut(double Betrag)
        {
            return FormatBetragOut(Betrag, 2);
        }
        public static string FormatBetragOut(double Betrag, int Stellen)
        {
            string format = "#,##0";
            if (Stellen > 0) format += "." + new string('0', Stellen);
            return Math.Round(Betrag, Stellen).ToString(format, mDeutsch);
        }
        #endregion

        #region Datum und Uhrzeit
        public static string TodayHbci()
        {
            return ConvDate2Hbci(DateTime.Today);
        }
        /// <summary>
        /// Aktuelle Uhrzeit als "HHmmss".
        /// </summary>
        public static string NowHbci()
        {
            return ConvTime2Hbci(DateTime.Now);
        }
        public static string ConvDate2Hbci(DateTime Datum)
        {
            return Datum.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }
        public static string ConvTime2Hbci(DateTime Zeit)
        {
            return Zeit.ToString("HHmmss", CultureInfo.InvariantCulture);
        }
        public static string ConvDate2String(DateTime Datum)
        {
            return Datum.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// "yyyyMMdd" (längerer Text: die ersten 8 Zeichen) als Datum; nicht lesbar ergibt
        /// DateTime.MinValue.
        /// </summary>
        public static DateTime ConvHbci2Date(string HbciDatum)
        {
            DateTime datum;
            if (HbciDatum != null && HbciDatum.Length >= 8 &&
                DateTime.TryParseExact(HbciDatum.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out datum))
                return datum;
            return DateTime.MinValue;
        }
        /// <summary>
        /// "yyyyMMdd" als "dd.MM.yyyy"; kürzer als 8 Zeichen ergibt "".
        /// </summary>
        public static string ConvHbci2DateString(string HbciDatum)
        {
            if (HbciDatum == null || HbciDatum.Length < 8) return "";
            return HbciDatum.Substring(6, 2) + "." + HbciDatum.Substring(4, 2) + "." + HbciDatum.Substring(0, 4);
        }
        /// <summary>
        /// Ein deutsches Datum ("31.12.2024", auch "1.2.24") als "yyyyMMdd"; nicht lesbar ergibt "".
        /// </summary>
        public static string ConvDateString2Hbci(string Datum)
        {
            DateTime d;
            if (string.IsNullOrEmpty(Datum)) return "";
            if (DateTime.TryParse(Datum.Trim(), mDeutsch, DateTimeStyles.None, out d) ||
                DateTime.TryParse(Datum.Trim(), CultureInfo.CurrentCulture, DateTimeStyles.None, out d))
                return ConvDate2Hbci(d);
            return "";
        }
        /// <summary>
        /// "HHmmss" oder "HHmm" als Uhrzeit des heutigen Tages; nicht lesbar ergibt
        /// DateTime.MinValue.
        /// </summary>
        public static DateTime ConvHbci2Time(string HbciZeit)
        {
            DateTime zeit;
            if (HbciZeit != null && DateTime.TryParseExact(HbciZeit.Trim(), new string[] { "HHmmss", "HHmm", "HH:mm:ss", "HH:mm" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out zeit))
                return DateTime.Today.Add(zeit.TimeOfDay);
            return DateTime.MinValue;
        }
        /// <summary>
        /// "HHmmss" als "HH:mm"; nicht lesbar ergibt "".
        /// </summary>
        public static string ConvTime2String(string HbciZeit)
        {
            DateTime zeit = ConvHbci2Time(HbciZeit);
            if (zeit == DateTime.MinValue) return "";
            return zeit.ToString("HH:mm", CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// HBCI-Wochentag: Montag = 1 bis Sonntag = 7.
        /// </summary>
        public static int HbciDayOfWeek(DateTime Datum)
        {
            return Datum.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)Datum.DayOfWeek;
        }
        public static int HbciDayOfWeek(string HbciDatum)
        {
            return HbciDayOfWeek(ConvHbci2Date(HbciDatum));
        }
        #endregion

        #region Texte
        /// <summary>
        /// Führendes Vorzeichen und Ziffern als Zahl (wie Val), z.B. "12 Monate" ergibt 12; ohne
        /// Ziffern oder zu groß 0.
        /// </summary>
        public static int StringToInt(string Text)
        {
            if (string.IsNullOrEmpty(Text)) return 0;
            string s = Text.Trim();
            int i = (s.StartsWith("-") || s.StartsWith("+")) ? 1 : 0;
            while (i < s.Length && char.IsDigit(s[i])) i++;
            int wert;
            if (int.TryParse(s.Substring(0, i), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out wert))
                return wert;
            return 0;
        }
        /// <summary>
        /// Nur Ziffern, mindestens eine.
        /// </summary>
        public static bool IsNumeric(string Text)
        {
            if (string.IsNullOrEmpty(Text)) return false;
            foreach (char c in Text)
            {
                if (!char.IsDigit(c)) return false;
            }
            return true;
        }
        public static string Left(string Text, int Anzahl)
        {
            if (Text == null) return "";
            if (Anzahl >= Text.Length) return Text;
            return Text.Substring(0, Math.Max(Anzahl, 0));
        }
        public static string Right(string Text, int Anzahl)
        {
            if (Text == null) return "";
            if (Anzahl >= Text.Length) return Text;
            return Text.Substring(Text.Length - Math.Max(Anzahl, 0));
        }
        public static int CountChar(string Text, char Zeichen)
        {
            int anzahl = 0;
            if (Text == null) return 0;
            foreach (char c in Text)
            {
                if (c == Zeichen) anzahl++;
            }
            return anzahl;
        }
        #endregion

        #region Oberfläche
        public static void SetClipboardText(string Text)
        {
            try
            {
                System.Windows.Clipboard.SetText(Text ?? "");
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Zwischenablage");
            }
        }
        /// <summary>
        /// Farbwert wie in Farben.Farbe gespeichert: Rot im untersten Byte, dann Grün, dann Blau
        /// (0x3030FF ist rot).
        /// </summary>
        public static SolidColorBrush ColorToBrush(int color)
        {
            return new SolidColorBrush(Color.FromRgb((byte)(color & 0xFF), (byte)((color >> 8) & 0xFF), (byte)((color >> 16) & 0xFF)));
        }
        #endregion

        #region Datenbank
        /// <summary>
        /// Jüngstes Buchungsdatum des Kontos, "" ohne Umsätze.
        /// </summary>
        public static string GetLastUmsDatum(int KontoID, Connection db, bool IsSqlServer)
        {
            RecordSet rs = new RecordSet("SELECT MAX(Buchungsdatum) AS LetztesDatum FROM [Umsätze] WHERE KontoID = " + KontoID.ToString(), db);
            string datum = rs.EOF ? "" : rs.GetValue("LetztesDatum");
            rs.Close();
            return datum;
        }
        /// <summary>
        /// Startdatum für den Abruf nur neuer Umsätze: der letzte Abruf (Konten.UmsStand), ohne
        /// diesen das jüngste Buchungsdatum, ohne beides "" (alle).
        /// </summary>
        public static string GetUmsAbfrageAbDatum(int KontoID, string TimeStamp, Connection db, bool IsSqlServer)
        {
            string datum = "";
            RecordSet rs = new RecordSet("SELECT UmsStand FROM Konten WHERE ID = " + KontoID.ToString(), db);
            if (!rs.EOF) datum = rs.GetValue("UmsStand");
            rs.Close();
            if (datum == "") datum = GetLastUmsDatum(KontoID, db, IsSqlServer);
            return datum;
        }
        public static void UmsBerechneSaldoAb(int KontoID, Connection db)
        {
            UmsBerechneSaldoAb(KontoID, db, "");
        }
        /// <summary>
        /// Rechnet SaldoVor/SaldoNach der Umsätze in BuchungsID-Folge (die BuchungsID beginnt mit
        /// dem Buchungsdatum) ab AbDatum neu; "" rechnet alle. Der erste Umsatz behält seinen
        /// SaldoVor als Anfangssaldo. Der letzte SaldoNach kommt nach Konten.SaldoUms, bei
        /// Offline-Konten auch nach Konten.Saldo.
        /// </summary>
        public static void UmsBerechneSaldoAb(int KontoID, Connection db, string AbDatum)
        {
            RecordSet rs = new RecordSet("SELECT * FROM [Umsätze] WHERE KontoID = " + KontoID.ToString() + " ORDER BY BuchungsID", db);
            if (rs.EOF)
            {
                rs.Close();
                return;
            }
            double saldo = BetragWert(rs.GetValue("SaldoVor"));
            bool rechnen = false;
            while (!rs.EOF)
            {
                if (!rechnen && (string.IsNullOrEmpty(AbDatum) || string.Compare(rs.GetValue("BuchungsID"), AbDatum, StringComparison.Ordinal) >= 0))
                {
                    rechnen = true;
                }
                if (rechnen)
                {
                    rs.SetValue("SaldoVor", Betrag2String(saldo));
                    saldo += BetragWert(rs.GetValue("Betrag"));
                    rs.SetValue("SaldoNach", Betrag2String(saldo));
                }
                else
                {
                    saldo = BetragWert(rs.GetValue("SaldoNach"));
                }
                rs.MoveNext();
            }
            rs.Update();
            rs.Close();

            RecordSet rsKonto = new RecordSet("SELECT * FROM Konten WHERE ID = " + KontoID.ToString(), db);
            if (!rsKonto.EOF)
            {
                rsKonto.SetValue("SaldoUms", Betrag2String(saldo));
                if (((mibelixKontoTyp)rsKonto.GetLong("KontoTyp") & mibelixKontoTyp.Offline) != 0)
                {
                    rsKonto.SetValue("Saldo", Betrag2String(saldo));
                }
                rsKonto.Update();
            }
            rsKonto.Close();
        }
        #endregion
        #region Institute
        private const string BANKINFO_KEY = "YOUR-BANKINFO-SERVICE-KEY";

        /// <summary>
        /// Sucht URL und HBCI-Version zur BLZ beim Bankinfo-Dienst: bei PIN/TAN die PIN/TAN-Adresse,
        /// sonst die HBCI-Adresse. true, wenn eine URL gefunden wurde. Meldung zeigt einen Fehler
        /// der Verbindung an.
        /// </summary>
        public static bool SucheHbciDataOnline(HbSecModus Modus, string BLZ, out string Url, out string Version, bool Meldung = true)
        {
            Url = "";
            Version = "";
            if (string.IsNullOrEmpty(BLZ) || BLZ.Trim().Length != 8) return false;
            try
            {
                var svc = new Mibelix.Banco.Hbci.Einr.de.syrinor.services.BancoBankinfoService();
                var res = svc.getBankinfo(BANKINFO_KEY, Mibelix.Banco.Hbci.Einr.de.syrinor.services.Searchmode.eBlz, BLZ.Trim());
                if (res == null || res.zugang == null || res.blz != BLZ.Trim()) return false;
                if (Modus == HbSecModus.HBCI_PIN_TAN)
                {
                    Url = res.zugang.url_pintan ?? "";
                    Version = res.zugang.hbciversion_pintan ?? "";
                }
                else
                {
                    Url = res.zugang.url_hbci ?? "";
                    Version = res.zugang.hbciversion_hbci ?? "";
                }
                return Url != "";
            }
            catch (Exception ex)
            {
                if (Meldung) System.Windows.MessageBox.Show("Die Zugangsdaten konnten nicht online gesucht werden:" + Environment.NewLine + ex.Message, "Institut suchen");
                return false;
            }
        }
        #endregion

        #region Empfänger
        /// <summary>
        /// Durchsucht alle Umsätze nach neuen Empfängern; die Arbeit macht clsDb.ScanForEmpf
        /// (auf User.Db, im Programm dieselbe Verbindung wie Db).
        /// </summary>
        public static int ScanForEmpf(Connection Db, bool bAsk)
        {
            RecordSet rsUms = new RecordSet("SELECT * FROM Umsätze", Db);
            RecordSet rsEmpf = new RecordSet("SELECT * FROM Empfänger", Db);
            try { return Mibelix.Banco.Exe.clsDb.ScanForEmpf(rsUms, rsEmpf, bAsk, true); }
            finally { rsEmpf.Close(); rsUms.Close(); }
        }

        /// <summary>
        /// Favoriten aus den Umsätzen ermitteln; die Arbeit macht clsDb.ReadEmpfFavFromUms
        /// (auf User.Db und User.Konten, im Programm dieselben wie Db und Konten).
        /// </summary>
        public static void ReadEmpfFavFromUms(Connection Db, MibelixKonten Konten, bool bAuto)
        {
            Mibelix.Banco.Exe.clsDb.ReadEmpfFavFromUms(bAuto);
        }
        #endregion
    }
}
