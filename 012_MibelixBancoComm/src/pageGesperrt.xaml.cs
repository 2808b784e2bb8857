/*
 * Wizard page for a system-change warning that only keeps the wizard, user data and communication
 * references passed in. Init does nothing, and Plausi and OnLoad always return true, so the page
 * never stops the wizard.
 */
using Mibelix.Banco.Wizard;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Comm
{
	/// <summary>
	/// Interaction logic for pageSyschgwarning.xaml
	/// </summary>
	public partial class pageSysChgWarning : MibelixWizardPage
	{
		MibelixComm mComm;
		Wizard mWiz;
		UserDaten mUser;

		public pageSysChgWarning( Wizard wiz, UserDaten user, MibelixComm comm )
		{
			InitializeComponent();

			mWiz = wiz;
			mUser = user;
			mComm = comm;
		}

		public void Init()
		{
			
		}

		public System.Windows.Controls.Grid GetGrid()
		{
			return grd;
		}

		public override bool Plausi()
		{
			return true;
		}

		public override bool OnLoad()
		{
            return true;
		}
	}
}
