/*
 * Runs the search, filter and display options of the detailed transactions grid. The current
 * search lives in mSuche. It is built from a text (Suche), from the filter dialog (Filter,
 * ReshowFilter) or from a stored template (VorlageLaden). Each path then either reloads the grid
 * through GetRSSuche and Fill when only the period counts, or runs DoFilter, which queries,
 * handles an empty result and selects a row. After a reload, ItemContainerChange waits until the
 * row containers exist and then restores layout and selection. ZeigeOptions snapshots the option
 * flags, and OnUmsOKClick compares against that snapshot to choose between a full refill, a swap
 * of the row collection or only restyling.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


namespace Mibelix.Banco.Grids
{
  /// <summary>
  /// Interaktionslogik für MibelixUmsGrid_Detail.xaml
  /// </summary>
  public partial class MibelixUmsGrid_Detail : MibelixGridBase
  {
    #region Optionen

    public bool Archiv
    {
      get { return mbArchiv; }
      set { mbArchiv = value; }
    }

    public Option.clsFarben Farben
    {
      set { Global.gFarben = value; }
      get { return Global.gFarben; }
    }

    public double Einnahmen
    {
      get { return Global.gEinnahmen; }
    }

    /// <summary>
    /// Returns the total of outgoing amounts as a positive number, so a stored total of -250.5 is
    /// reported as 250.5.
    /// </summary>
    public double Ausgaben
    {
      get { return Math.Abs(Global.gAusgaben); }
    }

    public double EndSaldo
    {
      get { return Global.gEndSaldo; }
    }

    /// <summary>
    /// Counts the rows currently in the grid's collection, which is the filtered set and not the
    /// complete one.
    /// </summary>
    public int Rows
    {
      get { return _umsaetze.Count; }
    }

    public string Suche
    {
      get { return mSuche.Text; }
      // Builds a fresh search object rather than editing the existing one, so filter settings
      // chosen earlier in the dialog (amount, category and so on) are dropped and only the text,
      // the current range and the current account remain.
      set
      {
        // The grid counts as being in search mode only for a non-empty text. The text itself is
        // stored upper-cased and trimmed.
        mbSuche = !string.IsNullOrEmpty(value);

        mSuche = new MibelixUmsSuche();

        mSuche.Text = value.ToString().ToUpper().Trim();

        mSuche.Bereich = mBereich.Bereich;
        mSuche.BereichNummer = mBereich.BereichNumber;
        mSuche.Konto = mKontoID;
        mSuche.Betrag = 0;
        mSuche.Von = mBereich.DatumVonAsDate;
        mSuche.Bis = mBereich.DatumBisAsDate;
        mSuche.Heute = mBereich.BisHeute;

        ResetImage();

        // A collection holding one row flagged IsEmpty is the placeholder for an empty grid, so
        // filtering is skipped there.
        if (_umsaetze.Count == 1)
        {
          MibelixUmsatz emptyUms = _umsaetze[0];
          if (emptyUms.IsEmpty) return;
        }

        FilterUms();
      }
    }

    public string SuchHeader
    {
      get { return mSuchHeader; }
    }


    public int BereichNummer
    {
      get
      {
        return mSuche.BereichNummer;
      }
    }

    /// <summary>
    /// Formats the search period as two dd.MM.yyyy dates joined by " - ". When the search runs up
    /// to today, the word "Heute" replaces the end date.
    /// </summary>
    public string BereichAsString
    {
      get
      {
        if (mSuche.Heute)
          return mSuche.Von.ToString("dd.MM.yyyy") + " - Heute";
        else
          return mSuche.Von.ToString("dd.MM.yyyy") + " - " + mSuche.Bis.ToString("dd.MM.yyyy");
      }
    }

    #region Vorlagen

    /// <summary>
    /// Checks whether at least one record with Typ 20 exists. Records of this type hold the stored
    /// search templates that Vorlagen lists and VorlageLaden applies.
    /// </summary>
    public bool VorlageExists
    {
      get
      {
        using (Db.RecordSet rs = new Db.RecordSet("Select * from Daten where Typ = 20", mDB))
        {
          rs.MoveFirst();

          return !rs.EOF;
        }
      }
    }

    /// <summary>
    /// Builds one combo box entry per Typ 20 record. It shows the record's Titel and keeps its ID
    /// in Tag, which is the value VorlageLaden expects as its ID.
    /// </summary>
    public List<ComboBoxItem> Vorlagen
    {
      get
      {
        List<ComboBoxItem> lItems = new List<ComboBoxItem>();

        using (Db.RecordSet rs = new Db.RecordSet("Select * from Daten where Typ = 20", mDB))
        {
          ComboBoxItem oItem = new ComboBoxItem();

          rs.MoveFirst();

          while (!rs.EOF)
          {
            oItem = new ComboBoxItem();

            oItem.Content = rs.GetValue("Titel");
            oItem.Tag = rs.GetLong("ID");

            lItems.Add(oItem);

            rs.MoveNext();
          }
        }


        return lItems;
      }
    }

    /// <summary>
    /// Applies a stored template. The search settings are read from the XML in the record's Daten
    /// column and then run through the same two paths Filter uses: a period-only reload or
    /// DoFilter.
    /// </summary>
    public void VorlageLaden(int ID)
    {
      using (Db.RecordSet rs = new Db.RecordSet($"Select * from Daten where ID = {ID}", mDB))
      {
        rs.MoveFirst();

        if (!rs.EOF)
        {
          string Xml = rs.GetValue("Daten");

          mSuche = Global.SucheFromDaten(Xml);

          // A fresh range control recomputes the start date, end date and label from the stored
          // range number, so a relative range is evaluated against the current date and not the
          // date the template was saved.
          Mibelix.Banco.Controls.MibelixBereich Bereich = new Mibelix.Banco.Controls.MibelixBereich();

          Bereich.BereichNumber = mSuche.BereichNummer;

          // Range number 99 keeps the Von and Bis dates stored in the template. Its label is then
          // built from those dates through BereichAsString.
          if (mSuche.BereichNummer == 99)
            mSuche.Bereich = BereichAsString;
          else
          {
            mSuche.Bereich = Bereich.Bereich;
            mSuche.Von = Bereich.DatumVonAsDate;
            mSuche.Bis = Bereich.DatumBisAsDate;
          }


          // These two fields are set only while the template is being applied, so that DoFilter's
          // no-result prompt and ReshowFilter can refer to the template by its title. Both are
          // cleared again at the end.
          mbVorlage = true;
          msVorlage = rs.GetValue("Titel");

          if (mSuche.NurZeitraum)
          {
            if (!mSuche.Heute)
            {
              mBereich.UmsDatumBis = Procs.MibelixProcs.ConvDate2Hbci(mSuche.Bis);
              mBereich.DatumBisAsDate = mSuche.Bis;
            }
            else
            {
              mBereich.UmsDatumBis = "";
              mBereich.DatumBisAsDate = mSuche.Bis;
            }

            // Registering ItemContainerChange before Fill lets it run once the new rows have their
            // containers. The handler then removes itself.
            Db.RecordSet rsSuche = GetRSSuche(true);

            aGrid.ItemContainerGenerator.StatusChanged += ItemContainerChange;
            Fill(mKey, rsSuche);
            CheckKontoColumnVisibility(true);
          }
          else
          {
            DoFilter();
            mBereich.Bereich = mSuche.Bereich;
          }

          mbVorlage = false;
          msVorlage = "";
        }
      }
    }
    #endregion

    /// <summary>
    /// Opens the filter dialog with the current search and applies the result. Returns false on
    /// cancel or when DoFilter finds nothing. On OK, Text receives the dialog's search text.
    /// </summary>
    public bool Filter(ref string Text)
    {
      if (!string.IsNullOrEmpty(Text))
        mSuche.Text = Text;

      // For a custom period the dialog is handed the dates currently set in the range control,
      // with option 3 preselected.
      if (mSuche.Bereich == "Zeitraum")
      {
        mSuche.Von = mBereich.DatumVonAsDate;
        mSuche.Bis = mBereich.DatumBisAsDate;
        mSuche.optBereich = 3;
      }

      frmUmsFilter filter = new frmUmsFilter(mKontoliste, mSuche);

      filter.Db = mDB;

      // Search mode is switched off while the dialog is open and stays off if the dialog is
      // cancelled.
      mbSuche = false;
      filter.ShowDialog();

      if ((bool)filter.DialogResult)
      {
        mbSuche = true;

        // The global filter flag is copied before the dialog's search replaces mSuche.
        bDoFilter = Option.BralaLia.Flag.UmsDoFilter;

        ResetImage();

        mSuche = filter.UmsSuche;
        Text = mSuche.Text;

        mSuchHeader = filter.SuchHeader;

        // A period-only search reloads the grid directly and skips DoFilter, its empty-result
        // prompt and its row selection. It always returns true.
        if (mSuche.NurZeitraum)
        {
          if (!mSuche.Heute)
          {
            mBereich.UmsDatumBis = Procs.MibelixProcs.ConvDate2Hbci(mSuche.Bis);
            mBereich.DatumBisAsDate = mSuche.Bis;
          }
          else
          {
            mBereich.UmsDatumBis = "";
            mBereich.DatumBisAsDate = mSuche.Bis;
          }

          Db.RecordSet rsSuche = GetRSSuche(true);

          aGrid.ItemContainerGenerator.StatusChanged += ItemContainerChange;
          Fill(mKey, rsSuche);

          return true;
        }
        else
        {
          if (!mSuche.Heute)
          {
            mBereich.UmsDatumBis = Procs.MibelixProcs.ConvDate2Hbci(mSuche.Bis);
            mBereich.DatumBisAsDate = mSuche.Bis;
          }
          else
          {
            mBereich.UmsDatumBis = "";
            mBereich.DatumBisAsDate = mSuche.Bis;
          }

          return DoFilter();
        }
      }
      else
        return false;
    }

    /// <summary>
    /// Runs the query for mSuche and reacts to the outcome. The row count is read right after
    /// GetRSSuche, so an empty collection here means the search found nothing. Returns true only
    /// when rows were found.
    /// </summary>
    private bool DoFilter()
    {
      CheckKontoColumnVisibility(true);

      // The subcategory list is rebuilt on each run, so it is filled only when the search asks for
      // subcategories and names a category above 0.
      lUnterKats = new List<int>();

      if (mSuche.UnterKats && mSuche.Kategorie > 0)
      {
        LoadUnterkategories();
      }

      Db.RecordSet rsSuche = GetRSSuche(true);

      if (_umsaetze.Count == 0)
      {
        string Vorschlag = "\r\n\r\n";

        if (mbVorlage)
          Vorschlag += "Sie haben eine Vorlage gewählt. Möchten Sie die Vorlagen-Einstellungen jetzt prüfen?";
        else
          Vorschlag += "Sie haben spezielle Filter-Einstellungen gewählt. Möchten Sie diese Einstellungen jetzt prüfen?";

        // On an empty result the user may reopen the dialog. ReshowFilter calls DoFilter again, so
        // this can repeat until rows are found or the user answers No. This call itself returns
        // false either way.
        if (System.Windows.MessageBox.Show("Die Suche ergab kein Ergebnis." + Vorschlag, "Filter", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != MessageBoxResult.Yes)
          return false;
        else
        {
          ReshowFilter();
          return false;
        }
      }
      else
      {
        mbSuche = true;

        mGrid.RowHeight = SetRowHeight();
        mGrid.MinRowHeight = mGrid.RowHeight;

        System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;

        // A row is preselected only when resizing is enabled and the grid is not flagged as
        // scrolling. With an ascending sort the last row is chosen, otherwise the first; mRow
        // stores the index for later selection in ItemContainerChange.
        if (bDoResize && !bUmsHScrollbar)
          if (mbColSortAsc)
          {
            aGrid.SelectedItem = _umsaetze[_umsaetze.Count - 1];
            aGrid.SelectedIndex = _umsaetze.Count - 1;
            _umsaetze[_umsaetze.Count - 1].IsSelected = true;
            mRow = _umsaetze.Count - 1;
          }
          else
          {
            aGrid.SelectedItem = _umsaetze[0];
            aGrid.SelectedIndex = 0;
            _umsaetze[0].IsSelected = true;
            mRow = 0;
          }

        // Remembers the account and group of this successful search.
        LastSuchKonto = mSuche.Konto;
        LastSuchGruppe = mSuche.Gruppe;

        Mouse.OverrideCursor = null;

        return true;
      }
    }

    /// <summary>
    /// Reopens the filter dialog after an empty result, naming the template when one is being
    /// applied. On OK it takes the new search and header and runs DoFilter again. On cancel nothing
    /// changes.
    /// </summary>
    private void ReshowFilter()
    {
      frmUmsFilter filter = new frmUmsFilter(mKontoliste, mSuche);

      filter.Db = mDB;
      if (mbVorlage)
        filter.Vorlage = msVorlage;

      filter.ShowDialog();

      if ((bool)filter.DialogResult)
      {
        bDoFilter = Option.BralaLia.Flag.UmsDoFilter;

        ResetImage();

        mSuche = filter.UmsSuche;
        mSuchHeader = filter.SuchHeader;

        DoFilter();
      }
    }

    /// <summary>
    /// Collects the IDs of all descendants of the searched category, depth first, into lUnterKats.
    /// The category itself is not added. Example: category 5 with child 7, and 7 with child 9,
    /// gives [7, 9].
    /// </summary>
    private void LoadUnterkategories()
    {
      Procs.KategorieDaten kd = Global.gKat.ItemById(mSuche.Kategorie);

      if (kd != null && kd.Childs != null)
      {
        foreach (Procs.KategorieDaten rkd in kd.Childs)
        {
          lUnterKats.Add(rkd.ID);

          AddKatIDRecursive(rkd);
        }
      }
    }

    private void AddKatIDRecursive(Procs.KategorieDaten kd)
    {
      if (kd.Childs != null)
      {
        foreach (Procs.KategorieDaten rkd in kd.Childs)
        {
          lUnterKats.Add(rkd.ID);
          AddKatIDRecursive(rkd);
        }
      }
    }

    #endregion

    #region Eventhandler

    /// <summary>
    /// Swaps the read state of the selected row. Rows with IsRead 2 are left untouched.
    /// </summary>
    public void ToggleRead()
    {
      MibelixUmsatz ums = mGrid.SelectedItem as MibelixUmsatz;

      if(ums.IsRead == 2)
        return;

      // IsRead above 0 is LeseStatus neu (not yet read), so MarkAsRead receives true for an unread
      // row and false for a read one.
      bool bIsRead = ((ums.IsRead > 0) ? true : false);

      MarkAsRead(bIsRead, false);
    }

    /// <summary>
    /// Sets the read state of the selection explicitly, with the same second argument ToggleRead
    /// passes.
    /// </summary>
    public void SetRead(bool isRead)
    {
      MarkAsRead(isRead, false);
    }

    /// <summary>
    /// Aktualisiert nachnträglich manipulierte Umsatzdaten und
    /// setzt den gewohnten Dateninhalt wieder her.
    /// 
    /// RefillGrid = true wurde mittels Filter eine Bewegung ins andere Konto
    ///              verschoben. Danach wird der gesamte Inhalt neu geladen.
    ///              Die nachträgliche Zuordnung einer Umsatz-Kategorie verändert
    ///              den Grid-Inhalt und löst ebenfalls einen Neuladevorgang aus.
    ///              
    ///              So wird sichergestellt, dass alle Umsätze in der richtigen
    ///              Reihenfolge usw. wieder da sind.
    /// </summary>
    /// <param name="RefillGrid"></param>
    public void UpdateUmsatz(bool RefillGrid)
    {
      // With false this method does nothing. With true the selected row is remembered before the
      // full reload and selected again afterwards, because Fill replaces the rows.
      if (RefillGrid)
      {
        MibelixUmsatz MarkedUms = mGrid.SelectedItem as MibelixUmsatz;

        Fill(mKontoID, mBereich, mDB, mbBasis, Global.gKat);

        SelectUmsatz(MarkedUms);
      }
    }



    #endregion

    #region Grid functions

    // Set once the class handlers on MibelixUmsDetails are registered; they cannot be removed.
    private static bool mbDetailsHandlers = false;

    /// <summary>
    /// Sets up the grid once per instance. It binds the row collection from the "umsaetze"
    /// resource, reads the user's display flags, adds the sum panel and applies colours and cell
    /// styles. These fields have to be set before any Fill or option change reads them.
    /// </summary>
    private void Init()
    {
      InitializeComponent();

      mGridTyp = eGridTyp.UmsGrid_Detail;
      mGrid = aGrid;

      Global.gModus = eModus.Umsatz;
      Global.gUmsGeladen = true;

      mModus = Global.gModus;

      _umsaetze = (Umsaetze)this.FindResource("umsaetze");

      // Class handlers registered this way apply to every MibelixUmsDetails instance in the
      // program, and passing true also catches events already marked handled. They are
      // registered once and pass each event to the grid that holds the clicked details.
      if (!mbDetailsHandlers)
      {
        EventManager.RegisterClassHandler(typeof(Mibelix.Banco.Controls.MibelixUmsDetails), PreviewMouseDownEvent, new MouseButtonEventHandler((s, e) => ((DependencyObject)s).TryFindParent<MibelixUmsGrid_Detail>()?.DetailsMouseKlick(s, e)), true);
        EventManager.RegisterClassHandler(typeof(Mibelix.Banco.Controls.MibelixUmsDetails), PreviewMouseDoubleClickEvent, new MouseButtonEventHandler((s, e) => ((DependencyObject)s).TryFindParent<MibelixUmsGrid_Detail>()?.DetailsMouseDoubleKlick(s, e)), true);
        mbDetailsHandlers = true;
      }

      Serialiser = Option.BralaLia.Serializer;

      mbUmsReadManual = Serialiser.CurUser.Option.Flag.UmsReadManual;
      // Multi-line rows are used only when the user enables them and details are shown either
      // inside the grid or in extended form.
      mbMehrzeilig = (Serialiser.CurUser.Option.Flag.UmsMehrzeilig && (Option.BralaLia.Flag.UmsShowDetailsInGrid || Option.BralaLia.Flag.UmsShowDetailsExtended));

      mbUmsVWZKurz = Serialiser.CurUser.Option.Flag.UmsVwzKurz;
      mbUmsNameKurz = Serialiser.CurUser.Option.Flag.UmsNameKurz;

      AddExpandableSum();
      grd.Children.Add(Exop_Sum);

      SetGridLookAndFeel();
      aGrid.DataContext = SetColors();

      bool bKS = Option.BralaLia.IsAllowed(Option.BralaLia.mibelixFunctions.fKostenstelle);

      rdc = grdBorder.RowDefinitions;

      sLogPath = Option.BralaLia.GetSetting(Option.BralaLia.mibelixSettings.FilePath) + "Grid.log";

      spKat.Background = Global.grdCustom.Hintergrund;
      lblKS.Background = Global.grdCustom.ZeileMarkiert;

      // Without the cost-centre function, row 2 of the border grid is removed and the cost-centre
      // panel is collapsed, so the rows below move up by one.
      if (!bKS)
      {
        grdBorder.RowDefinitions.RemoveAt(2);
        grdKostenstelle.Visibility = Visibility.Collapsed;
      }

      bUmsShowDetails = Serialiser.CurUser.Option.Flag.UmsShowDetailsInGrid;
      bUmsShowDetailsPopup = Serialiser.CurUser.Option.Flag.UmsShowDetailsPopup;
      bUmsShowDetailsExtended = Serialiser.CurUser.Option.Flag.UmsShowDetailsExtended;

      // Rows can only be expanded when details are shown in the grid or in extended form. The
      // image column stays hidden otherwise.
      mbCanExpand = (bUmsShowDetails || bUmsShowDetailsExtended);

      imgImageCol.Visibility = (mbCanExpand ? Visibility.Visible : Visibility.Hidden);

      UmsZeilen = Procs.MibelixProcs.StringToInt(Serialiser.CurUser.Option.Setting.UmsZeilen);

      // The chosen cell style, with or without tooltip, gets the first setter of the changed-cell
      // style added. If any style lookup or the merge throws, the grid keeps its current cell
      // style.
      try
      {
        Style style = (Serialiser.CurUser.Option.Flag.UmsTooltip ? (Style)TryFindResource("DataGridUmsCellStyleTT") :
                                                                 (Style)TryFindResource("DataGridUmsCellStyle"));

        Style styleChanged = (Style)TryFindResource("DataGridCellChangedStyle");

        style.Setters.Add(styleChanged.Setters[0]);

        aGrid.CellStyle = style;
      }
      catch
      {
      }

      Global.scbUmsRead = Global.grdCustom.ZeileUngelesen;

      //SelectionColor
      this.Resources[SystemColors.HighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
      // Overriding both highlight brushes makes selected rows use the custom colour whether or not
      // the grid has focus.
      this.Resources[SystemColors.InactiveSelectionHighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
    }


    /// <summary>
    /// Focuses the row at rowIndex, but only when its container and its first cell already exist.
    /// Rows not yet generated by virtualisation are left alone.
    /// </summary>
    private void SelectRowByIndex(DataGrid dataGrid, int rowIndex)
    {
      DataGridRow rowContainer = dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
      if (rowContainer != null)
      {
        DataGridCell dataGridCell = GetCell(aGrid, rowIndex, 0);
        if (dataGridCell != null) rowContainer.Focus();
      }
    }

    /// <summary>
    /// Returns the cell at column of the given row. It forces the row template when the cell
    /// presenter is missing, and scrolls the selected item into view once when the cell is not yet
    /// generated. Returns null when no presenter can be found.
    /// </summary>
    private DataGridCell GetCell2(MibelixDataGridBase dataGrid, DataGridRow rowContainer, int column)
    {
      if (rowContainer != null)
      {
        DataGridCellsPresenter presenter = FindVisualChild<DataGridCellsPresenter>(rowContainer);
        if (presenter == null)
        {
          // if the visualtree was not created yet for the given row, force it                
          rowContainer.ApplyTemplate();
          presenter = FindVisualChild<DataGridCellsPresenter>(rowContainer);
        }

        if (presenter != null)
        {
          DataGridCell cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
          if (cell == null)
          {
            // bring the column into view
            aGrid.ScrollIntoView(aGrid.SelectedItem);
            cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
          }
          return cell;
        }
      }
      return null;
    }

    /// <summary>
    /// Runs on every generator status change but acts only once containers are generated, then
    /// unsubscribes itself. It therefore needs to be registered again before each reload that
    /// should restore layout and selection.
    /// </summary>
    private void ItemContainerChange(object sender, EventArgs e)
    {
      if (aGrid.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
        return;
      else
      {
        if (mbMehrzeilig)
        {
          mColExpanded = false;
          // For multi-line rows the expanded flag is reset and a click on the first column header
          // is simulated, which applies the row heights to the newly generated rows.
          ColumnHeader_Click(GetColumnHeaderFromColumn(aGrid, aGrid.Columns[0].Header), null);
        }

        aGrid.ItemContainerGenerator.StatusChanged -= ItemContainerChange;

        System.ComponentModel.PropertyDescriptor pd = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
        foreach (var item in aGrid.Columns)
        {
          // Each change of a column's actual width marks the grid as being resized through
          // ColumnWidthPropertyChanged.
          pd.AddValueChanged(item, ColumnWidthPropertyChanged);
        }

        // Automatic column sizing runs at most once per grid, because _Resized is never set back
        // to false here.
        if (!_Resized && Option.BralaLia.Flag.UmsAutoResize)
          ResizeColumns(false, false, false);

        _Resized = true;

        try
        {
          // Every 500 ms the timer calls SetSelectionAnchor through OnTimedEvent. After that the
          // selected item is scrolled into view and row mRow is focused. Failures in this block
          // are ignored.
          aTimer = new System.Windows.Threading.DispatcherTimer();
          aTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
          aTimer.Tick += new EventHandler(OnTimedEvent);
          aTimer.Start();

          aGrid.ScrollIntoView(aGrid.SelectedItem);

          DataGridRow rowContainer = aGrid.ItemContainerGenerator.ContainerFromIndex(mRow) as DataGridRow;
          if (rowContainer == null)
          {
            aGrid.ScrollIntoView(aGrid.SelectedItem);
            rowContainer = aGrid.ItemContainerGenerator.ContainerFromIndex(mRow) as DataGridRow;
          }

          SelectRowByIndex(aGrid, mRow);
        }
        catch
        {
        }
      }
    }

    private void OnTimedEvent(object sender, EventArgs e)
    {
      SetSelectionAnchor();
    }

    private void ColumnWidthPropertyChanged(object sender, EventArgs e)
    {
      _IsResizingColumn = true;
    }

    /// <summary>
    /// Returns true when the scroll flag changed. The stored flag ends up true when the rows' total
    /// height (item count times RowHeight) exceeds the grid height minus 30. For example, 40 rows
    /// of 20 give 800 against 600 - 30 = 570, so the flag is true.
    /// </summary>
    private bool CheckGesWidthVisibleColumns()
    {
      var maxWidth = 0.0;

      double dGridWidth = aGrid.ActualWidth;

      foreach (DataGridColumn col in mGrid.Columns)
      {
        if (col.Visibility == Visibility.Visible)
        {
          maxWidth += col.ActualWidth;
        }
      }

      var oldValue = bUmsHScrollbar;

      bUmsHScrollbar = maxWidth > dGridWidth;

      double dRows = aGrid.Items.Count * RowHeight;

      if (dRows > aGrid.ActualHeight - 30)
        bUmsHScrollbar = true;
      else
        bUmsHScrollbar = false;

      return !(oldValue == bUmsHScrollbar);
    }

    #region GridOptionen

    /// <summary>
    /// butten zum Öffnen der Options
    /// </summary>
    public void AddExpandableOptionUms()
    {
      // Creates the 30 by 30 options button at the top right. It gets the column list, the colours
      // and the grid height minus 30, and its OK event leads to OnUmsOKClick.
      Exop_Ums = new ExpandableOptions_Ums(lColumns, Global.grdCustom, aGrid.ActualHeight - 30);
      Exop_Ums.GridKey = mKey;
      Exop_Ums.Margin = new Thickness(0, 0, 0, 0);
      Exop_Ums.Height = 30;
      Exop_Ums.Width = 30;
      Exop_Ums.Cursor = System.Windows.Input.Cursors.Hand;
      Exop_Ums.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
      Exop_Ums.VerticalAlignment = System.Windows.VerticalAlignment.Top;
      Exop_Ums.Background = Global.grdCustom.Hintergrund;
      Exop_Ums.BtnOkClicked += OnUmsOKClick;
    }

    /// <summary>
    /// butten zum Umschalte Details Window aus Extded aus
    /// </summary>
    private void AddExpandableDetails()
    {
      // Creates the 30 by 30 details popup button at the top right. Its move event is handled by
      // OnMoveDetailsClick.
      Exop_Ums_Details = new ExpandableDetails_Ums();
      Exop_Ums_Details.Margin = new Thickness(0, 0, 0, 0);
      Exop_Ums_Details.Height = 30;
      Exop_Ums_Details.Width = 30;
      Exop_Ums_Details.Cursor = System.Windows.Input.Cursors.Hand;
      Exop_Ums_Details.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
      Exop_Ums_Details.VerticalAlignment = System.Windows.VerticalAlignment.Top;
      Exop_Ums_Details.Background = Global.grdCustom.Hintergrund;

      //handler zum umschalten
      Exop_Ums_Details.BtnMoveClicked += OnMoveDetailsClick;
    }


    /// <summary>
    /// erzeugt only flags, welche bec cancel zurückgeholt worden, falls änderungen nicht gewollt
    /// </summary>
    public void ZeigeOptions(double dHeight)
    {       
        try
        {
          // Snapshots twelve flags in a fixed order before the options panel opens. OnUmsOKClick
          // reads them back by index (0 multi-line, 4 short purpose, 5 short name, 9 read colour,
          // 10 category in/out only, 11 expand categories), so this order must not change.
          bOptions = new List<bool>();

          bOptions.Add(Option.BralaLia.Flag.UmsMehrzeilig);
          bOptions.Add(Option.BralaLia.Flag.UmsShowMT942);
          bOptions.Add(Option.BralaLia.Flag.UmsRegelAssAuto);
          bOptions.Add(Option.BralaLia.Flag.UmsTooltip);
          bOptions.Add(Option.BralaLia.Flag.UmsVwzKurz);
          bOptions.Add(Option.BralaLia.Flag.UmsNameKurz);
          bOptions.Add(Option.BralaLia.Flag.UmsShowDetailsPopup);
          bOptions.Add(Option.BralaLia.Flag.UmsShowDetailsInGrid);
          bOptions.Add(Option.BralaLia.Flag.UmsShowDetailsExtended);
          bOptions.Add(Option.BralaLia.Serializer.CurUser.Option.Flag.UmsReadColor);
          bOptions.Add(Option.BralaLia.Flag.UmsKatNurEinAusZeigen);
          bOptions.Add(Option.BralaLia.Flag.UmsKatAufklappen);

          ZeigeOptionsUms(false, mbPayPalKonto);
      }
      catch
      {
        // When the flag object is missing, a warning is shown. Any other failure is ignored.
        if (Mibelix.Banco.Option.BralaLia.Flag == null)
        {
          //muss leider, irgendwo kommt der fehler her
          MessageBox.Show("Ums: ZeigeOptions", "BralaLia.Flag = null", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
      }
    }

    /// <summary>
    /// Suche (Strg+F) in den Umsätzen des Grids
    /// </summary>
    public void SearchUms()
    {
      Search();
    }

    /// <summary>
    /// reagiert auf die Änderungen in den Options, wenn mit Okay geagiert
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnUmsOKClick(object sender, EventArgs e)
    {
      // Applies the options panel's result. The flag comparisons against bOptions run even when
      // the panel was not confirmed, so ZeigeOptions has to run first.
      bool bMehrzeiligeAenderung = false;
      bool bUpdateDetailAenderung = false;

      if (Exop_Ums.OK)
      {
        lColumns = Exop_Ums.Spalten;

        mGridTable.Columns = lColumns;
        Serialiser.CurUser.Grid.Tables[mTableInd] = mGridTable;
        // A reset of the column layout also makes the new list the unsorted reference and appends
        // both table descriptions to Spalten.log under the settings file path.
        if (Exop_Ums.ResetKey)
        {
          lColumnsUnsorted = lColumns;

          string x = "";
          string y = "";

          Exop_Ums.GetGridTablesAsString(ref x, ref y);

          string sPath = Option.BralaLia.GetSetting(Option.BralaLia.mibelixSettings.FilePath) + "Spalten.log";

          System.IO.StreamWriter sw = new System.IO.StreamWriter(sPath, true);

          sw.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss : " + "\r\n"));
          sw.WriteLine(x + "\r\n\r\n");
          sw.WriteLine(y + "\r\n\r\n");

          sw.Close();
        }

        ShowUmsColumns(Exop_Ums.ResetKey);
        SetKontoColumnVisibility();
        // The flag is true only during the index-changed handler call, so that handler renews
        // column visibility for this call alone.
        bRenewColumnVisibility = true;
        aGrid_ColumnDisplayIndexChanged(null, null);
        bRenewColumnVisibility = false;

        // The cached detail flags are compared with the user's settings before they are
        // overwritten, because the difference decides below whether the rows must be swapped.
        if (bUmsShowDetails != Serialiser.CurUser.Option.Flag.UmsShowDetailsInGrid ||
            bUmsShowDetailsPopup != Serialiser.CurUser.Option.Flag.UmsShowDetailsPopup ||
            bUmsShowDetailsExtended != Serialiser.CurUser.Option.Flag.UmsShowDetailsExtended)
          bUpdateDetailAenderung = true;

        bUmsShowDetails = Serialiser.CurUser.Option.Flag.UmsShowDetailsInGrid;
        bUmsShowDetailsPopup = Serialiser.CurUser.Option.Flag.UmsShowDetailsPopup;
        bUmsShowDetailsExtended = Serialiser.CurUser.Option.Flag.UmsShowDetailsExtended;

        Global.grdCustom.ShowToolTip = Option.BralaLia.Flag.UmsTooltip;

        mbCanExpand = bUmsShowDetails || bUmsShowDetailsExtended;
        imgImageCol.Visibility = (mbCanExpand ? Visibility.Visible : Visibility.Hidden);

        if (!bUmsShowDetailsPopup && Exop_Ums_Details.Visibility == Visibility)
        {
          Exop_Ums_Details.CollapseOptions();
        }

        if (bUmsShowDetailsExtended)
        {
          // In extended mode a change in the configured line count counts as a multi-line change.
          // Otherwise none is assumed.
          bMehrzeiligeAenderung = (Procs.MibelixProcs.StringToInt(Serialiser.CurUser.Option.Setting.UmsZeilen) == UmsZeilen ? false : true);
        }
        else
          bMehrzeiligeAenderung = false;

        // Without a line-count change, and with rows taller than 5, each row's expand and detail
        // flags are updated in place. Split rows never show details, and in extended mode only
        // rows that have details can expand.
        if (!bMehrzeiligeAenderung && RowHeight > 5)
        {
          foreach (MibelixUmsatz ums in _umsaetze)
          {
            if (bUmsShowDetailsExtended)
              ums.CanExpand = (ums.Details.Count > 0 && mbCanExpand);
            else
              ums.CanExpand = mbCanExpand;

            ums.VisCanExpand = (ums.CanExpand ? Visibility.Visible : Visibility.Collapsed);
            ums.ShowDetails = bUmsShowDetails && !ums.IsSplit;
            ums.VisShowDetails = (ums.ShowDetails ? Visibility.Visible : Visibility.Collapsed);
            ums.ShowDetailsExtended = bUmsShowDetailsExtended && !ums.IsSplit;
            ums.VisShowDetailsExtended = (ums.ShowDetailsExtended ? Visibility.Visible : Visibility.Collapsed);

            if (ums.WasExpanded)
            {
              SetDetails(ums);
            }
          }
        }
        else
          UmsZeilen = Procs.MibelixProcs.StringToInt(Serialiser.CurUser.Option.Setting.UmsZeilen);


        SetKontoColumnVisibility();
      }

      // A change of the short-name or short-purpose flag, or of the extended line count, reloads
      // everything from mRS with search mode forced on. A change of the read colour or of the
      // detail mode only refills the visible collection from the complete one.
      if (Option.BralaLia.Flag.UmsNameKurz != bOptions[5] || Option.BralaLia.Flag.UmsVwzKurz != bOptions[4] || (bMehrzeiligeAenderung && bUmsShowDetailsExtended))
      {
        mbSuche = true;
        mbUmsVWZKurz = Serialiser.CurUser.Option.Flag.UmsVwzKurz;
        mbUmsNameKurz = Serialiser.CurUser.Option.Flag.UmsNameKurz;
        Fill(mKey, mRS);
        mbSuche = false;
      }
      else if (Option.BralaLia.Flag.UmsReadColor != bOptions[9] || bUpdateDetailAenderung)
      {
        //nur Grid Inhalt muss nicht komplett nauf gebaut werden, nur die Inhalte getauscht werden, Details hirn rein
        _umsaetze.Clear();

        foreach (MibelixUmsatz ums in _umsaetzeKomplett)
        {
          _umsaetze.Add(ums);
        }
      }

      // The category tree is rebuilt only when the in/out-only filter has just been switched off.
      if (Option.BralaLia.Flag.UmsKatNurEinAusZeigen != bOptions[10] && Option.BralaLia.Flag.UmsKatNurEinAusZeigen == false)
      {
        grdKat.Init(Global.gKat, eKategorieModus.Auswahl, false, false);
      }

      if (Option.BralaLia.Flag.UmsKatAufklappen != bOptions[11])
      {
        grdKat.ExpandKats(Option.BralaLia.Flag.UmsKatAufklappen);
      }

      // A change of the multi-line flag matters only when details are shown in the grid or in
      // extended form. The header click then resets the row heights.
      if (Option.BralaLia.Flag.UmsMehrzeilig != bOptions[0] &&
          (Option.BralaLia.Flag.UmsShowDetailsInGrid || Option.BralaLia.Flag.UmsShowDetailsExtended))
      {
        mbMehrzeilig = Option.BralaLia.Flag.UmsMehrzeilig;

        //Umsätze Rows Höhe neu setzen
        ColumnHeader_Click(GetColumnHeaderFromColumn(aGrid, aGrid.Columns[0].Header), null);
      }

      aGrid.CellStyle = Serialiser.CurUser.Option.Flag.UmsTooltip ? (Style)TryFindResource("DataGridUmsCellStyleTT") : (Style)TryFindResource("DataGridUmsCellStyle");

      Option.BralaLia.Serializer.Write();
    }

    /// <summary>
    /// With automatic resizing on, the last visible column, searched from the end down to index 2,
    /// gets its current width as a star value so that it takes the remaining space. Columns 0 and 1
    /// are never changed.
    /// </summary>
    private void CheckUmsAutoResize()
    {
      if (Option.BralaLia.Flag.UmsAutoResize)
      {
        for (int i = aGrid.Columns.Count - 1; i > 1; i--)
        {
          if (aGrid.Columns[i].Visibility == Visibility.Visible)
          {
            aGrid.Columns[i].Width = new DataGridLength(aGrid.Columns[i].Width.Value, DataGridLengthUnitType.Star);
            break;
          }
        }
      }
    }

    /// <summary>
    /// Places the details popup for a row. When the current row lies in the upper half of the
    /// visible rows, the popup uses the bottom margin and bottom alignment, otherwise the top ones.
    /// Example: offset 10 and viewport 20 give top 10 and bottom 31, so row 15 has 5 &lt; 10 and
    /// counts as upper.
    /// </summary>
    private void ShowExpandableDetails(MibelixUmsatz ums)
    {
      if (!bUmsShowDetailsPopup) return;

      try
      {
        int iRows = mGrid.Items.Count;

        int iTop = 0;
        int iBottom = iRows;

        int iViewRows = (int)(mGrid.ActualHeight / mGrid.MinRowHeight) / 2;

        //iTop zum Zielen der View suchen, hier nach gibt es die Abfrage, ob der 
        //Details für bild 1 oder 2 nach unten herausstehen.

        int iCurrentRow = mGrid.Items.IndexOf(mGrid.CurrentItem);

        ScrollViewer sv = FindVisualChild<ScrollViewer>(mGrid);

        //scrollbare Fläche holen und die Anzahl der "Zeilen" bestimmen, dass kann sein, dass
        //auch übergrosse dargestellt werden, aber als viewport Wert von max gegenüber max.
        //(aber hier macht eine berechnung mit 30 Zeilen für einen Viewport wenig Sinn)
        if (sv != null)
        {
          iTop = (int)sv.VerticalOffset;
          iBottom = (int)sv.VerticalOffset + (int)sv.ViewportHeight + 1;
        }

        bool bTop = ((iCurrentRow - iTop) < (iBottom - iTop) / 2);

        Thickness thickness;

        if (bTop)
          thickness = new Thickness(0, 0, 338, 240);
        else
          thickness = new Thickness(0, 26, 338, 40);

        
        Exop_Ums_Details.Update(ums, thickness, bExop_DetailsMargin);

        // The image and alignment are changed only when the margin flag is set. Exceptions while
        // placing the popup are ignored.
        if (bExop_DetailsMargin)
        {
          Exop_Ums_Details.MoveImage = (bTop ? 1 : 2);
          Exop_Ums_Details.HorizontalAlignment = HorizontalAlignment.Right;
          Exop_Ums_Details.VerticalAlignment = (bTop ? VerticalAlignment.Bottom : VerticalAlignment.Top);
        }
      }
      catch
      {
      }
    }

    #endregion
    #endregion
  }
}
