/*
 * Builds the version 3 hex payload from a start code and two data fields. Code converts each field
 * with toData into a short header plus BCD digits or hex-encoded ASCII, then prefixes a byte
 * count. It then appends a Luhn digit over the field contents and an XOR digit over everything
 * before it.
 */
using System;

namespace Mibelix.Banco.OpticTan
{
  public class OpticTanV3
  {
    private int version = 3;
    private string startCode = "";
    private string bde1     = "";
    private string bde2     = "";

    public virtual string Code
    {
      get
      {
        string cb = "";
        string bdetmp1 = "";
        string bdetmp2 = "";

        string codeStart = "";
        string code = "";
	      string checksumA = "";
	      string checksumL = "";

        // The limits 8 and 12 keep every byte count under 16, so each header is exactly two
        // characters and the Luhn input below can strip two.
        codeStart = this.toData(this.startCode, 8);
        bdetmp1 = this.toData(this.bde1, 12);
        bdetmp2 = this.toData(this.bde2, 12);

        code = codeStart + bdetmp1 + bdetmp2;

        //code length ermitteln
        switch (this.version)
        {
          case 1:
            cb = Helper.IntToHex(code.Length / 2);
            break;

          default:
            // Byte count of the fields, plus one except in version 1, padded below to two digits:
            // fields totalling 36 characters give 18 + 1 = 19, that is "13".
            cb = Helper.IntToHex((code.Length / 2) + 1);
            break;
        }
        if (cb.Length == 1)
          cb = "0" + cb;

        //checksumE bilden start codeel, optionale bdeel
        checksumA = Helper.CompXor(cb + code);

        //checksumL bilden (startcode, bdeel)
        string tmp = codeStart.Substring(2,codeStart.Length-2);
	      // Headers are stripped so the Luhn digit covers only field contents; an empty data field
	      // adds nothing, while an empty start code makes Substring throw.
	      if(bdetmp1.Length>2) tmp += bdetmp1.Substring(2,bdetmp1.Length-2);
	      if(bdetmp2.Length>2) tmp += bdetmp2.Substring(2,bdetmp2.Length-2);
        checksumL = Helper.CompLuhn(tmp,this.version);

        return cb + code + checksumL + checksumA;
      }
    }

    public OpticTanV3(string aStartCode, string aBde1, string aBde2, int aVersion)
    {
      this.startCode = aStartCode;
      this.bde1 = aBde1;
      this.bde2 = aBde2;
      this.version = aVersion;
    }

    private string toData(string input, int max_length)
    {
      if (input.Length > max_length)
      {
        throw new Exception("'" + input + "' überschreitet die Länge " + max_length + " Zeichen");
      }
      // An empty field yields nothing at all, not even a header.
      if (input.Length == 0) return "";
      else if (Helper.BcdOk(input))
      {
        return toBcd(input);
      }
      else return toAscii(input);
    }

    private string toAscii(string input)
    {
      string shead = "1";
      string sdLen = null;
      string output = null;

      // Header "1" plus the byte count, then the hex form of each character.
      output = Helper.ToHex(input);
      // "100,00" becomes "16" followed by "3130302C3030".
      sdLen = Helper.IntToHex(output.Length / 2);
      return shead + sdLen + output;
    }

    private string toBcd(string input)
    {
      string shead = "0";
      string sdLen = null;
      string output = null;

      switch (this.version)
      {
        case 1:
        case 2:
          // Versions 1 and 2 pad an odd digit count at the front and later versions at the end:
          // "123" becomes "02F123" or "02123F".
          output = Helper.Lfill(input, "F");
          break;

        default:
          output = Helper.Rfill(input, "F");
          break;
      }
      sdLen = Helper.IntToHex(output.Length / 2);
      return shead + sdLen + output;
    }
  }
}
