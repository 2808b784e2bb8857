/*
 * Opens the card-reader setup dialog and the chip-card management dialog, each modally.
 */
using System.Windows;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;
using Mibelix.Banco.CardReader;
using Mibelix.Banco.ChipcardVerwaltung;

namespace Mibelix.Banco.Exe
{
 static class clsChipcard
  {
		public static void Einrichten()
		{
      MibelixCTInstall wndInstCT = new MibelixCTInstall();
      wndInstCT.ShowDialog();
    }

    public static void Verwaltung (Window owner)
    {
			MibelixChipVerwaltung ChpCardVerwaltung = new MibelixChipVerwaltung(false);
			// Window.GetWindow finds the window holding the passed element, so the dialog is owned
			// by it and stays in front of it.
			ChpCardVerwaltung.Owner = Window.GetWindow(owner);
      ChpCardVerwaltung.ShowDialog();
    }
  }
}
