/*
 * Writes a temporary update.ini with an [Update] and an [Upgrade] section and checks that
 * MibelixUpgrade.ReadIni reads only [Upgrade] and offers it only for a BLZ in its list.
 */
using System.IO;
using Mibelix.Banco.Update;
using Xunit;

namespace Mibelix.Tests
{
    public class UpdateTests
    {
        /// <summary>Abschnitt [Upgrade] der update.ini; eine BLZ-Liste begrenzt das Angebot.</summary>
        [Fact]
        public void Upgrade_ReadIni_liest_Version_und_beachtet_BLZ_Liste()
        {
            string ini = Path.Combine(Path.GetTempPath(), "upd_" + System.Guid.NewGuid().ToString("N") + ".ini");
            // The two sections have different Date values, so Datum shows which section was read.
            // The space after the comma in the BLZ list means list entries are trimmed.
            File.WriteAllText(ini, "[Update]\r\nDate=20240101\r\n[Upgrade]\r\nNewVersion=11\r\nDate=20240301\r\nFileName=Setup11.exe\r\nBLZ=10011001, 12030000\r\n");
            try
            {
                MibelixUpgrade upg = new MibelixUpgrade();
                Assert.True(upg.ReadIni(ini, "12030000"));
                Assert.Equal("11", upg.NewVersion);
                Assert.Equal("20240301", upg.Datum);
                Assert.Equal("Setup11.exe", upg.FileName);
                // A fresh instance is used, so no values left from the first read affect the
                // result.
                Assert.False(new MibelixUpgrade().ReadIni(ini, "50050201"));
            }
            finally { File.Delete(ini); }
        }
    }
}
