using System;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using Mibelix.Banco.Db;
using Mibelix.Banco.Parser;
using Xunit;

namespace Mibelix.Tests
{
    // 028 Parser: Regeln auf einen Umsatz prüfen. (MT940/CAMT: jeder Parser ruft Logger.CheckIfLog, das
    // BralaLia lädt; dessen WPF-Felder kann Mono nicht laden.)
    public class ParserTests
    {
        [Fact]
        public void Regeln_PruefenFeldOperatorUndKonto()
        {
            string path = Path.GetTempFileName();
            var sql = new SQLiteConnection("Data Source=" + path);
            sql.Open();
            Connection db = new Connection(sql);
            try
            {
                db.Execute("create table Regeln (ID integer, Nr integer, KontoID integer, KatID integer, Typ integer, Regel text, Daten text)");
                db.Execute("insert into Regeln values (1, 1, 0, 7, 0, 'E=*STADTWERKE~B<*-10', '')");   // beide Teile müssen passen
                db.Execute("insert into Regeln values (2, 2, 9, 8, 0, 'V=*STROM', '')");               // nur Konto 9
                var rs = new RecordSet();
                typeof(RecordSet).GetMethod("OpenSQLite", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(rs, new object[] { "select * from Regeln", db });
                MibelixRegeln regeln = new MibelixRegeln(rs);

                MibelixUmsatz ums = new MibelixUmsatz();
                ums.Name.Add("Stadtwerke");
                ums.VWZ.Add("Strom Januar");
                ums.Betrag.Wert = "-12,34";
                Assert.True(regeln.RegelnCheckVorschau(1, ums, db));      // Regel 1 passt, Regel 2 gilt nicht für Konto 1
                Assert.True(ums.RegelAnwendenVorschau);
                ums.Betrag.Wert = "-5,00";
                Assert.False(regeln.RegelnCheckVorschau(1, ums, db));     // Betrag nicht < -10
                Assert.True(regeln.RegelnCheckVorschau(9, ums, db));      // Konto 9: Zweck enthält STROM
            }
            finally
            {
                db.Close();
                File.Delete(path);
            }
        }

        // :61: mit Valuta in vierstelligem Jahr (8 Ziffern) und ohne Buchungsdatum: Soll-Kennung
        // und Betrag folgen direkt dem Datum. (Konstruktor ruft Logger.CheckIfLog, darum direkt.)
        [Fact]
        public void MT940_ValutaMitVierstelligemJahr_BehaeltVorzeichenUndBetrag()
        {
            MibelixMT940 mt = (MibelixMT940)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(MibelixMT940));
            MibelixUmsatz ums = new MibelixUmsatz();
            typeof(MibelixMT940).GetMethod("SetUmsatzData", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(mt, new object[] { ums, ":61:20240115D12,50NTRFNONREF", false });
            Assert.Equal("20240115", ums.Wertstellungsdatum);
            Assert.Equal("-12,50", ums.Betrag.Wert);
        }
    }
}
