using System;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Archiv
{
    /// <summary>
    /// Fenster des Archiv-Assistenten: Start (Modus), dann je Modus Datum, Datei, Passwort und
    /// Vorschau (neues Archiv / zu einem Archiv hinzufügen) oder die Archivliste (Archiv laden).
    /// Result ist "comp" nach dem Archivieren, beim Laden der Pfad des gewählten Archivs.
    /// </summary>
    public class MibelixArchiv : Window
    {
        #region Seiten
        public MibelixWizard wiz = new MibelixWizard();
        public Start s = new Start();
        public Datum z = new Datum();
        public Datei d = new Datei();
        public Passwort p = new Passwort();
        public Vorschau v = new Vorschau();
        public Archives a = new Archives();
        #endregion

        public MibelixArchiv(Connection db, MibelixKonten konten, string sDBName, string sBackupPfad, bool bSQLServer)
        {
            Global.gDB = db;
            Global.gKonten = konten;
            Global.gDBName = sDBName;
            Global.gsBackupPfad = sBackupPfad;
            Global.IsSQLServer = bSQLServer;
            Global.gResult = "";
            Global.gsPathAppData = BralaLia.GetSetting(BralaLia.mibelixSettings.PathData);
            Title = "Archiv-Assistent";
            Width = 700;
            Height = 500;
            Content = wiz;
            Closed += Window_Closed;

            Global.gfrm = this;
            wiz.BtnCloseClicked += new EventHandler(OnWizardCloseClick);
            wiz.BtnFinishClicked += new EventHandler(OnWizardFinishClick);
            // Vorgabe vor AddPage: Start.OnLoad stellt SQL-Server-Datenbanken auf "Archiv laden" um
            s.rbNewArchive.IsChecked = true;
            Global.gModus = Global.eModus.Mod_NewArchive;
            wiz.AddPage("Start", s, "");
            SetArchive();
        }

        public string Result
        {
            get { return Global.gResult; }
        }

        /// <summary>Stellt die Seiten nach dem Start für den gewählten Modus zusammen.</summary>
        public void SetArchive()
        {
            wiz.RemoveAllButFirstPage();
            if (Global.gModus == Global.eModus.Mod_LoadArchive)
            {
                wiz.AddPage("Archive", a, "Laden");
                a.SetFilename();
                return;
            }
            wiz.AddPage("Datum", z, "");
            wiz.AddPage("Datei", d, "");
            if (Global.gModus == Global.eModus.Mod_NewArchive)
                wiz.AddPage("Passwort", p, "");
            wiz.AddPage("Vorschau", v, "Starten");
            d.SetFilename();
        }

        private void OnWizardCloseClick(object sender, EventArgs e)
        {
            Global.gResult = "";
            Close();
        }

        private void OnWizardFinishClick(object sender, EventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            s.Close();
            z.Close();
            d.Close();
            p.Close();
            v.Close();
            a.Close();
        }
    }
}
