using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Reminder;
using Xunit;

namespace Mibelix.Tests
{
    public class ReminderTests
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        /// <summary>
        /// clsReminder's constructor names MessageBox (Mono can't JIT it): its fields are set as the
        /// constructor would, with a temporary folder as the folder the reader looks in.
        /// </summary>
        static clsReminder NeuerReminder()
        {
            var rem = (clsReminder)FormatterServices.GetUninitializedObject(typeof(clsReminder));
            string dir = Path.Combine(Path.GetTempPath(), "remind_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            typeof(clsReminder).GetField("mRemindPath", Any).SetValue(rem, dir);
            typeof(clsReminder).GetField("mFaellig", Any).SetValue(rem, new List<clsAuftragsDaten>());
            typeof(clsReminder).GetField("mVorschau", Any).SetValue(rem, new List<clsAuftragsDaten>());
            typeof(clsReminder).GetField("mVorlauf", Any).SetValue(rem, 2);
            return rem;
        }

        /// <summary>
        /// Nach DoNotRemind zählen beim nächsten Lesen nur fällige Aufträge mit späterem Datum für
        /// das Popup; die Liste der fälligen Aufträge bleibt vollständig.
        /// </summary>
        [Fact]
        public void DoNotRemind_zaehlt_nur_spaeter_faellige()
        {
            clsReminder rem = NeuerReminder();
            string datei = rem.RemindPath + "Remind.dat";
            string heute = MibelixProcs.ConvDate2Hbci(DateTime.Today);
            try
            {
                File.WriteAllLines(datei, new[] { "H;" + heute + ";1;B;5;1;Anna" });
                rem.ReadRemindDat(false);
                Assert.Equal(1, rem.ShowFaelligCount);
                rem.DoNotRemind();
                rem.ReadRemindDat(false);
                Assert.Equal(0, rem.ShowFaelligCount);
                Assert.Single(rem.FaelligeAuftraege);
                File.AppendAllLines(datei, new[] { "H;" + MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(1)) + ";1;B;6;1;Anna" });
                rem.ReadRemindDat(false);
                Assert.Equal(1, rem.ShowFaelligCount);
                Assert.Equal(2, rem.FaelligeAuftraege.Count);
            }
            finally
            {
                File.Delete(datei);
                Directory.Delete(rem.RemindPath.TrimEnd('\\'), true);
            }
        }

        /// <summary>
        /// Eine Zeile mit nur sechs Feldern (ohne Benutzername) wird übersprungen; die übrigen Zeilen
        /// werden gelesen.
        /// </summary>
        [Fact]
        public void ReadRemindDat_ueberspringt_Zeile_mit_sechs_Feldern()
        {
            string heute = MibelixProcs.ConvDate2Hbci(DateTime.Today);
            clsReminder rem = NeuerReminder();
            string datei = rem.RemindPath + "Remind.dat";
            try
            {
                File.WriteAllLines(datei, new[] { "H;" + heute + ";1;B;5;1", "H;" + heute + ";1;B;6;1;Anna" });
                Assert.True(rem.ReadRemindDat(false));
                Assert.Equal(6, Assert.Single(rem.FaelligeAuftraege).AuftrID);
            }
            finally
            {
                File.Delete(datei);
                Directory.Delete(rem.RemindPath.TrimEnd('\\'), true);
            }
        }

        /// <summary>
        /// Zeilen im Format von 045 clsManuell.MakeEntry (H;Datum;UserId;Art;ID;Typ;UserName); dessen
        /// Log.Add nennt BralaLia, das Mono nicht laden kann, daher stehen sie hier ausgeschrieben.
        /// ReadRemindDat teilt sie in fällige Aufträge und Vorschau und liest sie, wie 045 sie schreibt (UTF-8).
        /// </summary>
        [Fact]
        public void ReadRemindDat_liest_die_Zeilen_des_Hauptprogramms()
        {
            string faellig = "H;" + MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(2)) + ";3;B;17;5;Jürgen Müller";
            string spaeter = "H;" + MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(3)) + ";3;S;4;0;Anna";

            clsReminder rem = NeuerReminder();
            string datei = rem.RemindPath + "Remind.dat";
            try
            {
                File.WriteAllLines(datei, new[] { spaeter, "H;kaputt", faellig });
                Assert.True(rem.ReadRemindDat(false));
                clsAuftragsDaten f = Assert.Single(rem.FaelligeAuftraege);
                Assert.Equal(new object[] { 17, "B", 5, 3, "Jürgen Müller", DateTime.Today.AddDays(2) },
                             new object[] { f.AuftrID, f.Typ, f.SubTyp, f.UserId, f.Username, f.Datum });
                Assert.Equal(1, rem.ShowFaelligCount);
                clsAuftragsDaten v = Assert.Single(rem.Vorschau);
                Assert.Equal(new object[] { 4, "S", 0 }, new object[] { v.AuftrID, v.Typ, v.SubTyp });
            }
            finally
            {
                File.Delete(datei);
                Directory.Delete(rem.RemindPath.TrimEnd('\\'), true);
            }
        }
    }
}
