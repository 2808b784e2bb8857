/*
 * Tests DataContainerBanco. Series with the same name are made unique by appending one more space
 * for each repeat, so the third "Zins" becomes "Zins  ". The integer colour 0x0000FF yields
 * Color.Red, and a series created without a colour keeps Color.Empty.
 */
using System.Drawing;
using Mibelix.Banco.Controls.Charts;
using Xunit;

namespace Mibelix.Tests
{
    public class ChartDataTests
    {
        [Fact]
        public void GleicheSerienNamenWerdenEindeutig()
        {
            var dc = new DataContainerBanco("Salden");
            foreach (var i in new[] { 1, 2, 3 }) dc.addDataSeria(dc.createDataSeria("Zins", 0x0000FF));
            Assert.Equal(new[] { "Zins", "Zins ", "Zins  " }, dc.Serias.ConvertAll(s => s.SeriaName).ToArray());
            Assert.Equal(Color.Red.ToArgb(), dc.Serias[0].Color.ToArgb());
            Assert.Equal(Color.Empty, dc.createDataSeriaWithoutColor("Tilgung").Color);
        }

        [Fact]
        public void JahreSortierenNachJahrUndRunden()
        {
            var dc = new DataContainerBanco();
            var y2 = dc.createYear(2021); y2.add(Mibelix.Banco.Controls.Charts.Enums.EnumDataContainerValues.Restschuld, 10.456);
            var y1 = dc.createYear(2020);
            dc.addYear(y2); dc.addYear(y1);
            // Years sort by year number whatever order they were added in. A stored value comes
            // back rounded to two places, so 10.456 reads as 10.46.
            dc.getList().Sort();
            Assert.Equal(2020, dc.getList()[0].Year);
            Assert.Equal(10.46, y2.get(Mibelix.Banco.Controls.Charts.Enums.EnumDataContainerValues.Restschuld));
        }
    }
}
