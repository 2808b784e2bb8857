/*
 * Shows the bank's name-check result for one order or a batch: each order's status code becomes a
 * number and a text in a grid, while near matches and non-matches are counted, and the institute's
 * explanation is turned from a small set of tags into the rich text box. ShowVop must run before
 * the window is displayed; it fills the controls and tells the caller whether to show the dialog
 * at all. Send and Cancel both save the checkbox options and, with automatic name change on, copy
 * near-match names to the recipient directory. Only Cancel also rewrites the stored order. Result
 * tells the caller whether to send.
 */
using System;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Grids;
using Mibelix.Banco.WpfControls;
using Mibelix.Banco.Serialize;
using System.Windows.Navigation;
using Mibelix.Banco.Parser;
using System.Data;
using System.Text;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Resources;

namespace Mibelix.Banco.Send
{
    /// <summary>
    /// Interaction logic for frmVop.xaml
    /// </summary>
    public partial class frmVop : Window
    {
        public bool Result = false;
        /// <summary>
        /// GetStatus increments these while zeigeDaten fills the grid; they decide the batch title
        /// text and whether ShowVop skips the dialog.
        /// </summary>
        private int mAnzNoMatch = 0;
        private int mAnzNearMatch = 0;

        private MibelixPaymentStatus mPs;
        /// <summary>
        /// When true, ShowVop shows only the opt-out text, however many orders mPs holds.
        /// </summary>
        private bool mOptOut = false;

        private Uri uriPlus = new Uri(@"pack://application:,,,/MIBELIXBanCo10;component/Images/plus.gif", UriKind.Absolute);
        private Uri uriMinus = new Uri(@"pack://application:,,,/MIBELIXBanCo10;component/Images/minus.gif", UriKind.Absolute);

        public frmVop(MibelixPaymentStatus paymentStatus, bool vopOptOut)
        {
            InitializeComponent();
            mPs = paymentStatus;
            mOptOut = vopOptOut;
            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.colHellBlau);
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Log.Add("frmVOP Abbrechen geklickt");
            // Both options are saved even on Cancel. The second checkbox stores the negated flag,
            // because ShowVop checks it when VopShowMatch is false.
            BralaLia.Flag.VopNameAuto = chkNameAuto.IsChecked.Value;

            BralaLia.Flag.VopShowMatch = !chkShowMatch.IsChecked.Value;
            
            // Passing true here also writes the returned names into the stored order itself, which
            // Send does not do.
            if (chkNameAuto.Visibility == Visibility.Visible && chkNameAuto.IsChecked.Value) {
                ChangeNames(true);
            }
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Returns true when the caller should open the dialog and false when it should not. On
        /// false, Result is true only when every order matched and matches are not to be shown;
        /// with no orders, Result stays false.
        /// </summary>
        public bool ShowVop()
        {
            Log.AddNewLine();
            Log.Add("frmVOP anzeigen");

            chkNameAuto.IsChecked = BralaLia.Flag.VopNameAuto;  // Option: Namen immer automatisch ändern
            chkShowMatch.IsChecked = !BralaLia.Flag.VopShowMatch;  // werden Matches angezeigt

            Log.Add("Namen automatisch ändern " + BralaLia.Flag.VopNameAuto);
            Log.Add("VoPShowMatch = " + BralaLia.Flag.VopShowMatch);

            // This always hides the save-recipient label, so the label is never visible when the
            // window opens.
            zeigeNamensLink();

            if (mOptOut) {
                zeigeDatenOptOut();
            }
            else if (mPs != null  && mPs.Auftraege.Count > 0) {
                zeigeDaten();
                // Both counters are up to date here because zeigeDaten reset them and GetStatus
                // counted every row. For example, three RCVC orders leave both at 0, so the window
                // is skipped and the order counts as confirmed.
                if (mAnzNearMatch == 0 && mAnzNoMatch == 0 && !BralaLia.Flag.VopShowMatch) {
                    Log.Add("frmVOP: Nur Match (grün) - Fenster direkt wieder schließen");
                    Result = true;
                    return false;  // Dialog nicht anzeigen
                }
            }
            else {
                Log.Add("frmVOP: nichts anzeigen, schließen");
                return false;  // Dialog nicht anzeigen
            }
            return true;  // Dialog anzeigen
        }

