/*
 * Tests Connection and RecordSet against a temporary SQLite file. The constructor opens the file,
 * wraps it in a Connection and creates the Kostenstellen table with a Name column. xUnit builds a
 * new instance for each test, so every test starts from that one empty table, and Dispose closes
 * the connection and deletes the file afterwards. Load calls the private OpenSQLite loader by
 * reflection, so rows can be read without RecordSet.Open. The tests cover repeated schema calls,
 * the GetMax ID counter, editing, finding, filtering and deleting rows, counts, cell search, a
 * refused commit and ElveRen's day-keyed encryption.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using Mibelix.Banco.Db;
using Mibelix.Banco.Secure;
using Xunit;

namespace Mibelix.Tests
{
    /// <summary>
    /// Connection and RecordSet on a temporary unencrypted SQLite file. Connection.Open/OpenSQLite
    /// always set a (possibly empty) Password, which the Linux SQLite.Interop can't (no sqlite3_key),
    /// so the file is opened here and handed to Connection(SQLiteConnection).
    /// </summary>
    public class DbTests : IDisposable
    {
        /// <summary>
        /// Path.GetTempFileName creates an empty file, which SQLite opens as a new empty database,
        /// so each test instance gets its own database.
        /// </summary>
        readonly string mPath = Path.GetTempFileName();
        readonly Connection mDb;

        public DbTests()
        {
            var sql = new SQLiteConnection("Data Source=" + mPath);
            sql.Open();
            mDb = new Connection(sql);
            // CreateTable also adds an ID column, as the column list ID, Name in
            // CreateTableAndColumn_AreIdempotent shows.
            mDb.CreateTable("Kostenstellen");
            mDb.InsertColumn("Kostenstellen", "Name");
        }

        public void Dispose()
        {
            // Closing first releases the file handle, so File.Delete can remove the database file.
            mDb.Close();
            File.Delete(mPath);
        }

        /// <summary>
        /// RecordSet.Open names MessageBox (null-connection guard), which Mono can't JIT; this calls
        /// the SQLite loader that Open runs for a SQLite connection.
        /// </summary>
        RecordSet Load(string sql)
        {
            var rs = new RecordSet();
            // Looked up by name: if OpenSQLite is renamed or its parameters (query text,
            // Connection) change, GetMethod returns null and Invoke throws.
            typeof(RecordSet).GetMethod("OpenSQLite", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(rs, new object[] { sql, mDb });
            return rs;
        }

        [Fact]
        public void CreateTableAndColumn_AreIdempotent()
        {
            // The table already exists from the constructor, and both calls still return true;
            // "NAME" matches the existing "Name" regardless of case, so no second column is added.
            Assert.True(mDb.CreateTable("Kostenstellen"));
            Assert.True(mDb.InsertColumn("Kostenstellen", "NAME"));
            Assert.Equal(new[] { "ID", "Name" }, mDb.Columns("Kostenstellen"));
            mDb.Execute("insert into Kostenstellen (Name) values ('A')");
            Assert.Equal("Kostenstellen", mDb.GetTables());   // sqlite_sequence left out
            // With the connection open, State reports 1.
            Assert.Equal(1, mDb.State());
        }

        [Fact]
        public void GetMax_ContinuesFromLastId_UntilInsert()
        {
            Assert.True(mDb.CreateTable("Umsätze"));
            // GetMax on an empty table yields 0.
            Assert.Equal(0, mDb.GetMax("ID", "Umsätze"));
            mDb.Execute("insert into Umsätze (ID) values (41)");
            // Trace: after the insert of 41 the first call yields 41, a repeated call without an
            // insert yields 42, and the table argument "UmsWithoutAdd" yields 41.
            Assert.Equal(41, mDb.GetMax("ID", "Umsätze"));
            Assert.Equal(42, mDb.GetMax("ID", "Umsätze"));
            Assert.Equal(41, mDb.GetMax("ID", "UmsWithoutAdd"));
        }

        [Fact]
        public void RecordSet_AddNewUpdateFind()
        {
            mDb.Execute("insert into Kostenstellen (Name) values ('Miete')");
            RecordSet rs = Load("Select * from Kostenstellen");
            // Miete already holds ID 1, so AddNew hands out 2 and positions on the new row for
            // SetValue.
            Assert.Equal(2, rs.AddNew("ID", "Kostenstellen"));
            rs.SetValue("Name", "Strom");
            Assert.Equal(3, rs.AddNew("ID", "Kostenstellen"));   // no insert yet: next ID after the handed-out 2
            // A null value is stored and reads back as "" through GetValue at the end of this
            // test.
            rs.SetValue("Name", null);
            rs.Update();
            rs.Close();

            rs = Load("Select * from Kostenstellen order by ID");
            // Both rows added before Update were written, giving 3 rows with Miete.
            Assert.Equal(3, rs.RecordCount);
            Assert.True(rs.Find("Name", "Strom"));
            Assert.Equal(2, rs.GetLong("ID"));
            rs.MoveLast();
            Assert.Equal("", rs.GetValue("Name"));
            // A Find that fails leaves the record set at EOF, as the next assert shows.
            Assert.False(rs.Find("Name", "Gas"));
            Assert.True(rs.EOF);
            Assert.Equal(3, new RecordSet().SelectCount("Select count(*) from Kostenstellen", mDb));
        }

        // The backup preview (005) reads "Column1" for eDBType.SQLite, else "count(*)", as a SQLite file names it.
        [Fact]
        public void BackupVorschau_ZaehltSqlite()
        {
            mDb.Execute("insert into Kostenstellen (Name) values ('Miete')");
            Assert.Equal(1, Load("select count(*) from Kostenstellen").GetLong(mDb.DBType == eDBType.SQLite ? "Column1" : "count(*)"));
        }

        [Fact]
        public void RecordSet_AfterFilter_SetAndDeleteHitTheFilteredRow()
        {
            mDb.Execute("insert into Kostenstellen (Name) values ('Miete')");
            mDb.Execute("insert into Kostenstellen (Name) values ('Strom')");
            mDb.Execute("insert into Kostenstellen (Name) values ('Gas')");
            RecordSet rs = Load("Select * from Kostenstellen order by ID");
            // After Filter, SetValue and Update act on the first filtered row (Strom), not on row
            // ID 1 (Miete); the reload afterwards checks this.
            rs.Filter("Name = 'Strom'");
            rs.SetValue("Name", "Wasser");
            rs.Update();
            rs = Load("Select * from Kostenstellen order by ID");
            rs.Filter("Name = 'Gas'");
            rs.Delete();
            rs = Load("Select * from Kostenstellen order by ID");
            // Gas is deleted and Strom renamed, so 2 rows remain in ID order: Miete and Wasser.
            Assert.Equal(2, rs.RecordCount);
            Assert.Equal("Miete", rs.GetValue("Name"));
            rs.MoveNext();
            Assert.Equal("Wasser", rs.GetValue("Name"));
        }

        // Delete with commit first writes the edits and rows not yet updated.
        [Fact]
        public void RecordSet_DeleteWritesPendingChanges()
        {
            mDb.Execute("insert into Kostenstellen (Name) values ('Miete')");
            mDb.Execute("insert into Kostenstellen (Name) values ('Strom')");
            RecordSet rs = Load("Select * from Kostenstellen order by ID");
            rs.SetValue("Name", "Wasser");
            rs.AddNew("ID", "Kostenstellen");
            rs.SetValue("Name", "Gas");
            // Outcome: of Miete, Strom and the added row, the reload holds Wasser and Gas, so the
            // edit and the new row were written and Strom is gone.
            rs.Delete(1);
            rs = Load("Select * from Kostenstellen order by ID");
            Assert.Equal(2, rs.RecordCount);
            Assert.Equal("Wasser", rs.GetValue("Name"));
            rs.MoveNext();
            Assert.Equal("Gas", rs.GetValue("Name"));
        }

        [Fact]
        public void RecordSet_SelectCount_KeepsOpenData()
        {
            mDb.Execute("insert into Kostenstellen (Name) values ('Miete')");
            RecordSet rs = Load("Select * from Kostenstellen");
            // The count query runs beside the loaded data: the row read before it is still current
            // afterwards.
            Assert.Equal(1, rs.SelectCount("Select count(*) from Kostenstellen", mDb));
            Assert.Equal("Miete", rs.GetValue("Name"));
        }

        [Fact]
        public void RecordSet_SearchRow_WholeWordIgnoresCase()
        {
            mDb.Execute("insert into Kostenstellen (Name) values ('Miete Büro')");
            RecordSet rs = Load("Select * from Kostenstellen");
            string sSpalte = "", sInhalt = "";
            // As the asserts show, the last argument set to true requires the whole cell text to
            // match, and the fourth set to true makes the comparison case-sensitive; case is
            // ignored even for umlauts ("BÜRO").
            Assert.False(rs.SearchRow("miete", ref sSpalte, ref sInhalt, false, true));
            Assert.True(rs.SearchRow("miete", ref sSpalte, ref sInhalt, false, false));
            // The column of the hit is returned through sSpalte.
            Assert.Equal("Name", sSpalte);
            Assert.True(rs.SearchRow("MIETE BÜRO", ref sSpalte, ref sInhalt, false, true));
            Assert.False(rs.SearchRow("MIETE", ref sSpalte, ref sInhalt, true, false));
        }

        // A commit the database refuses (another connection is still reading) is passed on; after
        // the rollback a CommitTrans without a new BeginTrans does nothing.
        [Fact]
        public void CommitTrans_PassesOnARefusedCommit()
        {
            mDb.Execute("insert into Kostenstellen (Name) values ('Miete')");
            // Default Timeout=1 makes the blocked commit fail after about a second instead of
            // waiting for the default timeout.
            var sql = new SQLiteConnection("Data Source=" + mPath + ";Default Timeout=1");
            sql.Open();
            var db = new Connection(sql);
            // The open reader on a separate connection holds a read lock while its row is being
            // read, so the write transaction on db cannot commit.
            using (var leser = new SQLiteConnection("Data Source=" + mPath))
            {
                leser.Open();
                using (var r = new SQLiteCommand("select * from Kostenstellen", leser).ExecuteReader())
                {
                    Assert.True(r.Read());
                    db.BeginTrans();
                    db.Execute("insert into Kostenstellen (Name) values ('Strom')");
                    Assert.ThrowsAny<Exception>(() => db.CommitTrans());
                    // The rollback discards the insert of Strom; the count at the end stays 1.
                    db.RollbackTrans();
                }
            }
            db.CommitTrans();
            db.Close();
            Assert.Equal(1, new RecordSet().SelectCount("Select count(*) from Kostenstellen", mDb));
        }

        [Fact]
        public void ElveRen_AnswersOnlyTheDayId()
        {
            // the day id as the program's clsSecure.gid() builds it
            DateTime d = DateTime.Today;
            // The numbers are concatenated as plain ints, so month and day have no leading zero.
            string gid = d.Year + "a" + d.Month + "l" + d.Day + "f";
            ElveRen secure = new ElveRen();
            string ct = secure.SubEncrypt("AB12", gid);
            Assert.NotEqual("AB12", ct);
            Assert.Equal("AB12", secure.SubDecrypt(ct, gid));
            // A key other than the day id yields "" from SubEncrypt and null from OpenConn.
            Assert.Equal("", secure.SubEncrypt("AB12", "x"));
            Assert.Null(secure.OpenConn(mPath, "x"));
        }
    }
}
