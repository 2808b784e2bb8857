using System;
using Mibelix.Banco.OpticTan;
using Xunit;

namespace Mibelix.Tests
{
  public class OpticTanTests
  {
    // Start code "1234567" (BCD, right-filled with F), field "1,5" (ASCII). Worked out by hand:
    // Luhn over the data without the length bytes ("1234567F312C35": sum 51 -> 9),
    // XOR over every nibble from the length byte on (-> 9).
    [Fact]
    public void V3_CodiertBcdUndAsciiMitPruefziffern()
    {
      string code = new OpticTanV3("1234567", "1,5", "", 3).Code;

      // LC 0A = 9 data bytes + check byte; "04" BCD 4 bytes; "13" ASCII 3 characters; empty field left out.
      Assert.Equal("0A" + "041234567F" + "13312C35" + "9" + "9", code);
      Assert.Equal(22, code.Length);
    }

    // HHD 1.4: LS 0x84 (control byte follows, 4 BCD bytes), control byte 01 in the Luhn sum,
    // empty BDE1 kept as "00" placeholder before a filled BDE2, LDE 0x43 for 3 ASCII characters.
    // Luhn over "011234567F312C35": sum 53 -> 7; XOR -> 3.
    [Fact]
    public void V4_CodiertSteuerbyteUndPlatzhalter()
    {
      string code = new OpticTanV4("1234567", "", "1,5", "").Code;

      Assert.Equal("0C" + "84011234567F" + "00" + "43312C35" + "7" + "3", code);
      Assert.Equal(26, code.Length);
    }

    // "Bär": ToHex drops the umlaut, so the length counts the 2 bytes sent ("4272"), not 3 characters.
    // V3: Luhn over "1234567F4272" -> 7, XOR -> 2. V4: Luhn over "011234567F4272" -> 5, XOR -> D.
    [Fact]
    public void Umlaut_LaengeZaehltNurGesendeteBytes()
    {
      Assert.Equal("09" + "041234567F" + "124272" + "7" + "2", new OpticTanV3("1234567", "Bär", "", 3).Code);
      Assert.Equal("0A" + "84011234567F" + "424272" + "5" + "D", new OpticTanV4("1234567", "Bär", "", "").Code);
    }

    [Fact]
    public void V3_ZuLangesFeldWirftAusnahme()
    {
      Assert.Throws<Exception>(() => new OpticTanV3("1", "ABCDEFGHIJKLM", "", 3).Code);
    }
  }
}
