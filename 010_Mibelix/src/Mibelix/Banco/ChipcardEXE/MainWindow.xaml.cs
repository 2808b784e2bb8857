/*
 * Shows the chip-card management dialog modally, then closes this window; the user-ID constructor
 * just initializes and closes it.
 */
using Mibelix.Banco.ChipcardVerwaltung;
using LormeZo.Properties;
using System;
using System.Windows;

namespace Mibelix.Banco.ChipcardEXE
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();
			// Exceptions from the dialog are swallowed, so the window still closes.
			try
			{
				MibelixChipVerwaltung DialogObj = new MibelixChipVerwaltung();
				DialogObj.ShowDialog();
				DialogObj.Close();
			}
			catch(Exception) { }
			this.Close();
		}
		public MainWindow(int UserID) 
		{
			InitializeComponent();
			this.Close();
		}
	}
}
