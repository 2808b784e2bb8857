/*
 * Encrypts and decrypts strings with a key derived from a pass phrase. Encrypt draws a fresh
 * random salt and IV, derives a 256-bit key with Rfc2898DeriveBytes, and runs Rijndael in CBC mode
 * with PKCS7 padding. It returns Base64 of salt, IV and ciphertext joined in that order, and
 * Decrypt splits that layout apart and repeats the same derivation. When no pass phrase is given,
 * both methods fall back to the shared static _key, which GenerateKey builds once on first use.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace Mibelix.Banco.Comm
{
    public static class Crypter
    {
        /// <summary>
        /// Shared fallback pass phrase. It stays null until a call with an empty pass phrase
        /// triggers GenerateKey, and since it is public it can also be assigned from outside before
        /// that.
        /// </summary>
        public static string _key = null;
        /// <summary>
        /// Serves both as the derived key length (256 / 8 = 32 bytes) and as the Rijndael block
        /// size, so blocks and the IV are 32 bytes, not the 16 bytes of AES.
        /// </summary>
        private const int Keysize = 256;
        /// <summary>
        /// Encrypt and Decrypt must use the same iteration count, or the derived keys differ and
        /// decryption fails.
        /// </summary>
        private const int DerivationIterations = 1000;

        public static string Encrypt(string plainText, string passPhrase)
        {
            // Null and empty pass phrases both select the shared key. The null check on _key keeps
            // GenerateKey from running a second time, which would append to the existing key.
            if (string.IsNullOrEmpty(passPhrase))
            {
                if (_key == null)
                {
                    GenerateKey();
                }
                passPhrase = _key;
            }
            
    				// Salt and IV are new on every call, so encrypting the same text twice gives
    				// different output; both are stored in the result so Decrypt can rebuild the
    				// key and IV.
    				byte[] saltStringBytes = Generate256BitsOfRandomEntropy();
    				byte[] ivStringBytes = Generate256BitsOfRandomEntropy();
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations))
            {
                var keyBytes = password.GetBytes(Keysize / 8);
                using (var symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.BlockSize = Keysize;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;
                    using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, ivStringBytes))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                            {
                                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                                // FlushFinalBlock writes the padded last block; the memory stream
                                // length used to size the result array is only complete after this
                                // call.
                                cryptoStream.FlushFinalBlock();
                                // Result layout is 32 bytes of salt, 32 bytes of IV, then the
                                // ciphertext. Example: 10 bytes of UTF-8 text pad to one 32-byte
                                // block, giving 96 bytes and 128 Base64 characters.
                                byte[] cipherTextBytes = new byte[saltStringBytes.Length + ivStringBytes.Length + memoryStream.Length];
                                int i = 0;
                                Array.Copy(saltStringBytes, 0, cipherTextBytes, i, saltStringBytes.Length);
                                i += saltStringBytes.Length;
                                Array.Copy(ivStringBytes, 0, cipherTextBytes, i, ivStringBytes.Length);
                                i += ivStringBytes.Length;
                                Array.Copy(memoryStream.ToArray(), 0, cipherTextBytes, i, memoryStream.Length);

                                memoryStream.Close();
                                cryptoStream.Close();
                                return Convert.ToBase64String(cipherTextBytes);
                            }
                        }
                    }
                }
            }
        }

        public static string Decrypt(string cipherText, string passPhrase)
        {
            if (string.IsNullOrEmpty(passPhrase))
            {
                if (_key == null)
                {
                    GenerateKey();
                }
                passPhrase = _key;
            }
            
    				// Offsets mirror Encrypt's layout: bytes 0–31 are the salt, 32–63 the IV, and
    				// the rest the ciphertext. Input shorter than 64 bytes gives a negative array
    				// size and throws, as does text that is not valid Base64.
    				byte[] cipherTextBytesWithSaltAndIv = Convert.FromBase64String(cipherText);
            byte[] saltStringBytes = new byte[32];
            Array.Copy(cipherTextBytesWithSaltAndIv, 0, saltStringBytes, 0, saltStringBytes.Length);
            byte[] ivStringBytes = new byte[32];
            Array.Copy(cipherTextBytesWithSaltAndIv, 32, ivStringBytes, 0, ivStringBytes.Length);
            byte[] cipherTextBytes = new byte[cipherTextBytesWithSaltAndIv.Length - 64];
            Array.Copy(cipherTextBytesWithSaltAndIv, 64, cipherTextBytes, 0, cipherTextBytes.Length);
            
            using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations))
            {
                var keyBytes = password.GetBytes(Keysize / 8);
                using (var symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.BlockSize = Keysize;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;
                    using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, ivStringBytes))
                    {
                        using (var memoryStream = new MemoryStream(cipherTextBytes))
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                            {
                                // PKCS7 plaintext is never longer than its ciphertext, so the
                                // ciphertext length is a large enough buffer; the byte count
                                // returned by Read limits what is decoded.
                                var plainTextBytes = new byte[cipherTextBytes.Length];
                                var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                                memoryStream.Close();
                                cryptoStream.Close();
                                return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                            }
                        }
                    }
                }
            }
        }
        private static byte[] Generate256BitsOfRandomEntropy()
        {
            var randomBytes = new byte[32]; // 32 Bytes will give us 256 bits.
            var rngCsp = new RNGCryptoServiceProvider();
            rngCsp.GetBytes(randomBytes);
            return randomBytes;
        }
        private static void GenerateKey()
        {
            // Both comma and dot are removed, so the digit string is the same whichever decimal
            // separator the current culture uses in ToString.
            string e = Math.E.ToString().Replace(",", "").Replace(".", "");
            int laenge = e.Length;
            string pi = Math.PI.ToString().Replace(",", "").Replace(".", "");
            // For each character of the e digit string, a Random seeded with that digit picks an
            // index into the pi digit string, and that character is appended; appending to a null
            // string starts from empty, and fixed seeds give the same key on every run.
            for(int i = 0;i<laenge;i++)
            {
                string z = e[i].ToString();
                Random r = new Random(int.Parse(z));
                int x = r.Next(laenge);
                _key += pi[x].ToString();
            }
        }

    }

}
