/*
 * Final wizard page that, on load, shows the media file name panel only when the global medium is
 * a file; its validation always passes.
 */
using System.Windows;
using System.Windows.Controls;

using Mibelix.Banco;
using Mibelix.Banco.Db;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Crypt;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Hbci.Einr
{
	public partial class Fertig : MibelixWizardPage
	{
		public Fertig()
		{
			InitializeComponent();
		}

		public void Init( frmWizard wiz )
		{
		}

		public Grid GetGrid()
		{
			return grd;
		}

		public override bool Plausi()
		{
			return true;
		}

		public override bool OnLoad()
		{
			// For other media the panel is set to Hidden rather than Collapsed, so its layout
			// space stays reserved.
			if( Global.Medium == HbMedium.File )
			{
				spDatei.Visibility = Visibility.Visible;

				tbDatei.Text = Global.MediaFileName;
			}
			else
				spDatei.Visibility = Visibility.Hidden;

			return true;
		}
	}
}
