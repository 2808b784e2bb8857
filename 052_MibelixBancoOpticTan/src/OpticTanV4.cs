/*
 * Builds the version 4 hex payload from a start code and up to three data fields. Code sends the
 * start code, with a control byte, and each field through ToData, which chooses BCD or hex-encoded
 * ASCII and prefixes a two-digit length byte. It then drops trailing empty fields, prefixes a byte
 * count, and appends a Luhn digit and an XOR digit as OpticTanV3 does.
 */
using System;

namespace Mibelix.Banco.OpticTan
{
  public class OpticTanV4
  {
    private readonly string _startCode = "";
    private readonly string _bde1      = "";
    private readonly string _bde2      = "";
    private readonly string _bde3      = "";
    private string _control = "";

    public virtual string Code
    {
      get
      {
        // Defaults the control byte to "01", and the field keeps that value for later reads.
        if (_control.Length == 0)
        {
          _control = "01";
        }
        int bdeLen1 = 12;
        int bdeLen2 = 12;
        int bdeLen3 = 12;

        // At most one field, the first one longer than 12 characters, may grow to 36; a later long
        // field still meets the limit of 12 and throws.
        if (_bde1.Length > 12)
        {
          bdeLen1 = 36;
        }
        else if (_bde2.Length > 12)
        {
          bdeLen2 = 36;
        }
        else if (_bde3.Length > 12)
        {
          bdeLen3 = 36;
        }

        // With a control byte, the length byte gains 0x80 and the control byte sits before the
        // digits: "12345678" gives "84" + "01" + "12345678".
        string controlField = ToData(_startCode, 12, _control);
        string bde1 = ToData(_bde1, bdeLen1);
        string bde2 = ToData(_bde2, bdeLen2);
        string bde3 = ToData(_bde3, bdeLen3);

        // Only trailing empty fields are dropped; an empty field before a filled one stays as
        // "00", because BcdOk accepts the empty string.
        if (_bde3.Length == 0)
        {
          bde3 = "";
        }
        if (_bde3.Length == 0 && _bde2.Length == 0)
        {
          bde2 = "";
        }
        if (_bde3.Length == 0 && _bde2.Length == 0 && _bde1.Length == 0)
        {
          bde1 = "";
        }

        string code = controlField + bde1 + bde2 + bde3;
	      // Byte count of code plus one, padded to two digits.
	      string cb   = Helper.IntToHex((code.Length / 2) + 1, true);

	      // Stripping two characters removes only the length byte, so the control byte is part of
	      // the Luhn input.
	      string tmp  = controlField.Substring(2, controlField.Length - 2);
	      if (bde1.Length > 2) tmp += bde1.Substring(2, bde1.Length - 2);
	      if (bde2.Length > 2) tmp += bde2.Substring(2, bde2.Length - 2);
	      if (bde3.Length > 2) tmp += bde3.Substring(2, bde3.Length - 2);

	      // Uses the version 2 Luhn rules.
	      string checksumL = Helper.CompLuhn(tmp);
        string checksumA = Helper.CompXor(cb + code);
        return cb + code + checksumL + checksumA;  
      }
    }

    //***************************************************************************

    public OpticTanV4(string aStartCode, string aBde1, string aBde2, string aBde3)
    {
      _startCode = aStartCode;
      _bde1 = aBde1;
      _bde2 = aBde2;
      _bde3 = aBde3;
    }


    private string ToData(string input, int maxLength)
    {
      return ToData(input, maxLength, "");
    }

    public virtual string ToData(string input, int maxLength, string cb)
    {
      if (input.Length > maxLength)
      {
        throw new Exception("'" + input + "' überschreitet die Länge von " + maxLength + " Zeichen");
      }
      // Any non-digit sends the whole field to ASCII; the exception for over-long input reaches
      // the caller of Code.
      return Helper.BcdOk(input) ? ToBcd(input, cb) : ToAscii(input, cb);
    }

    private static string ToBcd(string input, string cb)
    {
      string value = Helper.Rfill(input, "F");
      return CompLde(value, false, cb) + CompCb(cb) + value;
    }

    private static string ToAscii(string input, string cb)
    {
      string value = Helper.ToHex(input);
      return CompLde(value, true, cb) + CompCb(cb) + value;
    }

    private static string CompCb(string cb)
    {
      return cb;
    }

    /// <summary>
    /// Sets 0x40 for ASCII and 0x80 when a control byte follows, then adds the length in bytes of
    /// the hex data, one per encoded ASCII character. E.g. "100,00" gives 0x46.
    /// </summary>
    private static string CompLde(string input, bool asc, string cb)
    {
      int value = 0;
      value += asc ? 0x40 : 0;    // ASCII Modus
      value += cb.Length != 0 ? 0x80 : 0;    // Steuerbyte vorhanden
      if (asc)
        value += input.Length / 2;    // Datenlänge bei ASC Modus
      else
        value += input.Length / 2;  // Datenlänge bei BCD Modus

      // Padded so every length byte takes exactly two characters.
      return Helper.IntToHex(value, true);
    }

  }
}
