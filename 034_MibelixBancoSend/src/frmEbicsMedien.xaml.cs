/*
 * Lets the user choose one EBICS access from bank IDs passed in as strings, and hands the choice
 * back through public fields. Each ID is looked up in BankDaten and listed only when its
 * Sicherheitsmodus is EBICS, and OK stays disabled until a list selection enables it. OK copies
 * the chosen bank's ID into BankID and sets Result before closing. Cancel closes with Result still
 * false, so callers check Result before reading BankID.
 */
using System.Windows;
using System.Windows.Controls;

using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Send
{
	/// <summary>
	/// Interaction logic for frmEbicsMedien.xaml
	/// </summary>
	public partial class frmEbicsMedien : Window
	{
		public bool Result = false;
		public int BankID;

		public frmEbicsMedien(string[] medien, Connection db)
		{
			InitializeComponent();
			LadeBanken(medien, db);
        }

		private void LadeBanken(string[] medien, Connection db)
		{
			foreach (var m in medien)
			{
				int id;
				// Entries that are not integers are skipped, so the query text only ever receives
				// a parsed number.
				if (!int.TryParse(m, out id))
					continue;
				RecordSet rs = new RecordSet("SELECT * FROM BankDaten WHERE ID = " + id, db);
				if (!rs.EOF)
				{
					var hbciMod = (HbSecModus)rs.GetLong("Sicherheitsmodus");
					if (hbciMod == HbSecModus.SEC_EBICS)
					{
						clsEbicsBankDaten bank = new clsEbicsBankDaten();
						bank.BankID = rs.GetLong("ID");
						bank.BankName = rs.GetValue("BankName");
						bank.Benutzer = rs.GetValue("Benutzerkennung");
						bank.Blz = rs.GetValue("Bankleitzahl");
						bank.MediumName = rs.GetValue("MediumName");
						bank.PartnerId = rs.GetValue("KundenID");
						this.lstBanken.Items.Add(bank);
						this.btnOk.IsEnabled = false;
					}
					rs.Close();
				}
			}
		}

		private void lstBanken_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			clsEbicsBankDaten bank = this.lstBanken.SelectedItem as clsEbicsBankDaten;
			if (bank != null)
			{
				this.btnOk.IsEnabled = true;
			}
		}

		private clsEbicsBankDaten GetBank()
		{
			clsEbicsBankDaten bank = this.lstBanken.SelectedItem as clsEbicsBankDaten;
			// With no selected entry the user is told to pick one, and the null return keeps
			// btnOk_Click from closing.
			if ( bank == null)
            {
				MessageBox.Show("Bitte wählen Sie einen Zugang aus", "Zugang", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
			return bank;
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			clsEbicsBankDaten bank = GetBank();
			if ( bank != null )
            {
				this.BankID = bank.BankID;
				this.Result = true;
				this.Close();
			}

		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
