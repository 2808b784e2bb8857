/*
 * Shows stored support messages one at a time in an embedded browser, with back and forward
 * paging, deletion and fetching of new messages. mInfoNr is the shared cursor into mInfos.Infos:
 * ShowInfos chooses it (the first unread entry, otherwise the current one clamped to the list),
 * and ShowInfo renders that entry, updates the paging buttons and marks it read. Each message's
 * page is a file in an Infos folder under the EmvPath setting, resolved by GetFile.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using static Mibelix.Banco.Option.BralaLia;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Interaction logic for frmInfo.xaml
    /// </summary>
    public partial class frmInfo : Window
    {
        private clsInfos mInfos = null;
        private MibelixComm mComm = null;
        /// <summary>
        /// -1 means no message has been chosen yet; ShowInfos replaces it with 0 when every message
        /// is already read.
        /// </summary>
        private int mInfoNr = -1;

        public frmInfo(clsInfos infos, MibelixComm comm)
        {
            InitializeComponent();

            mInfos = infos;
            mComm = comm;

            ShowInfos();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void cmdZurueck_Click(object sender, RoutedEventArgs e)
        {
            mInfoNr--;
            ShowInfo(mInfoNr);
        }

        private void cmdWeiter_Click(object sender, RoutedEventArgs e)
        {
            mInfoNr++;
            ShowInfo(mInfoNr);
        }

        private void cmdDelete_Click(object sender, RoutedEventArgs e)
        {
            if (mInfos.Infos.Count>0)
            {
                if (MessageBox.Show("Möchten Sie diese Nachricht wirklich löschen?", "Löschen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The database entry and its file are removed first, then ShowInfos reselects;
                    // if the list has shrunk, an index past the end is moved to the last entry.
                    clsFileInfo Info = mInfos.Infos[mInfoNr];
                    mInfos.Delete(Info.DateiNummer);
                    System.IO.File.Delete(GetFile(Info.DateiName));
                    ShowInfos();
                }
            }
        }

        private void cmdAbruf_Click(object sender, RoutedEventArgs e)
        {
            // New messages are detected by comparing User.DateiNr before and after the GetNew
            // send: for example, 12 before and 12 after means nothing arrived, so the list is not
            // reloaded.
            int n = mComm.User.DateiNr;

            mComm.Modus = mibelixCommModus.GetNew;
            mComm.Send();

            if (n == mComm.User.DateiNr)
            {
                MessageBox.Show("Es wurden keine neuen Nachrichten gefunden.", "Abruf");
            }
            else
            {
                mInfos.ReadFromDb();
                ShowInfos();
            }
        }

        private void ShowInfos()
        {
            if (mInfos.Infos.Count==0)
            {
                tbTitle.Text = "Keine Nachrichten vorhanden";
                tbNummer.Text = "";
                tbDatum.Text = "";
                web.Visibility = Visibility.Hidden;
            }
            else
            {
                // The first unread entry in list order wins, so opening the window lands on it
                // rather than on the first message.
                for (int i=0;i<mInfos.Infos.Count;i++)
                {
                    clsFileInfo Info = mInfos.Infos[i];
                    if (!Info.IsRead)
                    {
                        mInfoNr = i;
                        ShowInfo(mInfoNr);
                        break;
                    }
                }

                if (mInfoNr==-1)
                {
                    mInfoNr = 0;
                    ShowInfo(mInfoNr);
                }
                else if (mInfoNr>=mInfos.Infos.Count)
                {
                    mInfoNr = mInfos.Infos.Count-1;
                    ShowInfo(mInfoNr);
                }
                else
                {
                    ShowInfo(mInfoNr);
                }
            }
        }

        private void ShowInfo(int nr)
        {
            if (mInfos.Infos.Count == 0)
            {
                return;
            }

            clsFileInfo Info = mInfos.Infos[nr];

            tbTitle.Text = Info.Titel;
            tbDatum.Text = MibelixProcs.ConvHbci2DateString(Info.VonDatum);
            tbNummer.Text = "Nachricht " + (nr + 1).ToString() + " von " + mInfos.Infos.Count.ToString();

            string url = GetFile(Info.DateiName);
            // If the file is missing, the browser keeps its previous visibility and page.
            if (System.IO.File.Exists(url))
            {
                web.Visibility = Visibility.Visible;
                web.Navigate(new Uri("file:\\\\" + url));
            }

            // The paging buttons follow mInfoNr rather than nr, so callers must pass mInfoNr; for
            // example, with 3 messages and mInfoNr 2, Weiter is disabled and Zurueck enabled.
            cmdWeiter.IsEnabled = mInfoNr < mInfos.Infos.Count - 1;
            cmdZurueck.IsEnabled = mInfoNr > 0;

            if (Info.IsRead)
            {
                return;
            }

            Info.MarkAsRead();
        }

        private string GetFile(string DateiName)
        {
            // Plain string concatenation, so the EmvPath setting must end with a backslash for the
            // Infos folder to land inside it.
            string s = BralaLia.GetSetting(mibelixSettings.EmvPath)+"Infos\\";
            string url = s + DateiName;
            return url;
        }
    }
}
