/*
 * Shows the accounts newly reported in the UPD for an access, lets the user name them, and records
 * whether automatic UPD updating stays on. Only accounts with a nonzero KontoID are counted for
 * the title and placed in the grid, and each row carries its KontoID as row data. OK writes every
 * non-empty name back to its account record and then closes. Closing by any route runs
 * Window_Closing, which changes bit 8 of the bank's Flags only when the checkbox differs from its
 * initial state.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Send
{
	public partial class frmKontoNeu : Window
	{
		int mAnz;
		private bool mUpdCheck = false;
		#region [Konstanten]
		private const int K_NAM = 0;
		private const int K_KTO = 1;
		private const int K_WHR = 2;
		private const int K_BLZ = 3;
		private const int K_INH = 4;
		/// <summary>
		/// Bank flag bit that, when set, means automatic UPD updating is off; mUpdCheck and the
		/// checkbox start checked only when this bit is clear.
		/// </summary>
		private const int BNK_AUTO_UPD = 8;
		#endregion

		public frmKontoNeu(int bankFlags, MibelixDialogBase dlg)
		{
			InitializeComponent();
			var oImage = new BitmapImage();
			oImage.BeginInit();
			oImage.UriSource = new Uri(BralaLia.GetSetting(BralaLia.mibelixSettings.BackImageLocal));
			oImage.EndInit();
			this.imgBack.Source = oImage;
			this.imgBack.Stretch = System.Windows.Media.Stretch.Fill;

			zeigeTitel(dlg.Upd, dlg.Zugang.BankName);
			zeigeKonten(dlg.Upd);

			if ((bankFlags & BNK_AUTO_UPD) == 0)
			{
				mUpdCheck = true;
			}
			// This runs after zeigeTitel, so the initial check state comes from bankFlags rather
			// than from Global.BankFlags.
			chkUpdCheck.IsChecked = mUpdCheck;
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			RecordSet oRs = new RecordSet();
			if (mUpdCheck)
			{
				if (!chkUpdCheck.IsChecked == true)
				{
					// Setze Check für UPD-Aktualisierung auf inaktiv
					if (clsDb.SucheBankByID(Global.BankId, oRs))
					{
						// Example: with Flags 0 the box started checked, and unchecking it gives 0
						// | 8 = 8.
						oRs.SetLong("Flags", oRs.GetLong("Flags") | BNK_AUTO_UPD);
						oRs.Update();
						oRs.Close();
					}
				}
			}
			else
			{
				if (chkUpdCheck.IsChecked == true)
				{
					// Setze Check für UPD-Aktualisierung auf aktiv
					if (clsDb.SucheBankByID(Global.BankId, oRs))
					{
						// Example: with Flags 8 the box started unchecked, and checking it gives 8
						// & 0xFFF7 = 0, which clears bit 8.
						oRs.SetLong("Flags", oRs.GetLong("Flags") & 0xFFF7);
						oRs.Update();
						oRs.Close();
					}
				}
			}
		}

		private void cmdOk_Click(object sender, RoutedEventArgs e)
		{
			OK();
			Close();
		}

		private void OK()
		{
			for (int i = 0; i < grdKonten.Rows; i++)
			{
				// Rows left blank keep whatever name the account already has.
				if (!string.IsNullOrEmpty(grdKonten.GetText(i, K_NAM)))
				{
					RecordSet oRs = new RecordSet();
					if (clsDb.SucheKontoByID(grdKonten.GetRowData(i), oRs))
					{
						oRs.SetValue("KontoName", grdKonten.GetText(i, K_NAM));
						oRs.Update();
						oRs.Close();
					}
				}
			}
		}

		private void zeigeTitel(MibelixUPD upd, string bankName)
		{
			mAnz = 0;
			foreach (MibelixUPDKonto oKto in upd.Konten)
			{
				if (oKto.KontoID != 0)
					mAnz++;
			}
			string strTxt;
			if (mAnz == 1)
				strTxt = "Es wurde ein neues Konto";
			else
				strTxt = "Es wurden " + mAnz + " neue Konten";

			tbTitel.Text = strTxt + " für Zugang " + bankName + " gefunden." + Environment.NewLine + Environment.NewLine +
						"Sie können hier den neuen Konten gleich einen Namen geben indem Sie in die Spalte 'Konto-Name' klicken oder später über die Kontenverwaltung.";

			// Setze Check für UPD-Aktualisierung nur initial
			if ((Global.BankFlags & BNK_AUTO_UPD) == 0)
				chkUpdCheck.IsChecked = true;
		}

		private void zeigeKonten(MibelixUPD upd)
		{
			try
			{
				int i = 0;
				grdKonten.Init(MibelixGridBase.eModus.SendKontoNeu);
				foreach (MibelixUPDKonto oKto in upd.Konten)
				{
					if (oKto.KontoID != 0)
					{
						// The grid grows by one row per kept account, so i counts only accounts
						// with a nonzero KontoID and matches mAnz.
						grdKonten.Rows = i + 1;
						grdKonten.SetText(i, K_NAM, "");
						grdKonten.SetText(i, K_KTO, oKto.Nummer);
						grdKonten.SetText(i, K_WHR, oKto.Waehrung);
						grdKonten.SetText(i, K_BLZ, oKto.Produktbezeichnung);
						grdKonten.SetText(i, K_INH, oKto.Kontoinhaber.GetFirst());
						grdKonten.SetRowData(i, oKto.KontoID);
						i++;
					}
				}
				grdKonten.SetItemSource(false);
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message, "Send_frmKontoNeu_zeigeKonten");
			}
		}
	}
}
