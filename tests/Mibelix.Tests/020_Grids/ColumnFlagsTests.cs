/*
 * Checks that ColumnFlags and ColumnTypes read their properties from an integer bit mask passed to
 * the constructor.
 */
using Mibelix.Banco.Grids;
using Xunit;

namespace Mibelix.Tests
{
    /// <summary>
    /// Spalten-Flags und -Typen der Grid-Einstellungen (GridColumn.Flag/Type als Bitmasken).
    /// </summary>
    public class ColumnFlagsTests
    {
        [Fact]
        public void Flags_Bits_Werden_Gelesen_Negativ_Heisst_Keine()
        {
            // 0x05 sets bits 0 and 2, and exactly Visible and Edit are expected from them.
            ColumnFlags cf = new ColumnFlags(0x05);
            Assert.True(cf.Visible);
            Assert.True(cf.Edit);
            Assert.False(cf.IsAlwaysVisible);
            Assert.False(cf.CannotResort);

            // -1 has every bit set, yet no flag counts, so a negative mask means none.
            cf = new ColumnFlags(-1);
            Assert.False(cf.Visible);
            Assert.False(cf.Edit);
        }

        [Fact]
        public void Typen_Betrag_Und_Auswahlliste()
        {
            // 0x202 sets bits 1 and 9, expected as Betrag and ComboBox only.
            ColumnTypes ct = new ColumnTypes(0x202);
            Assert.True(ct.Betrag);
            Assert.True(ct.ComboBox);
            Assert.False(ct.Date);
            Assert.False(ct.CHK);
        }
    }
}
