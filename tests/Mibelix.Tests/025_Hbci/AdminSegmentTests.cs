/*
 * Builds an HKTSY segment element by element and checks its wire text; a null version yields
 * version 1 and segment number 0.
 */
using Mibelix.Banco.Hbci;
using Xunit;

namespace Mibelix.Tests
{
    // TAN-Generator synchronisieren: HKTSY mit den Elementen, die MibelixDialogHKTSY setzt (Syntax AdminAus/HKTSY.xml).
    public class AdminSegmentTests
    {
        [Fact]
        public void HKTSY_FuelltKarteFolgenummerAtcUndTan()
        {
            MibelixSegment seg = new MibelixSegment("HKTSY", null);
            seg.SetValue(Elements.ATC, "123");
            seg.SetValue(Elements.TAN, "456789");
            seg.SetValue(Elements.CHIPKARTENNUMMER, "4711");
            seg.SetValue(Elements.CHIPKARTENFOLGENUMMMER, "2");
            // The values come out in the syntax order card number, sequence number, ATC, TAN, not
            // in the order they were set.
            Assert.Equal("HKTSY:0:1+4711+2+123+456789'", seg.ToString());
        }
    }
}
