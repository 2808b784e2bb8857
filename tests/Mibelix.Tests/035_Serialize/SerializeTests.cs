using System;
using System.IO;
using System.Xml.Serialization;
using Mibelix.Banco.Serialize;
using Xunit;

namespace Mibelix.Tests
{
    // Unter Mono läuft vom Serializer nur, was keinen WPF-Typ nennt: die Optionendatei (CurrentUser)
    // enthält GridColumn.WidthUnit (System.Windows.Controls.DataGridLengthUnitType), und Read*/
    // WriteCurrentUser nennen MessageBox. Geprüft wird daher die Layout-Datei (WriteColors) und die
    // Zuordnung der Farbnamen.
    public class SerializeTests
    {
        [Fact]
        public void Layout_SchreibenUndZuruecklesen()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            try
            {
                MibelixSerializer ser = new MibelixSerializer();
                ser.CurUser.Option.Setting.Layout = "Test";
                ser.Colors.Farben.Grafik = "112233";
                ser.Colors.Tabellen.NegativerBetrag = "AA0000";
                ser.Colors.Seiten.Wertpapiere = "00FF00";
                ser.WriteColors(dir);

                MibelixColors c;
                using (StreamReader r = new StreamReader(dir + "Test.ac10"))
                    c = (MibelixColors)new XmlSerializer(typeof(MibelixColors)).Deserialize(r);
                Assert.Equal("AA0000", c.Tabellen.NegativerBetrag);
                Assert.Equal("00FF00", c.Seiten.Wertpapiere);
                // Saldo gehört zur Layout-Farbe Grafik (004 liest sie als RRGGBB)
                Assert.Equal("112233", c.Farben.GetColorAsHex(BanCoColors.eColors.Saldo));
                c.Farben.Hintergrund = "kaputt";
                Assert.Equal("FFFFFF", c.Farben.GetColorAsHex(BanCoColors.eColors.eBackground));
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
