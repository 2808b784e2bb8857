using System;

using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace Mibelix.Banco.Update
{
    static class clsCheckSignature
    {
        public static bool Check(string file)
        {
            Log.Add("Zertifikat prüfen");
            if (!File.Exists(file)) return false;
            try
            {
                X509Certificate cert = X509Certificate.CreateFromCertFile(file);
                string subj = cert.Subject;
                string issu = cert.Issuer;
                string alg = cert.GetKeyAlgorithm();

                if (subj.Contains("MIBELIX AG") && IsChainValid(cert))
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
