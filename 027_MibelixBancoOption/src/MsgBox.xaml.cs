using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Mibelix.Banco.Option
{
    /// <summary>
    /// Eigenes Meldungsfenster wie MessageBox, optional mit der Merk-Option optFlag
    /// ("Diese Meldung weiterhin anzeigen"), die direkt das Flag setzt.
    /// </summary>
    public partial class MsgBox : Window
    {
        #region Konstruktor

        public MsgBox(MessageBoxButton button)
        {
            InitializeComponent();
            SetButtons(button);
        }

        public MsgBox(MessageBoxButton button, MessageBoxImage image)
        {
            InitializeComponent();
            SetButtons(button);
            SetImage(image);
        }

        public MsgBox(MessageBoxButton button, MessageBoxImage image, BralaLia.mibelixFlags flag)
        {
            InitializeComponent();
            SetButtons(button);
            SetImage(image);
            SetFlag(flag);
        }

        public MsgBox(MessageBoxButton button, BralaLia.mibelixFlags flag)
        {
            InitializeComponent();
            SetButtons(button);
            SetFlag(flag);
        }

        #endregion

        /// <summary>
        /// The pressed button. Closing by the window's close button gives Cancel, or No for YesNo,
        /// or OK when OK is the only button.
        /// </summary>
        public MessageBoxResult Result { get; set; }

        #region Internals

        private void SetButtons(MessageBoxButton button)
        {
            cmdOk.Visibility = Visibility.Collapsed;
            cmdYes.Visibility = Visibility.Collapsed;
            cmdNo.Visibility = Visibility.Collapsed;
            cmdCancel.Visibility = Visibility.Collapsed;

            switch (button)
            {
                case MessageBoxButton.OK:
                    cmdOk.Visibility = Visibility.Visible;
                    cmdOk.IsDefault = true;
                    cmdOk.IsCancel = true;
                    Result = MessageBoxResult.OK;
                    break;
                case MessageBoxButton.OKCancel:
                    cmdOk.Visibility = Visibility.Visible;
                    cmdCancel.Visibility = Visibility.Visible;
                    cmdOk.IsDefault = true;
                    cmdCancel.IsCancel = true;
                    Result = MessageBoxResult.Cancel;
                    break;
                case MessageBoxButton.YesNo:
                    cmdYes.Visibility = Visibility.Visible;
                    cmdNo.Visibility = Visibility.Visible;
                    cmdYes.IsDefault = true;
                    Result = MessageBoxResult.No;
                    break;
                case MessageBoxButton.YesNoCancel:
                    cmdYes.Visibility = Visibility.Visible;
                    cmdNo.Visibility = Visibility.Visible;
                    cmdCancel.Visibility = Visibility.Visible;
                    cmdYes.IsDefault = true;
                    cmdCancel.IsCancel = true;
                    Result = MessageBoxResult.Cancel;
                    break;
            }
        }

        /// <summary>
        /// Shows the system icon that MessageBox shows for the image; None shows no icon.
        /// </summary>
        private void SetImage(MessageBoxImage image)
        {
            System.Drawing.Icon icon = null;
            switch (image)
            {
                case MessageBoxImage.Error:
                    icon = System.Drawing.SystemIcons.Error;
                    break;
                case MessageBoxImage.Question:
                    icon = System.Drawing.SystemIcons.Question;
                    break;
                case MessageBoxImage.Warning:
                    icon = System.Drawing.SystemIcons.Exclamation;
                    break;
                case MessageBoxImage.Information:
                    icon = System.Drawing.SystemIcons.Information;
                    break;
            }
            if (icon == null) return;

            imgIcon.Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            imgIcon.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Flags of zero or less (None) have no setting, so the option stays hidden for them.
        /// </summary>
        private void SetFlag(BralaLia.mibelixFlags flag)
        {
            optFlag.Flag = flag;
            if (flag > 0) optFlag.Visibility = Visibility.Visible;
        }

        #endregion

        #region Eventhandler

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.OK;
            Close();
        }

        private void cmdYes_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Yes;
            Close();
        }

        private void cmdNo_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.No;
            Close();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            Close();
        }

        #endregion
    }
}
