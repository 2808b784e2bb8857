using Mibelix.Banco.Procs;
using Xunit;

namespace Mibelix.Tests
{
    public class ExportTests
    {
        // The depot export's account choice (a bit filter) takes online and offline depots.
        [Fact]
        public void DepotExportNimmtOfflineDepots()
        {
            var typ = (mibelixKontoTyp)Mibelix.Banco.Export.Global.KontoTyp.Depot;
            Assert.True((mibelixKontoTyp.Depot & typ) != 0 && (mibelixKontoTyp.DepotOffline & typ) != 0);
        }
    }
}
