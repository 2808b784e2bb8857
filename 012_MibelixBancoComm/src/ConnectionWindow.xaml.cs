/*
 * Hosts a progress window for a MibelixComm transfer: once loaded it starts Comm.StartSend, and
 * each progress line passed to AppendText is either shown in the text box or handed to Progress
 * subscribers. AppendText and DoClose queue their work on the window's Dispatcher, so they can be
 * called from threads other than the UI thread; DoClose sets Global.Finished before closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using static Mibelix.Banco.Option.BralaLia;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Interaction logic for ConnectionWindow.xaml
    /// </summary>
    public partial class ConnWin : Window
    {
        public delegate void DelProgress(string text);
        public event DelProgress Progress;

        public ConnWin(string titel, string text)
        {
            InitializeComponent();
            this.Title = titel;
            lblTitel.Text = text;
        }

        public MibelixComm Comm { get; set; }

        public void AppendText(string Text)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // With a Progress subscriber the text goes only to the subscriber, and the text
                // box stays empty.
                if (Progress!=null)
                {
                    Progress(Text);
                }
                else
                {
                    txtOut.AppendText(Text + "\n");
                    txtOut.ScrollToEnd();
                }
            }));
        }

        public void DoClose()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Global.Finished = true;
                this.Close();
            }));
        }

        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            string s = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            System.Windows.MessageBox.Show(s, "Fehler - Convert", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When a subscriber takes the output, the window is moved far off screen so the
            // transfer runs without the window being seen.
            if (Progress != null)
            {
                this.Left = -100000;
            }

            // Without an assigned Comm the window only shows its title and text, and nothing is
            // sent.
            if (Comm!=null)
            {
                Comm.StartSend();
            }
        }
    }
}
