/*
 * Tests of the security file. Each test gets its own temp directory, which the constructor sets as
 * gsPathAppData and Dispose deletes. NeueDatei(datei, pin) creates a file and Lese reopens it with
 * a PIN. The tests build HBCI messages by hand, with binary fields written as @length@ followed by
 * raw bytes, and play the bank's part with RSACryptoServiceProvider and TripleDES. They check
 * MibelixSecMed, MibelixCrypt and MibelixNachrichtDatei against that. Binaer and Zahl serve the
 * last test, which verifies the signature by hand.
 */
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using Mibelix.Banco.Crypt;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Misc;
using Mibelix.Banco.Procs;
using Xunit;

namespace Mibelix.Tests
{
    /// <summary>
    /// Sicherheitsdatei (014): anlegen, mit PIN lesen, PIN ändern, Bankschlüssel aus HIISA
    /// übernehmen und eine mit dem Chiffrierschlüssel verschlüsselte Antwort entschlüsseln.
    /// </summary>
    public class KeyFileTests : IDisposable
    {
        /// <summary>
        /// ISO-8859-1 maps every byte 0–255 to one char and back. This lets keys and ciphertexts be
        /// embedded in message strings and recovered unchanged.
        /// </summary>
        private static readonly Encoding Iso = Encoding.GetEncoding("iso-8859-1");
        /// <summary>
        /// A new Guid for each test instance keeps concurrent runs from sharing a directory.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "mibelix014_" + Guid.NewGuid().ToString("N"));

        public KeyFileTests()
        {
            Directory.CreateDirectory(mDir);
            // gsPathAppData is static, so each test's constructor overwrites the value left by the
            // one before.
            Mibelix.Banco.Crypt.Global.gsPathAppData = mDir + Path.DirectorySeparatorChar;
        }

        public void Dispose()
        {
            // Cleanup errors are swallowed so that a file still held open cannot fail the test.
            try { Directory.Delete(mDir, true); } catch { }
        }

        /// <summary>
        /// A 1024-bit file is created with version v32, which gives format MIBELIX1716. NewDisk
        /// returns false when the file already exists, and the assert message shows the error text.
        /// </summary>
        private MibelixSecMed NeueDatei(string datei, string pin)
        {
            MibelixSecMed sec = new MibelixSecMed();
            sec.User.SecVersion = eVersion.v32;
            sec.User.MediumPIN = pin;
            sec.User.Benutzerkennung = "KUNDE1";
            sec.User.DiskFileName = datei;
            sec.User.KeyLen = 1024;
            sec.User.BLZ = "12345678";
            Assert.True(sec.Disk.NewDisk(false), sec.Error.ErrorAsString);
            return sec;
        }

        /// <summary>
        /// Nothing is asserted here. Callers check Disk.Geladen, because a wrong PIN leaves it
        /// false instead of throwing.
        /// </summary>
        private static MibelixSecMed Lese(string datei, string pin)
        {
            MibelixSecMed sec = new MibelixSecMed();
            sec.User.DiskFileName = datei;
            sec.User.MediumPIN = pin;
            sec.Disk.ReadDisk();
            return sec;
        }

        [Fact]
        public void NeueDatei_FormatWieCheckDateiZumModus()
        {
            // Each mode is turned into a file version by SecModus2EVersion, and GetDiskFormat then
            // reads the written file back to get its format.
            Assert.Equal(eDiskFormat.OS2, NeueDatei(HbSecModus.RDH1));
            Assert.Equal(eDiskFormat.ALFOS2, NeueDatei(HbSecModus.RDH2));
            Assert.Equal(eDiskFormat.MIBELIX1716, NeueDatei(HbSecModus.RDH10));
            Assert.Equal(eDiskFormat.MIBELIX1720, NeueDatei(HbSecModus.RAH10));
        }

        private eDiskFormat NeueDatei(HbSecModus modus)
        {
            // The file is named after the mode, so the four files don't collide.
            string datei = Path.Combine(mDir, modus.ToString() + ".key");
            MibelixSecMed sec = new MibelixSecMed();
            sec.User.SecVersion = MibelixMisc.SecModus2EVersion(modus);
            sec.User.Modus = modus;
            sec.User.MediumPIN = "123456";
            sec.User.DiskFileName = datei;
            sec.User.KeyLen = 1024;
            Assert.True(sec.Disk.NewDisk(false), sec.Error.ErrorAsString);
            return sec.Disk.GetDiskFormat(datei);
        }

