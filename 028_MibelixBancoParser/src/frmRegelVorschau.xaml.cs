/*
 * Dialog that shows rule-assignment preview rows in a grid, lets the user tick them, and returns
 * the ticked rows. The constructor stores the list and rules and calls Init, which fills the
 * toolbar, hides columns by type, applies the user's colours and binds the caller's list. Ticks
 * are set on the MibelixRegelVorschau objects themselves, by a row click or by the select-all box.
 * OK then collects the checked rows into a new list, which is read back through UmsListe.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Parser {
    /// <summary>
    /// Interaction logic for frmRegelVorschau.xaml
    /// </summary>
    public partial class frmRegelVorschau : Window {
        private Connection mDb = null;
        private int mTyp = 0;
        /// <summary>
        /// Before OK this is the caller's own list; OK replaces it with a new list holding only the
        /// checked rows.
        /// </summary>
        private List<MibelixRegelVorschau> mRegelUmsListe;
        private MibelixRegeln _regeln;

        /// <summary>
        /// Tabelle mit den MibelixRegelVorschau-Daten aufbauen
        /// </summary>
        public frmRegelVorschau( MibelixRegeln regeln, int Typ, List<MibelixRegelVorschau> liste, Connection Db ) {
            InitializeComponent();
            mRegelUmsListe = liste;
            mDb = Db;
            _regeln = regeln;
            mTyp = Typ;
            Init();
        }

        /// <summary>
        /// Initialisiert die Tabelle und füllt sie mit Umsatzposten
        /// </summary>
        private void Init() {
            // The second argument of each Add is the key that tbUnten_Click switches on, so the
            // two must match.
            tbUnten.Add( "OK", "ok" );
            tbUnten.Add("Protokoll", "sendeprotokoll");
            tbUnten.Add("Abbrechen", "cancel");
            grdDaten.ColumnHeaderStyle = global::Mibelix.Banco.Grids.MibelixStyles.GridHeaderStyle( grdDaten );
            // Überflüssige Spalten ausblenden
            switch (mTyp) {
                // Type 0 hides columns 7 and 8, type 5 hides columns 5 and 6, and any other type
                // shows all columns.
                case 0:
                    grdDaten.Columns[7].Visibility = Visibility.Collapsed;
                    grdDaten.Columns[8].Visibility = Visibility.Collapsed;
                    break;
                case 5:
                    grdDaten.Columns[5].Visibility = Visibility.Collapsed;
                    grdDaten.Columns[6].Visibility = Visibility.Collapsed;
                    break;
            }
            // Markierungsfarbe setzen
            this.Resources[System.Windows.SystemColors.HighlightBrushKey] = BralaLia.Serializer.Colors.Tabellen.GetColor(GridColors.eGridColors.Details);
            // The inactive selection gets the same Details colour as the active one, so a selected
            // row looks unchanged when the window loses focus.
            this.Resources[System.Windows.SystemColors.InactiveSelectionHighlightBrushKey] = BralaLia.Serializer.Colors.Tabellen.GetColor( GridColors.eGridColors.Details );
            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Hintergrund);
            // Schriftart setzen
            grdDaten.DataContext = SetColors();
            // The list is bound directly, so toggling Checked changes the caller's objects even
            // when the dialog is cancelled.
            grdDaten.ItemsSource = mRegelUmsListe;
            // OverrideCursor applies to the whole application; clearing it removes any cursor
            // override still in force, such as a wait cursor.
            System.Windows.Input.Mouse.OverrideCursor = null;


        }

        /// <summary>
        /// Rückgabeliste mit den selektierten Umsatzposten
        /// </summary>
        public List<MibelixRegelVorschau> UmsListe{
            // Without OK, for example after Abbrechen, this returns the full list that was passed
            // in, whatever each row's Checked state; only the dialog result shows whether the list
            // was filtered.
            get { return mRegelUmsListe; }
        }

    /// <summary>
    /// Builds a fresh clsCustomGrid from the current colour scheme and user options and stores it
    /// in clsGlobal.grdCustom, replacing the instance other grids used; BetragColorConverter reads
    /// TextFarbe and NegativerBetrag from it.
    /// </summary>
    public clsCustomGrid SetColors() {
  clsGlobal.grdCustom = new clsCustomGrid();
  clsGlobal.grdCustom.Tabellenkopf = BralaLia.Serializer.Colors.Tabellen.GetColor( GridColors.eGridColors.Raste );
  clsGlobal.grdCustom.Tabellenkopflinie = BralaLia.Serializer.Colors.Tabellen.GetColor(GridColors.eGridColors.RasteLinie); 
  clsGlobal.grdCustom.TabellenkopfMarkiert = BralaLia.Serializer.Colors.Tabellen.GetColor( GridColors.eGridColors.RasteMarkiert );
  clsGlobal.grdCustom.TextFarbe = BralaLia.Serializer.Colors.Tabellen.GetColor( GridColors.eGridColors.Schrift );
  clsGlobal.grdCustom.ZeileGerade = BralaLia.Serializer.Colors.Tabellen.GetColor( GridColors.eGridColors.ZeileGerade );
  clsGlobal.grdCustom.Details = BralaLia.Serializer.Colors.Tabellen.GetColor( GridColors.eGridColors.Details );
  clsGlobal.grdCustom.ZeileUngerade = BralaLia.Serializer.Colors.Tabellen.GetColor( GridColors.eGridColors.ZeileUngerade );
  clsGlobal.grdCustom.ZeileMarkiert = BralaLia.Serializer.Colors.Tabellen.GetColor( GridColors.eGridColors.Details );
  clsGlobal.grdCustom.Hintergrund = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Hintergrund);
  clsGlobal.grdCustom.ShowToolTip = BralaLia.Serializer.CurUser.Option.Flag.UmsTooltip;
  clsGlobal.grdCustom.TabellenHorizontalLinie = BralaLia.Serializer.Colors.Tabellen.GetColor( GridColors.eGridColors.LinieHorizontal );
  clsGlobal.grdCustom.TabellenVertikalLinie = BralaLia.Serializer.Colors.Tabellen.GetColor(GridColors.eGridColors.LinieVertikal);
  clsGlobal.grdCustom.ZeileUngelesen = BralaLia.Serializer.Colors.Tabellen.GetColor( GridColors.eGridColors.ZeileUngelesen );
  clsGlobal.grdCustom.NegativerBetrag = BralaLia.Serializer.Colors.Tabellen.GetColor( GridColors.eGridColors.BetragNegativ );
  clsGlobal.grdCustom.GridLines = (DataGridGridLinesVisibility)BralaLia.Serializer.CurUser.Option.Setting.GridLines;
  int d = BralaLia.Serializer.CurUser.Option.Setting.GridPadding;
  // Padding applies on the left and right only: a setting of 4 gives Thickness(4, 0, 4, 0).
  clsGlobal.grdCustom.GridPadding = new Thickness( d, 0, d, 0 );
  clsGlobal.grdCustom.FontSize = BralaLia.Serializer.CurUser.Option.Setting.GridFontSize;
  return clsGlobal.grdCustom;
}

    #region Events

        private void Fill() {
            grdDaten.Items.Clear();
            grdDaten.DataContext = mRegelUmsListe;
            foreach ( MibelixRegelVorschau ums in mRegelUmsListe ) {
                grdDaten.Items.Add( ums );
            }
        }

        private void tbUnten_Click( string key ) {
            switch ( key ) {
                case "ok":
                    try {
                        // The list is replaced before the loop, so if anything throws, UmsListe
                        // afterwards holds only the rows collected so far.
                        mRegelUmsListe = new List<MibelixRegelVorschau>();
                        foreach ( MibelixRegelVorschau rv in grdDaten.Items ) {
                            if ( rv.Checked ) mRegelUmsListe.Add( rv );
                        }
                        DialogResult = true;
                    }
                    catch ( Exception ex ) {
                        MessageBox.Show( "Ein Fehler ist aufgetreten!\r\n" + ex.ToString(), "Kontengruppe speichern", MessageBoxButton.OK, MessageBoxImage.Error );
                    }
                    // Runs after the error message too, so the window closes whether or not OK
                    // succeeded.
                    Close();
                    break;
                case "sendeprotokoll":
                    Protokoll();
                    break;
                case "cancel":
                    // Closing without setting DialogResult makes ShowDialog return false.
                    Close();
                    break;
            }
        }

        private void Protokoll() {
          // Puts the rule-assignment log text on the clipboard, replacing whatever was there.
          Clipboard.SetText(_regeln.Log);
          MessageBox.Show("Das Protokoll bzgl. Zuweisen die Regeln wurde in die Zwischenablege gespeichert.", "Protokoll");
        }

        private void grdKonten_PreviewMouseUp( object sender, MouseButtonEventArgs e ) {
            // Any mouse-up in the grid while a row is selected flips that row, so clicking the
            // already selected row again unticks it.
            if ( grdDaten.SelectedIndex > -1 ) {
                // Every item must be an MibelixRegelVorschau, or this cast throws.
                MibelixRegelVorschau r = (MibelixRegelVorschau)grdDaten.Items[grdDaten.SelectedIndex];
                r.Checked = !r.Checked;
            }
        }

        #endregion

        private void chkSelectAll_Checked( object sender, RoutedEventArgs e ) {
            // Ticks every item in the grid, not only the selected one.
            foreach ( MibelixRegelVorschau i in grdDaten.Items ) {
                i.Checked = true;
            }
        }

        private void chkSelectAll_Unchecked( object sender, RoutedEventArgs e ) {
            foreach ( MibelixRegelVorschau i in grdDaten.Items ) {
                i.Checked = false;
            }
        }
    }

}
