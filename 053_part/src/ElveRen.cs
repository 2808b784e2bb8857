/*
 * Gates database connections, substitution-cipher text conversion and password helpers behind a
 * date-derived ID. Every public method except Test first calls IsOK(gid) and does nothing when the
 * check fails. Connections get a key that Key or EncryptKey builds from a fixed character sequence
 * and passes through a default SubstitutionCipher. Password work goes to ColumnCrypto. Failures
 * never throw to the caller; they yield null, an empty string or false, and the exception text
 * goes into a static field that LastError reads.
 */
using Mibelix.Banco.Db;
using System;

namespace Mibelix.Banco.Secure;

public class ElveRen
{
    /// <summary>
    /// This field is shared by all instances and threads. Each caught exception overwrites it,
    /// while a success or a rejected gid leaves the previous text in place, so it may describe an
    /// older call.
    /// </summary>
    static string mErrorMsg;

    public static string LastError
    {
        get { return mErrorMsg; }
    }

    public ElveRen()
    {
    }

    /// <summary>
    /// Returns null when gid is rejected or Connection's constructor throws. Only this method
    /// stores the full exception text with its stack trace; the others keep just the message.
    /// </summary>
    public Connection OpenConn(string DbPath, string gid)
    {
        Connection conn = null;
        if (IsOK(gid))
        {
            try
            {
                conn = new Connection(DbPath, Key());
            }
            catch (Exception e)
            { mErrorMsg = e.ToString(); }
        }
        return conn;
    }
    public Connection OpenUserDb(string DbPath, string gid)
    {
        Connection conn = null;
        if (IsOK(gid))
        {
            try
            {
                conn = new Connection(DbPath, EncryptKey());
            }
            catch (Exception e)
            { mErrorMsg = e.Message; }
        }
        return conn;
    }
    /// <summary>
    /// Same as OpenUserDb, but passes false as Connection's third argument.
    /// </summary>
    public Connection OpenADOConn(string DbPath, string gid)
    {
        Connection conn = null;
        if (IsOK(gid))
        {
            try
            {
                conn = new Connection(DbPath, EncryptKey(), false);
            }
            catch (Exception e)
            { mErrorMsg = e.Message; }
        }
        return conn;
    }
    public string SubDecrypt(string ciphertext, string gid)
    {
        SubstitutionCipher sa;
        string pt = "";
        if (IsOK(gid))
        {
            try
            {
                sa = new SubstitutionCipher();
                pt = sa.Decrypt(ciphertext);
            }
            catch (Exception e)
            { mErrorMsg = e.Message; }
        }
        return pt;
    }
    /// <summary>
    /// Overrides the default cipher settings for this call only. til is copied, but Decrypt reads
    /// only key and from.
    /// </summary>
    public string SubDecrypt(string ciphertext, string key, int from, int til, string gid)
    {
        SubstitutionCipher sa;
        string pt = "";
        if (IsOK(gid))
        {
            try
            {
                sa = new SubstitutionCipher();
                sa.mKey = key;
                sa.mFrom = from;
                sa.mTil = til;
                pt = sa.Decrypt(ciphertext);
            }
            catch (Exception e_)
            { mErrorMsg = e_.Message; }
        }
        return pt;
    }
    public string SubEncrypt(string plaintext, string gid)
    {
        SubstitutionCipher sa;
        string ct = "";
        if (IsOK(gid))
        {
            try
            {
                sa = new SubstitutionCipher();
                ct = sa.Encrypt(plaintext);
            }
            catch (Exception e)
            { mErrorMsg = e.Message; }
        }
        return ct;
    }
    public string SubEncrypt(string plaintext, string key, int from, int til, string gid)
    {
        SubstitutionCipher sa;
        string ct = "";
        if (IsOK(gid))
        {
            try
            {
                sa = new SubstitutionCipher();
                sa.mKey = key;
                sa.mFrom = from;
                sa.mTil = til;
                ct = sa.Encrypt(plaintext);
            }
            catch (Exception e_)
            { mErrorMsg = e_.Message; }
        }
        return ct;
    }

