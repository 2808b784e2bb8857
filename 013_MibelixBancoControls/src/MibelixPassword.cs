/*
 * Shows one password value in two stacked inputs, a masked PasswordBox (Pass1) and a plain TextBox
 * (txtPass1), and the eye image imgVis switches between them. The current mode is not kept in a
 * field. It is read back from imgVis.Source: an image path containing "visibility_off" means the
 * plain box is showing. MibelixImage_MouseLeftButtonUp performs every switch and copies the value
 * and caret across, and the IsChecked setter reaches a requested mode through it. Upper-case
 * handling is split: txtPass1 uses CharacterCasing, while the masked value is upper-cased only
 * when Password is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Interaktionslogik für MibelixPassword.xaml
    /// </summary>
    public partial class MibelixPassword : UserControl
    {
        /// <summary>
        /// Raised after every mode switch. The argument is true when the masked box is now showing
        /// and false when the plain box is.
        /// </summary>
        public event CheckBoxClickEventHandler CheckBoxClicked;
        public delegate void CheckBoxClickEventHandler(bool bChecked);

        /// <summary>
        /// Raised on key release in either box, so it also fires for keys that leave the text
        /// unchanged, such as arrows.
        /// </summary>
        public event TextChangedEventHandler TextChanged;
        public delegate void TextChangedEventHandler();

        /// <summary>
        /// The mode is read back by searching the shown image's URI for "visibility_on" or
        /// "visibility_off", so these paths must keep those substrings.
        /// </summary>
        string Img_Visible = @"pack://application:,,,/MIBELIXBanCo10;component/Resources/visibility_on.png";
        string Img_Hidden = @"pack://application:,,,/MIBELIXBanCo10;component/Resources/visibility_off.png";

        /// <summary>
        /// _ShowUpperCase decides whether the upper-case checkbox column is shown. _UseUpperCase
        /// decides whether typed and returned text is upper-cased.
        /// </summary>
        private bool _ShowUpperCase = false;
        private bool _UseUpperCase = false;

        public enum eModus
        {
            Standard = 0,
            Gross = 1
        }

        private eModus _Modus = eModus.Standard;


        /// <summary>
        /// Copies the text box's border brush to bd so the frame matches the text box. Startup
        /// errors are shown in a message box instead of being thrown.
        /// </summary>
        public MibelixPassword()
        {
            try
            {
                InitializeComponent();
                bd.BorderBrush = txtPass1.BorderBrush;
                RefreshControl();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten::\r\n" + ex.ToString(), "MibelixPassword()", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        public MibelixPassword(string CheckText)
        {
            try
            {
                InitializeComponent();
                RefreshControl();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten::\r\n" + ex.ToString(), "MibelixPasswor(bool)", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Setting Handled after showing the message keeps the dispatcher running instead of ending
        /// the application.
        /// </summary>
        void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string errorMessage = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            MessageBox.Show(errorMessage, "MibelixPassword", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }

        /// <summary>
        /// Focuses whichever box is currently visible, judged from the image path.
        /// </summary>
        public void SetFocus()
        {
            if (imgVis.Source.ToString().Contains("visibility_off"))
                txtPass1.Focus();
            else
                Pass1.Focus();
        }


        /// <summary>
        /// Write-only. It gives both boxes the same size so a switch keeps the text size: Standard
        /// gives 12, Gross gives 16.
        /// </summary>
        public eModus Modus
        {
            set
            {
                _Modus = value;
                if (_Modus == eModus.Standard)
                {
                    Pass1.FontSize = 12;
                    txtPass1.FontSize = 12;
                }
                else
                {
                    Pass1.FontSize = 16;
                    txtPass1.FontSize = 16;
                }
            }
        }
        /// <summary>
        /// Reads true while the plain box is showing. The setter first shows the opposite image,
        /// then calls the switch handler, which toggles away from that image. For example, setting
        /// true shows visibility_on, and the handler then reveals the plain box and shows
        /// visibility_off. Errors in the setter are ignored.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                bool flag = imgVis.Source.ToString().Contains("visibility_off");
                return flag;
            }
            set
            {
                try
                {
                    if (value)
                    {
                        BitmapImage imgSource_1 = new BitmapImage(new Uri(Img_Visible, UriKind.Absolute));
                        imgVis.Source = imgSource_1;
                    }
                    else
                    {
                        BitmapImage imgSource_2 = new BitmapImage(new Uri(Img_Hidden, UriKind.Absolute));
                        imgVis.Source = imgSource_2;
                    }
                    MibelixImage_MouseLeftButtonUp(null, null);
                }
                catch { }
            }
        }
        /// <summary>
        /// In plain mode this returns the text box text untrimmed. In masked mode it returns the
        /// PasswordBox value with surrounding white space trimmed. Either is upper-cased when
        /// UseUpperCase is set. The setter writes both boxes so a later switch shows the same
        /// value.
        /// </summary>
        public string Password
        {
            get
            {
                if (imgVis.Source.ToString().Contains("visibility_off"))
                    if (_UseUpperCase)
                        return txtPass1.Text.ToUpper();
                    else
                        return txtPass1.Text;
                else
                    if (_UseUpperCase)
                    return Pass1.Password.Trim().ToUpper();
                else
                    return Pass1.Password.Trim();
            }
            set
            {
                txtPass1.Text = value;
                Pass1.Password = value;
            }
        }
        public int MaxLength
        {
            get { return txtPass1.MaxLength; }
            set
            {
                txtPass1.MaxLength = value;
                Pass1.MaxLength = value;
            }
        }
        /// <summary>
        /// The getter reads the text box. The setter moves both carets; the PasswordBox goes
        /// through SetSelection with a one-character selection, which also focuses it.
        /// </summary>
        public int SelectionStart
        {
            get { return txtPass1.SelectionStart; }
            set
            {
                txtPass1.SelectionStart = value;
                SetSelection(Pass1, value, 1);
            }
        }
        public bool ShowUpperCase
        {
            get { return _ShowUpperCase; }
            set
            {
                _ShowUpperCase = value;
                RefreshControl();
            }
        }
        /// <summary>
        /// Unlike a click on chkUpper, this does not upper-case text already in the box, because
        /// CharacterCasing only affects characters typed afterwards.
        /// </summary>
        public bool UseUpperCase
        {
            get { return _UseUpperCase; }
            set
            {
                _UseUpperCase = value;
                chkUpper.IsChecked = _UseUpperCase;
                txtPass1.CharacterCasing = (_UseUpperCase ? System.Windows.Controls.CharacterCasing.Upper : System.Windows.Controls.CharacterCasing.Normal);
            }
        }
        /// <summary>
        /// Shows the checkbox with grid column 1 at 140 wide, or hides it and sets the column to 0
        /// so it takes no space.
        /// </summary>
        private void RefreshControl()
        {
            if (_ShowUpperCase)
            {
                chkUpper.Visibility = System.Windows.Visibility.Visible;
                Grid.ColumnDefinitions[1].Width = new GridLength(140);
            }
            else
            {
                chkUpper.Visibility = System.Windows.Visibility.Hidden;
                Grid.ColumnDefinitions[1].Width = new GridLength(0);
            }
        }
        /// <summary>
        /// PasswordBox has no public Select method, so its non-public Select(start, length) is
        /// invoked by reflection. Pass1 then takes focus.
        /// </summary>
        private void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(
                passwordBox, new object[] { start, length });
            Pass1.Focus();
        }
        /// <summary>
        /// Returns a new delegate on each read, for use as a popup's CustomPopupPlacementCallback.
        /// </summary>
        public static CustomPopupPlacementCallback SimplePlacementCallback
        {
            get
            {
                return new CustomPopupPlacementCallback(GetSimplePlacement);
            }
        }
        /// <summary>
        /// Offers one placement at the target's top-left corner (0,0) with no primary axis; the
        /// sizes and the offset are not used. On error it shows a message box and returns null.
        /// </summary>
        public static CustomPopupPlacement[] GetSimplePlacement(Size popupSize, Size targetSize, Point offset)
        {
            try
            {
                return new CustomPopupPlacement[]
                    {
                        new CustomPopupPlacement(){Point  = new Point(0,0),PrimaryAxis = PopupPrimaryAxis.None}
                    };
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten::\r\n" + ex.ToString(), "MibelixPassword: Placement", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }

        }

        private void Pass1_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (TextChanged != null)
            {
                TextChanged();
            }
        }
        private void txtPass1_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (TextChanged != null)
            {
                TextChanged();
            }
        }

        /// <summary>
        /// Also upper-cases the existing text, since CharacterCasing only acts on typed characters.
        /// The masked box is left as it is and is upper-cased when Password is read.
        /// </summary>
        private void chkUpper_Click(object sender, RoutedEventArgs e)
        {
            _UseUpperCase = (bool)chkUpper.IsChecked;
            txtPass1.CharacterCasing = (_UseUpperCase ? System.Windows.Controls.CharacterCasing.Upper : System.Windows.Controls.CharacterCasing.Normal);
            if (_UseUpperCase)
                txtPass1.Text = txtPass1.Text.ToUpper();
        }

        /// <summary>
        /// Going to plain, the password is copied into the text box (upper-cased if needed), and
        /// the caret is placed at the PasswordBox selection start, which is only read when there is
        /// text. Going to masked, the text is copied back, and the caret is set at the text box
        /// caret index with an empty selection. The image then flips to the opposite state, so the
        /// next call toggles back. sender and e are never read, which lets IsChecked pass nulls.
        /// </summary>
        private void MibelixImage_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            bool checkTextBox = imgVis.Source.ToString().Contains("visibility_on");
            if (checkTextBox)
            {
                if (_UseUpperCase)
                    txtPass1.Text = Pass1.Password.ToUpper();
                else
                    txtPass1.Text = Pass1.Password;
                txtPass1.Visibility = Visibility.Visible;
                Pass1.Visibility = Visibility.Hidden;

                if (Pass1.Password.Length > 0)
                {
                    int Start = GetSelection(Pass1).start;
                    txtPass1.CaretIndex = Start;
                }
                txtPass1.Focus();

                BitmapImage imgSource_2 = new BitmapImage(new Uri(Img_Hidden, UriKind.Absolute));
                imgVis.Source = imgSource_2;
                imgVis.ToolTip = "Text verbergen";
            }
            else
            {
                Pass1.Password = txtPass1.Text;
                txtPass1.Visibility = Visibility.Hidden;
                Pass1.Visibility = Visibility.Visible;
                SetSelection(Pass1, txtPass1.CaretIndex, 0);
                BitmapImage imgSource_1 = new BitmapImage(new Uri(Img_Visible, UriKind.Absolute));
                imgVis.Source = imgSource_1;
                imgVis.ToolTip = "Text anzeigen";
            }
            // Checkbox - Event auslösen
            if (CheckBoxClicked != null)
            {
                CheckBoxClicked(!checkTextBox);
            }
        }

        /// <summary>
        /// Reads the selection through non-public members: the Selection property, the
        /// _textSegments field of its base type, and the first segment's Start and End positions
        /// with their Offset. The start value is the start offset, and the length is the end offset
        /// minus the start. With the caret after the third character and nothing selected, this
        /// gives start 3 and length 0. It expects at least one text segment.
        /// </summary>
        private Selection GetSelection(PasswordBox pb)
        {
            Selection csel = new Selection();
            PropertyInfo pi = pb.GetType().GetProperty("Selection",
            BindingFlags.NonPublic | BindingFlags.Instance);
            object sel = pi.GetValue(pb, null);
            var tp = (System.Collections.IEnumerable)sel.GetType().BaseType.GetField("_textSegments",
            BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sel);
            object textsegment = tp.Cast<object>().FirstOrDefault();
            object start = textsegment.GetType().GetProperty("Start",
            BindingFlags.NonPublic | BindingFlags.Instance).GetValue(textsegment, null);
            csel.start = (int)start.GetType().GetProperty("Offset",
            BindingFlags.NonPublic | BindingFlags.Instance).GetValue(start, null);
            object end = textsegment.GetType().GetProperty("End",
            BindingFlags.NonPublic | BindingFlags.Instance).GetValue(textsegment, null);
            csel.length = (int)start.GetType().GetProperty("Offset",
            BindingFlags.NonPublic | BindingFlags.Instance).GetValue(end, null) - csel.start;
            return csel;
        }

        private struct Selection
        {
            public int start;
            public int length;
        }
    }
}
