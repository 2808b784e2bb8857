using System;

namespace Mibelix.Banco.Login
{
    /// <summary>
    /// Verschleierung gespeicherter Zugangsdaten (Proxy-Passwort, SQL-Server-Anmeldung) mit der
    /// Substitution aus SubstitutionCipher (053), derselben, die clsSecure.SubDecrypt benutzt:
    /// was Encrypt schreibt, liest Connection später mit clsSecure.SubDecrypt. Die Hex-Form ist
    /// für die XML-Optionen gedacht.
    /// </summary>
    public static class clsSubCrypt
    {
        public static string Encrypt(string plaintext)
        {
            if (string.IsNullOrEmpty(plaintext)) return "";
            return new SubstitutionCipher().Encrypt(plaintext);
        }

        public static string Decrypt(string ciphertext)
        {
            if (string.IsNullOrEmpty(ciphertext)) return "";
            return new SubstitutionCipher().Decrypt(ciphertext);
        }

        public static string EncryptToHex(string plaintext)
        {
            if (string.IsNullOrEmpty(plaintext)) return "";
            return new SubstitutionCipher().EncryptEx(plaintext);
        }

        /// <summary>
        /// Ein leerer Wert gibt "", ungültiger Hex-Text ebenfalls.
        /// </summary>
        public static string DecryptFromHex(string hex)
        {
            if (string.IsNullOrEmpty(hex)) return "";
            return new SubstitutionCipher().DecryptEx(hex);
        }
    }
}
