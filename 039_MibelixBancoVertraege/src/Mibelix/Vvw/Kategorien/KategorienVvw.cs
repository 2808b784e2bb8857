// Teil der Vertragsverwaltungs-Schnittstelle (Mibelix.Vvw): die Vertragserkennung, die der
// Verträge-Assistent von Banco (039 Vorschau) über die Umsätze laufen lässt. Sie nutzt die
// Suchbegriffe aus DB_Kategorien.mdb (die der Assistent nach AppData kopiert) und ermittelt die
// Vertragsart je Umsatz und den Turnus aus den Abständen wiederkehrender Zahlungen.
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mibelix.Vvw.Classes;
using Mibelix.Vvw.Handler;

namespace Mibelix.Vvw.Kategorien
{
    public class KategorienVvw
    {
        #region Felder
        /// <summary>Vertragsart eines Vertrags ohne erkannte Art.</summary>
        public const int KEINE_VERTRAGSART = 10000;
        public const string DB_DATEI = "DB_Kategorien.mdb";

        private string msLogDatei = "";
        private bool mbLog = false;
        private List<KeyValuePair<string, MyEnums.EnumItemType>> mSuchbegriffe;

        private static readonly Regex mNummer = new Regex(
            @"(?:VERTRAG(?:S)?(?:-?NR\.?|NUMMER)?|VERS(?:\.|ICHERUNGS)?-?(?:NR\.?|NUMMER|SCHEIN(?:-?NR\.?)?)|POLICE(?:-?NR\.?)?|KUNDEN-?(?:NR\.?|NUMMER)|KD\.?-?NR\.?|MITGLIEDS-?(?:NR\.?|NUMMER))\s*[:.]?\s*(?=[A-Z0-9\-/]*[0-9])([A-Z0-9][A-Z0-9\-/]*)",
            RegexOptions.IgnoreCase);
        private static readonly CultureInfo mDeutsch = new CultureInfo("de-DE");
        #endregion

        #region Konstruktor
        /// <summary>
        /// Liest die Suchbegriffe aus sPfad + DB_Kategorien.mdb (Tabelle Suchbegriffe: Suchbegriff,
        /// Vertragsart als Name der EnumItemType). Mit bLog werden die Schritte in sLogDatei
        /// protokolliert.
        /// </summary>
        public KategorienVvw(string sPfad, string sLogDatei, bool bLog)
            : this(LadeSuchbegriffe(Path.Combine(sPfad, DB_DATEI)), sLogDatei, bLog)
        {
        }

        public KategorienVvw(IEnumerable<KeyValuePair<string, MyEnums.EnumItemType>> Suchbegriffe, string sLogDatei, bool bLog)
        {
            msLogDatei = sLogDatei;
            mbLog = bLog;
            mSuchbegriffe = Suchbegriffe.Where(s => !string.IsNullOrWhiteSpace(s.Key))
                .Select(s => new KeyValuePair<string, MyEnums.EnumItemType>(s.Key.Trim().ToUpperInvariant(), s.Value)).ToList();
            WriteLog("Suchbegriffe: " + mSuchbegriffe.Count);
        }

