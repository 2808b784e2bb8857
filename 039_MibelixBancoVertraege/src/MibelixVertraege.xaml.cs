/*
 * Hosts the three wizard pages in a window. It first copies the connection, accounts, categories
 * and account flag into Global, because the pages and the Global helpers read them from there. The
 * close button clears Global.Result, and finishing deletes a category database file. Either way,
 * closing the window also closes all three pages.
 */
using System;
using System.IO;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Vertraege {  
    public partial class MibelixVertraege : Window {
        public Konto k = new Konto();
        public Vorschau v = new Vorschau();
        public Zeitraum z = new Zeitraum();

        public MibelixVertraege(Connection db, MibelixKonten konten, MibelixKategorien kategorien, bool bKonten) {
            InitializeComponent();

            Global.Db = db;
            Global.Konten = konten;
            Global.Kats = kategorien;
            Global.bKonten = bKonten;
            Init();
        }
        public string Result {
            get { return Global.Result; }
        }

        /// <summary>
        /// Global.frm is set first so that Global.StartProgress can reach the window. Both grids
        /// get one brush for focused and unfocused selection, so a selected row keeps its colour
        /// after focus leaves the grid.
        /// </summary>
        private void Init() {
            Global.frm = this;
            Owner = wiz.Owner;
            Global.glArt = clsVertragsart.ArtItems();
            this.MaxWidth = wiz.MaxWidth;
            this.MaxHeight = wiz.MaxHeight;
            k.grdKonten.Resources[SystemColors.HighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
            k.grdKonten.Resources[SystemColors.InactiveSelectionHighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
            k.grdKonten.DataContext = wiz.GridColors;
            wiz.SetGridColors(k.grdKonten);
            k.grdKonten.RowHeight = wiz.RowHeight();
            v.grdVorschau.Resources[SystemColors.HighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
            v.grdVorschau.Resources[SystemColors.InactiveSelectionHighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
            v.grdVorschau.DataContext = wiz.GridColors;
            wiz.SetGridColors(v.grdVorschau);
            v.grdVorschau.RowHeight = wiz.RowHeight();

            wiz.BtnCloseClicked += new EventHandler(OnWizardCloseClick);
            wiz.BtnFinishClicked += new EventHandler(OnWizardFinishClick);
            // The pages are added in display order, and only then is the period option preset and
            // the account grid and preview filled.
            wiz.AddPage("Konto", k, "");
            wiz.AddPage("Zeitraum", z, "");
            wiz.AddPage("Vorschau", v, "");
            z.rbBereich.IsChecked = true;
            k.FillKontoGrid();
            v.SetParams();
        }

        private void OnWizardCloseClick(object sender, EventArgs e) {
            Global.Result = "";
            Close();
        }

        private void OnWizardFinishClick(object sender, EventArgs e) {
            // The path is joined without a separator, so gsPathAppData must end with one.
            // File.Delete does nothing if the file is absent.
            string sPath =  Global.gsPathAppData + "DB_Kategorien.mdb";

            File.Delete(sPath);
            Close();
        }

        /// <summary>
        /// Runs after both the close path and the finish path, because each of them ends in Close.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e) {
            k.Close();
            z.Close();
            v.Close();
        }
    }
}
