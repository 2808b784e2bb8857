/*
 * Decides whether a downloaded update file may be run. Check reads the certificate from the file,
 * then requires the expected publisher name in its subject, a chain that builds with online
 * revocation checking, and a WinVerifyTrust result of zero for the file itself. The tests
 * short-circuit in that order, and every failure or exception is shown in a message box, logged,
 * and returns false. The two structs mirror the native layouts passed to the imported function.
 */
using System;

using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace Mibelix.Banco.Update
{
    static class clsCheckSignature
    {
        public static bool Check(string file)
        {
            Log.Add("Zertifikat prüfen");
            // A missing file returns false without any message box.
            if (!File.Exists(file)) return false;
            try
            {
                X509Certificate cert = X509Certificate.CreateFromCertFile(file);
                string subj = cert.Subject;
                string issu = cert.Issuer;
                string alg = cert.GetKeyAlgorithm();

                // The chain and file checks run only when the subject matches; the subject test is
                // a substring match.
                if (subj.Contains("MIBELIX AG") && IsChainValid(cert) && IsFileSignatureValid(file))
                {
                    Log.Add("Zertifikat gültig: " + subj);
                    return true;
                }

                MessageBox.Show("Die Datei\n" + file + "\nhat keine gültige Signatur der MIBELIX AG!" + Environment.NewLine + subj,
                    "Warnung", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Log.Add("Die Datei " + file + " hat keine gültige Signatur der MIBELIX AG!");
                Log.Add("Subject=" + subj);
                Log.Add("Issuer=" + issu);
                return false;
            }
            catch (System.Security.Cryptography.CryptographicException cry)
            {
                MessageBox.Show("Die Update-Datei ist nicht korrekt signiert.\n" + file + 
                    "\n\n" + cry.Message, "Signatur-Prüfung", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Log.Add("Die Update-Datei ist nicht korrekt signiert\n" + file);
                Log.Add(cry.ToString());
                return false;
            }
            catch (Exception exc)
            {
                MessageBox.Show("Fehler bei Signatur-Prüfung der Datei\n" + file + "\n\n" + exc.ToString(),
                    "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Log.Add("Fehler bei Signatur-Prüfung der Datei\n" + file);
                Log.Add(exc.ToString());
                return false;
            }
        }

        /// <summary>
        /// CharSet.Unicode makes pcwszFilePath marshal as a wide string; cbStruct is filled at run
        /// time with the marshalled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WINTRUST_DATA pWVTData);

        /// <summary>
        /// Builds the file-info block in unmanaged memory, points WINTRUST_DATA at it and calls
        /// WinVerifyTrust twice: once to verify, then once to close, which releases the state the
        /// first call left in hWVTStateData. Only a result of 0 counts as valid; any other code is
        /// logged in hex.
        /// </summary>
        private static bool IsFileSignatureValid(string file)
        {
            Guid action = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"); // WINTRUST_ACTION_GENERIC_VERIFY_V2
            WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO();
            fileInfo.cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            fileInfo.pcwszFilePath = file;
            IntPtr pFile = Marshal.AllocHGlobal((int)fileInfo.cbStruct);
            // StructureToPtr also allocates a native copy of the path string, which
            // DestroyStructure frees in the finally block before the block itself is released.
            Marshal.StructureToPtr(fileInfo, pFile, false);
            try
            {
                WINTRUST_DATA data = new WINTRUST_DATA();
                data.cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
                data.dwUIChoice = 2; // WTD_UI_NONE
                data.dwUnionChoice = 1; // WTD_CHOICE_FILE
                data.pFile = pFile;
                data.dwStateAction = 1; // WTD_STATEACTION_VERIFY
                int result = WinVerifyTrust(IntPtr.Zero, action, ref data);
                data.dwStateAction = 2; // WTD_STATEACTION_CLOSE
                WinVerifyTrust(IntPtr.Zero, action, ref data);
                if (result != 0) Log.Add("Signatur der Datei ungültig: 0x" + result.ToString("X8"));
                return result == 0;
            }
            finally
            {
                Marshal.DestroyStructure(pFile, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(pFile);
            }
        }

        /// <summary>
        /// Builds the chain from an X509Certificate2 copy. Online revocation checking may query the
        /// network, and the root is left out of revocation checks. On failure, each chain status is
        /// logged before false is returned.
        /// </summary>
        private static bool IsChainValid(X509Certificate cert)
        {
            using (X509Certificate2 cert2 = new X509Certificate2(cert))
            using (X509Chain chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
                bool valid = chain.Build(cert2);
                if (!valid)
                {
                    foreach (X509ChainStatus status in chain.ChainStatus)
                    {
                        Log.Add("Zertifikatskette: " + status.StatusInformation);
                    }
                }
                return valid;
            }
        }
    }
}
