/*
 * Implements a character substitution over a contiguous code range. Encrypt replaces a character c
 * with mKey[c - mFrom], Decrypt maps a key character back to its index plus mFrom, and characters
 * outside the table pass through unchanged. GetKey produces a random permutation of mFrom..mTil to
 * use as mKey, and EncryptEx and DecryptEx wrap the same mapping in hexadecimal text.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

internal class SubstitutionCipher
{
    /// <summary>
    /// These public fields are read on every call, so changing them between Encrypt and Decrypt
    /// changes the mapping; mTil is read only by GetKey.
    /// </summary>
    public string mKey;
    public int mFrom;
    public int mTil;

    public string Encrypt(string plaintext)
    {
        int i;
        int pos;
        bool ok;
        string ct;
        char[] a = new char[plaintext.Length];
        for (i = 0; i < plaintext.Length; i++)
        {
            // With the defaults, 'B' (66) gives pos 34 and becomes mKey[34], which is 'Z'.
            // Characters from space through 'A' sit at their own index and map to themselves.
            pos = plaintext[i] - mFrom;
            ok = pos >= 0 && pos < mKey.Length;
            if (ok == true)
            {
                a[i] = mKey[pos];
            }
            else
            {
                a[i] = plaintext[i];
            }
        }
        ct = new string(a);
        return ct;
    }
    public string Decrypt(string ciphertext)
    {
        int i;
        int pos;
        string pt;
        char[] a = new char[ciphertext.Length];
        for (i = 0; i < ciphertext.Length; i++)
        {
            pos = mKey.IndexOf(ciphertext[i]);
            a[i] = pos < 0 ? ciphertext[i] : (char)(pos + mFrom);
        }
        pt = new string(a);
        return pt;
    }
    public string GetKey()
    {
        byte[] buf;
        StringBuilder sb;
        int pos;
        char ch;
        StringBuilder mk = new StringBuilder();
        for (pos = mFrom; pos <= mTil; pos++)
        {
            ch = (char)pos;
            mk.Append(ch);
        }
        using (RandomNumberGenerator r = RandomNumberGenerator.Create())
        {
            buf = new byte[4];
            sb = new StringBuilder();
            while (mk.Length > 0)
            {
                r.GetBytes(buf);
                // Picking and removing one remaining character per round yields each character of
                // the range exactly once.
                pos = (int)(BitConverter.ToUInt32(buf, 0) % (uint)mk.Length);
                sb.Append(mk[pos]);
                mk.Remove(pos, 1);
            }
        }
        return sb.ToString();
    }
    public string EncryptEx(string s)
    {
        string ct = Encrypt(s);
        return ConvertToHex(ct);
    }
    public string DecryptEx(string s)
    {
        string ascii = ConvertToAscii(s);
        return Decrypt(ascii);
    }
    string ConvertToAscii(string hexString)
    {
        try
        {
            // An odd-length input drops its last digit, and any non-hex pair makes the whole
            // result empty.
            byte[] asciiBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < asciiBytes.Length; i++)
            {
                string byteValue = hexString.Substring(i * 2, 2);
                asciiBytes[i] = byte.Parse(byteValue, NumberStyles.HexNumber);
            }
            return Encoding.Default.GetString(asciiBytes);
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }
    string ConvertToHex(string asciiString)
    {
        string str;
        try
        {
            byte[] bytes = Encoding.Default.GetBytes(asciiString);
            // BitConverter gives "41-42"; removing the dashes leaves "4142".
            str = BitConverter.ToString(bytes);
            return str.Replace("-", "");
        }
        catch (Exception)
        {
            str = string.Empty;
        }
        return str;
    }
    public SubstitutionCipher()
    {
        mKey = " !\"#$%&'()*+,-./0123456789:;<=>?@AZ[]^_`abcdefghkl";
        mFrom = 0x20;
        mTil = 0x7a;
    }
}