        private void zeigeDaten()
        {
            Log.Add("ZeigeDaten: Start");
            // The counters are reset because zeigeDaten is the only place that calls GetStatus,
            // and each call adds to them.
            mAnzNearMatch = 0;
            mAnzNoMatch = 0;

            grdDaten.Init(MibelixGridBase.eModus.VopErgebnis);
            Log.Add("ZeigeDaten: Count = " + mPs.Auftraege.Count);
            grdDaten.Rows = mPs.Auftraege.Count;
            for (int i = 0; i < mPs.Auftraege.Count; i++)
            {
                MibelixPSRAuftrag auftrag = mPs.Auftraege[i];
                String debugMsg = "";
                if (!String.IsNullOrEmpty(auftrag.Auftrag.Betrag.Wert)) {
                    debugMsg = auftrag.Auftrag.Betrag.Wert;
                }
                // GetErgebnis is called here only for the log; it has no side effects, unlike
                // GetStatus below.
                Log.Add(i + ": " + auftrag.Status + " / " + auftrag.ReasonAsString + " " + GetErgebnis(auftrag.Status) + " Name: " + auftrag.Name + " Betrag: " + debugMsg);
                
                // The grid's Status column gets the numeric code from GetStatus, and this call is
                // what counts the near matches and non-matches.
                grdDaten.SetText(i, "Status", GetStatus(auftrag.Status));
                grdDaten.SetText(i, "Ergebnis", GetErgebnis(auftrag.Status));
                grdDaten.SetText(i, "Name zurückgemeldet", auftrag.Name);
                grdDaten.SetText(i, "Name", auftrag.Auftrag.Empfaenger);
                grdDaten.SetText(i, "IBAN", auftrag.Auftrag.GegenKonto.IBAN);
                if (String.IsNullOrEmpty(auftrag.Auftrag.Betrag.Wert)) {
                    grdDaten.SetText(i, "Betrag", "");
                }
                else {
                    grdDaten.SetText(i, "Betrag", auftrag.Auftrag.Betrag.Wert);
                }
            }
            grdDaten.SetItemSource();
            Log.Add("ZeigeDaten: Ende");

            // With a single order, a confirmed RCVC result also hides the auto-name option and its
            // info icon, because there is no name to take over.
            if (mPs.Auftraege.Count == 1)
            {
                tbHinweis.Text = "Ihr Institut hat den Namen des Empfängers geprüft und folgendes zurückgemeldet:";

                if (mPs.Auftraege[0].Status == "RCVC")
                {
                    tbGridTitel.Text = "Der Empfänger dieses Einzelauftrags ist korrekt. Bitte bestätigen Sie den Auftrag.";

                    cmdSend.Content = "Auftrag senden";
                    cmdSend.Width = 190;

                    chkNameAuto.Visibility = Visibility.Hidden;
                    imgEmpfInfo.Visibility = Visibility.Hidden;
                    
                }
                else
                {
                    tbGridTitel.Text = "Der Empfänger dieses Einzelauftrags ist nicht korrekt. Bitte prüfen Sie die Angaben:";
                }
            }
            else
            {
                tbHinweis.Text = "Ihr Institut hat den Namen der Empfänger geprüft und folgendes zurückgemeldet:";

                // For a batch, only counts above zero are mentioned. For example, 5 orders with 1
                // RVNM and 2 RVMC produce "Sammelauftrag mit 5 Aufträgen. 1 Name war nicht korrekt
                // (rot). 2 Namen waren fast korrekt (gelb). Bitte prüfen Sie die Daten:".
                String s = "Sammelauftrag mit " + mPs.Auftraege.Count + " Aufträgen. ";

                if (mAnzNoMatch == 1) {
                    s += mAnzNoMatch + " Name war nicht korrekt (rot). ";
                }
                else if (mAnzNoMatch > 1)
                {
                    s += mAnzNoMatch + " Namen sind nicht korrekt (rot). ";
                }
                if (mAnzNearMatch == 1)
                {
                    s += mAnzNearMatch + " Name war fast korrekt (gelb). ";
                }
                else if (mAnzNearMatch > 1)
                {
                    s += mAnzNearMatch + " Namen waren fast korrekt (gelb). ";
                }
                tbGridTitel.Text = s + "Bitte prüfen Sie die Daten:";
            }
            if (mPs.Aufklaerungstext != null)
            {
                SetAufklText(mPs.Aufklaerungstext);
            }
            // A single RVNA reason without a returned name means no name check took place, so the
            // hint is replaced by this text and the institute's text further down.
            if (mPs.Auftraege.Count == 1 && String.IsNullOrEmpty(mPs.Auftraege[0].Name) && mPs.Auftraege[0].Reason == "RVNA")
            {
                lblSaveEmpf.Visibility = Visibility.Hidden;
                tbHinweis.Text = "Der Namensabgleich wurde nicht durchgeführt. Es wurde kein korrekter Name übermittelt. Unten sehen Sie weitere Hinweise des Instituts.";
            }
            // Only 1 to 3 orders get a fixed height; larger batches keep the height set in the
            // XAML.
            if (mPs.Auftraege.Count == 1) {
                Height = 560;
            }
            else if (mPs.Auftraege.Count == 2) {
                Height = 580;
            }
            else if (mPs.Auftraege.Count == 3) {
                Height = 600;
            }
        }