        [Fact]
        public void NeueDatei_LesenNurMitRichtigerPin_PinAenderung()
        {
            string datei = Path.Combine(mDir, "neu.key");
            MibelixSecMed neu = NeueDatei(datei, "123456");
            Assert.Equal(eDiskFormat.MIBELIX1716, neu.Disk.GetDiskFormat(datei));
            // A second NewDisk on an existing path returns false and leaves the file as it was.
            Assert.False(neu.Disk.NewDisk(false));   // vorhandene Datei wird nicht ersetzt

            MibelixSecMed gelesen = Lese(datei, "123456");
            Assert.True(gelesen.Disk.Geladen);
            Assert.Equal("KUNDE1", gelesen.User.Benutzerkennung);
            Assert.Equal("12345678", gelesen.User.BLZ);
            // The public signing key survives the write and read, and the encryption key has the
            // 1024 bits requested in NeueDatei.
            Assert.Equal(neu.secMedium.UserSign.PublicKey, gelesen.secMedium.UserSign.PublicKey);
            Assert.Equal(1024, gelesen.secMedium.UserCrypt.Laenge);

            MibelixSecMed falsch = Lese(datei, "654321");
            Assert.False(falsch.Disk.Geladen);
            // A wrong PIN shows up as error code KEY_DECRYPTERROR on the disk object.
            Assert.Equal(Mibelix.Banco.Chipcard.MibelixError.KEY_DECRYPTERROR, falsch.Disk.Errorcode);

            // After ChangePIN, the file opens only with the new PIN.
            Assert.True(gelesen.Disk.ChangePIN("999999"));
            Assert.False(Lese(datei, "123456").Disk.Geladen);
            Assert.True(Lese(datei, "999999").Disk.Geladen);
        }

        [Fact]
        public void Bankschluessel_UndVerschluesselteAntwort()
        {
            string datei = Path.Combine(mDir, "bank.key");
            MibelixSecMed sec = NeueDatei(datei, "123456");

            // HIISA mit dem öffentlichen Chiffrierschlüssel der Bank (2048 Bit)
            byte[] bankModulus;
            using (RSACryptoServiceProvider bank = new RSACryptoServiceProvider(2048))
            {
                // With PersistKeyInCsp false, no key container is left behind. Only the public
                // modulus leaves this block.
                bank.PersistKeyInCsp = false;
                bankModulus = bank.ExportParameters(false).Modulus;
            }
            // The bank key goes in as a binary field of modulus length, followed by the exponent
            // bytes 1, 0, 1 (65537, big-endian).
            string hiisa = "HNHBK:1:3+000000000100+300+DLG1+1'" +
                "HIISA:3:3:4+2+124+280:12345678:KUNDE1:V:1:1+5:2:10:@" + bankModulus.Length + "@" + Iso.GetString(bankModulus) + ":12:@3@" + Iso.GetString(new byte[] { 1, 0, 1 }) + ":13'" +
                "HNHBS:4:1+1'";
            // LengthBankKeys only reports the key length, while WriteBankKeys also stores the key.
            // Re-reading the file then yields the same modulus.
            Assert.Equal(2048, sec.Disk.LengthBankKeys(new MibelixNachrichtBase(hiisa)));
            Assert.Equal(2048, sec.WriteBankKeys(new MibelixNachrichtBase(hiisa)));
            Assert.Equal(bankModulus, Lese(datei, "123456").secMedium.BankCrypt.PublicKey);

            // Antwort: Sitzungsschlüssel (2-Key-Triple-DES) mit dem Chiffrierschlüssel des Benutzers, Daten CBC mit IV 0
            byte[] sitzung = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
            byte[] schluessel;
            using (RSACryptoServiceProvider user = new RSACryptoServiceProvider())
            {
                user.PersistKeyInCsp = false;
                user.ImportParameters(new RSAParameters { Modulus = sec.secMedium.UserCrypt.PublicKey, Exponent = sec.secMedium.UserCrypt.Exponent });
                // Only the user's public key is imported. Encrypt with false uses PKCS#1 v1.5
                // padding.
                schluessel = user.Encrypt(sitzung, false);
            }
            string inhalt = "HIRMG:3:2+0010::Nachricht entgegengenommen.'";
            byte[] klar = Iso.GetBytes(inhalt);
            // Padding adds between 1 and 8 bytes, and the last byte holds the count. This text is
            // 44 bytes long, so fill is 4: three zero bytes and then 4, giving 48 bytes.
            int fuell = 8 - klar.Length % 8;
            byte[] aufgefuellt = new byte[klar.Length + fuell];
            Array.Copy(klar, aufgefuellt, klar.Length);
            aufgefuellt[aufgefuellt.Length - 1] = (byte)fuell;
            byte[] chiffrat;
            using (TripleDES des = TripleDES.Create())
            {
                des.Mode = CipherMode.CBC;
                // Padding is done by hand above, so the cipher adds none. The IV is eight zero
                // bytes.
                des.Padding = PaddingMode.None;
                using (ICryptoTransform t = des.CreateEncryptor(sitzung, new byte[8]))
                    chiffrat = t.TransformFinalBlock(aufgefuellt, 0, aufgefuellt.Length);
            }
            // HNVSK carries the encrypted session key as a binary field and HNVSD the ciphertext.
            // The receiver below is given only the file name and PIN.
            string antwort = "HNHBK:1:3+000000000200+300+DLG1+2'" +
                "HNVSK:998:3+PKA:998+4+1+1::0+1:20240101:120000+2:2:13:@" + schluessel.Length + "@" + Iso.GetString(schluessel) + ":5:1+280:12345678:KUNDE1:V:1:1+0'" +
                "HNVSD:999:1+@" + chiffrat.Length + "@" + Iso.GetString(chiffrat) + "'" +
                "HNHBS:5:1+2'";

            MibelixSecMed empfang = new MibelixSecMed();
            empfang.User.DiskFileName = datei;
            empfang.User.MediumPIN = "123456";
            MibelixNachrichtBase nachricht = new MibelixCrypt(empfang).Decrypt(Iso.GetBytes(antwort));
            Assert.NotNull(nachricht);
            Assert.Contains("Nachricht entgegengenommen", nachricht.ToString());
            // Decrypt returns the inner segments in place of HNVSD.
            Assert.DoesNotContain("HNVSD", nachricht.ToString());
        }

