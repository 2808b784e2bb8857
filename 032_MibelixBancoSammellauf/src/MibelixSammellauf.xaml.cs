/*
 * Runs a wizard window with Start, Option and Vorschau pages for building a collective payment
 * run. Each constructor stores its arguments in the static Global fields before calling Init,
 * because Init reads the mode and GutLas flag from there. Init also publishes this window as
 * Global.gfrm, so static code such as clsLauf can reach the pages. The Finish button leaves
 * Global.gResult as "OK" and the Close button leaves it empty. The public properties only forward
 * Global fields, so a caller can read the outcome after the window has closed.
 */
using System;
using System.IO;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Mibelix;
using Mibelix.Banco;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Sammellauf
{
    /// <summary>
    /// Interaktionslogik für Sammellauf.xaml
    /// </summary>
    public partial class MibelixSammellauf : Window
    {
        #region Properties

        /// <summary>
        /// The pages are created as field initializers, so they already exist when the constructor
        /// body calls Init to wire them into the wizard.
        /// </summary>
        public Start s = new Start();
        public Vorschau v = new Vorschau();
        public Option o = new Option();

        /// <summary>
        /// These properties have no backing field of their own. They read and write static Global
        /// members, so the values outlive this window and are shared with every other class that
        /// uses Global.
        /// </summary>
        public bool Mandat { get { return Global.bMandat; } set { Global.bMandat = value; } }
        public Boolean SaveXML { get { return Global.bSaveXML; } }
        public Boolean Overwrite { get { return Global.bOverwrite; } }
        public Boolean Begleitzettel { get { return Global.bBegleit; } }
        public String XMLName { get { return Global.gXMLName; } }
        public Boolean ToAuftrag { get { return Global.bAuftragsliste; } }
        public Boolean SammelVerwaltung { get { return Global.bSammelVerwaltung; } set { Global.bSammelVerwaltung = value; } }
        public Int32 SammelID { get { return Global.SammelID; } set { Global.SammelID = value; } }
        public Int32 KontoID { get { return Global.KontoID; } set { Global.KontoID = value; } }
        /// <summary>
        /// Holds "OK" after Finish and an empty string after Close or after an error in CheckStart.
        /// </summary>
        public String Result { get { return Global.gResult; } }
        public String Log { get { return Global.Log; } }
        #endregion

        public MibelixSammellauf()
        {
            InitializeComponent();

            // Global.gDB is not set here, so Init works with whatever connection an earlier caller
            // left in Global.gDB.
            Init();
        }

        public MibelixSammellauf(Connection db)
        {
            InitializeComponent();

            Global.gDB = db;
            Init();
        }

        /// <summary>
        /// Modus is cast straight to Global.eModus. A GutLas of 1 selects the credit-transfer path
        /// in Init and clsLauf, and any other value selects direct debits. ID, sName and KontoID
        /// end up in the shared SammelID, gSammelName and KontoID fields.
        /// </summary>
        public MibelixSammellauf(Connection db, Int32 GutLas, Int32 Modus, Int32 ID = 0, String sName = "", Int32 KontoID = 0)
        {
            InitializeComponent();

            Global.gDB = db;
            Global.gGutLas = GutLas;
            Global.gModus = (Global.eModus)Modus;
            Global.SammelID = ID;
            Global.KontoID = KontoID;
            Global.gSammelName = sName;
            Init();
        }

        private void Init()
        {
            Owner = wiz.Owner;

            // This must run before the pages are filled and before clsLauf runs, because clsLauf
            // reads the start date, group, account list and grid through Global.gfrm.
            Global.gfrm = this;

            wiz.BtnCloseClicked += new EventHandler(OnWizardCloseClick);
            wiz.BtnFinishClicked += new EventHandler(OnWizardFinishClick);
            // The same brush is used for focused and unfocused selection, so a selected grid row
            // keeps its colour when the grid loses focus.
            this.Resources[SystemColors.HighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
            this.Resources[SystemColors.InactiveSelectionHighlightBrushKey] = wiz.GridColors.ZeileMarkiert;

            v.grdSammel.DataContext = wiz.GridColors;
            wiz.SetGridColors(v.grdSammel);
            v.grdSammel.RowHeight = wiz.RowHeight();
            Global.gsPathAppData = BralaLia.GetSetting(BralaLia.mibelixSettings.PathData);
            // Only the header styles of columns 1 to 3 get right alignment. Column 0 and any later
            // columns keep their default alignment.
            for (Int32 i = 0; i < v.grdSammel.Columns.Count; i++)
            {
                switch (i)
                {
                    case 1:
                    case 2:
                    case 3:
                        v.grdSammel.Columns[i].HeaderStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
                        break;
                }
            }
            // Pages are added in display order. In modSammel mode the Option page is skipped, and
            // clsLauf.GetKonten then limits the accounts to the one matching Global.KontoID.
            wiz.AddPage("Start", s, "");
            if (Global.gModus != Global.eModus.modSammel)
                wiz.AddPage("Option", o, "");
            wiz.AddPage("Vorschau", v, "Erstellen");

            // The accounts are loaded from the connection before the pages are filled. clsLauf
            // later reads each account's balance through Global.gKonten.ItemByID.
            Global.gKonten = new MibelixKonten();
            Global.gKonten.Fill(Global.gDB);

            s.FillGroups();
            s.SetDate();
            s.SetSammelName();

            o.FillKonten();
            o.FillTyp();
            o.SetFilename();

            v.SetOptions(o.rbOnline.IsChecked.Value);

            // Credit transfers have no SEPA sequence: clsLauf fills Sequenz only for direct
            // debits. So the pre checkbox and the sequence column are hidden.
            if (Global.gGutLas == 1)
            {
                s.chkPre.Visibility = Visibility.Collapsed;
                v.ColSequenz.Visibility = Visibility.Collapsed;
            }
        }

        /***** Wizard navigation ***********************************/
        private void OnWizardCloseClick(object sender, EventArgs e)
        {
            Global.gResult = "";
            Close();
        }

        private void OnWizardFinishClick(object sender, EventArgs e)
        {
            Global.gResult = "OK";
            // The folder is remembered as the LastDir setting only when the run saves XML. It is
            // taken from the file path currently in the Option page's text box.
            if (Global.bSaveXML)
            {
                String sDir = Path.GetDirectoryName(o.txtDatei.Text);
                BralaLia.SetSetting(BralaLia.mibelixSettings.LastDir, sDir);
            }
            Close();
        }
        /***** Ende Wizard navigation ***********************************/


        private void Window_Closed(object sender, EventArgs e)
        {
            // Each page gets its own Close call when the window closes.
            s.Close();
            o.Close();
            v.Close();
        }


        /// <summary>
        /// Sets Global.gResult to "OK" as soon as one standing transfer, or failing that one direct
        /// debit, is due for the first day of the current month. If nothing is due, gResult is left
        /// as it was. Example: on any day in March, Termin is 1 March. A computed date of 1 March
        /// passes the test, while 15 March fails because it is later than Termin.
        /// </summary>
        private void CheckStart()
        {
            try
            {
                DateTime NextTermin;
                DateTime Termin = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                // Only rows with Flags 0 are selected, plus rows flagged WIEDERHOLEN when
                // Global.bWiederholen is set. The closing parenthesis is added in both branches
                // below.
                String sSQL = "SELECT * FROM Zahlungen Z INNER JOIN Empfänger E ON E.ID = Z.EmpfID and Z.Typ = " + ((Int32)Global.eRecType.UEBERWEISUNG_EU).ToString() + " and (Z.Flags = 0";
                if (Global.bWiederholen)
                    sSQL += " or Z.Flags = " + ((Int32)Global.eFlags.WIEDERHOLEN).ToString() + ")";
                else
                    sSQL += ")";

                RecordSet rs = new RecordSet(sSQL, Global.gDB);
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // This is the default end date, used when no Letztmals value is stored for the
                    // row.
                    DateTime LastDate = new DateTime(2099, 1, 1);
                    if (!String.IsNullOrWhiteSpace(rs.GetValue("Letztmals")))
                    {
                        LastDate = MibelixProcs.ConvHbci2Date(rs.GetValue("Letztmals"));
                    }
                    NextTermin = Berechnung.GetNextTermin(Termin, MibelixProcs.ConvHbci2Date(rs.GetValue("NextTermin")), LastDate, rs.GetLong("Turnus"));
                    // The MinValue check drops rows whose computed date is DateTime.MinValue.
                    if (NextTermin.Month == Termin.Month && NextTermin.Year == Termin.Year && NextTermin <= Termin && NextTermin > DateTime.MinValue)
                    {
                        Global.gResult = "OK";
                        return;
                    }

                    rs.MoveNext();
                }
                rs.Close();
                // The debit scan repeats the transfer scan and is reached only when no transfer
                // was due.
                sSQL = "SELECT * FROM Zahlungen Z INNER JOIN Empfänger E ON E.ID = Z.EmpfID and Z.Typ = " + ((Int32)Global.eRecType.LASTSCHRIFT).ToString() + " and (Z.Flags = 0";
                if (Global.bWiederholen)
                    sSQL += " or Z.Flags = " + ((Int32)Global.eFlags.WIEDERHOLEN).ToString() + ")";
                else
                    sSQL += ")";


                rs = new RecordSet(sSQL, Global.gDB);
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    DateTime LastDate = new DateTime(2099, 1, 1);
                    if (!String.IsNullOrWhiteSpace(rs.GetValue("Letztmals")))
                    {
                        LastDate = MibelixProcs.ConvHbci2Date(rs.GetValue("Letztmals"));
                    }
                    NextTermin = Berechnung.GetNextTermin(Termin, MibelixProcs.ConvHbci2Date(rs.GetValue("NextTermin")), LastDate, rs.GetLong("Turnus"));
                    if (NextTermin.Month == Termin.Month && NextTermin.Year == Termin.Year && NextTermin <= Termin && NextTermin > DateTime.MinValue)
                    {
                        Global.gResult = "OK";
                        return;
                    }

                    rs.MoveNext();
                }
                rs.Close();


            }
            catch (Exception ex)
            {
                // Any exception shows the full exception text and clears Global.gResult.
                String s;
                s = "Ein Fehler ist aufgetreten:\r\n" + ex.ToString();
                MessageBox.Show(s, "Sammelüberweisunglauf erstellen", MessageBoxButton.OK, MessageBoxImage.Error);
                Global.gResult = "";
                return;
            }
        }
    }
}