        private static List<KeyValuePair<string, MyEnums.EnumItemType>> LadeSuchbegriffe(string sDatei)
        {
            List<KeyValuePair<string, MyEnums.EnumItemType>> lst = new List<KeyValuePair<string, MyEnums.EnumItemType>>();
            using (OleDbConnection con = new OleDbConnection("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + sDatei))
            {
                con.Open();
                using (OleDbCommand cmd = new OleDbCommand("Select Suchbegriff, Vertragsart from Suchbegriffe", con))
                using (OleDbDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        MyEnums.EnumItemType art;
                        if (rd.IsDBNull(0) || rd.IsDBNull(1)) continue;
                        if (Enum.TryParse(rd.GetValue(1).ToString(), out art))
                            lst.Add(new KeyValuePair<string, MyEnums.EnumItemType>(rd.GetValue(0).ToString(), art));
                    }
                }
            }
            return lst;
        }
        #endregion

        #region Erkennung
        /// <summary>
        /// Schreibt in jeden Umsatz die Vertragsart (erster Suchbegriff, der in Name oder
        /// Verwendungszweck steht; sonst eNone) und die Vertragsnummer aus dem Verwendungszweck.
        /// Gibt die Umsätze nach Buchungsdatum sortiert zurück.
        /// </summary>
        public List<BancoHandler.UmsatzObject> SchreibeUmsaetze(List<BancoHandler.UmsatzObject> lstUmsaetze)
        {
            int iErkannt = 0;
            foreach (BancoHandler.UmsatzObject ums in lstUmsaetze)
            {
                string sText = ((ums.Name ?? "") + " " + (ums.Verwendungszweck ?? "")).ToUpperInvariant();
                ums.Vertragsart = MyEnums.EnumItemType.eNone;
                foreach (KeyValuePair<string, MyEnums.EnumItemType> s in mSuchbegriffe)
                {
                    if (sText.Contains(s.Key))
                    {
                        ums.Vertragsart = s.Value;
                        iErkannt++;
                        break;
                    }
                }
                ums.Vertragsnummer = SucheNummer(ums.Verwendungszweck);
            }
            WriteLog("Umsätze: " + lstUmsaetze.Count + ", mit Vertragsart: " + iErkannt);
            return lstUmsaetze.OrderBy(u => u.Buchungsdatum ?? "").ToList();
        }

        /// <summary>
        /// Fasst die Umsätze je Konto, Empfänger, Vertragsart und Vertragsnummer zusammen. Ein
        /// Vertrag ist eine Gruppe mit erkannter Vertragsart oder mit regelmäßigen Zahlungen;
        /// Buchungsdatum, Betrag und Verwendungszweck kommen von der letzten Buchung. Turnus ist die
        /// Zahl der Zahlungen im Jahr (0: nicht regelmäßig), Vertragsart die Stelle in EnumItemType
        /// (KEINE_VERTRAGSART ohne erkannte Art).
        /// </summary>
        public List<BancoHandler.VertraegeBanCo> TabelleBanco(List<BancoHandler.UmsatzObject> lstUmsaetze)
        {
            List<BancoHandler.VertraegeBanCo> lst = new List<BancoHandler.VertraegeBanCo>();
            List<MyEnums.EnumItemType> arten = Enum.GetValues(typeof(MyEnums.EnumItemType)).Cast<MyEnums.EnumItemType>().ToList();

            var gruppen = lstUmsaetze.GroupBy(u => new
            {
                u.KontoID,
                Name = string.IsNullOrWhiteSpace(u.Name) ? (u.IBAN ?? "").Trim().ToUpperInvariant() : u.Name.Trim().ToUpperInvariant(),
                u.Vertragsart,
                Nummer = u.Vertragsnummer ?? ""
            });
            foreach (var g in gruppen)
            {
                List<BancoHandler.UmsatzObject> ums = g.OrderBy(u => u.Buchungsdatum ?? "").ToList();
                int iTurnus = ErmittleTurnus(ums.Select(u => Mibelix.Banco.Procs.MibelixProcs.ConvHbci2Date(u.Buchungsdatum))
                    .Where(d => d != DateTime.MinValue).ToList());
                if (g.Key.Vertragsart == MyEnums.EnumItemType.eNone && iTurnus == 0) continue;

                BancoHandler.UmsatzObject letzter = ums[ums.Count - 1];
                lst.Add(new BancoHandler.VertraegeBanCo()
                {
                    Buchungsdatum = Mibelix.Banco.Procs.MibelixProcs.ConvHbci2DateString(letzter.Buchungsdatum),
                    Name = letzter.Name,
                    Verwendungszweck = letzter.Verwendungszweck,
                    Betrag = Math.Round(letzter.Betrag, 2).ToString("0.00", mDeutsch),
                    Onlycategory = iTurnus == 0,
                    Vertragsart = g.Key.Vertragsart == MyEnums.EnumItemType.eNone ? KEINE_VERTRAGSART : arten.IndexOf(g.Key.Vertragsart),
                    VertragsartText = g.Key.Vertragsart == MyEnums.EnumItemType.eNone ? "" : g.Key.Vertragsart.ToString(),
                    Turnus = iTurnus,
                    FoundedNumber = g.Key.Nummer,
                    KontoID = g.Key.KontoID
                });
            }
            WriteLog("Verträge: " + lst.Count);
            return lst.OrderBy(v => v.Name).ToList();
        }

        /// <summary>
        /// Zahlungen im Jahr aus dem mittleren Abstand der Buchungstage: etwa ein Monat 12, ein
        /// Quartal 4, vier Monate 3, ein Halbjahr 2, ein Jahr 1; weniger als zwei Buchungen oder
        /// ein anderer Abstand 0.
        /// </summary>
        public static int ErmittleTurnus(List<DateTime> Daten)
        {
            if (Daten.Count < 2) return 0;
            Daten = Daten.OrderBy(d => d).ToList();
            double dTage = (Daten[Daten.Count - 1] - Daten[0]).TotalDays / (Daten.Count - 1);
            if (dTage >= 25 && dTage <= 35) return 12;
            if (dTage >= 85 && dTage <= 97) return 4;
            if (dTage >= 115 && dTage <= 130) return 3;
            if (dTage >= 175 && dTage <= 190) return 2;
            if (dTage >= 355 && dTage <= 375) return 1;
            return 0;
        }

        /// <summary>
        /// Vertrags-, Versicherungs-, Kunden- oder Mitgliedsnummer aus einem Verwendungszweck
        /// (z.B. "Vers.-Nr. 12345/67"); keine gefunden ergibt "".
        /// </summary>
        public static string SucheNummer(string sVwz)
        {
            if (string.IsNullOrEmpty(sVwz)) return "";
            Match m = mNummer.Match(sVwz);
            return m.Success ? m.Groups[1].Value : "";
        }
        #endregion

        #region Log
        private void WriteLog(string sText)
        {
            if (!mbLog || string.IsNullOrEmpty(msLogDatei)) return;
            try
            {
                File.AppendAllText(msLogDatei, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " KategorienVvw: " + sText + Environment.NewLine);
            }
            catch { }
        }
        #endregion
    }
}
