/*
 * Shows a dialog where the user picks a collective order that matches a given amount and date,
 * then chooses which of its single orders make up that amount. Changing the filter combo reloads
 * the upper grid in ZeigeSammelAuftraege. That method selects the first row automatically, and
 * grdDaten_GridClicked then fills grdDetails with that order's single items, all of them checked.
 * On "Splitten", the Splitten method collects the checked item IDs and checks their sum. If the
 * check passes, the dialog closes with DialogResult true, and the caller reads SammelID and
 * EinzelIDs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Exe.Forms
{
	/// <summary>
	/// Interaktionslogik für frmSammelSplitten.xaml
	/// </summary>
	public partial class frmSammelSplitten : MibelixFormBase
	{
		/// <summary>
		/// The sign chooses which set of Kennung values is queried, while the range checks compare
		/// its absolute value.
		/// </summary>
		private double mBetrag = 0;
		private DateTime mBuchungsdatum = DateTime.Now;

		/// <summary>
		/// Mirrors cboFilter.SelectedIndex: 0 keeps rows inside the date window whose amount is at
		/// least the split amount, 1 drops rows with flag bits 1 and 8 both set, and 2 or more
		/// keeps every row.
		/// </summary>
		int				mFilter			= 0;
		private int		mSammelID		= 0;
		/// <summary>
		/// After a successful split this holds a bracketed ID list, for example "(12,15,20)".
		/// </summary>
		private string	mEinzelIDs		= "";


        public frmSammelSplitten()
		{
			InitializeComponent();
			Init();
		}

        public frmSammelSplitten(double Betrag, DateTime Buchungsdatum)
        {
            InitializeComponent();
            mBetrag = Betrag;
			mBuchungsdatum = Buchungsdatum;
            Init();
        }


        public int SammelID
		{
			get { return mSammelID; }
			set { mSammelID = value; }
		}

        public string EinzelIDs
        {
            get { return mEinzelIDs; }
            set { mEinzelIDs = value; }
        }

        private void Init()
        {
			this.Background = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Dock);
			tbUnten.Background = this.Background;

			Owner = Global.MainWin;

			sammel.Init(spDock);

			tbUnten.Add("Splitten", "ok");
			tbUnten.Add("Abbrechen", "cancel");

            lblInfo.Content = "Such-Eingabe :Sammelauftrags-Datum = "+mBuchungsdatum.ToString("dd.MM.yyyy")+", Betrag = "+MibelixProcs.FormatBetragOut(mBetrag)+" EUR";
            grdDaten.MibelixKonten			= User.Konten;
			grdDetails.Init(Mibelix.Banco.Grids.MibelixGridBase.eModus.SammelSplittenEinzel);
			grdDaten.Init(Mibelix.Banco.Grids.MibelixGridBase.eModus.SammelSplitten);
            // Kept last because selecting a filter leads to cboFilter_SelectionChanged loading
            // data, and by then both grids must already be initialized.
            cboFilter.SelectedIndex = 0;
        }

        private void ZeigeSammelAuftraege()
        {
			string SqlStm = "SELECT * FROM SammelAufträge WHERE ([Typ] = 0 OR  [Typ] = 16)";
			// The window runs from ten days before the booking date up to the booking date itself;
			// for 15.03 that is 05.03 through 15.03.
			DateTime Von = mBuchungsdatum.AddDays(-10);
			DateTime Buchungstag = DateTime.Now;
			double Wert = 0;
			int Flags = 0;
			grdDaten.Clear();

			if (User.AktivKontoId > 0)
				SqlStm = SqlStm + " and KontoID = " + User.AktivKontoId;

			// A negative amount queries one set of Kennung values, and zero or a positive amount
			// queries the other.
			if (mBetrag < 0)
				SqlStm += " and (Kennung = 'HKCME' or Kennung = 'HKCCM' or Kennung = 'HKIPM')";
			else
				SqlStm += " and (Kennung = 'HKBME' or Kennung = 'HKDME' OR Kennung = 'HKDMC')";

			SqlStm += " and (Status = 1 OR Status = 4) order by kontoid, Kennung, ID";

			using (RecordSet rs = new RecordSet(SqlStm, User.Db))
			{
				// The loop walks from the last record backwards, so removing the current row never
				// shifts records that are still to be visited.
				rs.MoveLast(); 
				if (mFilter < 2) // Nur filtern bei Unverarbeitet bzw Nicht abgeschlossen
				{
					for (int i = rs.RecordCount - 1; i > -1; i--)
					{
						Flags = (int)rs.GetLong("Flags");
						if (mFilter == 0)
						{
							if (!string.IsNullOrEmpty(rs.GetValue("AusfDatum")))
								Buchungstag = MibelixProcs.ConvHbci2Date(rs.GetValue("AusfDatum"));
							else
								Buchungstag = MibelixProcs.ConvHbci2Date(rs.GetValue("Datum"));

							// A row stays only if its date is inside the window and it does not
							// have both bits of 9 set. Example: with mBetrag = -250, a row worth
							// 200 is removed because 250 > 200, while a row worth 300 stays.
							if (Von <= Buchungstag && Buchungstag <= mBuchungsdatum &&
								(Flags & 9) != 9)
							{
								Wert = MibelixProcs.BetragWert(rs.GetValue("Betrag"));
								if (Math.Abs(mBetrag) > Wert)
									rs.RemoveRow();
							}
							else
								rs.RemoveRow();
						}
						else if (mFilter == 1)
						{
							if ((Flags & 9) == 9)
								rs.RemoveRow();
						}
						rs.MovePrevious();
					}
				}

				// Rewinds the cursor after the backward filter pass so the empty check and the
				// display start at the first remaining record.
				rs.MoveFirst();
				if (!rs.EOF)
				{
				    zeigeEinenSammelauftragTyp(rs);
				}

			}
			// With no rows, OK is disabled, so Splitten cannot run without a selected collective
			// order.
			if (grdDaten.Rows < 1)
			{
				grdDaten.Clear();
				grdDetails.Clear();

				tbUnten.Button("ok").IsEnabled = false;
			}
			else
			{
				tbUnten.Button("ok").IsEnabled = true;
				grdDaten.Row = 0;
				// Loads the details of the first row straight away, which also sets mSammelID
				// without the user having to click.
				grdDaten_GridClicked(0, grdDaten.GetRowData(0));
			}
		}

        /// <summary>
        /// Adds one grid row per record and stores the record ID as row data, which is what
        /// grdDaten_GridClicked later receives. The date column falls back to Datum when AusfDatum
        /// is empty.
        /// </summary>
        private void zeigeEinenSammelauftragTyp(RecordSet rs)
        {
			rs.MoveFirst();
			int cnt = 0;

			while (!rs.EOF)
			{
				grdDaten.Rows		= cnt + 1;
				grdDaten.SetText(cnt, "Status",				rs.GetLong("Status").ToString());
				grdDaten.SetText(cnt, "Konto",				rs.GetLong("KontoID").ToString());
				grdDaten.SetText(cnt, "Typ",				rs.GetValue("Kennung"));
				grdDaten.SetText(cnt, "Name",				rs.GetValue("Name"));
				grdDaten.SetText(cnt, "Aufträge",			rs.GetLong("Anzahl").ToString());
				grdDaten.SetText(cnt, "Betrag",				rs.GetValue("Betrag"));
				if (string.IsNullOrEmpty(rs.GetValue("AusfDatum")))
					grdDaten.SetText(cnt, "Ausführungs-Datum", rs.GetValue("Datum"));
				else
					grdDaten.SetText(cnt, "Ausführungs-Datum", rs.GetValue("AusfDatum"));
				grdDaten.SetText(cnt, "Turnus",				rs.GetLong("Turnus").ToString());
				grdDaten.SetText(cnt, "Gläubiger-ID",		rs.GetValue("GläubigerID"));
				grdDaten.SetText(cnt, "Sequenz",			rs.GetValue("Sequenz"));
				grdDaten.SetRowData(cnt, rs.GetLong("ID"));
				cnt++;
				rs.MoveNext();
			}
			grdDaten.SetItemSource(false);
		}

		/// <summary>
		/// Only ID is used; it becomes mSammelID, which Splitten reads again.
		/// </summary>
		private void grdDaten_GridClicked(int Row, int ID)
        {
			mSammelID = ID;


			int cnt = 0;
			using (RecordSet rs = new RecordSet("Select * from Sammeleinzel where SammelID = " + mSammelID +" order by ID", User.Db))
			{
				rs.MoveFirst();
				grdDetails.Clear();
				grdDetails.Rows = rs.RecordCount;

				while (!rs.EOF)
				{
					// Column 0 is the selection checkbox and starts as "True", so every single
					// order is selected by default. Splitten compares against this exact text.
					grdDetails.SetText(cnt, 0, true.ToString());
					grdDetails.SetText(cnt, 1, rs.GetValue("Name"));
					grdDetails.SetText(cnt, 2, rs.GetValue("Konto_Empf"));
					grdDetails.SetText(cnt, 3, rs.GetValue("BLZ_Empf"));
					grdDetails.SetText(cnt, 4, rs.GetValue("Kategorie"));
					grdDetails.SetText(cnt, 5, rs.GetValue("Betrag"));
					grdDetails.SetText(cnt, 6, rs.GetValue("Notiz"));
					grdDetails.SetText(cnt, 7, rs.GetValue("Vwz"));
					grdDetails.SetRowData(cnt, rs.GetLong("ID"));
					cnt++;
					rs.MoveNext();
				}
			}
            grdDetails.SetItemSource(false);
           
        }

		private void tbUnten_Click(string key)
		{
			switch (key)
			{
				case "ok":
					// The dialog stays open when Splitten returns false, so the user can correct
					// the selection.
					if (Splitten())
					{
						DialogResult = true;
						Close();
					}
					break;
				case "cancel":
					DialogResult = false;
					Close();
					break;
			}
		}

		private bool Splitten()
		{
			try
			{
				double SummeBetrag = 0;

				bool alreadysplitted = false;

				using (RecordSet rs = new RecordSet("Select * from Sammeleinzel where SammelID = " + mSammelID + " order by ID", User.Db))
				{
					rs.MoveFirst();
					if (!rs.EOF)
					{
						// Only the flags of the first single order decide whether the order counts
						// as already split.
						alreadysplitted = (rs.GetLong("Flags") & 9) == 9;
					}
				}
				if (alreadysplitted)
				{
					if (MessageBox.Show("Die gewählte Sammelauftrag wurde bereits gesplittet. Möchten Sie diese Sammelauftrag wieder splitten?", "Sammelauftrag splitten", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
						return false;
				}
				mEinzelIDs = "(";
				for (int i = 0; i < grdDetails.Rows; i++)
				{
					if (grdDetails.GetText(i, 0) == "True")
					{
						mEinzelIDs = mEinzelIDs + grdDetails.GetRowData(i).ToString() + ",";
						SummeBetrag += MibelixProcs.BetragWert(grdDetails.GetText(i, "Betrag"));
					}
				}
				if (mEinzelIDs == "(")
				{
					MessageBox.Show("Bitte wählen Sie midestens einen Einzelauftrag aus.", "Sammellauftrag splitten", MessageBoxButton.OK, MessageBoxImage.Exclamation);
					return false;
				}
				// Replaces the trailing comma with a bracket: "(12,15," becomes "(12,15)".
				mEinzelIDs = mEinzelIDs.Substring(0, mEinzelIDs.Length - 1) + ")";

				// Rejects the split only when the selected sum exceeds the absolute amount by more
				// than 0.001; a sum of 300 against 250 fails, but 200 against 250 passes.
				if (Math.Abs(SummeBetrag) - Math.Abs(mBetrag) > 0.001)
				{
					string ErrStr = "Die Summe alle gewählte Einzel-Beträge (" + MibelixProcs.FormatBetrag(SummeBetrag.ToString()) + " EUR) entspricht nicht die zu splittenden Betrag (" + MibelixProcs.FormatBetrag(mBetrag.ToString()) + " EUR).";
					MessageBox.Show(ErrStr, "Sammelauftrag splitten", MessageBoxButton.OK, MessageBoxImage.Error);
					return false;
				}
			}
			catch (Exception ex)
			{
				// Any exception is shown to the user and blocks closing by returning false.
				MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Sammelauftrag splitten", MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}
			return true;
		}

		private void cboFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			mFilter = cboFilter.SelectedIndex;
			ZeigeSammelAuftraege();
		}

		private void sammel_MenuClick(string ItemKey, string MenuKey)
		{
			// ItemKey "sammel" targets the upper grid, and every other key targets the detail
			// grid.
			if (MenuKey == "tabanpassen")
			{
				if (ItemKey == "sammel")
				{
					grdDaten.ZeigeOptions(true, 0);
				}
				else
				{
					grdDetails.ZeigeOptions(true, 0);
				}
			}
			else if (MenuKey == "tabsuche")
			{
				if (ItemKey == "sammel")
				{
					grdDaten.Search();
				}
				else
				{
					grdDetails.Search();
				}
			}
		}
    }
}
