using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Secure;

namespace Mibelix.Banco.Archiv
{
    /// <summary>
    /// Archiviert die Umsätze vor Global.gDatumBis der Konten Global.gKontoIDs in die Datei
    /// Global.gDateiname: die Tabellen Umsätze, UmsZusatz und OffeneUmsätze mit allen Spalten und
    /// je Konto eine Inhaltszeile in Daten (Typ 99), die die Archivliste zeigt. Mit gSichern wird
    /// die Datenbank vorher nach gDBName + ".bka9" kopiert, mit gEntfern werden die archivierten
    /// Umsätze danach aus der Datenbank gelöscht. Ein neues Archiv entsteht wie eine neue Datenbank
    /// aus der leeren Vorlage und bekommt Konten, Institute und Kategorien, damit es sich als
    /// Datenbank laden lässt.
    /// </summary>
    public static class Archiv
    {
        #region Felder
        public const int TYP_INHALT = 99;
        public static readonly string[] TABELLEN = { "Umsätze", "UmsZusatz", "OffeneUmsätze" };
        #endregion

        #region Archivieren
        public static bool NewArchive()
        {
            if (File.Exists(Global.gDateiname))
                File.Delete(Global.gDateiname);
            return Archivieren(true);
        }

        public static bool AddToArchive()
        {
            return Archivieren(false);
        }

        private static bool Archivieren(bool bNeu)
        {
            Connection arch = null;
            try
            {
                if (Global.gSichern)
                {
                    ShowProgress("Datenbank sichern");
                    File.Copy(Global.gDBName, Global.gDBName + ".bka9", true);
                }
                if (bNeu)
                    File.Copy(BralaLia.GetSetting(BralaLia.mibelixSettings.PathFixData) + BanCoKonstanten.DB_LEER, Global.gDateiname);
                arch = clsSecure.OpenConnection(Global.gDateiname);
                if (bNeu)
                    PasswortSetzen(arch);

                string sDate = MibelixProcs.ConvDate2Hbci(Global.gDatumBis);
                Dictionary<string, List<int>> archiviert = new Dictionary<string, List<int>>();
                foreach (string sTabelle in TABELLEN)
                {
                    ShowProgress("Tabelle " + sTabelle + " archivieren");
                    TabelleAnlegen(arch, sTabelle);
                    archiviert[sTabelle] = new List<int>();
                    foreach (int iKonto in Global.gKontoIDs)
                        archiviert[sTabelle].AddRange(KopiereUmsaetze(arch, sTabelle, iKonto, sDate));
                }

                // Konten, Institute und Kategorien: zum Laden des Archivs als Datenbank
                KopiereTabelle(arch, "Konten", Global.gKontoIDs);
                KopiereTabelle(arch, "BankDaten", Global.gBankIDs);
                KopiereTabelle(arch, "Kategorien", null);

                // Inhalt des Archivs: eine Zeile je Konto
                TabelleAnlegen(arch, "Daten");
                for (int i = 0; i < Global.gKontoIDs.Count; i++)
                {
                    KontoDaten kd = Global.gKonten.ItemByID(Global.gKontoIDs[i]);
                    string sInhalt = (kd != null ? kd.KontoName : Global.gKontoIDs[i].ToString()) + ": " +
                        Global.gUmsCount[i].ToString() + " Umsätze bis " + Global.gDatumBis.AddDays(-1).ToShortDateString();
                    using (RecordSet rs = new RecordSet("Select * from Daten where ID = 0", arch))
                    {
                        rs.AddNew();
                        rs.SetLong("ID", arch.GetMax("ID", "Daten") + 1);
                        rs.SetLong("Typ", TYP_INHALT);
                        rs.SetValue("Daten", sInhalt);
                        rs.Update();
                    }
                }

                if (Global.gEntfern)
                {
                    ShowProgress("Archivierte Umsätze entfernen");
                    foreach (string sTabelle in TABELLEN)
                        foreach (int ID in archiviert[sTabelle])
                            Global.gDB.Execute("DELETE FROM " + sTabelle + " WHERE ID = @p0", ID);
                }
                ShowProgress("Archivierung beendet");
                return true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Beim Archivieren ist ein Fehler aufgetreten:" + Environment.NewLine + ex.Message,
                    "Daten archivieren", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }
            finally
            {
                if (arch != null) arch.Close();
            }
        }

        /// <summary>Legt die Tabelle mit den Spalten der Datenbank-Tabelle im Archiv an (fehlende Spalten werden ergänzt).</summary>
        private static void TabelleAnlegen(Connection arch, string sTabelle)
        {
            arch.CreateTable(sTabelle);
            List<string> vorhanden = arch.Columns(sTabelle);
            using (RecordSet rs = new RecordSet("Select * from " + sTabelle + " where ID = 0", Global.gDB))
            {
                foreach (DataColumn col in rs.DataSource().Columns)
                {
                    if (vorhanden.IndexOf(col.ColumnName) < 0)
                        arch.InsertColumn(sTabelle, col.ColumnName, col.DataType == typeof(string));
                }
            }
        }

