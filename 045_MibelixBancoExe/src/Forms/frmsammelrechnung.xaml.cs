/*
 * A WPF dialog lists the invoice rows of the chosen clearing account in a grid, marks rows by a
 * filter picked from a context menu, and shows their count and total in the header. Init fills the
 * account combo and the grid, ZeigeDaten reloads the rows and the ID, sum and merge lists, and
 * ShowSums reads those lists back by ref. On OK, Save copies the selected rows into SammelEinzel
 * records of one collective order inside a transaction. After the commit it updates or deletes
 * each source invoice and its payment, then refreshes the order details and the current page.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Exe.Forms
{
	public partial class frmSammelRechnung : MibelixFormBase
	{
		#region properties
		/// <summary>
		/// Looked up from the grid resources in Init with an as-cast, so it is null if the resource
		/// is missing or not a SolidColorBrush, and is passed on to clsRechnung.ZeigeDaten.
		/// </summary>
		private SolidColorBrush scb;
		private List<int> _VerechKonten = new List<int>();
		private List<int> RechnungIDs = new List<int>();
		private List<string> sMerged = new List<string>();
		private List<double> dSumme = new List<double>();
		#endregion properties
		#region mFelder

		/// <summary>
		/// A negative key means no filter, and DoMarkierung returns at once for it; the menu
		/// handler overwrites it with the parsed item Tag.
		/// </summary>
		private int mFilterKey = -1;
		private string mSQL = "";
		private double _Summe = 0.0;
		private bool _UpdateSums = true;
		#endregion mFelder
		#region private

		/// <summary>
		/// Set only at the end of Init, so selection changes raised while the combo is being filled
		/// don't reload the grid early.
		/// </summary>
		private bool mbLoaded = false;
		private int mKontoID = 0;
		private int mSammelID = 0;
		private bool mDatenDa = false;

		#endregion private
		#region constructor

		public frmSammelRechnung()
		{
			InitializeComponent();
			Init();
		}

		public frmSammelRechnung(int SammelID, bool bGut = true)
		{
			InitializeComponent();
			// Stored before Init; Save writes it into the sammelID column of every new row and
			// passes it to clsSammel.UpdateSammelDetails.
			mSammelID = SammelID;
			Init();
		}

		#endregion constructor
		
		void Init()
		{
            Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.ListenKontoBackground);
			tbUnten.Background = Background;
			Owner = Global.MainWin;
			User.Konten.Anzeige(cboKonto, false, mibelixKontoTyp.Verrechnung, BralaLia.mibelixRights.Read);
			tbUnten.Add("OK", "OK");
			tbUnten.Add("Abbrechen", "cancel");
			clsRechnung.SetContextMenu(btn, MenuClickHandler);

			grdDaten.Init(MibelixGridBase.eModus.Rechnungen);
			grdDaten.SelectionMode = System.Windows.Controls.DataGridSelectionMode.Extended;
			grdDaten.SetColumnVisibility("Auftragsdatum", System.Windows.Visibility.Hidden);
			scb = grdDaten.TryFindResource("KontoGridHeaderBackgroundBrush") as SolidColorBrush;
			_VerechKonten = clsRechnung.AnzahlVerechnungsKonten();
			ZeigeDaten();
			mbLoaded = true;
		}

		private void ZeigeDaten()
		{
			// Fresh lists are created so the by-ref fill starts empty instead of adding to the
			// previous account's data.
			RechnungIDs = new List<int>();
			dSumme = new List<double>();
			sMerged = new List<string>();
			mDatenDa = clsRechnung.ZeigeDaten(grdDaten, mKontoID, 0, scb, ref mSQL, ref RechnungIDs, ref dSumme, ref sMerged);
		}

		private void MenuClickHandler(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				// The combo holds just one item, the chosen filter's label, shown as "parent
				// header: item header" for nested menu items.
				btn.Items.Clear();
				MenuItem Item = (MenuItem)sender;
				// If the Tag does not parse, TryParse sets the key to 0, which still passes
				// DoMarkierung's negative check.
				int.TryParse(Item.Tag.ToString(), out mFilterKey);
				if (Item.Parent is MenuItem Parent)
				{
					btn.Items.Add(Parent.Header.ToString() + ": " + Item.Header.ToString());
				}
				else
				{
					btn.Items.Add(((MenuItem)sender).Header.ToString());
				}
				btn.SelectedIndex = 0;
				DoMarkierung(mFilterKey);
			}
			catch { }
		}

		private void DoMarkierung(int Key)
		{
			if (Key < 0) return;
			// With a row height under 5, both the marking and the sum update are skipped.
			if (grdDaten.RowHeight < 5.0) return;
			clsRechnung.DoMarkierung(Key, grdDaten);
			ShowSums();
		}

		private void ShowSums()
		{
			if (grdDaten.RowHeight < 5.0) return;
			int rc = clsRechnung.ShowSums(grdDaten, ref sMerged, ref _Summe);
			string sMsg = "";
			// For example rc = 3 gives "3 Rechnung(en) mit Gesamtbetrag EUR " followed by _Summe
			// formatted by FormatBetragOut.
			sMsg = rc.ToString() + " Rechnung(en) mit Gesamtbetrag EUR " + MibelixProcs.FormatBetragOut(_Summe);
			hdKonto.Title = sMsg;
		}

		private void tbUnten_Click(string key)
		{
			switch (key)
			{
				case "cancel":
					Close();
					break;
				case "OK":
					List<int> selIDs = grdDaten.SelectedRows;
					// With nothing selected the dialog closes without setting DialogResult.
					if(selIDs.Count<1) { Close(); break; }
					DialogResult = Save(selIDs);
					break;
			}
		}
		private bool Save(List<int> selIDs)
		{
			bool TransOffen = false;
			try
			{
				string sql = clsRechnung.GetSQL(selIDs);
				RecordSet rsN = new RecordSet("Select * from SammelEinzel", User.Db);
				// New IDs continue after the highest existing one and rise by one for each copied
				// row.
				int ID = clsDb.FindLastID("SammelEinzel") + 1;
				int rc = 0;
				int iToday = 0;
				int.TryParse(MibelixProcs.TodayHbci(), out iToday);
				int iDat = 0;
				string Vwz;
				double dBetrag = 0.0;
				double iSkonto = 0.0;
				List<int> delIDs = new List<int>();
				List<int> delIDsZasl = new List<int>();

				// TransOffen records whether a transaction was opened, so the catch rolls back
				// only in that case.
				TransOffen = User.Db.BeginTrans();
				using (RecordSet rs = new RecordSet(sql, User.Db))
				{
					rs.MoveFirst();
					while (!rs.EOF)
					{
						rsN.AddNew();
						rsN.SetLong("ID", ID++); //fortlaufende ID
						rsN.SetValue("Konto_Empf", rs.GetValue("KontoNummer"));
						rsN.SetValue("BLZ_Empf", rs.GetValue("Bankleitzahl"));
						rsN.SetValue("Name", rs.GetValue("Name"));
						int.TryParse(rs.GetValue("SkontoDatum"), out iDat);
						// An unparsable SkontoDatum becomes 0 and takes the full amount. Otherwise
						// the discount applies: Betrag1 100 with Skonto 2 gives 100 * 98 / 100 =
						// 98, and the reference text gets " abzgl.Skonto".
						if (iDat < iToday)
						{
							rsN.SetValue("Betrag", rs.GetValue("Betrag1"));
							Vwz = rs.GetValue("VWZ1");
						}
						else
						{
							dBetrag = MibelixProcs.BetragWert(rs.GetValue("Betrag1"));
							iSkonto = MibelixProcs.BetragWert(rs.GetValue("Skonto"));
							dBetrag = dBetrag * (100.0 - iSkonto)/100.0;
							rsN.SetValue("Betrag", MibelixProcs.FormatBetrag(dBetrag.ToString()));
							Vwz = rs.GetValue("VWZ1") + " abzgl.Skonto";
						}
						rsN.SetValue("Währung", rs.GetValue("Währung"));
						rsN.SetValue("TextSchl", rs.GetValue("TextSchl"));
						rsN.SetValue("Vwz", Vwz);
						rsN.SetLong("sammelID", mSammelID);
						rsN.SetValue("Kennung", "HKCCM");
						rsN.SetLong("Kategorie", rs.GetLong("Kategorie"));
						rsN.SetValue("zusatz", rs.GetValue("Notiz"));
						rsN.SetValue("EndToEndId", rs.GetValue("EndToEndId"));
						// Invoice ID and payment ID are kept at the same index, so the cleanup
						// loop can pair them.
						delIDs.Add(rs.GetLong("ID"));
						delIDsZasl.Add(rs.GetLong("ZahlID"));
						rsN.Update();
						rc++;
						rs.MoveNext();
					}
				}
				rsN.Close();
				User.Db.CommitTrans();
				TransOffen = false;
				// This runs after the commit, so a failure here is not rolled back; the catch
				// shows the error and Save returns false. Each invoice that UpdateRechnung reports
				// false for is deleted together with its payment.
				if (rc > 0)
				{
					for(int i=0;i<delIDs.Count;i++)
					{
						if(!clsRechnung.UpdateRechnung(delIDs[i]))
						{
							User.Db.Execute("DELETE FROM Rechnungen WHERE ID=" + delIDs[i].ToString());
							User.Db.Execute("DELETE FROM Zahlungen WHERE ID=" + delIDsZasl[i].ToString());
						}
					}
					clsSammel.UpdateSammelDetails(mSammelID);
					Global.CurrentPage.Aktualisiere();
				}
			}
			catch (Exception ex)
			{
				if (TransOffen)
					User.Db.RollbackTrans();
				System.Windows.MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Fällige Rechnungen nach Sammelauftrag", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
				return false;
			}
			return true;
		}

		private void cboKonto_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (cboKonto.SelectedItem is KontoDaten Item)
			{
				// mKontoID is taken even before loading finishes, so the first ZeigeDaten in Init
				// uses the selected account.
				mKontoID = Item.KontoID;
			}
			if (!mbLoaded) return;
			ZeigeDaten();
			DoMarkierung(mFilterKey);
		}

		private void btn_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				btn.IsDropDownOpen = false;
				((ComboBox)sender).ContextMenu.IsOpen = true;
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Bereich-Mouse Down", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
			}
		}

		private void grdDaten_GridBaseHeaderClicked(bool Checked)
		{
			if (_UpdateSums) ShowSums();
		}

		private void grdDaten_GridClicked(int Row, int ID)
		{
			if (_UpdateSums) ShowSums();
		}

		private void grdDaten_GridLoaded()
		{
			// Each grid load resets the filter to REC_ZEIT_ALLE and the combo label to "alle".
			mFilterKey = clsRechnung.REC_ZEIT_ALLE;
			DoMarkierung(mFilterKey);
			btn.Items.Clear();
			btn.Items.Add("alle");
			btn.SelectedIndex = 0;
		}
	}
}