        private void zeigeDatenOptOut()
        {
            Log.Add("ZeigeDatenOptOut: Start");
            grdDaten.Visibility = Visibility.Hidden;
            chkNameAuto.Visibility = Visibility.Hidden;
            tbHinweis.Text = "Sie haben gewählt, dass kein Namensabgleich durchgeführt werden soll.";

            // Collapsing the grid, title and checkbox rows and giving the text row all of the
            // space leaves only the explanation visible.
            rowGrid.Height = new GridLength(0);
            rowGridTitle.Height = new GridLength(0);
            rowCheckbox.Height = new GridLength(0);
            rowText.Height = new GridLength(1, GridUnitType.Star);
            if (mPs.Aufklaerungstext != null)
            {
                SetAufklText(mPs.Aufklaerungstext);
            }
            Height = 350;
        }

        private void cmdSend_Click(object sender, RoutedEventArgs e)
        {
            Log.Add("frmVOP Senden geklickt");
            BralaLia.Flag.VopNameAuto = chkNameAuto.IsChecked.Value;
            BralaLia.Flag.VopShowMatch = !chkShowMatch.IsChecked.Value;

            // The check on visibility matters: when chkNameAuto was hidden for a single confirmed
            // order, a stored true flag must not change any names.
            if (chkNameAuto.Visibility == Visibility.Visible && chkNameAuto.IsChecked.Value) {
                // Passing false leaves the stored order unchanged and updates only the recipient
                // directory through ChangeEmpf.
                ChangeNames(false);
            }
            Result = true;
            Close();
        }

        private void lnkInfos_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            MessageBox.Show("Laut einer neuen Richtlinie müssen jetzt die Namen der Empfänger geprüft werden.\n\nWenn die Institute hier Unterschiede feststellen, kann es sein, dass der Auftrag nicht ausgeführt wird. Sie müssen dann die Namen ändern und den Auftrag erneut senden.\nIn diesem Fenster können Sie die gemeldeten Unterschiede prüfen und entscheiden, ob Sie den Auftrag trotzdem senden möchten. Sie können auch direkt die gemeldeten korrekten Namen übernehmen, so dass der Auftrag dann beim nächsten Versuch korrekt ausgeführt werden sollte.", "Namensprüfung", MessageBoxButton.OK, MessageBoxImage.Information);                
        }

