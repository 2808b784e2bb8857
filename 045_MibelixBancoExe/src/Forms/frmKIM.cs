/*
 * Lists a recordset of messages in a two-level grid grouped by BankID, shows the text of the
 * selected message, marks it as read and lets the user delete it. The methods share the cursor of
 * mRs: zeigeDaten walks it to build the grid, and FindRecordset moves it to the selected row's ID
 * before the current record is read, updated or deleted. On unload the checkbox state is stored
 * back into a flag and the message count display is refreshed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Grids;

namespace Mibelix.Banco.Exe.Forms
{
  /// <summary>
  /// Interaktionslogik für frmKIM.xaml
  /// </summary>
  public partial class frmKIM : MibelixFormBase
  {
    /// <summary>
    /// Every grid rebuild and row lookup moves this cursor, so the current record matches the
    /// selected row only right after FindRecordset returns true.
    /// </summary>
    private RecordSet mRs;

    public frmKIM( RecordSet rs )
    {
      InitializeComponent();
      mRs = rs;
      tbUnten.Add( "_Ok", "ok" );
      tbUnten.Add( "_Löschen", "delete" );
    }

    private void tbUnten_Click( string key )
    {
      switch( key )
      {
        case "ok":
          Close();
          break;
        case "delete":
          Loesche();
          break;
        default:
          break;
      }
    }

    private void Window_Loaded( object sender, RoutedEventArgs e )
    {
      if( BralaLia.GetFlag( BralaLia.mibelixFlags.alsAngemeldetDarstellen ) )
        chkShowIfNew.IsChecked = true;
      else
        chkShowIfNew.IsChecked = false;
      zeigeDaten();
    }

    private void zeigeDaten()
    {
      long letzte;
      string tmp;
      int n,r;

      n = 0;
      r = 0;
      txtMeldung.Text = "";
      letzte = 0;
      grdDaten.Init( MibelixGridBase.eModus.Truncate | MibelixGridBase.eModus.Text );
      grdDaten.Rows = 0;
      mRs.MoveFirst();
      while( !mRs.EOF )
      {
        // A bank header row is added whenever BankID differs from the previous record. For BankIDs
        // 5, 5, 7 the rows are header, message, message, header, message, and n ends at 3.
        if( mRs.GetLong( "BankID" ) != letzte )
        {
          tmp = "";
          letzte = mRs.GetLong( "BankID" );
          grdDaten.Rows = r + 1;
          // The header text is the name of the first account with this BankID, or empty if no
          // account matches.
          for( int i = 0; i < User.Konten.Count; i++ )
          {
            if( User.Konten.Items[i].BankID == letzte )
            {
              tmp = User.Konten.Items[i].BankName;
              break;
            }
          }
          grdDaten.SetText( r, 0, tmp );
          grdDaten.SetOutlineLevel( r, 0 );
          r++;
        }

        grdDaten.Rows = r + 1;
        n++;
        grdDaten.SetText( r, 0, MibelixProcs.ConvHbci2DateString( mRs.GetValue( "Datum" ) ) );
        grdDaten.SetText( r, 1, mRs.GetValue( "Titel" ) );
        grdDaten.SetOutlineLevel( r, 1 );
        // FindRecordset later reads this record ID back from the row; header rows get no row data.
        grdDaten.SetRowData( r, mRs.GetLong( "ID" ) );
        // Flag 0 marks an unread message, shown in bold; clicking the message sets the flag to 1.
        if( mRs.GetLong( "Flag" ) == 0 )
          grdDaten.SetBold( r, true );
        r++;
        mRs.MoveNext();
      }
      grdDaten.Expanded = true;
      grdDaten.SetItemSource( false );
      if( n == 0 )
        tbHeadline.Text = "Es sind keine Meldungen vorhanden";
      else
      {
        txtMeldung.Text = "Bitte wählen Sie eine Nachricht, um diese hier anzuzeigen";
        if( n == 1 )
          tbHeadline.Text = "1 Meldung vorhanden";
        else
          tbHeadline.Text = n.ToString() + " Meldungen vorhanden";
      }
    }

    private void Window_Unloaded( object sender, RoutedEventArgs e )
    {
      BralaLia.SetFlag( BralaLia.mibelixFlags.alsAngemeldetDarstellen, (bool)chkShowIfNew.IsChecked );
      clsAnzeige.ZeigeAnzahlNachrichten();
    }

    private void grdDaten_GridClicked( int Row, int ID )
    {
      if( FindRecordset() )
      {
        tbUnten.Button( "delete" ).IsEnabled = true;
        String tmp = mRs.GetValue( "Daten" );
        txtMeldung.Text = tmp;
        if( mRs.GetLong( "Flag" ) == 0 )
        {
          mRs.SetLong( "Flag", 1 );
          mRs.Update();
        }
      }
      else
      {
        tbUnten.Button( "delete" ).IsEnabled = false;
        txtMeldung.Text = "";
      }
    }

    private void Loesche()
    {
      if( FindRecordset() )
      {
        if( BralaLia.MsgBox( "Möchten Sie diese Meldung löschen?", "Löschen", MessageBoxButton.YesNo,
                              MessageBoxImage.Question )
          == MessageBoxResult.Yes )
        {
          mRs.Delete( true );
          // Rebuilds the grid so the deleted row disappears and the count headline is updated.
          zeigeDaten();
        }
      }
    }

    private bool FindRecordset()
    {
      // Auf Recordset mit der ID der gewählten Zeile positionieren
      long flag = grdDaten.GetRowData( grdDaten.Row );
      // Only rows with positive row data lead to a search, which in practice means message rows.
      if( flag > 0 )
      {
        mRs.MoveFirst();
        mRs.Find( "ID", grdDaten.GetRowData( grdDaten.Row ).ToString() );
        return !mRs.EOF;
      }
      else
      {
        return false;
      }
    }

    private void MibelixFormBase_PreviewKeyDown( object sender, KeyEventArgs e )
    {
      if( e.Key == Key.Return )
      {
        e.Handled = true;
        this.Close();
      }
    }
  }
}
