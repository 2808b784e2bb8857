using System;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using Mibelix.Banco.Db;
using Xunit;

namespace Mibelix.Tests
{
    /// <summary>
    /// A new database from FixData\HbLeer10.new: rows that the code writes through RecordSet without
    /// these columns must still match its "= 0" filters (SQLiteCommandBuilder writes NULL otherwise).
    /// </summary>
    public class VorlageTests
    {
        [Theory]
        [InlineData("Aufträge", "Typ = 0 AND Status = 0")]               // clsSendHbci/clsGVs/clsGrid: orders to send
        [InlineData("Daten", "Flag = 0")]                                // clsHbSubs.CheckNewKIM, clsAnzeige
        [InlineData("Zahlungen", "Flags = 0 AND SammelID = 0")]          // 032 clsLauf, clsSammel.CheckMultipayFaelligkeit
        [InlineData("Kategorien", "Aktiv = 0")]                          // 041 MibelixText: categories from BanCoRegeln.arg
        [InlineData("Sammelaufträge", "Status = 0 AND Turnus = 0")]      // pagesammelauftraege, clsAnzeige
        [InlineData("Rechnungen", "Status = 0")]                         // clsRechnung: open invoices
        [InlineData("Umsätze", "Ruecklastschrift = 0")]                  // frmSammelRuecklastschrift: returns not yet done
        [InlineData("Umsätze", "Kategorie = 0")]                         // 028 MibelixRegeln, umsatz search: uncategorised
        [InlineData("Umsätze", "Flags = 0")]                             // umsatz search: not flagged
        [InlineData("Umsätze", "Steuer = 0")]                            // umsatz search: not tax relevant
        [InlineData("Zahlungen", "Typ = 0")]                             // payee payments (MibelixZahlForm, frmEmpfListe)
        [InlineData("Sammelaufträge", "Typ = 0")]                        // frmSammelSplitten, clsSammel.FillSammelCbo
        public void NeueZeileOhneSpalte_ErfuelltDenFilterAufNull(string table, string filter)
        {
            string path = Path.GetTempFileName();
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FixData", "HbLeer10.new"), path, true);
            var sql = new SQLiteConnection("Data Source=" + path);
            sql.Open();
            var db = new Connection(sql);
            try
            {
                var rs = new RecordSet();
                typeof(RecordSet).GetMethod("OpenSQLite", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(rs, new object[] { "SELECT * FROM " + table + " WHERE ID = 0", db });
                rs.AddNew();
                rs.SetLong("ID", 1);
                rs.Update();
                Assert.Equal(1, new RecordSet().SelectCount("SELECT COUNT(*) FROM " + table + " WHERE " + filter, db));
            }
            finally { db.Close(); File.Delete(path); }
        }
    }
}