        private void lnkSaveEmpf_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
        }

        /// <summary>
        /// Reads the order row to learn its SammelID, where 0 means a single order. Only near
        /// matches that carry a name are acted on: a single order gets its Name column overwritten
        /// when changeThisAuftrag is true, and a batch goes through ChangeSammlerNames. Both paths
        /// pass each order on to ChangeEmpf.
        /// </summary>
        private void ChangeNames(bool changeThisAuftrag)
        {
            int anzAenderungen = 0;
            RecordSet rsAuftrag = new RecordSet("SELECT * FROM Aufträge WHERE ID = " + mPs.AuftragID, Global.Db);
            int sammelId = 0;
            if (rsAuftrag != null && rsAuftrag.RecordCount > 0) {
                sammelId = rsAuftrag.GetLong("SammelID");
                Log.Add("SammelID = " + sammelId + " / Anzahl = " + mPs.Auftraege.Count);
                foreach (MibelixPSRAuftrag auftrag in mPs.Auftraege)
                { 
                    if (HasNewName(auftrag))
                    {
                        if (sammelId == 0 && mPs.Auftraege.Count == 1) {
                            if (changeThisAuftrag == true) {
                                rsAuftrag.SetValue("Name", mPs.Auftraege[0].Name);
                                rsAuftrag.Update();
                                anzAenderungen++;
                            }
                            ChangeEmpf(auftrag);
                        }
                        else if (sammelId > 0)
                        {
                            ChangeSammlerNames(sammelId, ref anzAenderungen, changeThisAuftrag);
                        }
                    }
                }
                rsAuftrag.Close();
            }
        }

        /// <summary>
        /// For each near-match order, and only when changeThisAuftrag is true, sets Name on every
        /// batch item row with the same recipient IBAN, then adds the number of updated IBAN groups
        /// to anzGesamt.
        /// </summary>
        private void ChangeSammlerNames(int SammelID, ref int anzGesamt, bool changeThisAuftrag)
        {
            int anzAenderungenLokal = 0;
            Log.Add("ChangeSammlerNames Anzahl " + mPs.Auftraege.Count + " changeThis = " + changeThisAuftrag);
            foreach (MibelixPSRAuftrag auftrag in mPs.Auftraege)
            {
                if (HasNewName(auftrag))
                {
                    if (changeThisAuftrag) {
                        // The IBAN goes through SqlText so that a quote in it cannot end the SQL
                        // string literal.
                        RecordSet rsSammler = new RecordSet("SELECT * FROM SammelEinzel WHERE Konto_Empf = '" + SqlText(auftrag.Auftrag.GegenKonto.IBAN) + "'", Global.Db);
                        if (rsSammler.RecordCount > 0)
                        {
                            while (!rsSammler.EOF)
                            {
                                Log.Add("  Name ändern von " + rsSammler.GetValue("Name") + " zu " + auftrag.Name);
                                rsSammler.SetValue("Name", auftrag.Name);
                                rsSammler.MoveNext();
                            }
                            anzAenderungenLokal++;
                            rsSammler.Update();
                        }
                        rsSammler.Close();
                    }
                    ChangeEmpf(auftrag);
                }
            }
            anzGesamt += anzAenderungenLokal;
            Log.Add("ChangeSammlerNames Anzahl geändert " + anzAenderungenLokal);
        }

        /// <summary>
        /// ändert den Namen in der Empfängerverwaltung (falls in Verwaltung vorhanden und IBAN eindeutig)
        /// </summary>
        private void ChangeEmpf(MibelixPSRAuftrag auftr)
        {
            // When no IBAN exists there is nothing to match in the directory, so nothing is
            // changed.
            if (!String.IsNullOrEmpty(auftr.Auftrag.GegenKonto.IBAN)) {  // kann auch leer sein (z.B. Türkei ohne BIC)
                RecordSet rsEmpf = new RecordSet("SELECT * FROM Empfänger WHERE KontoNummer = '" + SqlText(auftr.Auftrag.GegenKonto.IBAN) + "'", Global.Db);
                Log.Add("ChangeEmpf " + auftr.Auftrag.GegenKonto.IBAN + " RecordCount = " + rsEmpf.RecordCount);
                // The name is changed only when exactly one recipient has this account; zero or
                // several matches leave the directory unchanged.
                if (rsEmpf.RecordCount == 1) {
                    Log.Add("ChangeEmpf: Name ändern von " + rsEmpf.GetValue("Name") + " zu " + auftr.Name);
                    rsEmpf.SetValue("Name", auftr.Name);
                    rsEmpf.Update();
                }
            }
        }

        private static string SqlText(string text)
        {
            // Doubling each single quote keeps the text inside a quoted SQL literal; for example,
            // O'Neil becomes O''Neil. Null becomes an empty string.
            return text == null ? "" : text.Replace("'", "''");
        }

        /// <summary>
        /// Maps status codes to grid codes 1 to 4, and anything else to 0. The counting on RVMC and
        /// RVNM is a side effect, so each row must pass through here exactly once per zeigeDaten
        /// run.
        /// </summary>
        private string GetStatus(string code)
        {
            switch (code) 
            {
                case "RCVC":
                    return "1";    /*"Name stimmt überein"*/
                case "RVMC":
                    mAnzNearMatch++;
                    return "2"; /*Fast stimmt der Name überein*/
                case "RVNM":
                    mAnzNoMatch++;
                    return "3";	/*"Name stimmt nicht überein"*/
                case "RVNA":
                    return "4";	/*"Namensprüfung nicht möglich"*/
                default:
                    return "0";	/*"Unbekannt"*/
            }
        }

        private string GetErgebnis(string code)
        {
            switch (code)
            {
                case "RCVC":
                    return "Übereinstimmung"; 
                case "RVNM":
                    return "Keine Übereinstimmung";
                case "RVNA":
                    return "Keine Prüfung möglich";	
                case "RVMC":
                    return "Teilweise Übereinstimmung"; 
                default:
                    // An unknown code is shown as it is rather than replaced by a text.
                    return code;
            }
        }

        private bool HasNewName(MibelixPSRAuftrag auftr)
        {
            // Only near matches (RVMC) with a non-empty returned name count as a new name; RVNM
            // and RVNA names are never taken over.
            if (auftr.Status != "RVMC") return false;  // nur bei "NearMatch" ändern
            return !String.IsNullOrEmpty(auftr.Name);
        }

        private void chkNameAuto_Click(object sender, RoutedEventArgs e)
        {
            zeigeNamensLink();
        }

        private void zeigeNamensLink()
        {
            lblSaveEmpf.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Turns the institute's text into a FlowDocument: &lt;br&gt; becomes a newline, &lt;b&gt;
        /// and &lt;/b&gt; mark bold runs, and &lt;p&gt; starts a new paragraph. For example,
        /// "a&lt;b&gt;B&lt;/b&gt;c" produces a normal "a", a bold "B" and a normal "c" in one
        /// paragraph.
        /// </summary>
        private void SetAufklText(String text)
        {
            Paragraph p = new Paragraph();
            txtAufklText.Document.Blocks.Clear();

            String s = text.Replace("<br>", Environment.NewLine);
            StringBuilder currentString = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                // The i < Length - 3 bound leaves at least 4 characters from i, so the
                // four-character Substring for </b> cannot run past the end. A '<' among the last
                // three characters is kept as plain text.
                if (i < s.Length - 3 && s[i] == '<')
                {
                    if (s.Substring(i, 3) == "<b>")
                    {
                        AddText(p, currentString, false);
                        // The loop's own increment adds 1, so adding 2 moves past all 3 characters
                        // of the tag.
                        i += 2;
                    }
                    else if (s.Substring(i, 4) == "</b>")
                    {
                        AddText(p, currentString, true);
                        i += 3;
                    }
                    else if (s.Substring(i, 3) == "<p>")
                    {
                        AddText(p, currentString, false);
                        // The current paragraph is completed and added before a new one starts, so
                        // the text after <p> goes into a separate block.
                        txtAufklText.Document.Blocks.Add(p);
                        i += 2;
                        p = new Paragraph();
                    }
                }
                else
                {
                    currentString.Append(s[i]);
                }
            }
            // Text left over after the last tag is added as plain text, and the last paragraph is
            // always added, even when empty.
            if (currentString.Length > 0)
            {
                AddText(p, currentString, false);
            }
            txtAufklText.Document.Blocks.Add(p);
        }

        private void AddText(Paragraph p, StringBuilder sb, Boolean bold)
        {
            // The builder is cleared after each run so that text is never added twice; an empty
            // builder adds no run.
            if (sb.Length > 0) {
                Run r = new Run(sb.ToString());
                if (bold)
                {
                    r.FontWeight = FontWeights.Bold;
                }
                p.Inlines.Add(r);
                sb.Clear();
            }
        }

        private void imgEmpfInfo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MessageBox.Show("Wenn diese Option aktiviert ist, werden die vom Institut zurückgemeldeten korrekten Namen automatisch für zukünftige Aufträge in MIBELIX-BanCo übernommen.\n\nDer aktuelle Auftrag kann bei 'Auftrag unverändert senden' nicht geändert werden.\n\nSie können den Auftrag abbrechen und dann später nochmal mit geänderten Daten senden.\n\nIn beiden Fällen wird der entsprechende Empfänger in der Empfänger-Verwaltung für zukünftige Aufträge geändert, wenn das Häkchen gesetzt ist.", "Empfänger ändern", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
