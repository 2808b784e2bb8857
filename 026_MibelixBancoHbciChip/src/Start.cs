/*
 * Shows the start page of the chip card wizard, a single wrapping text in a grid. OnLoad picks the
 * instruction text from Global.NewChipcardOnly each time the page loads. Plausi never blocks
 * moving on, and Init keeps the wizard reference passed in.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Hbci.Chip
{
	/// <summary>
	/// Startseite des Chipkarten-Assistenten: sagt, was eingerichtet wird.
	/// </summary>
	public class Start : MibelixWizardPage
	{
		private frmWizard mWiz;
		private Grid grd = new Grid();
		private TextBlock tbVorgang = new TextBlock();

		public Start()
		{
			tbVorgang.TextWrapping = TextWrapping.Wrap;
			tbVorgang.Margin = new Thickness(10);
			grd.Children.Add(tbVorgang);
			Content = grd;
		}

		public void Init(frmWizard wiz)
		{
			mWiz = wiz;
		}

		public Grid GetGrid() { return grd; }

		public override bool Plausi()
		{
			return true;
		}

		public override bool OnLoad()
		{
			// The text is chosen here rather than in the constructor, so it follows the flag's
			// value at load time.
			if (Global.NewChipcardOnly)
				tbVorgang.Text = "Um Ihrem Zugang eine neue Chipkarte zuzuordnen (z.B. eine Folgekarte Ihres Instituts), stecken Sie die neue Chipkarte in den Kartenleser und klicken Sie bitte auf 'Weiter'";
			else
				tbVorgang.Text = "Um Ihren Zugang auf das Sicherheitsverfahren HBCI-Chipkarte umzustellen, stecken Sie Ihre Chipkarte in den Kartenleser und klicken Sie bitte auf 'Weiter'";
			return true;
		}
	}
}
