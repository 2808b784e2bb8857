/*
 * A single labelled field. Titel is shown in lblTitel, Data in tbName, and setting Reason
 * recolours tbName by code. MibelixVop fills such fields through Data and Reason. Clicking the
 * info image picks an explanatory message from the current Titel and Data. It then shows that
 * message in a message box captioned with the title.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Interaction logic for MibelixVopAuftrag.xaml
    /// </summary>
    public partial class MibelixVopAuftrag : UserControl
    {
        /// <summary>
        /// Backing value for Reason. It starts empty, which SetReasonColor maps to black.
        /// </summary>
        string _Reason = "";

        public MibelixVopAuftrag()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the title and the text only after InitializeComponent, because both setters write
        /// into controls that the XAML creates.
        /// </summary>
        public MibelixVopAuftrag(string sLabel, string sText, int Status) {
            InitializeComponent();
            Titel = sLabel;
            Data  = sText;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {

        }

        public string Data { 
            get { return tbName.Text; } 
            set { 
                tbName.Text = value;
            } 
        }
        /// <summary>
        /// The getter relies on lblTitel already having content and returns that content's ToString
        /// form.
        /// </summary>
        public string Titel { get { return lblTitel.Content.ToString(); } set { lblTitel.Content = value; } }
        /// <summary>
        /// Each set applies the colour again, so Data and Reason can be set in either order.
        /// </summary>
        public string Reason {
            get {
                return _Reason;
            }
            set {
                _Reason = value;
                SetReasonColor(_Reason);
            }
        }

        /// <summary>
        /// Copy of the same mapping in MibelixVop, so the two must change together. Nothing in this
        /// class calls it.
        /// </summary>
        private string Pruefergebnis(string code) {
            switch (code) {
                case "RCVC":
                    return "Match = Übereinstimmung";
                case "RVNM":
                    return "No Match = keine Übereinstimmung";
                case "RVMC":
                    return "Close Match = Teilweise Übereinstimmung";
                case "RVNA":
                    return "Sonstiger Grund: ";
                default:
                    return code;
            }
        }

        /// <summary>
        /// Sorts codes into three colours. The long first list gives red, the five in the second
        /// list give orange, and any other value gives black, including empty or null. For example,
        /// AM09 turns the text orange, while RCVC is in neither list and leaves it black. The
        /// colour is set on every call, so a later code always replaces an earlier colour.
        /// </summary>
        private void SetReasonColor(string reason) {
            switch (reason) {
                case "AC01":
                case "AC04":
                case "AC06":
                case "AC13":
                case "AG01":
                case "AG02":
                case "AM01":
                case "AM02":
                case "AM04":
                case "AM07":
                case "AM10":
                case "BE01":
                case "BE05":
                case "BE06":
                case "CNOR":
                case "DNOR":
                case "DT01":
                case "ED05":
                case "FF01":
                case "MD01":
                case "MD02":
                case "MD07":
                case "MS02":
                case "RC01":
                case "RR01":
                case "RR02":
                case "RR03":
                case "SL01":
                case "TM01":
                    tbName.Foreground = Brushes.Red;
                    break;
                case "MS03":
                case "RR04":
                case "AM09":
                case "AM05":
                case "BE07":
                    tbName.Foreground = Brushes.Orange;
                    break;
                default:
                    tbName.Foreground = Brushes.Black;
                    break;
            }
        }

        // Tooltip für die Info in den Überschriften
        private void imgUms_MouseUp(object sender, MouseButtonEventArgs e) {
            // Stays empty for any title not matched below, and in that case no message box
            // appears.
            string toolTip = "";
            // Matches on the exact title strings set in MibelixVop.xaml. Renaming a title there
            // silently suppresses its message.
            switch (Titel) {
                case "IBAN":
                    toolTip = "Sie haben für diese Zahlung die folgende IBAN eingegeben:"  + "\n\n" + Data ;
                    break;
                case "Empfänger":
                    toolTip = "Sie haben für diese Zahlung den folgenden Empfängernamen eingegeben:" + "\n\n" + Data;
                    break;
                case "Empfänger von Bank":
                    toolTip = "Die Empfänger-Bank meldet als korrekten Kontoinhabername dies:" + "\n\n" + Data;
                    break;
                case "Begründung":
                    // An empty Begründung gets its own sentence instead of the usual lead-in
                    // followed by an empty value.
                    if (string.IsNullOrEmpty(Data))
                        toolTip = "Ihr Institut hat für diese Zahlung keine spezielle Begründung übermittelt.";
                    else
                        toolTip = "Dies hat Ihr Institut für diese Zahlung gemeldet:" + "\n\n" + Data;
                    break;
            }
            // The field's title is also used as the message box caption.
            if (!string.IsNullOrEmpty(toolTip))
                MessageBox.Show(toolTip, Titel, MessageBoxButton.OK, MessageBoxImage.Information);
        }

    }
}
