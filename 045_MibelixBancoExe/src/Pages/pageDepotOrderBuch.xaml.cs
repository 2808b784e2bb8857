/*
 * Shows the securities orders (DepotOrder rows) of the active depot or manual account in grdDaten,
 * with the selected order's fields in the 11-row grdDetails grid, and drives the toolbar and popup
 * menus for them. Init fills the account combobox and the toolbar, then loads orders. Choosing an
 * account makes it active and reloads through ShowOrders. A grid click runs ShowDetails and then
 * EnableTBButtons, which reads the freshly filled details rows. Online actions (HKWOH, HKOAN,
 * HKWSO, HKWPS) store jobs in the Aufträge table when clsGVs permits them, while offline or
 * manual-account deletion removes DepotOrder rows directly. A positive ID on the first grid row
 * (GetRowData(0)) is the test used throughout for whether any orders are shown.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Pages
{
  /// <summary>
  /// Interaction logic for pageDepotOrderBuch.xaml
  /// </summary>
  public partial class pageDepotOrderBuch : MibelixPageBase
  {
    #region Declarations

    /// <summary>
    /// Set once in Init from BralaLia.IsAllowed. FillToolBar uses it as the initial enabled state
    /// of all five toolbar buttons, which later code then overrides button by button.
    /// </summary>
    private bool mbErlaubt = false;

    /// <summary>
    /// One-shot guard for InitDetailsGrid: it is true until the captions have been written once, so
    /// later calls from ShowDetails leave column 0 alone.
    /// </summary>
    private bool bInitDetails = true;

    /// <summary>
    /// Appended to a tooltip when an action is unavailable for the current account, so the holen
    /// tooltip becomes the request text followed by this note.
    /// </summary>
    private const string KONTO_NICHT_UNTERSTUETZT = "(wird für dieses Konto nicht unterstützt)";

    private const int CBO_KONTO_CLICK = 0;

    private const int SEL_CHANGE = 1;

    #endregion


    public pageDepotOrderBuch()
    {
      // InitializeComponent must run first because Init reads and wires the XAML controls tbUnten,
      // grdDaten, grdDetails, cboKonto and depotorderbuch.
      InitializeComponent();

      Init();
    }


    public override void Aktualisiere()
    {
      KontoDaten selItem = cboKonto.SelectedItem as KontoDaten;
      // Without a selected account in cboKonto there is nothing to refresh.
      if (selItem == null) return;
      int iKontoID = selItem.KontoID;
      // If the combobox shows another account than User.AktivKontoId, only the selection is moved
      // to the matching item. Orders, details and buttons are reloaded here only when both already
      // agree, and if no item matches, nothing changes.
      if (iKontoID != User.AktivKontoId)
      {
        foreach (KontoDaten item in cboKonto.Items)
        {
          if (item.KontoID == User.AktivKontoId)
          {
            cboKonto.SelectedItem = item;
            break;
          }
        }
      }
      else
      {
        ShowOrders();
        ShowDetails();
        EnableTBButtons(0);
      }
    }

    public override void Drucken()
    {
      // The user picks a print range for grdDaten, and a false Result ends printing without
      // output.
      DruckOptionen o = clsDruck.WähleDruckBereich( DruckModus.Depotorderbuch, true, grdDaten);
      if (!o.Result) return;

      string[] Header = new string[] { "Depotorderbuch", "BlockHeader 2" };
      string[] formInfo = clsDruck.GetHeader();
      string[] formFooter = clsDruck.GetFooter();
      string[] Parameters = new string[] { "Aufträge", "Saldo(EUR)" };
      KontoDaten kd = User.Konten.ItemByID(User.AktivKontoId);

      // The page header, the form header and footer and the two parameter captions go to the grid,
      // which prints the range chosen in o.
      grdDaten.Druck(o, formInfo, Header, formFooter, Parameters);

    }

    public override void KontoChanged()
    {
      // When the active account changes, the holen button follows whether HKWOH is permitted, and
      // the grid learns the new account type before ShowOrders rebuilds its rows.
      tbUnten.Button("holen").IsEnabled = clsGVs.HbGVErlaubt("HKWOH", false, 0);
      grdDaten.AktivKontoTyp = User.AktivKonto.KontoTyp;
      grdDaten.Modus = MibelixGridBase.eModus.Depotorderbuch;
      ShowOrders();
    }

    public override bool PageClosing()
    {
      return true;
    }

    public override void RefreshLayout()
    {
      // Keeps the bottom toolbar's background in step with the page before both grids redraw.
      tbUnten.Background = Background;
      grdDetails.Refresh();
      grdDaten.Refresh();
    }


    #region Initialisieren

    private void Init()
    {
      // The steps run in a fixed order: FillToolBar must create the buttons before any
      // tbUnten.Button(key) lookup below, and InitDetailsGrid writes the detail captions before
      // ShowOrders may make grdDetails visible.
      mbErlaubt = BralaLia.IsAllowed(BralaLia.mibelixFunctions.mibelixDepotorderbuch);

      // Event verknüpfen
      depotorderbuch.MenuClick += MenuClick;


      // Die Anzeigebereiche zuweisen
      depotorderbuch.Init(spDock, spHeader);

      // Den Tollbar ausfüllen
      FillToolBar();

      InitDetailsGrid();

      // Auftragsliste anzeigen
      User.Konten.Anzeige(cboKonto, false, mibelixKontoTyp.mibelixDepotKonto | mibelixKontoTyp.mibelixManuellKonto);

      // Weiter stays true only if the combobox has at least one entry and its first entry has a
      // KontoID above 0. Otherwise all five buttons are disabled, overriding the mbErlaubt state
      // set by FillToolBar.
      bool Weiter = cboKonto.Items.Count > 0;
      if ( Weiter )
      {
        KontoDaten kd = cboKonto.Items[0] as KontoDaten;
        Weiter = kd.KontoID > 0;
      }
      if (!Weiter)
      {
        // Es gibt keine Depotkonten
        tbUnten.Button("holen").IsEnabled = false;
        tbUnten.Button("change").IsEnabled = false;
        tbUnten.Button("cancel").IsEnabled = false;
        tbUnten.Button("delete").IsEnabled = false;
        tbUnten.Button("zusatz").IsEnabled = false;
      }
      else
      {
        // Die „Wertpapierorderhistorie anfordern“-Nachricht (HKWOH)
        // kann nur gesendet werden, wenn ein entsprechender HIWOHS-Eintrag
        // (Geschäftsvorfallparameter von Wertpapierorderhistorie) in der
        // BPD enthalten ist.
        tbUnten.Button("holen").IsEnabled = clsGVs.HbGVErlaubt("HKWOH", false, 0);

        // Set only in this branch, where a listed account with a positive KontoID exists.
        grdDaten.AktivKontoTyp = User.AktivKonto.KontoTyp;
      }
      // Mode and ShowOrders run in both branches, so the grid is initialised even without depot
      // accounts, and ShowOrders queries the DepotOrder rows for User.AktivKontoId.
      grdDaten.Modus = MibelixGridBase.eModus.Depotorderbuch;
      ShowOrders();
    }

    /// <summary>
    /// Verarbeitet die Klicks auf den Menübuttons
    /// </summary>
    /// <param name="Key">Key des Menüs</param>
    /// <param name="Changed">Welcher Bereich wurde geändert</param>
    private void MenuClick(string Key, string Changed)
    {
      if (Key == "header")
      {
        if (Changed == "tabelle")
        {
        }
      }
      else if (Key == "daten")
      {
        if (Changed == "tabelle")
        {
          return;
        }
      } if (Key == "details")
      {
        if (Changed == "tabelle")
        {
        }
      }
    }

    private void FillToolBar()
    {
      // Die Buttons auf den Toolbars plazieren
      tbUnten.Add("Ab_ruf", "holen", "abruf");
      tbUnten.Add("_Ändern", "change", "edit");
      tbUnten.Add("A_bbrechen", "cancel");
      tbUnten.Add("_Löschen", "delete");
      tbUnten.AddPopup("_Mehr ...", "zusatz");

      tbUnten.EnableButton("holen", mbErlaubt);
      tbUnten.EnableButton("change", mbErlaubt);
      tbUnten.EnableButton("cancel", mbErlaubt);
      tbUnten.EnableButton("delete", mbErlaubt);
      tbUnten.EnableButton("zusatz", mbErlaubt);
    }
    #endregion


    /// <summary>
    /// Buttons der Toolbar ent- bzw. aktivieren.
    /// </summary>
    /// <param name="ort">Wird von welcher Methode aufgerufen?<br />
    /// 0 = Aktualisiere(), 1 = grdDaten_GridClicked()
    /// </param>
    private void EnableTBButtons( int ort)
    {
      // A row-0 ID above 0 means ShowOrders loaded at least one order.
      bool bHaveData = grdDaten.GetRowData(0) > 0;
      bool bSelectNext = false;
      // bSelectNext marks the offline case, where orders are changed or deleted locally. From a
      // grid click (ort 1) it is true when the visible details show Offline in row 7 or more than
      // one details row is selected; failing those, it is true for a manual account or for Offline
      // in details row 8. From Aktualisiere (ort 0) only the last two tests apply.
      if ( ort == 1 )
      {
        bSelectNext = ( grdDetails.Visibility == Visibility.Visible && grdDetails.GetText(7, 1) == "Offline" ) ||
                        grdDetails.SelectedRows.Count > 1;
        if (!bSelectNext)
        { 
          KontoDaten kd = cboKonto.SelectedItem as KontoDaten;
          bSelectNext = kd.KontoTyp == mibelixKontoTyp.mibelixManuellKonto ||
                        grdDetails.GetText(8, 1) == "Offline";
        }
      }
      else
      {
        KontoDaten kd = cboKonto.SelectedItem as KontoDaten;
        bSelectNext = kd.KontoTyp == mibelixKontoTyp.mibelixManuellKonto ||
                      grdDetails.GetText(8, 1) == "Offline";
      }
      // In the offline case retrieval is always off, change needs exactly one selected order row
      // plus loaded data, and delete needs only loaded data. Example: a manual account with two
      // selected rows gets change disabled and delete enabled.
      if ( bSelectNext )
      {
        // Handel für Manuelle Depotkonten wird nicht unterstützt 
        tbUnten.Button("holen").IsEnabled = false;
        tbUnten.Button("holen").ToolTip = "Wertpapierorderhistorie online anfordern " + KONTO_NICHT_UNTERSTUETZT;
        
        tbUnten.Button("change").IsEnabled = grdDaten.SelectedRows.Count == 1 & bHaveData;
        tbUnten.Button("change").ToolTip = "Wertpapierorder offline ändern";
        
        tbUnten.Button("delete").IsEnabled = bHaveData;
        tbUnten.Button("delete").ToolTip = "Wertpapierorderstreichung offline";
      }
      else
      {
        // HKWOH online ist aktiv?
        if ( clsGVs.HbGVErlaubt( "HKWOH", false ) )
        {
          tbUnten.Button("holen").IsEnabled = true;
          tbUnten.Button("holen").ToolTip = "Wertpapierorderhistorie online anfordern ";
        }
        else
        { 
          tbUnten.Button("holen").IsEnabled = false;
          tbUnten.Button("holen").ToolTip = "Wertpapierorderhistorie online anfordern " + KONTO_NICHT_UNTERSTUETZT;
        }

        // Changing an order online is not offered in this branch, so change is disabled whatever
        // the permissions are.
        tbUnten.Button("change").IsEnabled = false;
        tbUnten.Button("change").ToolTip = "Wertpapierorderhistorie online ändern " + KONTO_NICHT_UNTERSTUETZT;

        // HKWPS online ist aktiv?
        if ( clsGVs.HbGVErlaubt( "HKWPS", false ) &&
              grdDetails.Visibility == Visibility.Visible &&
              ( grdDetails.GetText( 10, 1 ) == "Auftrag zur Ausführung vorgemerkt" ||
                grdDetails.GetText( 10, 1 ) == "Auftrag zur Ausführung angenommen" ) )
        {
          // Online deletion is enabled only while details are visible and row 10 holds one of the
          // two status texts from clsDepot.GetStatusAsText; any other status disables it.
          tbUnten.Button("delete").IsEnabled = true;
          tbUnten.Button("delete").ToolTip = "Wertpapierorderstreichung online";
        }
        else
        {
          tbUnten.Button("delete").IsEnabled = false;
          tbUnten.Button("delete").ToolTip = "Wertpapierorderstreichung online " + KONTO_NICHT_UNTERSTUETZT;
        }
      }
    }

    #region Daten anzeigen

    private void ShowOrders()
    {
      // Rebuilds grdDaten from all DepotOrder rows of the active account. Rows are appended one at
      // a time by raising Rows to i + 1 before writing row i, and each row keeps its DepotOrder ID
      // as row data for ShowDetails, EditOrder and Delete.
      using (var rs = new RecordSet("SELECT * FROM DepotOrder where [KontoID] = " + User.AktivKontoId.ToString(), User.Db))
      {
        grdDaten.Init (MibelixGridBase.eModus.Depotorderbuch);

        // The cancel button is enabled on every reload, whatever the account or data.
        tbUnten.Button("cancel").IsEnabled = true;

        rs.MoveFirst();
        int i = 0;
        string sUnit = "";
        while (!rs.EOF)
        {
          grdDaten.Rows = i + 1;
          grdDaten.SetText(i, 0, rs.GetValue("Datum"));
          grdDaten.SetText(i, 1, rs.GetValue("Menge"));
          sUnit = rs.GetValue("Einheit");
          // For the unit %, column 2 shows the currency instead of the unit, and column 8 below
          // shows Menge unchanged instead of a product.
          if ( sUnit == "%")
            grdDaten.SetText(i, 2, rs.GetValue("Waehrung"));
          else
            grdDaten.SetText(i, 2, rs.GetValue("Einheit"));
          grdDaten.SetText(i, 3, rs.GetBool("Kauf") ? "Kauf" : "Verkauf");
          grdDaten.SetText(i, 4, rs.GetValue("wpname"));
          grdDaten.SetText(i, 5, rs.GetValue("wkn"));
          grdDaten.SetText(i, 6, rs.GetValue("isin"));
          string Kurs = rs.GetValue("Kaufpreis");
          // With a price present, column 8 is Menge times Kaufpreis. For example, parsed values 10
          // and 25.5 give 255 before clsDepot.CBetrag2StrDepot formats it with 3 as second
          // argument.
          if ( !string.IsNullOrEmpty( Kurs ))
          {
            grdDaten.SetText (i, 7, Kurs);
            
            if (sUnit == "%")
              grdDaten.SetText(i, 8, rs.GetValue("Menge") );
            else
              grdDaten.SetText(i, 8, clsDepot.CBetrag2StrDepot(clsDepot.BetragWertDepot(rs.GetValue("Menge")) * 
                                                               clsDepot.BetragWertDepot(rs.GetValue("Kaufpreis")), 3));
          }
          else if ( Kurs == "" && rs.GetLong( "Flag" ) == 1 ) //Flag = mibelixKursMarktpreis
          { 
            // An empty price with Flag 1 leaves the price column blank and shows the formatted
            // Menge as the amount.
            grdDaten.SetText (i, 7, "");
            grdDaten.SetText (i, 8, MibelixProcs.FormatBetragOut( rs.GetValue("menge"), 3));
          }
          else
          {
            // In all other cases both the price and the amount stay empty.
            grdDaten.SetText(i, 7, "");
            grdDaten.SetText(i, 8, "");
          }
          grdDaten.SetRowData(i, rs.GetLong("ID"));
          ++i;
          rs.MoveNext();
        }
        grdDaten.SetItemSource(false);

        // Details are shown and row 0 is selected only when the first row carries a positive ID.
        // An account without orders hides grdDetails.
        if (grdDaten.GetRowData(0) > 0)
        {
          grdDetails.Visibility = Visibility.Visible;
          grdDaten.Row = 0;
        }
        else
        {
          grdDetails.Visibility = Visibility.Hidden;
        }
      }
    }

    private void ShowDetails()
    {
      // With no orders, the details grid and its group title are cleared, and a depot account gets
      // delete switched off while a manual account keeps its delete state. The query below still
      // runs for the current row.
      if (grdDaten.GetRowData(0) < 1)
      {
        grdDetails.Visibility = Visibility.Hidden;
        depotorderbuch.ItemByKey("details").Title = "";

        if (User.Konten.ItemByID(User.AktivKontoId).KontoTyp == mibelixKontoTyp.mibelixDepotKonto )
          tbUnten.Button("delete").IsEnabled = false;
      }
      else
      {
        grdDetails.Visibility = Visibility.Visible;
        tbUnten.Button("delete").IsEnabled = true;
      }

      // After the first call this returns at once, so only the column 1 values are rewritten here.
      InitDetailsGrid();

      // Reads the full DepotOrder record for the ID stored on the selected grid row. If no record
      // is found, the title is blanked and ClearDetails empties all 11 values.
      int ID = grdDaten.GetRowData(grdDaten.Row);
      using (var rs = new RecordSet("SELECT * FROM DepotOrder where [ID] = " + ID.ToString(), User.Db))
      {
        rs.MoveFirst();
        if (!rs.EOF)
        {
          // Die Gruppenüberschrift (Titel) vorbelegen.
          depotorderbuch.ItemByKey("details").Title = "Details: " + rs.GetValue("wpname");

          grdDetails.SetText( 0, 1, rs.GetValue("isin"));

          grdDetails.SetText( 1, 1, rs.GetValue("Waehrung"));
          grdDetails.SetText( 2, 1, clsDepot.GetBoerseBezeichnung( rs.GetValue("Boerse")));
          // The validity text gets the converted HBCI date appended only when GueltDatum is
          // filled.
          if (!string.IsNullOrEmpty(rs.GetValue("GueltDatum")))
            grdDetails.SetText( 3, 1, clsDepot.GetGueltigkeitAsString(rs.GetValue("gueltigkeit")) +
                                  MibelixProcs.ConvHbci2DateString(rs.GetValue("GueltDatum")));
          else
            grdDetails.SetText( 3, 1, clsDepot.GetGueltigkeitAsString(rs.GetValue("gueltigkeit")));

          grdDetails.SetText( 4, 1, clsDepot.GetSonderbedingungen(rs.GetValue("Sonder")));

          // zusatz AUCT is shown as Zum Kassakurs, and every other value, empty included, as
          // Variable Handel.
          grdDetails.SetText( 5, 1, rs.GetValue("zusatz") == "AUCT" ? "Zum Kassakurs" : "Variable Handel" );
          grdDetails.SetText( 6, 1, rs.GetValue("Fon"));
          // A Flag of 1 marks an order booked offline; EnableTBButtons and ShowPopup
          // compare the text "Offline".
          grdDetails.SetText( 7, 1, rs.GetLong("Flag") == 1 ? "Offline" : "Online" );
          grdDetails.SetText( 8, 1, rs.GetValue("AuftragsID"));
          grdDetails.SetText( 9, 1, rs.GetValue("Ordernummer"));
          // EnableTBButtons and ShowPopup compare this status text when deciding whether online
          // deletion is allowed.
          grdDetails.SetText(10, 1, clsDepot.GetStatusAsText(rs.GetLong("status")));
        }
        else
        {
          // Die Gruppenüberschrift ohne Text
          depotorderbuch.ItemByKey ("details").Title = "";

          ClearDetails ();
        }
        grdDetails.SetItemSource(false);
      }
    }

    private void InitDetailsGrid ()
    { 
      if (!bInitDetails) return;

      // Die Überschriften zuweisen
      grdDetails.Init (MibelixGridBase.eModus.DepotorderbuchDetails);
      // The 11 rows, indices 0 to 10, must match the fixed loop bound in ClearDetails and the row
      // indices used by ShowDetails and the button logic.
      grdDetails.Rows = 11;
      grdDetails.SetText(0, 0, "ISIN");
      grdDetails.SetText(1, 0, "Währung");
      grdDetails.SetText(2, 0, "Börse");
      grdDetails.SetText(3, 0, "Gültigkeit");
      grdDetails.SetText(4, 0, "Sonderbedingungen");
      grdDetails.SetText(5, 0, "Kursfeststellung");
      grdDetails.SetText(6, 0, "Telefonnummer");
      grdDetails.SetText(7, 0, "Ausführung");
      grdDetails.SetText(8, 0, "Auftragsidentifikation");
      grdDetails.SetText(9, 0, "Ordernummer");
      grdDetails.SetText(10, 0, "Status");

      bInitDetails = false;
    }

    private void ClearDetails ()
    {
      // Empties column 1 of all 11 rows, while the captions in column 0 stay.
      for (int i = 0; i < 11; ++i)
      {
        grdDetails.SetText (i, 1, "");
      }
    }
    #endregion

    /// <summary>
    /// Depotorderhistorie anfordern (HKWOH)
    /// </summary>
    private void OK()
    {
      // Die „Wertpapierorderhistorie anfordern“-Nachricht (HKWOH)
      // kann nur gesendet werden, wenn ein entsprechender HIWOHS-Eintrag
      // (Geschäftsvorfallparameter von Wertpapierorderhistorie) in der
      // BPD enthalten ist.
      if ( !clsGVs.HbGVErlaubt ("HKWOH", false) ) return;

      try
      {
        // The ID = 0 query only serves as a target for AddNew, and its rows are never read. The
        // new Aufträge row gets the ID after clsDb.FindLastID, status 5, the active account, the
        // code HKWOH and the HBCI-formatted date and time.
        using (var rs = new RecordSet("select * from Aufträge where ID = 0", User.Db))
        {
          rs.AddNew();

          rs.SetLong("ID", clsDb.FindLastID("AUfträge") + 1);
          rs.SetLong("status", 5);
          rs.SetLong("KontoID", User.AktivKontoId);
          rs.SetValue("Kennung", "HKWOH");

          rs.SetValue("Datum", MibelixProcs.TodayHbci());

          rs.SetValue("Zeit", MibelixProcs.NowHbci());

          rs.Update();
        }
        // Unlike OrderanzeigeAnfordern and OrderstatusAnfordern, this stores and counts the job
        // only, without calling CheckNeueAuftraege or HbAuftragNeu.
        clsAnzeige.ZeigeAnzahlAufträge();
      }
      catch (Exception ex)
      {
        // Any failure, Update included, is shown with the full exception text in a message box.
        MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "DepotOrderBuch:OK", MessageBoxButton.OK, MessageBoxImage.Stop);
      }
    }

    private void EditOrder()
    {
      // Needs at least one loaded order. It then opens pageDepotKauf in edit mode for the
      // DepotOrder ID of the current row, with AuftragID 0 and this page passed to it.
      if (grdDaten.GetRowData(0) < 1) return;

      var p = new DepotParams();
      p.OrderID = grdDaten.GetRowData(grdDaten.Row);
      p.AuftragID = 0;
      p.EditModus = true;
      pageDepotKauf p1 = new pageDepotKauf(pageDepotKauf.mibelixKaufVerkauf.mibelixDepotKauf, p, this);
      Global.MainWin.NavigateToPage(p1);
    }

    private void Cancel()
    {
      clsPages.Zurueck();
    }

    private void Delete()
    {
      // Leaves when no orders are loaded or none are selected.
      bool bZeigeAufträge = grdDaten.GetRowData(0) < 1;
      if (bZeigeAufträge) return;

      if (grdDaten.SelectedRows.Count < 1) return;

      try
      {
        string Msg = "";
        // Three selected rows ask about diese 3 Einträge, and a single row uses the singular
        // question.
        if (grdDaten.SelectedRows.Count > 1)
          Msg = "Möchten Sie diese " + grdDaten.SelectedRows.Count.ToString() + " Einträge wirklich löschen?";
        else
          Msg = "Möchten Sie diesen Eintrag wirklich löschen?";

        if (MessageBox.Show(Msg, "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {

          // Takes the offline path when HKWPS is not permitted or the account is manual; otherwise
          // each order becomes an online HKWPS job.
          if (!clsGVs.HbGVErlaubt("HKWPS") || // Auftrag über Offline buchung
              User.Konten.ItemByID(User.AktivKontoId).KontoTyp == mibelixKontoTyp.mibelixManuellKonto) 
          {
            string wkn = "";
            string isin = "";
            int ID;
            int iRow;
            double dMenge;
            double dKurs;
            // Each SelectedRows entry is used as a DepotOrder ID, and its grid row is found at the
            // same position in SelectedRowNumbers. When a Depot entry with the same WKN or ISIN
            // exists, clsDepot adjusts it with the row's column 8 and column 1 values before the
            // order row is deleted. Orders without a match are deleted without adjustment.
            foreach (int i in grdDaten.SelectedRows)
            {
              // Bei den Einträgen der Abrufvorgänge ist keine WKN eingetragen
              ID = FindDepotEintragIDVonID(i, ref wkn, ref isin);
              if (ID > 0)
              {
                iRow = grdDaten.SelectedRowNumbers[grdDaten.SelectedRows.IndexOf(i)];
                dMenge = clsDepot.BetragWertDepot(grdDaten.GetText(iRow, 8)); //Das Depot ist in Wertpapierkursen
                dKurs = clsDepot.BetragWertDepot(grdDaten.GetText(iRow, 1)); //Die Order ist in Wertpapieranzahl fest
                clsDepot.AktualisiereOfflineDepotNachEntfern(ID, wkn, isin, i, dMenge, dKurs);
              }
              User.Db.Execute("Delete from Depotorder where ID = " + i.ToString());
            }
          }
          else
          {
            foreach (int i in grdDaten.SelectedRows)
            {
              // Creates one HKWPS job per selected order ID, and the DepotOrder rows themselves
              // are not deleted here.
              clsDepot.HKWPSAuftragErstellen(i);
            }
            clsAnzeige.ZeigeAnzahlAufträge();
            // If new jobs are pending, HbAuftragNeu(true) is called, and a false return navigates
            // back to the previous page.
            if (clsGVs.CheckNeueAuftraege(false, false))
            {
              if (!clsGVs.HbAuftragNeu(true))
              {
                clsPages.Zurueck();
              }
            }
          }

          // Runs after either path so the grid shows the current rows, and is skipped when the
          // user answers No.
          ShowOrders();
        }
      }
      catch (Exception ex)
      {
        // An exception ends the operation at the failing step, so ShowOrders is not run, and the
        // full exception text is shown.
        MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Depotorderbuch:Löschen", MessageBoxButton.OK, MessageBoxImage.Stop);
      }
    }

    private int FindDepotEintragIDVonID( int ID, ref string wkn, ref string isin)
    {
      // Writes the order's WKN and ISIN into the ref parameters for the caller's clsDepot call,
      // and returns the matching Depot entry ID. If the order does not exist it returns 0 and wkn
      // and isin are not written.
      using (var rs = new RecordSet("SELECT * FROM DepotOrder where ID =" + ID.ToString(), User.Db))
      {
      rs.MoveFirst();
        if (!rs.EOF)
        {
          wkn = rs.GetValue("wkn");
          isin = rs.GetValue("isin");
          return FindDepotEintragID(wkn, isin);
        }
      }
      return 0;
    }
    
    private int FindDepotEintragID( string wkn, string isin)
    {
      // Scans the Depot rows of the active account in query order and returns the ID of the first
      // row whose WKN equals a non-empty wkn or whose ISIN equals a non-empty isin. Empty values
      // never match, so with both empty the result is 0, and with wkn empty only the ISINs are
      // compared.
      using (var rs = new RecordSet("SELECT * FROM Depot where [KontoID] = " + User.AktivKontoId.ToString(), User.Db))
      {
        rs.MoveFirst();
        while (!rs.EOF)
        {
          if ((rs.GetValue("wkn") == wkn && wkn != "") ||
              (rs.GetValue("isin") == isin && isin != ""))
          {
            return rs.GetLong("ID");
          }
          rs.MoveNext();
        }
      }
      return 0;
    }

    private void EintragEntfernen()
    {
      try
      {
        // Proceeds only when the first grid row has no positive ID and at least one row is
        // selected. Each selected ID is then deleted from DepotOrder without touching the Depot
        // table.
        bool bZeigeAufträge = grdDaten.GetRowData(0) > 0;
        if (bZeigeAufträge) return;

        if (grdDaten.SelectedRows.Count < 1) return;

        string Msg = "";
        if (grdDaten.SelectedRows.Count > 1)
          Msg = "Möchten Sie diese " + grdDaten.SelectedRows.Count.ToString() + " Einträge aus die Datenbank wirklich löschen?";
        else
          Msg = "Möchten Sie diesen Eintrag aus die Datenbank wirklich löschen?";

        if (MessageBox.Show(Msg, "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          foreach (int i in grdDaten.SelectedRows)
          {
            User.Db.Execute("DELETE FROM DepotOrder WHERE ID=" + i.ToString());
          }
          // Reuses the combobox handler, which does not read its null arguments, to set the active
          // account again and reload the orders.
          cboKonto_SelectionChanged( null, null );
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "EintragEntfernen", MessageBoxButton.OK, MessageBoxImage.Stop);
      }
    }

    private void OrderanzeigeAnfordern()
    {
      try
      {
        if (!clsGVs.HbGVErlaubt("HKOAN")) return;

        // Follows the same job pattern as OK, but with the code HKOAN and an empty Name. After
        // counting, HbAuftragNeu(true) runs only if CheckNeueAuftraege reports new jobs.
        using (var rs = new RecordSet("select * from Aufträge where ID = 0", User.Db))
        {
          rs.AddNew();
          rs.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
          rs.SetLong("status", 5);
          rs.SetLong("KontoID", User.AktivKontoId);
          rs.SetValue("Kennung", "HKOAN");

          rs.SetValue("Name", "");
          rs.SetValue("Datum", MibelixProcs.TodayHbci());
          rs.SetValue("Zeit", MibelixProcs.NowHbci());
          rs.Update();
        }
        clsAnzeige.ZeigeAnzahlAufträge();
        if (clsGVs.CheckNeueAuftraege(false, false)) clsGVs.HbAuftragNeu(true);
      }
      catch (Exception ex)
      {
        MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "OrderanzeigeAnfordern", MessageBoxButton.OK, MessageBoxImage.Stop);
      }
    }

    private void OrderstatusAnfordern()
    {
      try
      {
        if (!clsGVs.HbGVErlaubt("HKWSO")) return;

        // Same as OrderanzeigeAnfordern except for the HKWSO code and the permission it checks.
        using (var rs = new RecordSet("select * from Aufträge where ID = 0", User.Db))
        {
          rs.AddNew();
          rs.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
          rs.SetLong("status", 5);
          rs.SetLong("KontoID", User.AktivKontoId);
          rs.SetValue("Kennung", "HKWSO");

          rs.SetValue("Name", "");
          rs.SetValue("Datum", MibelixProcs.TodayHbci());
          rs.SetValue("Zeit", MibelixProcs.NowHbci());
          rs.Update();
        }
        clsAnzeige.ZeigeAnzahlAufträge();
        if (clsGVs.CheckNeueAuftraege(false, false)) clsGVs.HbAuftragNeu(true);
      }
      catch (Exception ex)
      {
        MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "OrderstatusAnfordern", MessageBoxButton.OK, MessageBoxImage.Stop);
      }
    }


    #region Popups
    /// <summary>
    /// Erstellt die Popup-Menüeinträge
    /// </summary>
    /// <param name="bMehr">Als Popup des Mehr-Buttons anzeigen</param>
    /// <param name="clickEvent">HAndler der Click-Events</param>
    private void ShowPopup(bool bMehr, MibelixContextMenu.PopupClickEvent clickEvent)
    { 
      // Orders must be loaded for Abbrechen, the offline Löschen entry, csv and Drucken to be
      // enabled.
      bool bZeigeAufträge = grdDaten.GetRowData(0) > 0;

      var cm = new MibelixContextMenu(clickEvent);
      
      // This first block is built only for the grid's context menu, so the Mehr popup starts with
      // the order request entries.
      if (!bMehr)
      {
        // === Abruf ===
        if (User.Konten.ItemByID(User.AktivKontoId).KontoTyp != mibelixKontoTyp.mibelixManuellKonto)
          cm.AddMenu("Abruf", "abruf", clsGVs.HbGVErlaubt("HKWOH", false));
        
        // === Abbrechen ===
        cm.AddMenu("Abbrechen", "abbrechen", bZeigeAufträge);

        // === Löschen===
        if (User.Konten.ItemByID(User.AktivKontoId).KontoTyp == mibelixKontoTyp.mibelixManuellKonto ||
            grdDetails.GetText(8, 1) == "Offline")
          cm.AddMenu("Löschen", "Löschen", bZeigeAufträge);
        else
        {
          // Mirrors the online delete test in EnableTBButtons: HKWPS must be permitted, details
          // must be visible and row 10 must hold one of the two status texts.
          if (clsGVs.HbGVErlaubt("HKWPS") &&
              grdDetails.Visibility == Visibility.Visible &&
              (grdDetails.GetText(10, 1) == "Auftrag zur Ausführung vorgemerkt" ||
               grdDetails.GetText(10, 1) == "Auftrag zur Ausführung angenommen") )
            cm.AddMenu("Löschen", "Löschen");
          else
            cm.AddMenu("Löschen", "Löschen", false);
        }

        // === Separator ===
        cm.AddSeparator();
      }

      // Manual accounts get no HKOAN or HKWSO entries and no separator after them.
      if (User.Konten.ItemByID(User.AktivKontoId).KontoTyp != mibelixKontoTyp.mibelixManuellKonto)
      {
        // === HKOAN - Orderanzeige anfordern ===
        cm.AddMenu("Orderanzeige anfordern", "HKOAN", clsGVs.HbGVErlaubt("HKOAN", false));

        // === HKWSO - Orderstatus anfordern ===
        cm.AddMenu("Orderstatus anfordern", "HKWSO", clsGVs.HbGVErlaubt("HKWSO", false));

        // === Separator ===
        cm.AddSeparator();
      }

      // === Tabelle als CSV exportieren ===
      cm.AddMenu("Tabelle als csv exportieren", "csv", bZeigeAufträge);

      // === Separator ===
      cm.AddSeparator();

      // === Drucken ===
      cm.AddMenu("Drucken", "druck", bZeigeAufträge);

      // The finished menu goes either to the Mehr button or to the grid's context menu, and
      // selections go to the clickEvent passed in by the caller.
      if (bMehr)
        tbUnten.SetContextMenu(cm.GetContextMenu);
      else
        grdDaten.CtxMenu = cm.GetContextMenu;
    }

    private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
    {
      ShowPopup( true, clickEvent);
    }

    private void PopupClick(string key)
    {
      // die Menüauswahl des tbUnten_Popup
      switch (key)
      {
        // Maps the keys built in ShowPopup to the page actions. csv exports the grid, and unknown
        // keys are ignored.
        case "abruf":
          OK();
          break;
        case "Ändern":
          EditOrder();
          break;
        case "Löschen":
          Delete();
          break;
        case "EintragLöschen":
          EintragEntfernen();
          break;
        case "abbrechen":
          Cancel();
          break;
        case "HKOAN":
          OrderanzeigeAnfordern();
          break;
        case "HKWSO":
          OrderstatusAnfordern();
          break;
        case "druck":
          Drucken();
          break;
        case "csv":
          grdDaten.ExportCSV(false);
          break;
      }
    }
    #endregion
    private void tbUnten_Click(string key)
    {
      switch (key)
      {
        case "holen":
          OK();
          break;
        case "change":
          EditOrder();
          break;
        case "cancel":
          Cancel();
          break;
        case "delete":
          Delete();
          break;
        // zusatz needs no action on click, because its entries are built by tbUnten_Popup.
        case "zusatz":
          break;
      }
    }

    #region Ereignisse

    private void cboKonto_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // A null selection skips setting the active account, but ShowOrders still reloads for
      // whichever account is active.
      KontoDaten o = cboKonto.SelectedItem as KontoDaten;
      if (o != null)
        User.SetzeAktivesKonto(o.KontoID);

      ShowOrders();
    }

    private void grdDaten_GridClicked(int Row, int ID)
    {
      // ShowDetails must run first because EnableTBButtons(1) reads the details rows it fills.
      ShowDetails();
      EnableTBButtons(1);
    }

    private void grdDaten_GridDblClicked(int Row, int ID)
    {
      // A double-click edits only when the change button is enabled, so it follows the same rules
      // as the toolbar.
      if ( tbUnten.Button("change").IsEnabled ) 
        EditOrder();
    }

    private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
    {
      ShowPopup(false, clickEvent);
    }

    private void depotorderbuch_MenuClick(string ItemKey, string MenuKey)
    {
      // tabanpassen opens the grid options, tabsuche starts a search and tabexport exports CSV;
      // other keys do nothing.
      if (MenuKey == "tabanpassen")
        grdDaten.ZeigeOptions(true, 0);
      else if (MenuKey == "tabsuche")
        grdDaten.Search();
      else if (MenuKey == "tabexport")
        grdDaten.ExportCSV(false);
    }
    #endregion
  }
}
