/*
 * Shows a WPF window listing payment recipients from the Empfänger table and, for the selected
 * recipient, its payment templates from Zahlungen. Window_Loaded loads every recipient into
 * grdEmpf through ShowEmpfaenger, and the search box reloads the list through SucheEmpfaenger.
 * Selecting a row goes through FindEmpf, which sets EmpfId and refills grdZahl through
 * zeigeZahlungen. The edit dialogs and the delete handlers work on the shared recordsets mRsEmpf
 * and mRsZahl and then reload the grids. In search mode the caller reads Result, EmpfId and ZahlId
 * after the window closes.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.WpfControls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Mibelix.Banco.WpfControls
{
	/// <summary>
	/// Interaktionslogik für frmEmpfListe.xaml
	/// </summary>
	public partial class frmEmpfListe : Window
    {
        #region "fields"
        Connection mDb = null;
        /// <summary>
        /// Set to true only by the buttons and the double-click that pick a recipient in search
        /// mode; exposed through Result.
        /// </summary>
        bool mbResult = false;
        bool mbSuchModus = false;
        private RecordSet mRsEmpf = null;
        private RecordSet mRsZahl = null;
        private MibelixKategorien mKats;
		private MibelixKonten mKonten = null;
        /// <summary>
        /// Column keys for grdEmpf; where a key matches a database field name (Name, Notiz, Ort,
        /// Skonto, Anzahl) it is also used to read the recordset.
        /// </summary>
        private const string COL_NAM = "Name";
        private const string COL_NOT = "Notiz";
        private const string COL_IBA = "IBAN";
        private const string COL_BIC = "BIC";
        private const string COL_BNK = "Institut";
        private const string COL_BOR = "Bankort";
        private const string COL_STR = "Straße";
        private const string COL_ORT = "Ort";
        private const string COL_MAN = "Mandatsref";
        private const string COL_SKT = "Skonto";
        private const string COL_ZUL = "zuletzt";
        private const string COL_ANZ = "Anzahl";
        /// <summary>
        /// Column indices for grdZahl, filled in this order by zeigeZahlungen.
        /// </summary>
        private const int ZAH_KAT = 0;
        private const int ZAH_BET = 1;
        private const int ZAH_TXT = 2;
        private const int ZAH_REF = 3;
        private const int ZAH_VWZ = 4;
        private const int ZAH_NOT = 5;
        #endregion

        #region "init"
        public frmEmpfListe()
        {

            InitializeComponent();
            this.Owner = Global.Owner;
        }
        /// <summary>
        /// Search mode hides the OK button and shows the two pick buttons, and it turns off the
        /// options control's management mode. SelEmpfID preselects a recipient once the list is
        /// shown. If setup throws, the message is shown and the window is still returned.
        /// </summary>
        public frmEmpfListe(Connection db, MibelixKategorien kats, MibelixKonten konten, bool SuchModus, int SelEmpfID = 0)
        {
            try
            {
                InitializeComponent();
                this.Owner = Global.Owner;
                this.dock.Init(spDock, spHeader);
                this.empfOptions.IsVerwaltung = !SuchModus;
                mbSuchModus = SuchModus;
                mDb = db;
                mKats = kats;
                mKonten = konten;
                this.EmpfId = SelEmpfID;
                // Stored in the static GetKat holder so that KatToStringConverter can resolve
                // category names; the last window constructed sets it for all of them.
                GetKat.KatClass = kats;
                if (SuchModus)
                {
                    this.cmdOk.Visibility = Visibility.Collapsed;
                    this.cmdEmpf.Visibility = Visibility.Visible;
					this.cmdVorl.Visibility = Visibility.Visible;
				}

                this.Background = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.BackGrndContainer1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "frmEmpfListe Init");
            }
        }
        #endregion

        #region "events"

        #region "clicked"
        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void ShowForm()
        {
            
            // Initial load of all recipients, sorted by name.
            this.mRsEmpf = new RecordSet("SELECT * FROM Empfänger ORDER BY Name", mDb);
            ShowEmpfaenger();
        }
        private void cmdEmpfDelete_Click(object sender, RoutedEventArgs e)
        {
            LoescheEmpf();
        }

        private void cmdEmpfEdit_Click(object sender, RoutedEventArgs e)
        {
			// Editing needs exactly one selected row; FindEmpf positions mRsEmpf on that record
			// before the recordset is handed to the dialog.
			if (grdEmpf.SelectedRows.Count == 1)
			{
                FindEmpf(grdEmpf.SelectedRows[0]);
				frmEmpfEdit frm = new frmEmpfEdit(this.mDb, this.mRsEmpf, true);
                frm.Owner = this;
				frm.ShowDialog();
				if (frm.Result)
				{
					SucheEmpfaenger(txtSuche.Text);
				}
			}
		}

        private void cmdEmpfNew_Click(object sender, RoutedEventArgs e)
        {
            // The list is reloaded after the dialog even when nothing was saved, so a new
            // recipient shows up under the current search text.
            frmEmpfEdit frm = new frmEmpfEdit(this.mDb, this.mRsEmpf, false);
            frm.Owner = this;
            frm.ShowDialog();
            SucheEmpfaenger(txtSuche.Text);
        }
        /// <summary>
        /// Rebuilds grdEmpf from the current position of mRsEmpf to its end. All action buttons are
        /// disabled first and are enabled again only by FindEmpf, or partly by the EmpfId
        /// preselection below.
        /// </summary>
        private void ShowEmpfaenger()
        {
            try
            {
                cmdZahlDelete.IsEnabled = false;
                cmdZahlEdit.IsEnabled = false;
                cmdZahlNew.IsEnabled = false;
                cmdEmpfDelete.IsEnabled = false;
                cmdEmpfEdit.IsEnabled = false;
                int row = 0;
                this.grdEmpf.Init(MibelixGridBase.eModus.EmpfEdit);
                while (!mRsEmpf.EOF)
                {
                    // The grid grows one row per record, so Rows always equals the number of
                    // records read so far.
                    grdEmpf.Rows = row + 1;
                    grdEmpf.SetText(row, COL_NAM, mRsEmpf.GetValue(COL_NAM).Replace('\t',' '));
                    grdEmpf.SetText(row, COL_NOT, mRsEmpf.GetValue(COL_NOT));
                    grdEmpf.SetText(row, COL_IBA, mRsEmpf.GetValue("KontoNummer"));
                    grdEmpf.SetText(row, COL_BIC, mRsEmpf.GetValue("Bankleitzahl"));
                    grdEmpf.SetText(row, COL_BNK, mRsEmpf.GetValue("BankName"));
                    grdEmpf.SetText(row, COL_BOR, mRsEmpf.GetValue("BankOrt"));
                    grdEmpf.SetText(row, COL_STR, mRsEmpf.GetValue("Strasse"));
                    grdEmpf.SetText(row, COL_ORT, mRsEmpf.GetValue(COL_ORT));
                    grdEmpf.SetText(row, COL_SKT, mRsEmpf.GetValue(COL_SKT));
                    // Only the part before the first tab is shown; a value without a tab is shown
                    // unchanged.
                    string[] parts = mRsEmpf.GetValue("MandatsRef").Split('\t');
                    grdEmpf.SetText(row, COL_MAN, parts[0]);
                    string ds = mRsEmpf.GetValue("Datum");
                    // Values that are already eight characters long are shown as they are; any
                    // other non-null value, including an empty one, goes through
                    // ConvDateString2Hbci.
                    if (ds != null && ds.Length != 8)
                    {
                        ds = MibelixProcs.ConvDateString2Hbci(ds);
                    }
                    grdEmpf.SetText(row, COL_ZUL, ds);
                    grdEmpf.SetText(row, COL_ANZ, mRsEmpf.GetLong(COL_ANZ).ToString());
                    // The record ID is kept as row data; selection handlers and deletes read it
                    // back as the recipient ID.
                    grdEmpf.SetRowData(row, mRsEmpf.GetLong("ID"));

                    row++;
                    mRsEmpf.MoveNext();
                }
                grdEmpf.SetItemSource();
                tbAnzahl.Text = "(" + row.ToString() + " Empfänger)";
                // Restores the preselected or last selected recipient after every reload and loads
                // its templates.
                if (this.EmpfId > 0)
                {
                    grdEmpf.SelectRowWithID(EmpfId);
                    zeigeZahlungen();
                    cmdEmpfEdit.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ShowEmpfaenger");
            }
        }

        private void cmdZahlNew_Click(object sender, RoutedEventArgs e)
        {
            // mRsZahl is passed so the dialog can add the new template to the same recordset that
            // zeigeZahlungen reads.
            frmZahlEdit frm = new frmZahlEdit(this.mDb, this.mRsZahl, mKats, this.EmpfId, false);
            frm.Owner = this;
            frm.ShowDialog();
            if (frm.Result)
            {
                zeigeZahlungen();
            }
        }


        private void cmdZahlDelete_Click(object sender, RoutedEventArgs e)
        {
            if (grdZahl.SelectedRows.Count > 0)
            {
                string sAnz = " Zahlungsvorlage";
                if (grdZahl.SelectedRows.Count > 1)
                {
                    // Builds the German plural; for 3 selected rows the question reads "Möchten
                    // Sie die markierten 3 Zahlungsvorlagen löschen?".
                    sAnz = "n " + grdZahl.SelectedRows.Count.ToString() + " Zahlungsvorlagen";
                }
                if (MessageBox.Show("Möchten Sie die markierte" + sAnz + " löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    for (int i = 0; i < grdZahl.SelectedRows.Count; i++)
                    {
                        // SelectedRows yields integer record IDs, which are put straight into the
                        // statement.
                        this.mDb.Execute("DELETE FROM Zahlungen WHERE ID = " + this.grdZahl.SelectedRows[i].ToString());
                    }
                    zeigeZahlungen();
                }
            }
        }
        /// <summary>
        /// Reopens mRsZahl for the current EmpfId and rebuilds grdZahl. The old recordset is closed
        /// first, so after the first check mRsZahl is always null and a fresh one is created. Only
        /// templates with Typ 0 are listed; LoescheEmpf deletes the same subset.
        /// </summary>
        private void zeigeZahlungen()
        {
            if (this.mRsZahl != null)
            {
                this.mRsZahl.Close();
                this.mRsZahl = null;
            }
            if (this.mRsZahl == null) this.mRsZahl = new RecordSet();
            this.mRsZahl.Open("SELECT * FROM Zahlungen WHERE Typ = 0 AND EmpfID = " + this.EmpfId.ToString(), this.mDb);

            int row = 0;
            this.grdZahl.Init(MibelixGridBase.eModus.ZahlEdit);
            while (!mRsZahl.EOF)
            {
                grdZahl.Rows = row + 1;
                grdZahl.SetText(row, ZAH_KAT, mKats.NameByID(this.mRsZahl.GetLong("Kategorie")));
                grdZahl.SetText(row, ZAH_BET, this.mRsZahl.GetValue("Betrag"));
                grdZahl.SetText(row, ZAH_TXT, mRsZahl.GetValue("TextSchl"));
                grdZahl.SetText(row, ZAH_REF, mRsZahl.GetValue("Referenz"));
                grdZahl.SetText(row, ZAH_VWZ, mRsZahl.GetValue("Vwz"));
                grdZahl.SetText(row, ZAH_NOT, mRsZahl.GetValue(COL_NOT));
                grdZahl.SetRowData(row, mRsZahl.GetLong("ID"));
                row++;
                this.mRsZahl.MoveNext();
            }
            grdZahl.SetItemSource();
            // The first template becomes current, so picking a template right after a reload
            // returns a valid ZahlId; with no templates, ZahlId is cleared.
            if (grdZahl.Rows > 0)
            {
                grdZahl.Row = 0;
                this.ZahlId = grdZahl.GetRowData(0);
            }
            else
            {
                this.ZahlId = 0;
            }
        }

        private void cmdZahlEdit_Click(object sender, RoutedEventArgs e)
        {
			int zahlid = this.FindSelectedZahl();
			if (zahlid > 0)
			{
				frmZahlEdit frm = new frmZahlEdit(this.mDb, this.mRsZahl, mKats, this.EmpfId, true);
                frm.Owner = this;
                frm.ShowDialog();
				if (frm.Result)
				{
					zeigeZahlungen();
				}
			}            
        }

        /// <summary>
        /// Apostrophes are removed from the box itself; setting Text raises this event again, and
        /// that second call then runs the search with the cleaned text.
        /// </summary>
        private void txtSuche_TextChanged(object sender, TextChangedEventArgs e)
        {
			if (txtSuche.Text.Contains("'"))
			{
                txtSuche.Text = txtSuche.Text.Replace("'", "");
			}
			SucheEmpfaenger(txtSuche.Text);
        }
        /// <summary>
        /// In Empfängernamen, Notiz und Konto-Nummer suchen
        /// </summary>
        /// <param name="SuchText"></param>
        private void SucheEmpfaenger(string SuchText)
        {
            try
            {
                string t = SuchText.Trim();
                if (t.Length > 2)
                {
                    // Doubles any single quote so that it stays literal inside the quoted LIKE
                    // pattern.
                    t = t.Replace("'", "''");
                    mRsEmpf = new RecordSet();
                    mRsEmpf.OpenSearch("SELECT * FROM Empfänger", "Name LIKE '%" + t + "%' OR Notiz LIKE '%" + t + "%' OR KontoNummer LIKE '%" + t + "%'", mDb);
                }
                else mRsEmpf = new RecordSet("SELECT * FROM Empfänger", mDb);

                ShowEmpfaenger();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SucheEmpfaenger");

            }
        }
        private void grdEmpf_GridClicked(int Row, int ID)
        {
            try
            {
				// With several rows selected no single recipient is current, so EmpfId is cleared
				// and editing is disabled.
				if (this.grdEmpf.SelectedRows.Count > 1)
				{
					this.EmpfId = 0;
					this.cmdEmpfEdit.IsEnabled = false;
				}
				else
				{
					FindEmpf(ID);
				}                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "lvEmpf_SelectionChanged");
            }
        }

        /// <summary>
        /// Only positive IDs are handled. A successful Find leaves mRsEmpf on the matching record,
        /// which the edit dialog and GrdEmpf_GridAfterEdit rely on, and it enables all buttons and
        /// loads the templates. If the record is not found, only the edit button is disabled.
        /// </summary>
        private void FindEmpf(int ID)
        {
            if (ID > 0)
            {
                if (this.mRsEmpf.Find("ID", ID.ToString()))
                {
                    this.EmpfId = ID;
                    this.cmdZahlDelete.IsEnabled = true;
                    this.cmdZahlEdit.IsEnabled = true;
                    this.cmdZahlNew.IsEnabled = true;
                    this.cmdEmpfDelete.IsEnabled = true;
                    this.cmdEmpfEdit.IsEnabled = true;
                    zeigeZahlungen();
                }
                else
                {
                    this.cmdEmpfEdit.IsEnabled = false;
                }
            }
        }

        private void grdEmpf_GridDblClicked(int Row, int ID)
        {
            FindEmpf(ID);
            // In search mode a double-click picks the recipient. ZahlId keeps the first template
            // set by zeigeZahlungen, or 0 when there is none. Otherwise the recipient opens for
            // editing.
            if (ID > 0)
            {
                if (mbSuchModus)
                {
                    this.mbResult = true;
                    this.Close();
                }
                else
                {
                    frmEmpfEdit frm = new frmEmpfEdit(this.mDb, this.mRsEmpf, true);
                    frm.Owner = this;
                    frm.ShowDialog();
                    if (frm.Result)
                    {
                        SucheEmpfaenger(txtSuche.Text);
                    }
                }

            }
        }
        #endregion
        /// <summary>
        /// Returns the ID of the first selected template if mRsZahl can locate it, and 0 when
        /// nothing is selected, the ID is not found or the lookup throws.
        /// </summary>
        private int FindSelectedZahl()
		{
			if (grdZahl.SelectedRows.Count > 0)
			{
                try
                {
                    int id = grdZahl.SelectedRows[0];
                    if (this.mRsZahl.Find("ID", id.ToString()))
                    {
                        return id;
                    }
                }
                catch
                {
                    return 0;
                }
			}
			return 0;
		}
		#endregion

	    /// <summary>
	    /// Picks only the recipient: ZahlId is cleared so the caller gets no template.
	    /// </summary>
	    private void cmdEmpf_Click(object sender, RoutedEventArgs e)
	    {
		    this.mbResult = true;
		    this.ZahlId = 0;
		    this.Close();
	    }

        public int EmpfId { get; set; }
        public int ZahlId { get; set; }
        public bool Result
        {
            get { return this.mbResult; }
        }


        /// <summary>
        /// Picks the recipient together with the current template, leaving ZahlId as set by a click
        /// or by zeigeZahlungen.
        /// </summary>
        private void cmdVorl_Click(object sender, RoutedEventArgs e)
        {
			this.mbResult = true;
			this.Close();
		}

		/// <summary>
		/// Reads the grid's stored column setting from the GridCols ini section under the grid name
		/// and returns at once when none is stored.
		/// </summary>
		public static void GridColsLoad(string GridName, ListView lv)
		{
            string ck = GridName;

            string cols = Mibelix.Banco.Option.BralaLia.ReadIni("GridCols", ck, false);
            if (string.IsNullOrEmpty(cols)) return;

            string[] s = cols.Split('*');
            double fst;
            if (double.TryParse(s[0], out fst))
            {
                double width = lv.Width - fst;
                width /= 5;
            }

        }

        #region "Empfanger Options"

        private void cmdEmpfOpt_Click(object sender, RoutedEventArgs e)
		{
            // The popup border is coloured with the same container colour as the window before the
            // popup is toggled.
            brdElement.Background = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.BackGrndContainer1);
            popOpt.IsOpen = !popOpt.IsOpen;
		}

        private void empfOptions_PopupClose()
        {
            popOpt.IsOpen = false;
        }
        #endregion

        private void Dock_MenuClick(string ItemKey, string MenuKey)
        {
            // ItemKey "empf" targets the recipient grid and any other key targets the template
            // grid; menu keys other than "tabanpassen" and "tabsuche" run the CSV export.
            if (ItemKey == "empf")
            {
                if (MenuKey == "tabanpassen")
                {
                    this.grdEmpf.ZeigeOptions(true);
                }
                else if (MenuKey == "tabsuche")
                {
                    this.grdEmpf.Search();
                }
                else
                {
                    this.grdEmpf.ExportCSV(false);
                }
            }
            else
            {
                if (MenuKey == "tabanpassen")
                {
                    this.grdZahl.ZeigeOptions(true);
                }
                else if (MenuKey == "tabsuche")
                {
                    this.grdZahl.Search();
                }
                else
                {
                    this.grdZahl.ExportCSV(false);
                }
            }
        }

        #region "Window Events"
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loading happens here rather than in the constructor, after the XAML controls are
                // ready; the saved position is then restored under the same key that
                // Window_Unloaded writes.
                ShowForm();
                BralaLia.FormLoadPos("ZahlEmpfListe", this);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "WpfControls_EmpfListe_Loaded");
            }
        }
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Mibelix.Banco.Option.BralaLia.FormSavePos("ZahlEmpfListe", this);
        }
        #endregion

        /// <summary>
        /// The edited text is written to the Notiz field only when the row has a positive ID, the
        /// recordset is not at its end and its current record has that ID; otherwise nothing is
        /// stored.
        /// </summary>
        private void GrdEmpf_GridAfterEdit(int row, int col, string NewText)
        {
			int id = this.grdEmpf.GetRowData(row);
            if (id > 0)
			if (!mRsEmpf.EOF)
			if (mRsEmpf.GetLong("ID") == id)
			{
				this.mRsEmpf.SetValue(COL_NOT, NewText);
				this.mRsEmpf.Update();
			}
		}

        private void GrdZahl_GridClicked(int Row, int ID)
        {
            ZahlId = ID;
        }

        private void EmpfAusUms_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window closes before the scan runs, so the list is not refreshed with its
                // results.
                this.Close();
                MibelixProcs.ScanForEmpf(mDb, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Empfänger aus Umsätzen lesen");
            }
        }

        private void FavAusUms_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
                MibelixProcs.ReadEmpfFavFromUms(mDb, mKonten, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Empfänger aus Umsätzen lesen");
            }
        }


        #region "Drucken"
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            Drucken();
        }

        private void Drucken()
        {
            Mibelix.Banco.Grids.DruckOptionen dp = new Mibelix.Banco.Grids.DruckOptionen();
            string s = "Liste der Empfänger";
            string[] kop = { s };
            string[] fuss = { s };
            // Six header and footer entries: the first is the group setting, the fifth carries the
            // {page} placeholder and the rest are empty.
            string[] t = { Mibelix.Banco.Option.BralaLia.GetSetting(Mibelix.Banco.Option.BralaLia.mibelixSettings.Group) ,"", "", "","Seite {page}", "" };
            string[] ex = { };
            this.grdEmpf.Druck(dp, fuss, kop, t, ex);
        }

        #endregion

        private void GrdEmpf_HotKeyDelete()
        {
            LoescheEmpf();
        }
        /// <summary>
        /// lösche ausgewählte Empfänger
        /// </summary>
        private void LoescheEmpf()
        {
            if (this.grdEmpf.SelectedRows.Count > 0)
            {
                string s = "den";
                if (this.grdEmpf.SelectedRows.Count > 1)
                {
                    s = "die " + this.grdEmpf.SelectedRows.Count.ToString();
                }
                if (MessageBox.Show("Möchten Sie " + s + " markierten Empfänger löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    mDb.BeginTrans();
                    for (int i = 0; i < this.grdEmpf.SelectedRows.Count; i++)
                    {
                        int id = grdEmpf.SelectedRows[i];
                        this.mDb.Execute("DELETE FROM Zahlungen WHERE Typ = 0 AND EmpfID = " + id.ToString());
                        this.mDb.Execute("DELETE FROM Empfänger WHERE ID = " + id.ToString());
                    }
                    mDb.CommitTrans();
                }
                this.SucheEmpfaenger(txtSuche.Text);
            }
        }
    }

	/// <summary>
	/// Kat-ID in einen Text umwandeln
	/// </summary>
    public class KatToStringConverter : IValueConverter
    {
        /// <summary>
        /// Depends on GetKat.KatClass being set by the frmEmpfListe constructor; values that are
        /// not int become an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
			{
				return Mibelix.Banco.WpfControls.GetKat.KatClass.NameByID((int)value);
			}
			return "";
        }
        /// <summary>
        /// One-way binding only: converting back always yields an empty string.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }

    }
	public class VwzConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Strings pass through unchanged; any other value becomes null.
			string vwz = value as string;
			return vwz;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return "";
		}

	}

	/// <summary>
	/// Static holder shared by every frmEmpfListe and KatToStringConverter in the process.
	/// </summary>
	public static class GetKat
	{
		public static MibelixKategorien KatClass { get;  set; }
	}
}
