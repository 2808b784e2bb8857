/*
 * Lets the user pick an archive mode in the wizard: each radio button's click handler stores its
 * mode in Global.gModus and calls Global.gfrm.SetArchive(). Under SQL Server, only loading an
 * archive stays available.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
namespace Mibelix.Banco.Archiv
{
	/// <summary>
	/// Interaction logic for Start.xaml
	/// </summary>
	public partial class Start : MibelixWizardPage
	{
		public Start()
		{
			this.InitializeComponent();
		}

		public Grid GetGrid() { return grd; }

		public override bool OnLoad() {
			// Eine Datenbank als Archiv macht derzeit keinen Sinn
			if (Global.IsSQLServer) {
				rbNewArchive.IsEnabled = false;
				rbOldArchive.IsEnabled = false;
				rbLoadArchive.IsChecked = true;
				// Setting IsChecked in code does not raise Click, so the handler is called
				// directly to store the load mode; it ignores both arguments, so passing null is
				// harmless.
				rbLoadArchive_Click(null, null);
				txtSQLServerInfo.Visibility = Visibility.Visible ;
			}
			return true;
		}

		public override bool Plausi() {
			// Always lets the wizard move on; this page checks no input.
			return true;
		}

		private void rbNewArchive_Click(object sender, RoutedEventArgs e) {
			Global.gModus = Global.eModus.Mod_NewArchive;
			Global.gfrm.SetArchive();
		}

		private void rbOldArchive_Click(object sender, RoutedEventArgs e) {
			Global.gModus = Global.eModus.Mod_OldArchive;
			Global.gfrm.SetArchive();
		}

		private void rbLoadArchive_Click(object sender, RoutedEventArgs e) {
			Global.gModus = Global.eModus.Mod_LoadArchive;
			Global.gfrm.SetArchive();
		}
	}
}
