/*
 * Creates a screen-scraping account from the bank description held in the static
 * Forms.frmKontoNeu.sscKonto and writes it as one new row in the Konten table. OnLoad fills the
 * currency list and calls zeigeSscFields. That method labels and shows up to four input boxes from
 * the description's entries, shows info or comment text and preselects an icon. Plausi checks the
 * account name and then calls AddSscKonto. AddSscKonto validates only the boxes that are visible,
 * writes the row, fills columns from the entries by their field kind, and finally clears the
 * shared description. The visibility set while loading therefore decides which boxes the save step
 * checks and reads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Interaction logic for KontoNeuSsc.xaml
    /// </summary>
    public partial class KontoNeuSsc : Wizard.MibelixWizardPage
    {
        public KontoNeuSsc()
        {
            InitializeComponent();
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            cboWaehrung.Items.Clear();
            cboWaehrung.Items.Add("EUR");
            cboWaehrung.SelectedIndex = 0;
            zeigeSscFields();
            return true;
        }

        /// <summary>
        /// Any exception, including one from the database write, is shown under its own title and
        /// turns into false.
        /// </summary>
        public override bool Plausi()
        {
            try
            {
                if (txtKontoName.Text.Length < 2)
                {
                    BralaLia.MsgBox("Bitte geben Sie einen Konto-Namen ein.");
                    txtKontoName.Focus();
                    return false;
                }

                return AddSscKonto();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Screenscraping-Konto anlegen");
                return false;
            }
        }

        /// <summary>
        /// With no description set, this returns false without any message. The four boxes are
        /// checked in order, and the first failure stops the save.
        /// </summary>
        private bool AddSscKonto()
        {
            Scraping.clsSscKonto sscKonto = Forms.frmKontoNeu.sscKonto;

            if (sscKonto == null)
                return false;

            if (!CheckField(txtField1, tbField1))
                return false;

            if (!CheckField(txtField2, tbField2))
                return false;

            if (!CheckField(txtField3, tbField3))
                return false;

            if (!CheckField(txtField4, tbField4))
                return false;

            Db.RecordSet rs = new Db.RecordSet("SELECT * FROM Konten", User.Db);
            rs.AddNew();

            // The ID is the highest existing ID plus one; Nr comes separately from DbGetNextNr.
            int id = clsDb.FindLastID("Konten") + 1;
            rs.SetLong("ID", id);
            rs.SetLong("Nr", clsDb.DbGetNextNr("Konten"));
            // These columns start out empty, and the entry loop below overwrites KontoNummer,
            // Medien, UnterKonto and KundenID when the description has matching entries.
            rs.SetValue("KontoNummer", "");
            rs.SetValue("BLZ_Konto", sscKonto.BLZ);
            rs.SetValue("KontoName", txtKontoName.Text);
            rs.SetValue("Name", "");
            rs.SetValue("UnterKonto", "");
            rs.SetValue("Medien", "");
            rs.SetValue("KontoWährung", cboWaehrung.Text);
            rs.SetLong("KontoTyp", (int)Procs.mibelixKontoTyp.Privat);
            rs.SetLong("OnlineKonto", 99);
            rs.SetValue("Saldo", "");
            rs.SetLong("BankID", 0);
            rs.SetValue("Icon", cboIcon.Text);

            rs.SetValue("Kontoproduktbezeichnung", "Screenscraping-Konto");
            rs.SetValue("KundenID", "");
            rs.SetValue("KontoInfos", sscKonto.Bankname);

            rs.SetBool("NurErlaubteGVs", true);
            // Colons in the list of business transactions are replaced, so "HKSAL:HKKAZ" is stored
            // as "HKSAL+HKKAZ".
            rs.SetValue("GVs", sscKonto.GVs.Replace(":", "+"));
            // Abruf is built from the stored list: HKSAL sets Umsaetze and HKKAZ ORs in
            // Kontoauszug. A list with both gives both flags, and a list with neither gives 0.
            int abruf = 0;
            if (sscKonto.GVs.Contains("HKSAL"))
                abruf = (int)Konten.Abruf.Umsaetze;

            if (sscKonto.GVs.Contains("HKKAZ"))
                abruf |= (int)Konten.Abruf.Kontoauszug;

            rs.SetLong("Abruf", abruf);

            // Entry i is read from input box i+1 through GetTextByNr, which returns "" for indexes
            // past 3. Entries are matched on their Field kind, but IBAN is matched on the
            // FieldName label. Spaces are removed from account numbers and IBANs, so "DE12 3456"
            // becomes "DE123456".
            for (int i = 0; i < sscKonto.FieldCount; i++)
            {
                if (sscKonto.Field(i) == "accountnr")
                    rs.SetValue("KontoNummer", GetTextByNr(i).Replace(" ", ""));
                else if (sscKonto.Field(i) == "branch")
                    rs.SetValue("Medien", GetTextByNr(i));
                else if (sscKonto.Field(i) == "subaccountnr")
                    rs.SetValue("UnterKonto", GetTextByNr(i));
                else if (sscKonto.Field(i) == "username")
                    rs.SetValue("KundenID", GetTextByNr(i));
                else if (sscKonto.FieldName(i) == "IBAN")
                    rs.SetValue("IBAN", GetTextByNr(i).Replace(" ", ""));
            }

            rs.Update();
            rs.Close();

            BralaLia.MsgBox("Das Konto wurde erstellt.");

            // Clearing the shared description means that a second Plausi call returns false at the
            // null check instead of writing a second row.
            Forms.frmKontoNeu.sscKonto = null;
            return true;
        }

        public void OnWizardBackClick()
        {
            // Nichts machen
        }

        public void OnWizardForwardClick()
        {
            // nichts machen
        }

        /// <summary>
        /// Returns without changes when there is no description, leaving the boxes as the XAML
        /// defines them.
        /// </summary>
        private void zeigeSscFields()
        {
            Scraping.clsSscKonto sscKonto = Forms.frmKontoNeu.sscKonto;
            if (sscKonto == null)
                return;

            tbBankname.Text = sscKonto.Bankname;

            tbInfo.Visibility = Visibility.Hidden;
            tbInfoHeader.Visibility = Visibility.Hidden;

            // Info entries take no text box, so each one lowers the count of boxes in use.
            // Example: 3 entries with one info gives 2, so the info's box and box 4 are hidden.
            int fields = sscKonto.FieldCount;

            for (int i = 0; i < sscKonto.FieldCount; i++)
            {
                if (sscKonto.Field(i) == "info")
                {
                    // The text may hold the two characters backslash and n, which are turned into
                    // real line breaks here.
                    tbInfo.Text = sscKonto.FieldName(i).Replace("\\n", Environment.NewLine);
                    tbInfo.Visibility = Visibility.Visible;
                    tbInfoHeader.Visibility = Visibility.Visible;
                    fields--;
                }
                else
                { 
                    // The label gets a trailing colon and is reused by CheckField in its prompt,
                    // e.g. "Bitte geben Sie ein: Kontonummer:".
                    SetField(i, sscKonto.FieldName(i) + ":");
                }
            }

            // This runs after the loop, so a non-empty Kommentar replaces any info entry's text.
            if (!string.IsNullOrEmpty(sscKonto.Kommentar))
            {
                tbInfo.Text = sscKonto.Kommentar.Replace("\\n", Environment.NewLine);
                tbInfo.Visibility = Visibility.Visible;
                tbInfoHeader.Visibility = Visibility.Visible;
            }

            // Boxes beyond the number of entries and boxes at info entries are hidden. With 2
            // entries, boxes 3 and 4 are hidden; entries at index 4 or higher get no box, because
            // SetField ignores them.
            for (int i = 0; i < 4; i++)
            {
                if (i >= sscKonto.FieldCount || sscKonto.Field(i) == "info")
                    SetInvisible(i);
            }

            // The bank's icon is matched case-insensitively. If nothing matches, the first icon is
            // used, and the selection change loads the image through cboIcon_SelectionChanged.
            foreach (Procs.ImageItem item in Global.Images.Konten)
            {
                cboIcon.Items.Add(item.Name);
                if (item.Name.ToLower() == sscKonto.BankIcon.ToLower())
                {
                    cboIcon.SelectedIndex = cboIcon.Items.Count - 1;
                }
            }

            if (cboIcon.SelectedIndex < 0)
                cboIcon.SelectedIndex = 0;
        }

        /// <summary>
        /// Hides both the input box and its label; an index outside 0–3 changes nothing.
        /// </summary>
        private void SetInvisible(int i)
        {
            switch (i)
            {
                case 0:
                    txtField1.Visibility = Visibility.Hidden;
                    tbField1.Visibility = Visibility.Hidden;
                    break;

                case 1:
                    txtField2.Visibility = Visibility.Hidden;
                    tbField2.Visibility = Visibility.Hidden;
                    break;

                case 2:
                    txtField3.Visibility = Visibility.Hidden;
                    tbField3.Visibility = Visibility.Hidden;
                    break;

                case 3:
                    txtField4.Visibility = Visibility.Hidden;
                    tbField4.Visibility = Visibility.Hidden;
                    break;
            }
        }

        private void SetField(int i, string text)
        {
            switch (i)
            {
                case 0:
                    txtField1.Visibility = Visibility.Visible;
                    tbField1.Visibility = Visibility.Visible;
                    tbField1.Text = text;
                    break;

                case 1:
                    txtField2.Visibility = Visibility.Visible;
                    tbField2.Visibility = Visibility.Visible;
                    tbField2.Text = text;
                    break;

                case 2:
                    txtField3.Visibility = Visibility.Visible;
                    tbField3.Visibility = Visibility.Visible;
                    tbField3.Text = text;
                    break;

                case 3:
                    txtField4.Visibility = Visibility.Visible;
                    tbField4.Visibility = Visibility.Visible;
                    tbField4.Text = text;
                    break;
            }
        }

        /// <summary>
        /// Hidden boxes always pass. Visible ones need at least 2 characters. A box labelled with
        /// "kontonummer" rejects values starting with "DE", and a box labelled with "IBAN" requires
        /// that prefix. The prefix test is case-sensitive, so "de12…" fails the IBAN rule and
        /// passes the account-number rule.
        /// </summary>
        private bool CheckField(TextBox txtBox, TextBlock tblock)
        {
            if (txtBox.Visibility == Visibility.Visible)
            {
                if (txtBox.Text.Length < 2)
                {
                    BralaLia.MsgBox("Bitte geben Sie ein: " + tblock.Text);
                    txtBox.Focus();
                    return false;
                }

                if (tblock.Text.ToLower().Contains("kontonummer") && txtBox.Text.StartsWith("DE"))
                {
                    MessageBox.Show("Bitte geben Sie eine gültige Kontonummer (letzte 10 Ziffern der IBAN) ein.", "Kontonummer", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtBox.Focus();
                    return false;
                }

                if (tblock.Text.ToUpper().Contains("IBAN") && !txtBox.Text.StartsWith("DE"))
                {
                    MessageBox.Show("Bitte geben Sie eine gültige IBAN ein.", "IBAN", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtBox.Focus();
                    return false;
                }
            }

            return true;
        }

        private string GetTextByNr(int i)
        {
            switch (i)
            {
                case 0:
                    return txtField1.Text;
                case 1:
                    return txtField2.Text;
                case 2:
                    return txtField3.Text;
                case 3:
                    return txtField4.Text;
            }

            return "";
        }

        private void cboIcon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The as cast gives null when nothing is selected, in which case the image is left
            // unchanged.
            string name = cboIcon.SelectedItem as string;
            if(name != null)
            {
                imgIcon.Source = Global.Images.KontoIconByName(name).Image;
            }
        }
    }
}
