using System;
using System.Diagnostics;
using System.Windows;

using Mibelix.Banco.Option;
using Mibelix.Banco.Sockets;

namespace Mibelix.Banco.Update
{
    /// <summary>Upgrade auf eine neue Programmversion (Abschnitt [Upgrade] der update.ini)</summary>
    public class MibelixUpgrade
    {
        /// <summary>Neue Version</summary>
        public string NewVersion { get; set; } = "";

        /// <summary>Datum der neuen Version (JJJJMMTT)</summary>
        public string Datum { get; set; } = "";

        /// <summary>Setup-Datei der neuen Version</summary>
        public string FileName { get; set; } = "";

        /// <summary>Info-Url</summary>
        public string InfoUrl { get; set; } = "";

        private string mUpdatePath = "";

        /// <summary>
        /// Liest den Abschnitt [Upgrade]. Steht dort unter "BLZ" eine Liste (durch Komma getrennt),
        /// gilt das Upgrade nur für diese Bankleitzahlen.
        /// </summary>
        public bool ReadIni(string iniFile, string blz)
        {
            string section = "Upgrade";
            NewVersion = clsINIFile.ReadIniValue(iniFile, section, "NewVersion");
            Datum = clsINIFile.ReadIniValue(iniFile, section, "Date");
            FileName = clsINIFile.ReadIniValue(iniFile, section, "FileName");
            InfoUrl = clsINIFile.ReadIniValue(iniFile, section, "InfoURL");
            mUpdatePath = System.IO.Path.GetDirectoryName(iniFile) + @"\";

            string blzListe = clsINIFile.ReadIniValue(iniFile, section, "BLZ");
            if (!string.IsNullOrEmpty(blzListe))
            {
                if (Array.IndexOf(blzListe.Replace(" ", "").Split(','), blz) < 0) return false;
            }
            return !string.IsNullOrEmpty(NewVersion) && !string.IsNullOrEmpty(FileName);
        }

        /// <summary>
        /// Fragt nach, lädt die Setup-Datei der neuen Version und startet sie, wenn ihre Signatur gültig ist.
        /// true: das Setup läuft, das Programm soll beendet werden.
        /// </summary>
        public bool StartWizard()
        {
            if (MessageBox.Show("Die neue Version " + NewVersion + " ist verfügbar.\n\nMöchten Sie sie jetzt herunterladen und installieren?",
                "Neue Version", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return false;

            string ziel = mUpdatePath + FileName;
            bool bOK = false;
            string fehler = "";
            Log.Add("Upgrade laden: " + FileName);

            MibelixProgress prg = new MibelixProgress("Neue Version", "Neue Version herunterladen", true);
            MibelixSocket sock = new MibelixSocket();
            BralaLia.SetProxy(sock);
            sock.Progress += (p) => prg.Dispatcher.Invoke(new Action(() => prg.Progress = p));
            sock.Complete += () => prg.Dispatcher.Invoke(new Action(() => { bOK = true; prg.Close(); }));
            sock.OnError += (code, description, source) => prg.Dispatcher.Invoke(new Action(() => { fehler = description; prg.Close(); }));
            prg.Cancel += () => sock.CancelDownload();
            sock.Download("https://www.updates.example/Update/Update10/" + FileName, ziel);
            prg.ShowDialog();

            if (!bOK)
            {
                if (fehler != "") MessageBox.Show("Fehler beim Herunterladen:\n\n" + fehler, "Neue Version", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            if (!clsCheckSignature.Check(ziel)) return false;

            Log.Add("Starte Upgrade " + FileName);
            Process.Start(new ProcessStartInfo(ziel));
            return true;
        }
    }
}
