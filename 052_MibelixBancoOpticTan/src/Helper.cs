/*
 * String helpers for building hex codes: padding to whole bytes, hex and decimal conversion, a
 * digit check and the two checksums. OpticTanV3 and OpticTanV4 use them to encode their fields and
 * to append a Luhn digit and an XOR digit, reading each input character as one hex or decimal
 * digit.
 */
using System;

namespace Mibelix.Banco.OpticTan
{
  public class Helper
  {
    //***************************************************************************
    public static string Rfill(string input, string fill)
    {
      // Optic2 24-bit feldinhalt + fill = Optic 2 48-bit feld	
      if (input.Length % 2 != 0)
      {
        input += fill;
      }
      return input;
    }

    //***************************************************************************
    public static string Lfill(string input, string fill)
    {
      // Optic2 24-bit feldinhalt + fill = Optic 2 48-bit feld	
      if (input.Length % 2 != 0)
      {
        // Prepends the fill instead: "123" gives "F123".
        input = fill + input;
      }
      return input;
    }

    //***************************************************************************
    public static string IntToHex(int input)
    {
      return IntToHex(input, false);
    }

    //***************************************************************************
    public static string IntToHex(int input, bool padding)
    {
      // Uppercase, with no leading zero unless padding is set and the result has one digit: 10
      // gives "A", or "0A" with padding; 300 gives "12C" either way.
      string output = Convert.ToString(input, 16).ToUpper();
      if (padding && output.Length == 1)
      {
        output = "0" + output;
      }
      return output;
    }

    //***************************************************************************
    public static int HexToInt(string input)
    {
      return Convert.ToInt32(input, 16);
    }

    //***************************************************************************
    public static int DecToInt(string input)
    {
      return Convert.ToInt32(input, 10);
    }

    //***************************************************************************
    public static int SumOfDigits(int i)
    {
      // Adds the decimal digits recursively: 18 gives 9, 16 gives 7.
      if (i < 10)
        return i;
      else
        return SumOfDigits(i / 10) + i % 10;
    }

    //***************************************************************************
    public static string ToBin(int i)
    {
      // Adding 0x10 forces five binary digits, so dropping the first leaves exactly four: 5
      // becomes 10101, then "0101". Only inputs 0 to 15 fit.
      string hb = Convert.ToString(i + 0x10, 2);
      return hb.Substring(1, 4);
    }

    //***************************************************************************
    public static string CompLuhn(string input, int version)
    {
      // i++ ist hier Absicht
      int checksum = 0;
      // Digits are read as hex and positions counted from 0. Odd positions are doubled and
      // digit-summed; even positions are added as they are in version 1 and digit-summed
      // otherwise, which changes only A to F. For "12": 1 + SumOfDigits(4) = 5, so the result is
      // 10 - 5 = 5.
      for (int i = 0; i < input.Length; i++)
      {
        if ((i % 2) != 0)
        {
          checksum += SumOfDigits(2 * HexToInt(input.Substring(i, i + 1 - i)));
        }
        else
        {
          if (version == 1)
          {
            checksum += HexToInt(input.Substring(i, i + 1 - i));
          }
          else
          {
            checksum += SumOfDigits(HexToInt(input.Substring(i, i + 1 - i)));
          }
        }
      }
      checksum = checksum % 10;
      // A sum that is already a multiple of 10 gives 0 rather than 10, so the result is always one
      // digit.
      if (checksum != 0)
      {
        checksum = 10 - checksum;
      }
      return IntToHex(checksum);
    }

    //***************************************************************************
    public static string CompLuhn(string input)
    {
      return CompLuhn(input, 2);
    }

    //***************************************************************************
    public static string CompXor(string input)
    {
      int checksum = 0;
      int commandLen = input.Length;
      for (int i = 0; i < commandLen; i++)
      {
        // XOR of every hex digit, giving 0 to F: "1F" gives 1 ^ 15 = 14, that is "E".
        checksum = checksum ^ Convert.ToInt32(input.Substring(i, i + 1 - i), 16);
      }
      return IntToHex(checksum);
    }

    //***************************************************************************
    public static bool BcdOk(string input)
    {
      string test;

      // Prüft String auf BCD
      try
      {
        // Each character must parse as a base-10 number; an empty string passes, and any character
        // that fails, such as a comma, gives false.
        for (int i = 0; i < input.Length; i++)
          test = DecToInt(input.Substring(i, i + 1 - i)).ToString();
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }

    //***************************************************************************
    public static string ToHex(string input)
    {
      // Input = Text; Output = HEX
      string output = "";
      for (int i = 0; i < input.Length; i++)
      {
        // Characters from 128 upward are dropped, and the rest become their codes in unpadded hex:
        // "1," gives "312C", and a code below 16 gives a single digit.
        if (input[i] < 128)
        {
          output += IntToHex(input[i]);
        }
      }
      return output;
    }
  }
}
