/*
 * Edits one MibelixRegel. chk enables the rule, cbo picks the condition and txt holds the value;
 * for extra rules (IsZusatz), cboRegel picks the field and bntDelete removes the rule. Modus and
 * Titel both relabel or reload the controls and write the short code RegelKurz. Each combo reload
 * calls cbo_SelectionChanged at once, so whichever of these setters runs last decides the code
 * until the user changes a selection. Edits go straight into the shared rule object. Plausi
 * validates the checked rule, and PlausiText then holds its message.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using Mibelix.Banco.Controls;
using Mibelix.Banco.WpfControls;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Controls
{
    public partial class MibelixRegelEdit : UserControl
    {
        /// <summary>
        /// Raised by the delete button with the rule's LfdNr.
        /// </summary>
        public event RegelDeleteEventHandler RegelDelete;
        public delegate void RegelDeleteEventHandler(int Row);

        /// <summary>
        /// Message from the last GetPlausi run; empty means valid.
        /// </summary>
        private string mPlausi = "";
        /// <summary>
        /// The rule being edited. Every handler writes into this object, so a caller holding the
        /// same reference sees edits at once.
        /// </summary>
        private MibelixRegel _regel;
        /// <summary>
        /// Only 6 and 2 load their own condition lists; other values leave cbo as it is.
        /// </summary>
        private int _Modus;

        /// <summary>
        /// Text longer than this shows the btnR scroll button.
        /// </summary>
        private const int MAX_LENGTH = 35;

        /// <summary>
        /// Startup errors are swallowed, leaving whatever part of the control was already built.
        /// </summary>
        public MibelixRegelEdit()
        {
            try
            {
                InitializeComponent();
                _regel = new MibelixRegel();
                Init();
            }
            catch { }
        }
        /// <summary>
        /// Keeps a reference to the given rule but only resets cbo to index 0. Its text and
        /// selections reach the controls only through the Regel setter.
        /// </summary>
        public MibelixRegelEdit(MibelixRegel regel)
        {
            try
            {
                InitializeComponent();
                _regel = regel;
                Init();
            }
            catch { }
        }

        public bool Checked
        {
            get { return _regel.Checked; }
            set { _regel.Checked = value; }
        }
        /// <summary>
        /// Runs validation again on each read and refreshes PlausiText, so read this before
        /// PlausiText.
        /// </summary>
        public bool Plausi
        {
            get
            {
                return GetPlausi();
            }
        }
        public string PlausiText
        {
            get
            {
                return mPlausi;
            }
        }
        /// <summary>
        /// Loads the rule into the controls. A non-empty Text also marks the rule checked, while an
        /// empty one leaves Checked unchanged. For extra rules, the delete button and cboRegel
        /// replace the label, and cboRegel selects the item whose text equals Zusatz, or index 0
        /// when none does.
        /// </summary>
        public MibelixRegel Regel
        {
            get
            {
                return _regel;
            }
            set
            {
                _regel = value;
                txt.Text = _regel.Text;
                cbo.SelectedIndex = _regel.cbo;
                if (!String.IsNullOrEmpty(_regel.Text))
                {
                    _regel.Checked = true;
                    chk.IsChecked = true;
                }
                if (_regel.IsZusatz)
                {
                    bntDelete.Visibility = System.Windows.Visibility.Visible;
                    cboRegel.Visibility = System.Windows.Visibility.Visible;
                    lblRegel.Visibility = System.Windows.Visibility.Hidden;
                    cboRegel.SelectedIndex = 0;
                    foreach (ComboBoxItem cboItem in cboRegel.Items)
                    {
                        if (cboItem.Content.ToString() == _regel.Zusatz)
                        {
                            cboRegel.SelectedItem = cboItem;
                            break;
                        }
                    }
                }
            }
        }
        public string Text
        {
            get { return _regel.Text; }
            set
            {
                _regel.Text = value;
                txt.Text = value;
            }
        }
        /// <summary>
        /// Sets the label and maps it to a short code; for example, "Konto/IBAN" gives K. "Betrag"
        /// instead loads the amount conditions, whose first entry sets BG unless Modus is 6 or 2.
        /// Other titles leave the code unchanged.
        /// </summary>
        public string Titel
        {
            get { return lblRegel.Content.ToString(); }
            set
            {
                lblRegel.Content = value;
                switch (value)
                {
                    case "Name":
                        _regel.RegelKurz = "E";
                        break;
                    case "Verwendungszweck":
                        _regel.RegelKurz = "V";
                        break;
                    case "Konto/IBAN":
                        _regel.RegelKurz = "K";
                        break;
                    case "Betrag":
                        LoadBetragCombo();
                        break;
                    case "BLZ/BIC":
                        _regel.RegelKurz = "C";
                        break;
                    case "Buchungstext":
                        _regel.RegelKurz = "T";
                        break;
                    case "Irgendwo":
                        _regel.RegelKurz = "A";
                        break;
                }
            }
        }
        /// <summary>
        /// For modes 6 and 2 the reload resets the selection to 0 and writes EL as the code.
        /// </summary>
        public int Modus
        {
            get { return _Modus; }
            set
            {
                _Modus = value;
                if (value == 6)  // Regeln im Zahlungsverkehr
                {
                    LoadEmpfaengerRegelCombo();
                }
                else if (value == 2)  // Allg.Konto
                {
                    LoadVWZRegelCombo();
                }
            }
        }
        /// <summary>
        /// The getter checks only the delete button, because the setter shows or collapses it
        /// together with cboRegel while the label takes the opposite state.
        /// </summary>
        public bool ShowRegelCombo
        {
            get
            {
                return bntDelete.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                lblRegel.Visibility = value ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                bntDelete.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                cboRegel.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }
        public int SelectedBedingung
        {
            get { return cbo.SelectedIndex; }
            set
            {
                cbo.SelectedIndex = value;
            }
        }
        public int SelectedRegel
        {
            get { return cboRegel.SelectedIndex; }
            set
            {
                cboRegel.SelectedIndex = value;
            }
        }

        private void Init()
        {
            cbo.SelectedIndex = 0;
        }
        /// <summary>
        /// Each Load method clears cbo, adds three fixed conditions and selects the first. It then
        /// calls cbo_SelectionChanged directly so RegelKurz and the stored index match the new
        /// list.
        /// </summary>
        private void LoadBetragCombo()
        {
            cbo.Items.Clear();
            ComboBoxItem cboI = new ComboBoxItem();
            cboI.Content = "ist genau";
            cboI.TabIndex = 0;
            cbo.Items.Add(cboI);

            cboI = new ComboBoxItem();
            cboI.Content = "ist kleiner";
            cboI.TabIndex = 1;
            cbo.Items.Add(cboI);

            cboI = new ComboBoxItem();
            cboI.Content = "ist größer";
            cboI.TabIndex = 2;
            cbo.Items.Add(cboI);
            cbo.SelectedIndex = 0;
            cbo_SelectionChanged(null, null);
        }
        private void LoadEmpfaengerRegelCombo()
        {
            cbo.Items.Clear();
            ComboBoxItem cboI = new ComboBoxItem();
            cboI.Content = "ist leer";
            cboI.TabIndex = 0;
            cbo.Items.Add(cboI);

            cboI = new ComboBoxItem();
            cboI.Content = "ist genau";
            cboI.TabIndex = 1;
            cbo.Items.Add(cboI);

            cboI = new ComboBoxItem();
            cboI.Content = "ist enthalten";
            cboI.TabIndex = 2;
            cbo.Items.Add(cboI);
            cbo.SelectedIndex = 0;
            cbo_SelectionChanged(null, null);
        }
        private void LoadVWZRegelCombo()
        {
            cbo.Items.Clear();
            ComboBoxItem cboI = new ComboBoxItem();
            cboI.Content = "ist leer";
            cboI.TabIndex = 0;
            cbo.Items.Add(cboI);

            cboI = new ComboBoxItem();
            cboI.Content = "ist enthalten";
            cboI.TabIndex = 1;
            cbo.Items.Add(cboI);

            cboI = new ComboBoxItem();
            cboI.Content = "nicht enthalten";
            cboI.TabIndex = 1;
            cbo.Items.Add(cboI);
            cbo.SelectedIndex = 0;
            cbo_SelectionChanged(null, null);
        }

        /// <summary>
        /// Only a checked rule is tested. With Modus 6 or 2, a Name rule on condition 0 is valid
        /// with any text, and that text is cleared as a side effect. Otherwise the text needs at
        /// least 2 characters; for example, a checked Betrag rule holding "5" sets the amount
        /// message and returns false. The result is true exactly when no message was set.
        /// </summary>
        private bool GetPlausi()
        {
            mPlausi = "";
            bool bEmpfaengerregel = false;
            if ((bool)chk.IsChecked)
            {
                if (Modus == 6 || Modus == 2)
                {
                    if (lblRegel.Content.ToString() == "Name")
                    {
                        if (cbo.SelectedIndex == 0)
                        {
                            txt.Text = "";
                            bEmpfaengerregel = true;
                        }
                    }
                }
                if (txt.Text.Length < 2 && !bEmpfaengerregel)
                {
                    switch (lblRegel.Content.ToString())
                    {
                        case "Konto/IBAN":
                            mPlausi = "Bitte geben Sie die Kontonummer / IBAN ein.";
                            break;
                        case "Betrag":
                            mPlausi = "Bitte geben Sie den Betrag ein.";
                            break;
                        case "BLZ/BIC":
                            mPlausi = "Bitte geben Sie  die BLZ / BIC ein.";
                            break;
                        default:
                            mPlausi = lblRegel.Content.ToString() + ": Bitte geben Sie als Bedingung mindestens 2 Buchstaben ein.";
                            break;
                    }
                }
            }
            return mPlausi.Length == 0;
        }


        private void chk_Click(object sender, RoutedEventArgs e)
        {
            _regel.Checked = (bool)chk.IsChecked;
        }
        private void bntDelete_Click(object sender, RoutedEventArgs e)
        {
            if (RegelDelete != null)
            {
                RegelDelete(_regel.LfdNr);
            }
        }
        /// <summary>
        /// Maps the condition index to the short code: in mode 6, index 0 gives EL, 1 gives EG and
        /// any other index gives E=; in mode 2, 0 gives EL, 1 gives E= and any other EN; for
        /// Betrag, index 0 gives BG, 1 gives B&lt; and any other gives B&gt;. The index itself is
        /// always stored in cbo.
        /// </summary>
        private void cbo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Modus == 6)
            {
                switch (cbo.SelectedIndex)
                {
                    case 0:
                        _regel.RegelKurz = "EL";
                        break;
                    case 1:
                        _regel.RegelKurz = "EG";
                        break;
                    default:
                        _regel.RegelKurz = "E=";
                        break;
                }
            }
            else if (Modus == 2)
            {
                switch (cbo.SelectedIndex)
                {
                    case 0:
                        _regel.RegelKurz = "EL";
                        break;
                    case 1:
                        _regel.RegelKurz = "E=";
                        break;
                    default:
                        _regel.RegelKurz = "EN";
                        break;
                }
            }
            else if (lblRegel.Content.ToString() == "Betrag")
            {
                switch (cbo.SelectedIndex)
                {
                    case 0:
                        _regel.RegelKurz = "BG";
                        break;
                    case 1:
                        _regel.RegelKurz = "B<";
                        break;
                    default:
                        _regel.RegelKurz = "B>";
                        break;
                }
            }
            _regel.cbo = cbo.SelectedIndex;
        }
        /// <summary>
        /// Index 0 gives T, 1 gives E and 2 gives V, the same codes Titel uses for Buchungstext,
        /// Name and Verwendungszweck. Other indices keep the previous code.
        /// </summary>
        private void cboRegel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (cboRegel.SelectedIndex)
            {
                case 0:
                    _regel.RegelKurz = "T";
                    break;
                case 1:
                    _regel.RegelKurz = "E";
                    break;
                case 2:
                    _regel.RegelKurz = "V";
                    break;
            }
        }
        /// <summary>
        /// Copies the text into the rule and checks the rule only when the trimmed text is
        /// non-empty. In mode 6 with an EL code on condition 0, the rule stays checked whatever the
        /// text, and the text is trimmed. The rule's Checked flag then follows chk, and the scroll
        /// button is rechecked.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            _regel.Text = txt.Text;
            if (!(_Modus == 6))
                chk.IsChecked = (_regel.Text.Trim().Length > 0);
            else
            {
                if (Regel.RegelKurz.StartsWith("EL") && cbo.SelectedIndex == 0)
                {
                    chk.IsChecked = true;
                    txt.Text = txt.Text.Trim();
                }
                else
                    chk.IsChecked = (_regel.Text.Trim().Length > 0);
            }
            _regel.Checked = (bool)chk.IsChecked;
            CheckLength();
        }
        /// <summary>
        /// On leaving a Betrag field, non-empty text is replaced by MibelixProcs.FormatBetrag
        /// applied to the stored rule text.
        /// </summary>
        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            if (lblRegel.Content.ToString() == "Betrag")
            {
                if (!String.IsNullOrEmpty(txt.Text))
                    txt.Text = MibelixProcs.FormatBetrag(_regel.Text);
            }
        }
        /// <summary>
        /// For example, 36 characters show btnR and add a 10-pixel right margin to make room for
        /// it. 35 or fewer hide the button and remove the margin.
        /// </summary>
        private void CheckLength()
        {
            if (_regel.Text.Length > MAX_LENGTH)
            {
                btnR.Visibility = System.Windows.Visibility.Visible;
                txt.Margin = new Thickness(0, -2, 10, 0);
            }
            else
            {
                btnR.Visibility = System.Windows.Visibility.Hidden;
                txt.Margin = new Thickness(0, -2, 0, 0);
            }
        }
        private void txt_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CheckLength();
        }
        private void txt_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            CheckLength();
        }
        /// <summary>
        /// Moves the caret one character right and refocuses the box; btnL_Click moves it left and
        /// stops at 0.
        /// </summary>
        private void btnR_Click(object sender, RoutedEventArgs e)
        {
            txt.SelectionStart = txt.SelectionStart + 1;
            txt.Focus();
            CheckLength();
        }
        private void btnL_Click(object sender, RoutedEventArgs e)
        {
            txt.SelectionStart = Math.Max(0, txt.SelectionStart - 1);
            txt.Focus();
            CheckLength();
        }

    }
}
