/*
 * Modal dialog for the two card reader timeouts, kept as strings. The constructor copies the
 * incoming values into Time1, Time2 and the text boxes. The OK button checks both ranges, writes
 * the parsed numbers back and closes with DialogResult true. Time1 and Time2 keep the incoming
 * values unless OK succeeds.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.CardReader
{
	/// <summary>
	/// Zeitlimits des Kartenlesers: Timeout 1 (PIN-Eingabe, bis 60 s) und Timeout 2 (Kartenzugriff,
	/// bis 15 s). DialogResult bleibt null bei Abbruch.
	/// </summary>
	public class Timeout : Window
	{
		private TextBox txtT1 = new TextBox();
		private TextBox txtT2 = new TextBox();

		public string Time1 { get; private set; }
		public string Time2 { get; private set; }

		public Timeout(string sTime1, string sTime2)
		{
			Title = "Zeitlimits";
			SizeToContent = SizeToContent.WidthAndHeight;
			ResizeMode = ResizeMode.NoResize;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			// Set here so that a caller reading Time1 and Time2 after a cancel gets the original
			// values.
			Time1 = sTime1;
			Time2 = sTime2;
			txtT1.Text = sTime1;
			txtT2.Text = sTime2;

			Grid grd = new Grid { Margin = new Thickness(10) };
			for (int i = 0; i < 3; i++) grd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grd.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
			Feld(grd, 0, "Timeout 1 (PIN-Eingabe, Sekunden, max. 60):", txtT1);
			Feld(grd, 1, "Timeout 2 (Kartenzugriff, Sekunden, max. 15):", txtT2);
			Button btnOK = new Button { Content = "OK", Width = 90, IsDefault = true, Margin = new Thickness(0, 10, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
			btnOK.Click += btnOK_Click;
			Grid.SetRow(btnOK, 2);
			Grid.SetColumnSpan(btnOK, 2);
			grd.Children.Add(btnOK);
			Content = grd;
		}

		private static void Feld(Grid grd, int zeile, string text, TextBox txt)
		{
			TextBlock tb = new TextBlock { Text = text, Margin = new Thickness(0, 3, 8, 3), VerticalAlignment = VerticalAlignment.Center };
			Grid.SetRow(tb, zeile);
			Grid.SetRow(txt, zeile);
			Grid.SetColumn(txt, 1);
			txt.Margin = new Thickness(0, 3, 0, 3);
			grd.Children.Add(tb);
			grd.Children.Add(txt);
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			int t1, t2;
			// Example: "", "0", "61" or "abc" fail and "45" passes; Timeout 1 is checked first, so
			// only the first bad field is reported and focused.
			if (!int.TryParse(txtT1.Text, out t1) || t1 < 1 || t1 > 60)
			{
				MessageBox.Show("Timeout 1 muss zwischen 1 und 60 Sekunden liegen.", "Zeitlimits");
				txtT1.Focus();
				return;
			}
			if (!int.TryParse(txtT2.Text, out t2) || t2 < 1 || t2 > 15)
			{
				MessageBox.Show("Timeout 2 muss zwischen 1 und 15 Sekunden liegen.", "Zeitlimits");
				txtT2.Focus();
				return;
			}
			// Stored in normalized form, so an input of " 07" is saved as "7".
			Time1 = t1.ToString();
			Time2 = t2.ToString();
			// Setting DialogResult closes a window shown with ShowDialog.
			DialogResult = true;
		}
	}
}
