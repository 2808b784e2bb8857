/*
 * Checks that a response with status bytes 0x64 and 0x00 fails CheckResponse and sets the static
 * error text to the no-card message.
 */
using Mibelix.Banco.Chipcard;
using Xunit;

namespace Mibelix.Tests
{
    public class MibelixErrorTests
    {
        [Fact]
        public void CheckResponse_KeineKarte_IstFehler()
        {
            Assert.False(MibelixError.CheckResponse(new MIBELIXResponse { SW1 = 0x64, SW2 = 0x00 }));
            Assert.Equal("Keine Karte in Terminal", MibelixError.gsErrorText);
        }
    }
}
