/*
 * Shows a dialog that lists online accounts as check boxes and turns the user's choice into one or
 * two account IDs. Window_Loaded fills the list through zeige; cmdOk_Click reads the boxes back,
 * checks the count against the mode given by Global.AktivKontoId2, and closes only on a valid
 * choice. Callers read Result and Result2 after the dialog returns; Result is 0 whenever the
 * dialog was left without a valid OK.
 */
#pragma warning restore 1591

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Send
{
    /// <summary>
    /// Zusammenfassung für frmKontoWahl.xaml
    /// </summary>
    public partial class frmKontoWahl : Window
    {
        /// <summary>
        /// Each list item is this check box itself, carrying the account ID so cmdOk_Click can read
        /// the choice straight from lstKonten.Items.
        /// </summary>
        private class basisKonto : CheckBox
        {
            public string KontoName;
            public int KontoId;
            public override string ToString()
            {
                return KontoName;
            }
        }
        public int Result = 0;
        public int Result2 = 0;
        public frmKontoWahl()
        {
            InitializeComponent();
            Owner = Global.Owner;
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            zeige();
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            int j = 0;
            Result = 0;
            Result2 = 0;
            for (int i=0; i<lstKonten.Items.Count; i++)
            {
                basisKonto b = lstKonten.Items[i] as basisKonto;
                if (b != null)
                {
                    if (b.IsChecked.Value)
                    {
                        // The first checked box fills Result and each later one overwrites
                        // Result2, so with three boxes checked Result2 ends up with the third.
                        j++;
                        if (j == 1)
                            Result = b.KontoId;
                        else
                            Result2 = b.KontoId;
                    }
                }
            }
            if (Global.AktivKontoId2 == 0)
            {
                if (Result == 0)
                {
                    BralaLia.MsgBox("Bitte wählen Sie ein Konto.", "Konto-Auswahl");
                }
                Result2 = 0; // Nur für den Fall, dass Result != 0
            }
            else
            {
                // Two-account mode rejects an empty selection, and, once Global.Konten holds more
                // than two accounts of any type, anything but exactly two; with two or fewer
                // accounts one box is enough.
                if (!(Global.Konten.Count <= 2 || j == 2) || j == 0)
                {
                    Result = 0;
                    BralaLia.MsgBox("Bitte wählen Sie zwei Konten.", "Konto-Auswahl");
                }
            }

            // After an invalid choice the message has been shown and the dialog stays open for
            // another try.
            if (Result != 0)
            {
                Close();
            }
        }

        private void zeige()
        {
            bool hasIt = false;
            tbTitel.Text = "Sie nutzen die Basis-Version von " + BralaLia.GetSetting(BralaLia.mibelixSettings.Produktname);
            if (Global.AktivKontoId2 == 0)
                tbTitel.Text += "\nIn der Basis-Version können Sie nur mit einem Konto online arbeiten.";
            for (int i = 0; i < Global.Konten.Count; i++)
            {
                KontoDaten k = Global.Konten.Items[i];
                // Only accounts with the lowest KontoTyp bit set are listed; if none has it, the
                // list stays empty and tbWahl says so.
                if (((int)k.KontoTyp & 1) == 1)
                {
                    hasIt = true;
                    basisKonto bk = new basisKonto();
                    bk.KontoName = k.KontoName + " bei " + k.BankName;
                    bk.KontoId = k.KontoID;
                    bk.Content = bk.KontoName;
                    lstKonten.Items.Add(bk);
                    bk = null;
                }
            }
            if (hasIt)
            {
                tbWahl.Text = "Bitte wählen Sie, welches Konto Sie online nutzen möchten:";
            }
            else
            {
                tbWahl.Text = "Sie haben kein Konto vom Typ 'Online-Konto'. Bitte prüfen Sie den Konto-Typ über die Kontenverwaltung.";
            }
        }
    }
}
