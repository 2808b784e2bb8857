using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Hbci.Chip
{
	/// <summary>
	/// Abschlussseite des Chipkarten-Assistenten.
	/// </summary>
	public class Fertig : MibelixWizardPage
	{
		private Grid grd = new Grid();
		private TextBlock tbText = new TextBlock();

		public Fertig()
		{
			tbText.TextWrapping = TextWrapping.Wrap;
			tbText.Margin = new Thickness(10);
			grd.Children.Add(tbText);
			Content = grd;
		}

		public Grid GetGrid() { return grd; }

		public override bool Plausi()
		{
			return true;
		}

		public override bool OnLoad()
		{
			tbText.Text = "Der Chipkarten-Zugang für Benutzerkennung " + Global.Benutzer + " (Bankleitzahl " + Global.BLZ + ") ist eingerichtet." +
				System.Environment.NewLine + "Klicken Sie auf 'Fertigstellen', um den Assistenten zu schließen.";
			return true;
		}
	}
}
