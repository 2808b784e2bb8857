using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Mibelix.Banco.Option
{
    /// <summary>
    /// Fortschrittsfenster für lange Arbeiten im UI-Thread: Titel, Text, Fortschrittsbalken
    /// (0..100) und auf Wunsch "Abbrechen". Text und Progress lassen das Fenster sofort neu
    /// zeichnen, so dass es auch während einer Schleife im UI-Thread aktuell bleibt und der
    /// Abbrechen-Knopf bedient werden kann; die Schleife fragt dann Canceled ab.
    /// </summary>
    public class MibelixProgress : Window
    {
        #region Definition

        public delegate void CancelEventHandler();
        /// <summary>
        /// Wird beim Klick auf "Abbrechen" ausgelöst (nach dem Setzen von Canceled).
        /// </summary>
        public event CancelEventHandler Cancel;

        private TextBlock txtText = new TextBlock();
        private ProgressBar prgBar = new ProgressBar();
        private Button cmdCancel = new Button();
        private bool mCanceled = false;

        #endregion

        #region Konstruktoren

        public MibelixProgress()
        {
            Width = 400;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.ToolWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            Topmost = true;

            StackPanel sp = new StackPanel();
            sp.Margin = new Thickness(10);
            txtText.TextWrapping = TextWrapping.Wrap;
            txtText.Margin = new Thickness(0, 0, 0, 8);
            prgBar.Height = 18;
            prgBar.Minimum = 0;
            prgBar.Maximum = 100;
            cmdCancel.Content = "Abbrechen";
            cmdCancel.MinWidth = 90;
            cmdCancel.Margin = new Thickness(0, 10, 0, 0);
            cmdCancel.HorizontalAlignment = HorizontalAlignment.Right;
            cmdCancel.Visibility = Visibility.Collapsed;
            cmdCancel.Click += cmdCancel_Click;
            sp.Children.Add(txtText);
            sp.Children.Add(prgBar);
            sp.Children.Add(cmdCancel);
            Content = sp;

            if (BralaLia.Owner != null && BralaLia.Owner.IsVisible) Owner = BralaLia.Owner;
            else WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// Legt das Fenster mit Titel und Text an; gezeigt wird es erst mit Show.
        /// </summary>
        public MibelixProgress(string Titel, string Text) : this(Titel, Text, false)
        {
        }

        public MibelixProgress(string Titel, string Text, bool bCancel) : this()
        {
            this.Title = Titel;
            txtText.Text = Text;
            cmdCancel.Visibility = bCancel ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region Public members

        /// <summary>
        /// Zeigt das Fenster (nicht modal) mit Titel, Text und bei bCancel dem Abbrechen-Knopf.
        /// </summary>
        public void Show(string Titel, string Text, bool bCancel)
        {
            this.Title = Titel;
            txtText.Text = Text;
            cmdCancel.Visibility = bCancel ? Visibility.Visible : Visibility.Collapsed;
            mCanceled = false;
            Show();
            DoEvents();
        }

        public string Text
        {
            get { return txtText.Text; }
            set
            {
                txtText.Text = value;
                DoEvents();
            }
        }

        /// <summary>
        /// Fortschritt in Prozent; Werte außerhalb 0..100 werden begrenzt.
        /// </summary>
        public double Progress
        {
            get { return prgBar.Value; }
            set
            {
                prgBar.Value = Math.Max(0, Math.Min(100, value));
                DoEvents();
            }
        }

        public bool Canceled
        {
            get
            {
                DoEvents();
                return mCanceled;
            }
        }

        #endregion

        #region Private members

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            mCanceled = true;
            cmdCancel.IsEnabled = false;
            if (Cancel != null) Cancel();
        }

        /// <summary>
        /// Arbeitet die anstehenden Zeichen- und Eingabe-Nachrichten ab.
        /// </summary>
        private void DoEvents()
        {
            if (!IsVisible || !Dispatcher.CheckAccess()) return;
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate (object f)
            {
                ((DispatcherFrame)f).Continue = false;
                return null;
            }), frame);
            Dispatcher.PushFrame(frame);
        }

        #endregion
    }
}
