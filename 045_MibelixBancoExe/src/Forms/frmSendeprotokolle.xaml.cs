using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Zeigt die Sendeprotokolle, die das Senden in der Tabelle Protokolle ablegt (034
    /// clsDb.WriteLogToDb: Datum, Zeit, Titel, Daten), das neueste zuerst.
    /// </summary>
    public partial class frmSendeprotokolle : MibelixFormBase
    {
        #region Initialisierung
        public frmSendeprotokolle()
        {
            InitializeComponent();
            this.tbUnten.Add("_Schließen", "close");
        }

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            ZeigeProtokolle();
        }
        #endregion

        #region Anzeige
        /// <summary>
        /// Füllt die Liste mit einem Eintrag je Protokoll ("Datum Zeit  Titel"); der Protokolltext
        /// steht im Tag (das Senden hält die Protokolle höchstens 90 Tage).
        /// </summary>
        private void ZeigeProtokolle()
        {
            lstProtokolle.Items.Clear();
            using (RecordSet rs = new RecordSet("SELECT ID, Datum, Zeit, Titel, Daten FROM Protokolle ORDER BY Datum DESC, Zeit DESC, ID DESC", User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    ListBoxItem item = new ListBoxItem();
                    item.Content = MibelixProcs.ConvHbci2DateString(rs.GetValue("Datum")) + " "
                        + MibelixProcs.ConvTime2String(rs.GetValue("Zeit")) + "  " + rs.GetValue("Titel");
                    item.Tag = rs.GetValue("Daten");
                    lstProtokolle.Items.Add(item);
                    rs.MoveNext();
                }
            }
            if (lstProtokolle.Items.Count > 0)
                lstProtokolle.SelectedIndex = 0;
            else
                txtProtokoll.Text = "Es sind keine Sendeprotokolle vorhanden.";
        }

        private void lstProtokolle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem item = lstProtokolle.SelectedItem as ListBoxItem;
            if (item == null) return;
            txtProtokoll.Text = (string)item.Tag;
            txtProtokoll.ScrollToHome();
        }
        #endregion

        private void tbUnten_Click(string key)
        {
            if (key == "close")
                this.Close();
        }
    }
}
