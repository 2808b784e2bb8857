using Mibelix.Banco.Import;
using Xunit;

namespace Mibelix.Tests
{
    public class ImportTests
    {
        // The file page clears its own options; the option page's Sammel/Gut-Last choice set before (Multipay, saved import) stays.
        [Fact]
        public void DateiOptionenLassenSammelUndGutLast()
        {
            var o = new Global.ShowImportOptions { Sammel = true, GutLast = true, XMLCopy = true };
            o.Clear();
            Assert.True(o.Sammel && o.GutLast);
            Assert.False(o.XMLCopy);
        }
    }
}
