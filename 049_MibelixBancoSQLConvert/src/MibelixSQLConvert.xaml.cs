using System;
using System.Windows;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.SQLConvert
{
    /// <summary>
    /// Assistent zum Übertragen der aktuellen Datenbank auf einen SQL-Server: Start (Hinweise),
    /// Vorschau (führt die Konvertierung aus). Result ist 1 nach vollständiger Konvertierung.
    /// </summary>
    public partial class MibelixSQLConvert : Window
    {
        public Start s = new Start();
        public Vorschau v = new Vorschau();

        public MibelixSQLConvert(Mibelix.Banco.Db.Connection db, string pwdSql)
        {
            InitializeComponent();
            Global.gDB = db;
            Global.pwdSql = pwdSql ?? "";
            Global.gResult = 0;

            Owner = wiz.Owner;
            wiz.BtnCloseClicked += new EventHandler(OnWizardCloseClick);
            wiz.BtnFinishClicked += new EventHandler(OnWizardCloseClick);
            wiz.AddPage("Start", s, "");
            wiz.AddPage("Konvertierung", v, "Starten");
            wiz.ShowPage(0);
        }

        public int Result
        {
            get { return Global.gResult; }
        }

        private void OnWizardCloseClick(object sender, EventArgs e)
        {
            Close();
        }
    }
}
