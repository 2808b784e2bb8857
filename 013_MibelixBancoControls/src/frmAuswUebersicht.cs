/*
 * Lets the user choose between opening a saved evaluation and creating a new one. Init reads the
 * matching rows of the Auswertungen table into cboGesp and stores each record's ID in the item's
 * Tag. When no row matches, it shows a placeholder and locks the choice to "new". The radio
 * buttons set Option to 0 for a saved evaluation or 1 for a new one. OK copies the selected item's
 * Tag into ID, and the caller reads both properties after the dialog closes.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using System;
using System.Data;
using Mibelix.Banco;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Auswertung;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Interaction logic for frmAuswUebersicht.xaml
    /// </summary>
    public partial class frmAuswUebersicht : Window
    {
        #region Felder
        /// <summary>
        /// 0 means use a saved evaluation and 1 means create a new one. The radio button Click
        /// handlers keep it in step, and Init sets it to 1 when nothing is saved.
        /// </summary>
        private int iOption = 0;
        private int _GespID = 0;
        private Db.Connection mDb = null;
        #endregion 
        #region Konstruktor
        public frmAuswUebersicht(Db.Connection Db)
        {
            InitializeComponent();
            mDb = Db;
            Init();
        }
        #endregion

        #region Private
        private void Init()
        {
            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.FormsBack);
            tbUnten.Background = this.Background;
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");

            // Only non-graphic evaluations whose Variante is neither 3 nor 5 are offered, in ID
            // order.
            string sSql = "SELECT * FROM Auswertungen WHERE Variante not in (3,5) and Grafik = 0 order by ID";
            using (Db.RecordSet rs = new Db.RecordSet(sSql, mDb))
            {
                rs.MoveFirst();
                // EOF right after MoveFirst means the query returned no rows. The placeholder has
                // Tag 0 but is never selected, so SelectedItem stays null and ID remains 0 if OK
                // is pressed.
                if (rs.EOF)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = "Es wurde keine verfügbare gespeicherte Auswertung gefunden";
                    item.Tag = 0;
                    cboGesp.Items.Add(item);

                    rbGesp.IsEnabled = false;
                    cboGesp.IsEnabled = false;
                    rbNew.IsChecked = true;
                    iOption = 1;
                }
                else
                {
                    while (!rs.EOF)
                    {
                        int ID = rs.GetLong("ID");
                        string Name = rs.GetValue("Titel");
                        ComboBoxItem item = new ComboBoxItem();
                        item.Content = Name;
                        item.Tag = ID;
                        cboGesp.Items.Add(item);

                        rs.MoveNext();
                    }
                    // Preselects the first saved evaluation, so pressing OK without further input
                    // yields its ID.
                    cboGesp.SelectedIndex = 0;
                    rbGesp.IsChecked = true;
                }
            }
        }
        #endregion

        public int Option { get { return iOption; } }
        public int ID { get { return _GespID; } }

        private bool IsBuchungAuswertung(string sData)
        {
            if (sData != "")
            {
                // Splits on the NUL character, because new char[1] holds one default char. The
                // third field is read as the evaluation variant. A string with fewer than three
                // fields counts as not a booking evaluation.
                string[] sSp = sData.Split(new char[1]);
                if (sSp.Length > 2)
                {
                    Mibelix.Banco.Auswertung.Global.eVariante iVar = (Mibelix.Banco.Auswertung.Global.eVariante)Convert.ToInt16(sSp[2]);
                    return (iVar == Mibelix.Banco.Auswertung.Global.eVariante.BuchungenLaenger || iVar == Mibelix.Banco.Auswertung.Global.eVariante.BuchungenDetail);

                }
                else return false;
            }
            else return false;
        }

        #region Eventhandler
        private void tbUnten_Click(string key)
        {
            // Any exception raised in this handler is swallowed without a message.
            try
            {
                switch (key)
                {
                    case "ok":
                        // Setting DialogResult closes the dialog, but the rest of this handler
                        // still runs first. So ID is filled in before ShowDialog returns to the
                        // caller.
                        this.DialogResult = true;
                        if (cboGesp.SelectedItem != null)
                        {
                            ComboBoxItem item = cboGesp.SelectedItem as ComboBoxItem;
                            Int32.TryParse(item.Tag.ToString(), out _GespID);
                        }
                        break;
                    case "cancel":
                        this.Close();
                        break;
                }
            }
            catch
            {
            }
        }

        private void rbGesp_Click(object sender, RoutedEventArgs e)
        {
            iOption = 0;
        }
        private void rbNew_Click(object sender, RoutedEventArgs e)
        {
            iOption = 1;
        }
        #endregion
    }
}
