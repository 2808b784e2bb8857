/*
 * A modal progress window that runs a callback passed in by the caller once it has loaded, then
 * shows status lines until something closes it. The constructor stores the callback in Start, and
 * Window_Loaded runs it. AppendText and DoClose queue their work on the window's dispatcher, so
 * code on other threads can report progress and end the dialog.
 */
using System;
using System.Windows;

namespace Mibelix.Banco.Scraping
{
    /// <summary>
    /// Interaction logic for ConnectionWindow.xaml
    /// </summary>
    public partial class ConnWin : Window
    {
        public delegate void DelProgress(string text);
        public event DelProgress Progress;

        public delegate void CallbackStart();

        public event CallbackStart Start;

        public ConnWin(string titel, string text, CallbackStart start)
        {
            InitializeComponent();

            this.Title = titel;
            this.lblTitel.Text = text;
            Start = start;
        }

        public void AppendText(string Text)
        {
            // Text goes to Progress subscribers when there are any. Only when there is no
            // subscriber is it written to txtOut and scrolled into view.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (this.Progress != null)
                {
                    Progress(Text);
                }
                else
                {
                    this.txtOut.AppendText(Text + "\n");
                    this.txtOut.ScrollToEnd();
                }
            }));
        }

        public void DoClose()
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.Close();
            }));
        }

        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            string errorMessage = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            MessageBox.Show(errorMessage, "Fehler - Convert", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;  // Important!!! Set e.Handled to true to tell the application that you've processed the exception
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs on the UI thread inside Loaded, so the callback's work starts while ShowDialog is
        /// already blocking its caller.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Start != null)
            {
                Start();
            }
        }
    }
}