    /// <summary>
    /// A rejected gid and any exception both give false, so the caller can tell a mismatch from a
    /// failure only through LastError.
    /// </summary>
    public bool acCheckPwd(string pwd, string combined, string gid)
    {
        bool result;
        try
        {
            if (IsOK(gid))
                result = ColumnCrypto.MatchesEncrypted(pwd, combined);
            else
                result = false;
        }
        catch (Exception e)
        { mErrorMsg = e.Message; result = false; }
        return result;
    }
    public string acCombinePwdAndKey(string pwd, string key, string gid)
    {
        string ct;
        try
        {
            ct = IsOK(gid) ? ColumnCrypto.InterleaveStrings(pwd, key) : "";
        }
        catch (Exception e)
        { mErrorMsg = e.Message; ct = ""; }
        return ct;
    }
    public string acExtractKey(string combined, string gid)
    {
        string key;
        try
        {
            key = IsOK(gid) ? ColumnCrypto.ExtractKeyPart(combined) : "";
        }
        catch (Exception e)
        { mErrorMsg = e.Message; key = ""; }
        return key;
    }
    /// <summary>
    /// The token content comes from ColumnCrypto.GenerateToken; an empty string signals a rejected
    /// gid or a failure.
    /// </summary>
    public string acGetUniqueKey(string gid)
    {
        string key;
        try
        {
            key = IsOK(gid) ? ColumnCrypto.GenerateToken() : "";
        }
        catch (Exception e)
        { mErrorMsg = e.Message; key = ""; }
        return key;
    }
    /// <summary>
    /// Returns ColumnCrypto.IsInvalidLength(combined) directly; false also covers a rejected gid or
    /// an exception.
    /// </summary>
    public bool acPwdExists(string combined, string gid)
    {
        bool result;
        try
        {
            if (IsOK(gid))
                result = ColumnCrypto.IsInvalidLength(combined);
            else
                result = false;
        }
        catch (Exception e)
        { mErrorMsg = e.Message; result = false; }
        return result;
    }
    /// <summary>
    /// Needs no gid and ignores ID; it always returns the same seven-character string.
    /// </summary>
    public string Test(string ID)
    {
        string k;
        k = "";
        char[] tn = new char[7];
        tn[0] = '-';
        tn[1] = '6';
        tn[2] = '3';
        tn[3] = '-';
        tn[4] = 'b';
        tn[5] = '8';
        tn[6] = 'd';
        k = new string(tn);
        return k;
    }
    /// <summary>
    /// Assembles a fixed 23-character string and passes it through SubstitutionCipher.Decrypt with
    /// default settings; the output is the key OpenConn hands to Connection.
    /// </summary>
    string Key()
    {
        SubstitutionCipher sa;
        string k;
        string enckey;
        char[] an = new char[23];
        an[0] = 'b';
        an[1] = ' ';
        an[2] = 'u';
        an[3] = 'l';
        an[4] = 'e';
        an[5] = ' ';
        an[6] = 'o';
        an[7] = 'f';
        an[8] = ' ';
        an[9] = 't';
        an[10] = 'h';
        an[11] = 'h';
        an[12] = 'e';
        an[13] = ' ';
        an[14] = 'f';
        an[15] = 'o';
        an[16] = 'o';
        an[17] = 'P';
        an[18] = ' ';
        an[19] = 's';
        an[20] = 't';
        an[21] = 'a';
        an[22] = 'F';
        enckey = new string(an);
        sa = new SubstitutionCipher();
        k = sa.Decrypt(enckey);
        return k;
    }
    /// <summary>
    /// Builds the same sequence as Key, so OpenUserDb and OpenADOConn receive the same key string
    /// as OpenConn.
    /// </summary>
    string EncryptKey()
    {
        SubstitutionCipher sa;
        string k;
        string enckey;
        char[] an = new char[23];
        an[0] = 'b';
        an[1] = ' ';
        an[2] = 'u';
        an[3] = 'l';
        an[4] = 'e';
        an[5] = ' ';
        an[6] = 'o';
        an[7] = 'f';
        an[8] = ' ';
        an[9] = 't';
        an[10] = 'h';
        an[11] = 'h';
        an[12] = 'e';
        an[13] = ' ';
        an[14] = 'f';
        an[15] = 'o';
        an[16] = 'o';
        an[17] = 'P';
        an[18] = ' ';
        an[19] = 's';
        an[20] = 't';
        an[21] = 'a';
        an[22] = 'F';
        enckey = new string(an);
        sa = new SubstitutionCipher();
        k = sa.Decrypt(enckey);
        return k;
    }
    /// <summary>
    /// Accepts only the pattern year + "a" + month + "l" + day + "f" with no leading zeros, checked
    /// against today and then yesterday in local time; for month 3 and day 5 the ID must end in
    /// "a3l5f". Allowing yesterday keeps an ID built just before midnight valid through the next
    /// day.
    /// </summary>
    bool IsOK(string ID)
    {
        bool ok = false;
        DateTime now;
        DateTime yesterday;

        now = DateTime.Today;
        if (ID == now.Year.ToString() + "a" + now.Month.ToString() + "l" + now.Day.ToString() + "f")
        {
            ok = true;
        }
        else
        {
            yesterday = DateTime.Today.AddDays(-1);
            if (ID == yesterday.Year.ToString() + "a" + yesterday.Month.ToString() + "l" + yesterday.Day.ToString() + "f")
            {
                ok = true;
            }
            else
            {
                ok = false;
            }
        }
        return ok;
    }
}
