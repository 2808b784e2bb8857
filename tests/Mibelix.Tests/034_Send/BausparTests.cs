/*
 * Creates a temporary SQLite database with one Konten row (ID 7), passes a DIBKU answer segment to
 * the non-public static clsResult.ResultBKU through reflection, and reads back the KontoInfos text
 * it wrote. The constructor and Dispose give each test its own database file.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using Mibelix.Banco.Db;
using Mibelix.Banco.Hbci;
using Xunit;

namespace Mibelix.Tests
{
    // 034 Bauspar-Übersicht: die Antwort auf DKBKU wird über ihre Syntax (DIBKU) gelesen und in
    // Konten.KontoInfos in der Form gespeichert, die frmkontobauspar liest.
    public class BausparTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file, which SQLite opens as a new database.
        /// </summary>
        readonly string mPath = Path.GetTempFileName();
        readonly Connection mDb;

        public BausparTests()
        {
            var sql = new SQLiteConnection("Data Source=" + mPath);
            sql.Open();
            mDb = new Connection(sql);
            mDb.Execute("CREATE TABLE Konten (ID INTEGER PRIMARY KEY, KontoInfos TEXT)");
            mDb.Execute("INSERT INTO Konten (ID) VALUES (7)");
        }

        public void Dispose()
        {
            mDb.Close();
            File.Delete(mPath);
        }

        [Fact]
        public void Dibku_WirdAlsKontoInfosGespeichert()
        {
            Assembly exe = typeof(Mibelix.Banco.Send.MibelixHbciAdmin).Assembly;
            MibelixHbciAuftrag auftr = new MibelixHbciAuftrag();
            auftr.AntwortSegmente.Add(new MibelixSegment("DIBKU:4:1:3+1+Erika Muster+Tarif A+50000,+20000,+1234,56+J+N'", true));
            // The arguments are the order holding the answer, the account ID 7 and the open
            // connection.
            exe.GetType("Mibelix.Banco.Send.clsResult").GetMethod("ResultBKU", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { auftr, 7, mDb });

            // The segment header is dropped, the data elements are joined with '~' and a tab ends
            // the record. Amounts keep their HBCI form, including the trailing comma.
            using (var cmd = new SQLiteCommand("SELECT KontoInfos FROM Konten WHERE ID = 7", mDb.consql))
                Assert.Equal("1~Erika Muster~Tarif A~50000,~20000,~1234,56~J~N\t", cmd.ExecuteScalar());
        }
    }
}
