/*
 * Lets the user pick one of the TAN procedures the access allows and, where the bank requires it,
 * enter or fetch the TAN medium name. On load, one radio button is built for each allowed
 * procedure in TanVerfErlaubt, and a lone button is selected automatically. Each selection goes
 * through SelectVerfahren, which remembers the number and decides whether the name panel and
 * 'Abrufen' are shown. 'Abrufen' sends HKTAB with bTABName set, so the media dialog runs in name
 * mode. OK checks the inputs, writes procedure and name to the access, sets Result and closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Mibelix.Banco.Hbci;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Send
{
	/// <summary>
	/// Interaction logic for frmTANVerf.xaml
	/// </summary>
	internal partial class frmTANVerf : Window
	{
		public bool Result = false;
		private Mibelix.Banco.Hbci.MibelixBPD mBpd;
		private Mibelix.Banco.Hbci.MibelixZugang mZugang;
		private clsBank mBank;
		/// <summary>
		/// Label for the medium name; it is set in SelectVerfahren and reused in the validation
		/// message shown by OK.
		/// </summary>
		private string mBez = "";
		private string mSelectedVerfahren = "";

		public frmTANVerf(Mibelix.Banco.Hbci.MibelixBPD bpd, Mibelix.Banco.Hbci.MibelixZugang zugang, clsBank bank, bool firstInit = false)
		{
			InitializeComponent();
			mBpd = bpd;
			mZugang = zugang;
			mBank = bank;
		}

		/// <summary>
		/// Verfahren und Bezeichnung setzen.
		/// Form verlassen
		/// </summary>
		private void cmdOk_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (string.IsNullOrEmpty(mSelectedVerfahren))
				{ // Kein Verfahren ausgewählt
					MessageBox.Show("Bitte wählen Sie ein TAN-Verfahren.", "TAN-Verfahren", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				if (spBez.Visibility == Visibility.Visible)
				{
					// The trimmed text is written back, so the stored name has no surrounding
					// blanks.
					txtBez.Text = txtBez.Text.Trim();
					if (txtBez.Text == "")
                    {
						MessageBox.Show("Bitte geben Sie eine gültige " + mBez + " ein.", "TAN-Verfahren", MessageBoxButton.OK, MessageBoxImage.Hand);
						return;
					}
				}
				int verfahren = MibelixProcs.StringToInt(mSelectedVerfahren);
				// Only numbers from 900 to 999 are stored, for example 921; SelectVerfahren has
				// already limited the value to 900 or more.
				if (verfahren >= 900 && verfahren <= 999)
				{
					mZugang.TANVerfahren = mSelectedVerfahren;
					mZugang.TanMediumBezeichnung = txtBez.Text;
				}
				Result = true;
				Close();
			}
			catch (Exception exc)
			{
				Log.Add("frmTANVerf_cmdOK: " + exc.ToString());
				MessageBox.Show(exc.Message, "TAN-Verfahren wählen - OK");
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				spBez.Visibility = Visibility.Hidden;
				tbTitel.Text = "Bitte wählen Sie das TAN-Verfahren für" + Environment.NewLine + mZugang.BankName;

				// Für jedes verfügbare Verfahren ein RadioButton erzeugen und in die StackPanel spTanVerf packen
				string[] items = mZugang.TanVerfErlaubt.Split(':');
				// Example: "921:999:" splits into 921, 999 and an empty item; the blank is dropped
				// and 999 is skipped, which leaves one button.
				if (items.Length > 0)
				{
					RadioButton rbSel = null;
					for (int i = 0; i < items.Length; i++)
					{
						string tan = items[i].Trim();
						if (tan != "")
						{
							if (tan == "999")
							{
								continue;   // PIN/TAN ist kein TAN-Verfahren
							}
							string strText = "";
							// A number unknown to the BPD still gets a button, labelled with the
							// number and an empty name.
							MibelixTANVerfahren verTan = mBpd.TANVerfByNumber(tan);
							if (verTan != null)
							{
								strText = verTan.Name;
							}
							rbSel = new RadioButton();
							rbSel.Content = tan + " - " + strText;
							rbSel.Tag = tan;
							rbSel.Click += radiobutton_Click;
							rbSel.Margin = new Thickness(0, 0, 0, 5);
							rbSel.FontWeight = FontWeights.Bold;
							spTanVerf.Children.Add(rbSel);
						}
					}
					// rbSel holds the last button created, which is the only button when there is
					// a single child.
					if (spTanVerf.Children.Count == 1 && rbSel != null)
					{  // Es gibt nur ein RadioButton. Dieses Verfahren ist automatisch ausgewählt
						rbSel.IsChecked = true;
						string verfahren = rbSel.Tag.ToString();
						SelectVerfahren(verfahren);
					}
				}
			}
			catch (Exception exc)
			{
				Log.Add("frmTANVerf_Loaded: " + exc.ToString());
				MessageBox.Show(exc.Message, "TAN-Verfahren wählen");
			}
		}

		private void radiobutton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				string verfahren;
				var rb = sender as RadioButton;
				if (rb == null) return;
				verfahren = rb.Tag.ToString();
				SelectVerfahren(verfahren);
			}
			catch (Exception exc)
			{
				Log.Add("frmTANVerf_rbClick: " + exc.ToString());
				MessageBox.Show(exc.Message, "TAN-Verfahren gewählt");
			}
		}

		private void SelectVerfahren(string verfahren)
        {
			try
			{
				spBez.Visibility = Visibility.Hidden;
				cmdAbruf.Visibility = Visibility.Hidden;
				bool allowed;
				int verfahrenerg = MibelixProcs.StringToInt(verfahren);
				// Numbers below 900 leave mSelectedVerfahren as it was, so if nothing was chosen
				// earlier, OK keeps asking for a procedure.
				if (verfahrenerg >= 900)
				{
					mSelectedVerfahren = verfahren;
					// Ermittle, ob der Benutzer eine Bezeichnung angeben muss 
					MibelixTANVerfahren verTan = mBpd.TANVerfByNumber(verfahren);
					if (verTan != null)
					{
						// The name is asked for only when more than one medium may be active and
						// the BPD requires a medium name; the non-short-circuit & evaluates both
						// properties.
						if (verTan.AnzAktTANMedien > 1 & verTan.BezTANMediumErf)
						{
							// Whether the BPD allows HKTAB decides if the name can also be fetched
							// online.
							allowed = mBpd.GVs.IsAllowed("HKTAB");
							if (verTan.TechID == "smsTAN")
								mBez = "Telefonbezeichnung";
							else
								mBez = "TAN-Medium-Bezeichnung";
							tbBez.Text = "Für dieses TAN-Verfahren ist eine " + mBez + " nötig." + Environment.NewLine +
											 "Bitte geben Sie Ihre " + mBez + " ein. Diese können Sie über die Homepage Ihres Instituts nachsehen.";
							if (allowed)
							{
								tbBez.Text = tbBez.Text + Environment.NewLine + "Sie können diese auch über 'Abrufen' online vom Institut abrufen.";
								cmdAbruf.Visibility = Visibility.Visible;
							}
							spBez.Visibility = Visibility.Visible;
						}
						// The access gets the BPD's procedure value at once, before OK is pressed.
						mZugang.TANVerfahren = verTan.Verfahren;
					}
				}
			}
			catch ( Exception exc )
			{
				Log.Add( "SelectVerfahren: " + exc.ToString() );
				MessageBox.Show( exc.Message, "TAN-Verfahren gewählt" );
			}
		}

		private void cmdAbruf_Click( object sender, RoutedEventArgs e )
		{
			try
			{
				MibelixHbciAdmin.bTABName = true;
				// Form verdecken
				double x = this.Left; // Keep last position
				Left = -10000; // Move it out of screen
				// SendHKTAB finishes before the next line runs, so the window stays off screen
				// while the connection form is shown and then returns to its old position.
				Global.frmConn.DoShow();
				MibelixHbciAdmin.SendHKTAB( mBank, mZugang );
				Left = x;
				// TAN-Bezeichnung abrufen. Form geöffnet lassen.
				txtBez.Text = MibelixHbciAdmin.sTABName;
				clsDb.WriteLogToDb();
				// When Global.Result is true, the log just written is cleared; otherwise the user
				// may close here, which leaves Result false.
				if ( Global.Result ) {
					Log.Clear();
                }
                else
                {
					if (MessageBox.Show("Möchten Sie das Sende-Protokoll anzeigen und den Vorgang abbrechen?", "Fehler aufgetreten", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
						Close();
                    }
                }
			}
			catch ( Exception exc ) {
				Log.Add( "frmTANVerf_cmdAbruf: " + exc.ToString() );
				MessageBox.Show( exc.Message, "TAN-Bezeichnung abrufen" );
			}
		}
	}
}
