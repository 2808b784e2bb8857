/*
 * Lists the TAN media from the bank's HKTAB answer and serves two uses selected through
 * MibelixHbciAdmin's static state. Normally the user can pick a generator row and request
 * synchronisation, which stores its card number and sets the admin mode to TanGenSync before
 * closing. When bTABName is set, the chosen row's name goes to sTABName via 'Verwenden'. In that
 * mode a list with exactly one medium is used and closed on load. The grid is filled in the
 * constructor, so Window_Loaded already sees the final row count.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Send {

	/// <summary>
	/// Interaction logic for frmTANMedien.xaml
	/// </summary>
	public partial class frmTANMedien : Window {
		const string TXT_GEN = "Generator";
		private const int COL_KLS = 0;
		private const int COL_KNR = 1;
		private const int COL_STA = 2;
		private const int COL_BEZ = 3;

		public frmTANMedien(MibelixDialogBase dlg) {
			InitializeComponent();
			zeigeDaten(dlg);
		}

		private void cmdClose_Click( object sender, RoutedEventArgs e )
		{
			Close();
		}

		private void Window_Loaded( object sender, RoutedEventArgs e )
		{
			try
            {
				if ( MibelixHbciAdmin.bTABName )
                {
					if ( grdDaten.Rows == 1 )
                    {	// Es gibt nur ein TAN-Medium
						UseTabname();
						Close();
					} 
					else
                    {
						// Sync and close are hidden in name mode; the user selects a row and
						// confirms with 'Verwenden'.
						cmdSync.Visibility = Visibility.Collapsed;
						cmdClose.Visibility = Visibility.Collapsed;
						tbInfo.Text = "Bitte wählen Sie das TAN-Medium, das Sie verwenden möchten und klicken Sie dann auf 'Verwenden'";
					}
            }
			}
			catch ( Exception exc )
			{
				MessageBox.Show( exc.ToString(), "frmTANMedien_Loaded" );				
			}
		}

		#region [Buttons]
		private void cmdSync_Click( object sender, RoutedEventArgs e ) {
			// Uses the grid's current row; an empty card number keeps the dialog open with a
			// message.
			int row = grdDaten.Row;
			MibelixHbciAdmin.TSYCardNr = grdDaten.GetText( row, COL_KNR );
			if ( MibelixHbciAdmin.TSYCardNr == "" )
				BralaLia.MsgBox( "Kartennummer fehlt" );
			else {
				MibelixHbciAdmin.Modus = MibelixHbciAdmin.AdminModus.TanGenSync;
				Close();
			}
		}
		#endregion

		private void zeigeDaten(MibelixDialogBase dlg)
		{
			int row = 0;
			// Media are read only from the second order and only when it is an HKTAB request;
			// otherwise the grid stays uninitialised and empty.
			if ( dlg.Auftraege[1].Kennung != "HKTAB" )
            {
				Log.Add( "TAN-Medien: zeigeDaten: Kennung = " + dlg.Auftraege[1].Kennung );
				return;
			}
			grdDaten.Init( MibelixGridBase.eModus.SendTANMedien );
			foreach ( MibelixSegment seg in dlg.Auftraege[1].AntwortSegmente ) {
				if ( seg.Kennung == "HITAB" ) {
					// Option codes 0, 1 and 2 pick the info text; any other code leaves tbInfo
					// unchanged.
					string strTxt = seg.GetValue( Mibelix.Banco.Hbci.Elements.EL_0301 );
					Log.Add( "TAN Einsatzoptionen = " + strTxt );
					switch ( strTxt ) {
						case "0":
							tbInfo.Text = "Sie können alle aktiven Medien parallel nutzen";
							break;
						case "1":
							tbInfo.Text = "Sie können jeweils nur ein aktives Medium parallel nutzen";
							break;
						case "2":
							tbInfo.Text = "Sie können eine TAN-Liste und ein Mobiltelefon oder einen TANGenerator parallel nutzen";
							break;
						default:
							break;
					}
					var daten = seg.ElementeFrom( Mibelix.Banco.Hbci.Elements.EL_10002 );
					foreach ( var tmed in daten ) {
						strTxt = tmed.GetSubElementValue( Mibelix.Banco.Hbci.SubElements.SE_22001, 0 );
						// The first medium without a class code ends the list for this segment, so
						// later entries are not shown.
						if (string.IsNullOrEmpty(strTxt))
                        {
							break;
                        }
						grdDaten.Rows = row + 1;
						// Class codes are mapped to readable names, and generator and mobile rows
						// also get a number in COL_KNR, each read from a different subelement;
						// unknown codes are shown as received.
						switch ( strTxt ) {
							case "A":
								strTxt = "Alle";
								break;
							case "G":
								grdDaten.SetText( row, COL_KNR, tmed.GetSubElementValue( Mibelix.Banco.Hbci.SubElements.SE_21001, 0 ));
								strTxt = TXT_GEN;
								break;
							case "L":
								strTxt = "Liste";
								break;
							case "M":
								grdDaten.SetText( row, COL_KNR, tmed.GetSubElementValue( Mibelix.Banco.Hbci.SubElements.SE_28001, 0 ));
								strTxt = "mobileTAN";
								break;
						}
						grdDaten.SetText( row, COL_KLS, strTxt );
						strTxt = tmed.GetSubElementValue( Mibelix.Banco.Hbci.SubElements.SE_05001, 0 );
						grdDaten.SetText( row, COL_BEZ, strTxt );
						strTxt = tmed.GetSubElementValue( Mibelix.Banco.Hbci.SubElements.SE_23002, 0 );
						// Status codes 1 to 4 become readable text; any other value is shown
						// unchanged.
						switch ( strTxt) {
							case "1":
								strTxt = "Aktiv";
								break;
							case "2":
								strTxt = "Verfügbar";
								break;
							case "3":
								strTxt = "Aktiv Folgekarte";
								break;
							case "4":
								strTxt = "Verfügbar Folgekarte";
								break;
						}
						grdDaten.SetText( row, COL_STA, strTxt );
						row++;
					}
				}
			// These run after every answer segment, not just HITAB ones, and row keeps counting
			// across segments, so media from several HITAB segments share one grid.
			grdDaten.SetItemSource(false);
			grdDaten.Row = 0;
			}
		}

		private void cmdUse_Click( object sender, RoutedEventArgs e ) {
			UseTabname();
			Close();
		}

		private void grdDaten_GridClicked( int Row, int ID ) {
			// Sync is offered only for generator rows, which are recognised by the displayed class
			// text.
			if ( grdDaten.GetText( Row, COL_KLS ) == TXT_GEN )
				cmdSync.IsEnabled = true;
			else
				cmdSync.IsEnabled = false;
			if ( MibelixHbciAdmin.bTABName ) {
				if ( grdDaten.GetText( Row, COL_BEZ ) != "" )
					cmdUse.IsEnabled = true;
				else
					cmdUse.IsEnabled = false;
			}
		}

		/// <summary>
		/// Copies the selected row's name into MibelixHbciAdmin.sTABName, which frmTANVerf reads
		/// after SendHKTAB; does nothing outside tab-name mode or with an empty grid.
		/// </summary>
		private void UseTabname()
		{
			if ( MibelixHbciAdmin.bTABName ) {
				if ( grdDaten.Rows > 0 ) {
					int Row = grdDaten.Row;
					if ( Row >= 0 ) {
						MibelixHbciAdmin.sTABName = grdDaten.GetText( Row, COL_BEZ );
                    }
				}
			}
		}
	}
}