        /// <summary>
        /// Kopiert die Umsätze eines Kontos vor sDate (HBCI-Datum) mit allen Spalten; Zeilen, deren
        /// ID schon im Archiv steht, werden übersprungen. Gibt die IDs aller Umsätze vor sDate zurück.
        /// </summary>
        private static List<int> KopiereUmsaetze(Connection arch, string sTabelle, int iKonto, string sDate)
        {
            HashSet<string> ids = new HashSet<string>();
            using (RecordSet rsA = new RecordSet("Select ID from " + sTabelle + " where KontoID = " + iKonto.ToString(), arch))
            {
                rsA.MoveFirst();
                while (!rsA.EOF)
                {
                    ids.Add(rsA.GetValue("ID"));
                    rsA.MoveNext();
                }
            }
            List<int> lst = new List<int>();
            using (RecordSet rsQ = new RecordSet("Select * from " + sTabelle + " where KontoID = " + iKonto.ToString(), Global.gDB))
            using (RecordSet rsZ = new RecordSet("Select * from " + sTabelle + " where ID = 0", arch))
            {
                DataColumnCollection cols = rsQ.DataSource().Columns;
                rsQ.MoveFirst();
                while (!rsQ.EOF)
                {
                    if (!IstVor(rsQ.GetValue("Buchungsdatum"), sDate))
                    {
                        rsQ.MoveNext();
                        continue;
                    }
                    lst.Add(rsQ.GetLong("ID"));
                    if (ids.Add(rsQ.GetValue("ID")))
                        KopiereZeile(rsQ, rsZ, cols);
                    rsQ.MoveNext();
                }
                rsZ.Update();
            }
            return lst;
        }

        private static void KopiereZeile(RecordSet rsQ, RecordSet rsZ, DataColumnCollection cols)
        {
            rsZ.AddNew();
            foreach (DataColumn col in cols)
            {
                if (col.DataType == typeof(string))
                    rsZ.SetValue(col.ColumnName, rsQ.GetValue(col.ColumnName));
                else
                    rsZ.SetLong(col.ColumnName, rsQ.GetLong(col.ColumnName));
            }
        }

        /// <summary>
        /// Kopiert die Zeilen mit den IDs lstIDs (null: alle) mit allen Spalten; Zeilen, deren ID
        /// schon im Archiv steht, werden übersprungen.
        /// </summary>
        private static void KopiereTabelle(Connection arch, string sTabelle, List<int> lstIDs)
        {
            TabelleAnlegen(arch, sTabelle);
            HashSet<string> ids = new HashSet<string>();
            using (RecordSet rsA = new RecordSet("Select ID from " + sTabelle, arch))
            {
                rsA.MoveFirst();
                while (!rsA.EOF)
                {
                    ids.Add(rsA.GetValue("ID"));
                    rsA.MoveNext();
                }
            }
            using (RecordSet rsQ = new RecordSet("Select * from " + sTabelle, Global.gDB))
            using (RecordSet rsZ = new RecordSet("Select * from " + sTabelle + " where ID = 0", arch))
            {
                DataColumnCollection cols = rsQ.DataSource().Columns;
                rsQ.MoveFirst();
                while (!rsQ.EOF)
                {
                    if ((lstIDs == null || lstIDs.Contains(rsQ.GetLong("ID"))) && ids.Add(rsQ.GetValue("ID")))
                        KopiereZeile(rsQ, rsZ, cols);
                    rsQ.MoveNext();
                }
                rsZ.Update();
            }
        }

        /// <summary>
        /// Passwort des neuen Archivs wie bei einer neuen Datenbank (Optionen.Passwort) mit dem
        /// Schlüssel der Datenbank, damit deren verschlüsselte Felder lesbar bleiben: 1 keins,
        /// 2 das bisherige der Datenbank, 3 das eingegebene.
        /// </summary>
        private static void PasswortSetzen(Connection arch)
        {
            string sAlt = "";
            using (RecordSet rsDb = new RecordSet("SELECT * FROM Optionen", Global.gDB))
            {
                if (rsDb.RecordCount > 0) sAlt = rsDb.GetValue("Passwort");
            }
            using (RecordSet rs = new RecordSet("SELECT * FROM Optionen", arch))
            {
                if (rs.RecordCount < 1) return;
                string sKey = (!string.IsNullOrEmpty(sAlt) && sAlt != "HASH") ? clsSecure.acExtractKey(sAlt) : "";
                if (string.IsNullOrEmpty(sKey)) sKey = clsSecure.acGetUniqueKey();
                if (Global.gUsePassword == 2 && !string.IsNullOrEmpty(sAlt))
                    rs.SetValue("Passwort", sAlt);
                else
                    rs.SetValue("Passwort", clsSecure.acCombinePwdAndKey(Global.gUsePassword == 3 ? Global.gPassword : "", sKey));
                rs.Update();
            }
        }

        /// <summary>
        /// Stichtag: ein Buchungsdatum (HBCI "yyyyMMdd") zählt, wenn es vor sStichtag liegt; der
        /// Stichtag selbst bleibt in der Datenbank. Ohne Datum zählt ein Umsatz nicht.
        /// </summary>
        public static bool IstVor(string sBuchungsdatum, string sStichtag)
        {
            if (string.IsNullOrEmpty(sBuchungsdatum) || sBuchungsdatum.Length < 8) return false;
            return string.CompareOrdinal(sBuchungsdatum.Substring(0, 8), sStichtag) < 0;
        }

        private static void ShowProgress(string sText)
        {
            if (Global.gfrm != null)
                Global.gfrm.v.ShowProgress(sText);
        }
        #endregion
    }
}
