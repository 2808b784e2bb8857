/*
 * Hosts the budget-run wizard and decides which pages it shows. The constructor stores the
 * connection, accounts, categories and mode in Global and then calls Init. In account mode the
 * wizard shows only the account page. Otherwise it adds Konto, Zeitraum, Umsätze and Vorschau,
 * sets up their grids and loads the repeat-interval items. Closing the wizard clears
 * Global.Result, finishing it does not, and closing the window closes all four pages.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using Microsoft.Win32;
using Mibelix.Banco.Db;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Grids;
using AFR = Mibelix.Banco.Globals;

namespace Mibelix.Banco.Budgetlauf
{
  public partial class MibelixBudgetlauf : Window
  {
    public Konto k = new Konto();
    public Vorschau v = new Vorschau();
    public Zeitraum z = new Zeitraum();
    public Umsaetze u = new Umsaetze();

    /// <summary>
    /// The Global fields are set before Init because Init and the pages read Global.bKonten and the
    /// stored objects.
    /// </summary>
    public MibelixBudgetlauf(Connection db, MibelixKonten konten, MibelixKategorien kategorien, bool bKonten)
    {
      InitializeComponent();
      Global.Db = db;
      Global.Konten = konten;
      Global.Kats = kategorien;
      Global.bKonten = bKonten;

      Init();
    }

    #region Felder

    /// <summary>
    /// Returns Global.Result unchanged; the close button empties it, while Finish keeps whatever
    /// the pages stored.
    /// </summary>
    public string Result
    {
      get { return Global.Result; }
    }

    #endregion /Felder

    private void Init()
    {
      // Global.frm is set first so that pages can reach this window, for example when Zeitraum
      // calls Global.frm.u and Global.frm.wiz.
      Global.frm = this;
      Owner = wiz.Owner;

      // Both the active and the inactive selection brushes are set, so a selected row keeps its
      // colour when the grid loses focus.
      k.grdKonten.Resources[SystemColors.HighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
      k.grdKonten.Resources[SystemColors.InactiveSelectionHighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
      k.grdKonten.DataContext = wiz.GridColors;
      wiz.SetGridColors(k.grdKonten);
      k.grdKonten.RowHeight = wiz.RowHeight();

      wiz.BtnCloseClicked += OnWizardCloseClick;
      wiz.BtnFinishClicked += OnWizardFinishClick;

      // Account-only mode uses the Budget modus and relabels the account page for choosing
      // accounts for the planned-versus-actual comparison.
      if (Global.bKonten)
      {
        wiz.Modus = MibelixWizard.eModus.Budget;
        wiz.AddPage("Konto", k, "");

        k.lblKonten.Content = "Bitte wählen Sie die Konten, die beim Soll-Ist-Vergleich  berücksichtigt werden sollen.";
        k.lblKtoGrid.Content = "Folgenden Konten für Soll-Ist-Vergleich berücksichtigen:";
        this.Title = "Budget-Planung";
      }
      else
      {
        wiz.AddPage("Konto", k, "");
        wiz.AddPage("Zeitraum", z, "");
        wiz.AddPage("Umsätze", u, "");
        wiz.AddPage("Vorschau", v, "");

        // The bookings grid gets a category list, and each category change goes to
        // Umsaetze.KategorieChanged, which writes it to the database.
        u.grdUms.Init(MibelixGridBase.eModus.UnkatUmsaetze);
        u.grdUms.InitKategorieGrid(Global.Kats, true);
        u.grdUms.KategorieChanged += new MibelixDataGrid.KategorieChangedEventHandler(u.KategorieChanged);

        v.grdVorschau.Init(MibelixGridBase.eModus.BudgetVorschau);
        v.grdVorschau.SetColumnWidth(0, 30);
        v.grdVorschau.CanUserReorderColumns = false;
        v.grdVorschau.CanUserResizeColumns = true;
        v.grdVorschau.CanUserSortColumns = false;
        v.grdVorschau.RowVirtualization = true;

        LoadCBItems();
      }
      // The range option is checked in both modes, so the Bereich control is the default way to
      // pick a period.
      z.rbBereich.IsChecked = true;

      k.FillKontoGrid();
    }

    /// <summary>
    /// Each item's position in the array equals its id, from 0 "einmalig" to 5 "Individuell", so an
    /// id can be used as an array index.
    /// </summary>
    private void LoadCBItems()
    {
      Global.CBItems = new CBItem[6];
      Global.CBItems[0] = new CBItem(0, "einmalig");
      Global.CBItems[1] = new CBItem(1, "jeden Monat");
      Global.CBItems[2] = new CBItem(2, "jedes Quartal");
      Global.CBItems[3] = new CBItem(3, "jedes Halbjahr");
      Global.CBItems[4] = new CBItem(4, "jedes Jahr");
      Global.CBItems[5] = new CBItem(5, "Individuell");
    }

    private void OnWizardCloseClick(object sender, EventArgs e)
    {
      Global.Result = "";

      Close();
    }

    private void OnWizardFinishClick(object sender, EventArgs e)
    {
      Close();
    }

    /// <summary>
    /// All four pages are closed, including those not added in account mode.
    /// </summary>
    private void Window_Closed(object sender, EventArgs e)
    {
      k.Close();
      z.Close();
      u.Close();
      v.Close();
    }
  }
}