        /// <summary>Binärwert @n@... direkt hinter dem ersten Vorkommen von 'vor'.</summary>
        private static byte[] Binaer(string text, string vor)
        {
            // p skips vor and the opening '@', q is the closing '@', and the n bytes after it are
            // returned. For example, "@256@" yields 256 bytes.
            int p = text.IndexOf(vor) + vor.Length + 1;
            int q = text.IndexOf('@', p);
            int n = int.Parse(text.Substring(p, q - p));
            return Iso.GetBytes(text.Substring(q + 1, n));
        }

        private static BigInteger Zahl(byte[] be)
        {
            // BigInteger reads little-endian two's complement. Reversing the big-endian bytes and
            // appending a zero byte gives the same unsigned value.
            return new BigInteger(Enumerable.Reverse(be).Concat(new byte[] { 0 }).ToArray());
        }

        /// <summary>
        /// Nachricht einer Schlüsseldatei (025 MibelixNachrichtDatei mit diesem Medium): die Bank
        /// entschlüsselt den Sitzungsschlüssel mit ihrem privaten Schlüssel und damit die Nutzdaten und
        /// prüft die PSS-Signatur mit dem öffentlichen Signierschlüssel des Benutzers.
        /// </summary>
        [Fact]
        public void Nachricht_SigniertUndVerschluesselt_BankPrueftUndEntschluesselt()
        {
            string datei = Path.Combine(mDir, "rdh10.key");
            MibelixSecMed sec = NeueDatei(datei, "123456");

            using (RSACryptoServiceProvider bank = new RSACryptoServiceProvider(2048))
            {
                bank.PersistKeyInCsp = false;
                byte[] mod = bank.ExportParameters(false).Modulus;
                string hiisa = "HNHBK:1:3+000000000100+300+DLG1+1'" +
                    "HIISA:3:3:4+2+124+280:12345678:KUNDE1:V:1:1+5:2:10:@" + mod.Length + "@" + Iso.GetString(mod) + ":12:@3@" + Iso.GetString(new byte[] { 1, 0, 1 }) + ":13'" +
                    "HNHBS:4:1+1'";
                Assert.Equal(2048, sec.WriteBankKeys(new MibelixNachrichtBase(hiisa)));

                MibelixSecMed medium = new MibelixSecMed();
                medium.User.DiskFileName = datei;
                medium.User.MediumPIN = "123456";
                // SignaturID starts at 7. The signature header must carry 7, and afterwards the
                // value has moved to 8.
                MibelixZugang zugang = new MibelixZugang() { BLZ = "12345678", Benutzerkennung = "KUNDE1", KundenID = "KUNDE1", KundenSystemID = "SYS1",
                    Modus = HbSecModus.RDH_10, Medium = HbMedium.DISK, SignaturID = 7 };
                // The message's medium reads the same file, which by now holds the bank key.
                MibelixNachrichtDatei msg = new MibelixNachrichtDatei(zugang, new MibelixSendData() { DialogID = "D1", NachrichtenNr = 2 }, null) { SecMed = medium };
                MibelixSegment syn = new MibelixSegment("HKSYN", 3);
                syn.SetValue(Elements.Synchronisierungsmodus, "2");
                msg.Segmente.Add(syn);
                byte[] daten = msg.GetBytes();
                string text = Iso.GetString(daten);

                // The header's 12-digit length equals the full byte count of the message. HKSYN
                // appears only encrypted, never in plain text.
                Assert.StartsWith("HNHBK:1:3+" + daten.Length.ToString("D12") + "+300+D1+2'HNVSK:998:3+RDH:10+4+1+1::SYS1+1:", text);
                Assert.Contains(":6:1+280:12345678:KUNDE1:V:1:1+0'HNVSD:999:1+@", text);
                Assert.EndsWith("'HNHBS:5:1+2'", text);
                Assert.DoesNotContain("HKSYN", text);
                Assert.Equal(8, zugang.SignaturID);

                // Bank: Sitzungsschlüssel (PKCS#1) und Nutzdaten (2-Key-Triple-DES, CBC, IV 0)
                byte[] sitzung = bank.Decrypt(Binaer(text, "+2:2:13:"), false);
                Assert.Equal(16, sitzung.Length);
                byte[] chiffrat = Binaer(text, "HNVSD:999:1+");
                byte[] klar;
                using (TripleDES des = TripleDES.Create())
                {
                    des.Mode = CipherMode.CBC;
                    des.Padding = PaddingMode.None;
                    using (ICryptoTransform t = des.CreateDecryptor(sitzung, new byte[8]))
                        klar = t.TransformFinalBlock(chiffrat, 0, chiffrat.Length);
                }
                // The last byte gives the padding count, which is cut off, as in the padding step
                // of the previous test.
                string inhalt = Iso.GetString(klar, 0, klar.Length - klar[klar.Length - 1]);
                Assert.StartsWith("HNSHK:2:4+RDH:10+1+", inhalt);
                Assert.Contains("+1::SYS1+7+1:", inhalt);
                Assert.Contains("+1:3:1+6:10:19+280:12345678:KUNDE1:S:1:1'HKSYN:3:3+2'HNSHA:4:2+", inhalt);

                // Signatur: RSASSA-PSS mit SHA-256 über Signaturkopf und Nutzdaten
                int hnsha = inhalt.IndexOf("HNSHA:");
                // This relies on "++" first occurring in HNSHA, directly before the signature
                // field.
                byte[] signatur = Binaer(inhalt, "++");
                byte[] n = sec.secMedium.UserSign.PublicKey;
                // Raw RSA with the public key gives EM as a little-endian number. The loop turns
                // it into big-endian at modulus length; missing leading zeros stay zero and a sign
                // byte from ToByteArray is dropped.
                byte[] le = BigInteger.ModPow(Zahl(signatur), Zahl(sec.secMedium.UserSign.Exponent), Zahl(n)).ToByteArray();
                byte[] em = new byte[n.Length];
                for (int i = 0; i < em.Length && i < le.Length; i++) em[em.Length - 1 - i] = le[i];
                // A PSS encoding ends in the trailer byte 0xBC.
                Assert.Equal(0xBC, em[em.Length - 1]);
                using (SHA256 sha = SHA256.Create())
                {
                    // EM is maskedDB, then the 32-byte hash H, then 0xBC. For a 1024-bit key, EM
                    // has 128 bytes and dbLen is 95.
                    int dbLen = em.Length - 33;
                    byte[] h = em.Skip(dbLen).Take(32).ToArray();
                    byte[] db = new byte[dbLen];
                    // MGF1 hashes H with a 4-byte big-endian counter until dbLen bytes are
                    // produced. 95 bytes need three hashes, so the counter fits in the low byte.
                    for (int pos = 0, z = 0; pos < dbLen; z++)
                        foreach (byte b in sha.ComputeHash(h.Concat(new byte[] { 0, 0, 0, (byte)z }).ToArray()))
                            if (pos < dbLen) { db[pos] = (byte)(em[pos] ^ b); pos++; }
                    // The top bit lies outside the encoded bit length, so it is cleared before
                    // checking DB.
                    db[0] &= 0x7F;
                    // DB must be zero bytes, then 0x01, then a 32-byte salt.
                    Assert.True(db.Take(dbLen - 33).All(b => b == 0));
                    Assert.Equal(1, db[dbLen - 33]);
                    // M' is eight zero bytes, then SHA-256 of the signed data, then the salt. The
                    // signature holds only if SHA-256(M') equals H.
                    byte[] m = new byte[8].Concat(sha.ComputeHash(Iso.GetBytes(inhalt.Substring(0, hnsha)))).Concat(db.Skip(dbLen - 32)).ToArray();
                    Assert.Equal(h, sha.ComputeHash(m));
                }
            }
        }
    }
}
