/*
 * Tests the INI helpers and rights parsing. WriteIniValue and ReadIniValue work on a temporary
 * file, matching section and key names without regard to case. colRechte parses a rights string,
 * maps its account entries to IDs through SetKontoID and answers right queries.
 */
using System;
using System.IO;
using Mibelix.Banco.Option;
using Xunit;

namespace Mibelix.Tests
{
    // clsINIFile und colRechte aus 027 (ohne WPF, laufen unter Mono).
    public class OptionTests
    {
        [Fact]
        public void IniDatei_SchreibenUndLesen()
        {
            string f = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini");
            try
            {
                clsINIFile.WriteIniValue(f, "Paths", "AllUser", @"C:\Daten\");
                clsINIFile.WriteIniValue(f, "USB", "Show", "1");
                clsINIFile.WriteIniValue(f, "paths", "CURUSER", "D:\\User");
                clsINIFile.WriteIniValue(f, "Paths", "AllUser", "E:\\Neu");   // überschreibt

                // Section and key are found regardless of case, and the later write replaced the
                // first AllUser value instead of adding a line.
                Assert.Equal("E:\\Neu", clsINIFile.ReadIniValue(f, "PATHS", "alluser"));
                Assert.Equal("D:\\User", clsINIFile.ReadIniValue(f, "Paths", "CurUser"));
                Assert.Equal("1", clsINIFile.ReadIniValue(f, "USB", "Show"));
                // A missing key reads as "".
                Assert.Equal("", clsINIFile.ReadIniValue(f, "USB", "Fehlt"));
                Assert.Equal(5, File.ReadAllLines(f).Length);                 // 2 Sektionen, 3 Werte

                // Wert null löscht den Schlüssel, Schlüssel null die Sektion (wie in frmKeys)
                clsINIFile.WriteIniValue(f, "Paths", "CurUser", null);
                clsINIFile.WriteIniValue(f, "USB", null, null);
                Assert.Equal("", clsINIFile.ReadIniValue(f, "Paths", "CurUser"));
                Assert.Equal("E:\\Neu", clsINIFile.ReadIniValue(f, "Paths", "AllUser"));
                // After the deletions only the Paths section with AllUser is left; the USB header
                // went with its section.
                Assert.Equal(new[] { "[Paths]", "AllUser=E:\\Neu" }, File.ReadAllLines(f));
            }
            finally { File.Delete(f); }
        }

        [Fact]
        public void Rechte_TextUndAbfragen()
        {
            colRechte admin = new colRechte();
            // A rights string ending in "@BanCoAdmin" yields an admin, who holds Buch on account 7
            // without any account entry.
            Assert.True(admin.ParseRights("Mibelix-BanCo-Rights:240@BanCoAdmin"));
            Assert.True(admin.IsAdmin && admin.HasRight(BralaLia.mibelixRights.Buch, 7));

            // kein Admin; neue Konten: Sicht+Ums (2+8); Konto A: Sicht+Saldo (2+128), Konto B: nur Buch (nicht sichtbar)
            colRechte r = new colRechte();
            string s = "Mibelix-BanCo-Rights:10@Hans;10020030,111,,130;10020030,222,01,4";
            Assert.True(r.ParseRights(s));
            // SetKontoID ties an ID to bank code, account and subaccount, so the string's entries
            // apply to IDs 5 and 6.
            r.SetKontoID(5, "10020030", "111", "", false, true);
            r.SetKontoID(6, "10020030", "222", "01", false, true);
            r.SetKontoID(9, "99999999", "333", "", false, true);       // ohne Eintrag, nicht angelegt
            Assert.False(r.HasRightAdmin() || r.HasRightKonten());
            Assert.True(r.HasRight(BralaLia.mibelixRights.Saldo, 5));
            Assert.False(r.HasRight(BralaLia.mibelixRights.Ums, 5));
            Assert.False(r.HasRight(BralaLia.mibelixRights.Buch, 6));   // nicht sichtbar -> kein Recht
            Assert.True(r.HasRight(BralaLia.mibelixRights.Ums, 9));     // Rechte neuer Konten
            Assert.False(r.HasRightAll(BralaLia.mibelixRights.Sicht));
            Assert.True(r.HasRightOne(BralaLia.mibelixRights.Sicht));
            // MakeRightString rebuilds the parsed string exactly.
            Assert.Equal(s, r.MakeRightString());

            // An unparsable string returns false and leaves the parsed rights in place.
            Assert.False(r.ParseRights("Rechte:kaputt"));
            Assert.Equal(s, r.MakeRightString());                        // unverändert
        }
    }
}
