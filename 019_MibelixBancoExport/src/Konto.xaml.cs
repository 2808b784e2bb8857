/*
 * Builds the wizard page where the user picks accounts for an export and reports the choice back
 * to saved exports. FillKontoGrid fills grdKonten according to Global.gExport. In app mode
 * FillKontoGridApp sorts accounts by their stored access settings into grdKonten or into a second
 * grid, grdKontenApp, and shows that grid's panel only when it has rows. SetKontos and
 * GetSelectedIDs turn the check marks into a semicolon-separated ID string and back, with "0"
 * meaning all accounts. A select-all checkbox and row clicks keep the check marks and the checkbox
 * in step.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Export
{
    /// <summary>
    /// Interaktionslogik für Konto.xaml
    /// </summary>
    public partial class Konto : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        /// <summary>
        /// 1 while the export target is the app, 0 otherwise; set at the start of every
        /// FillKontoGrid.
        /// </summary>
        private int mModus = 0;
        /// <summary>
        /// Bottom margin of grdKonten as first seen; it is captured once and kept across later
        /// fills.
        /// </summary>
        private double mBottom = 0;
        private Thickness mThickness;
        private Thickness spThickness;
        /// <summary>
        /// Turned off while CheckIfAllChecked sets the select-all box, so its handlers do not
        /// overwrite the row check marks.
        /// </summary>
        private bool DoCheckEvent = true;

        public Konto()
        {
            InitializeComponent();
            base.SetHeader("Was möchten Sie exportieren");
            lblAppKonto.Text = Environment.NewLine + "Einschränkungen ergeben sich z. B., wenn in MIBELIX-BanCo Sicherheitsmedien verwendet werden, die in MIBELIX-BanCo mobile nicht möglich sind (beispielsweise kann an Smartphone oder Tablet kein Chipkartenleser angeschlossen werden)." +
                Environment.NewLine + "Die betreffenden Konten können aber ggfls. in MIBELIX-BanCo mobile neu eingerichtet und mit einem anderen Sicherheitsmedium  verwaltet werden (sofern von Ihrer Bank unterstützt)." +
                Environment.NewLine + "In MIBELIX-BanCo mobile sind die Zugänge 'HBCI PIN/TAN' oder 'Sicherheitsdatei' möglich.";
        }

        public Grid GetGrid()
        {
            return this.grd;
        }
        public int Count()
        {
            return grdKonten.Items.Count;
        }
        public override bool OnLoad()
        {

            return true;
        }
        public override bool Plausi()
        {
            // The page only passes when at least one account in grdKonten is checked.
            foreach (clsKonto kto in grdKonten.Items)
            {
                if (kto.isChecked)
                    return true;
            }

            MessageBox.Show("Bitte wählen Sie einen Konto aus", "Exportieren", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        public void FillKontoGrid()
        {
            grdKonten.Items.Clear();
            cboKonto.Items.Clear();

            // Thickness is a value type, so the margin is changed on a local copy and assigned
            // back to take effect.
            mThickness = grdKonten.Margin;
            spThickness = pnlApp.Margin;
            if (mBottom == 0)
                mBottom = mThickness.Bottom;

            mModus = Global.gExport == Global.eExport.App ? 1 : 0;
            if (mModus > 0) // App
            {
                // Reserves space under the account grid for the panel showing grdKontenApp; if
                // that grid stays empty, the space is given back and the panel hidden.
                mThickness.Bottom = 240;    // Platz für die App-Konten
                grdKonten.Margin = mThickness;
                grdKontenApp.Items.Clear();
                FillKontoGridApp();
                if (grdKontenApp.Items.Count < 1)
                {
                    mThickness.Bottom = 20;    // Platz für die App-Konten ausnutzen
                    grdKonten.Margin = mThickness;
                    pnlApp.Visibility = Visibility.Hidden;
                }
            }
            else // MIBELIX-BanCo
            {
                Global.KontoTyp eType = 0;
                // Only Umsätze (all account types), Depot and ADO (bank accounts) list accounts.
                // Any other export type returns with both grids left empty.
                if (Global.gExport == Global.eExport.Umsätze)
                    eType = Global.KontoTyp.Alle;
                else if (Global.gExport == Global.eExport.Depot)
                    eType = Global.KontoTyp.Depot;
                else if (Global.gExport == Global.eExport.ADO)
                    eType = Global.KontoTyp.Bank;
                else
                    return;
                // Global.gKonten.Anzeige fills cboKonto with the matching readable accounts, and
                // each entry is then copied into the grid as a checked row.
                Global.gKonten.Anzeige(cboKonto, false, (mibelixKontoTyp)(eType), BralaLia.mibelixRights.Right_Read);

                mThickness.Bottom = 20;    // Platz für die App-Konten ausnutzen
                grdKonten.Margin = mThickness;
                pnlApp.Visibility = Visibility.Hidden;
                for (int i = 0; i < cboKonto.Items.Count; i++)
                {
                    Mibelix.Banco.Procs.KontoDaten k = (Mibelix.Banco.Procs.KontoDaten)cboKonto.Items[i];
                    clsKonto kto = new clsKonto
                    {
                        isChecked = true,
                        Kontonummer = k.KontoNummer,
                        Kontoname = k.KontoName,
                        KontoID = k.KontoID,
                        BankID = k.BankID
                    };
                    // Accounts without a name show their account number instead.
                    if (kto.Kontoname == "")
                        kto.Kontoname = kto.Kontonummer;
                    grdKonten.Items.Add(kto);
                }
            }
        }

        public void FillKontoGridApp()
        {
            int i = 0;
            int bankid = 0;
            Global.KontoTyp eType;

            // Both tables are loaded once and narrowed per account with Filter, instead of
            // querying the database for every account.
            RecordSet rs = new RecordSet("SELECT * FROM BankDaten", Global.gDB);
            RecordSet rsKonten = new RecordSet("SELECT * FROM Konten", Global.gDB);
     
            pnlApp.Visibility = Visibility.Visible;
            for (i = 0; i < Global.gKonten.Items.Count; i++)
            {
                eType = (Global.KontoTyp) Global.gKonten.Items[i].KontoTyp;
                // Only accounts of type Umsatz or Sparen appear in app mode. The checks below go
                // in order, and the first match puts the account in grdKonten; only an account
                // that fails all of them goes to grdKontenApp.
                if (eType == Global.KontoTyp.Umsatz || eType == Global.KontoTyp.Sparen)
                {
                    if (IsAppKonto(rs, Global.gKonten.Items[i].BankID))
                    {
                        AddKonto(i, Global.gKonten.Items[i].BankID, true);
                        continue;
                    }
                    // An account with bank ID 0 is added to grdKonten with bank ID 0 without
                    // checking its access.
                    if (Global.gKonten.Items[i].BankID == 0)      // Check Medien-Verzeichnis
                    {
                        AddKonto(i, 0, true);
                        continue;
                    }
                    // The ID of the first matching media record becomes the row's BankID.
                    if ((bankid=HasPINTANDateiZugang(rsKonten, rs, Global.gKonten.Items[i].KontoID))>0)
                    {
                        AddKonto(i, bankid, true);
                        continue;
                    }
                    AddKonto(i, 0, false);
                }
            }

            rs.Close();
            rsKonten.Close();
        }
        /// <summary>
        /// True when the bank record uses security mode 2, or when it uses medium 1 with mode 1 or
        /// 11; a missing record gives false.
        /// </summary>
        private bool IsAppKonto(RecordSet rs, long bankID)
        {
            long sicher = 0;
 
            rs.Filter("ID = " + bankID.ToString());
            rs.MoveFirst();
            if (!rs.EOF)
            {
                sicher = rs.GetLong("Sicherheitsmodus");
                if (sicher == 2)        // PinTAN
                    return true;
                if (rs.GetLong("Sicherheitsmedium") == 1)       // Datei
                {
                    if (sicher == 1 || sicher == 11)            // Sicherheitsdatei oder HBCI Datei
                        return true;
                }
                // MIBELIX_BanCo unterstützt PinTAN und Sicherheitsdatei
            }
            return false;
        }
        private int HasPINTANDateiZugang(RecordSet rsKonten, RecordSet rsBank,int kontoID)
        {
            int ret = 0;
            int i = 0;
            long sicher = 0;

            rsKonten.Filter("ID = " + kontoID.ToString());
            rsKonten.MoveFirst();
            if (!rsKonten.EOF)
            {
                // The account's Medien column holds tab-separated media record IDs. Blank and
                // non-numeric entries are skipped, and the first one passing the same test as
                // IsAppKonto is returned.
                string[] arr = rsKonten.GetValue("Medien").Split('\t');
                for (i = 0; i < arr.Count(); i++)
                {
                    if (arr[i].Trim() !="")
                    {
                        int medienID;
                        if (!int.TryParse(arr[i].Trim(), out medienID))
                            continue;
                        rsBank.Filter("ID = " + medienID.ToString());
                        rsBank.MoveFirst();
                        if (!rsBank.EOF)
                        {
                            sicher = rsBank.GetLong("Sicherheitsmodus");
                            if (sicher == 2)        // PinTAN
                            {
                                return Convert.ToInt32(arr[i]);
                            }
                            if (rsBank.GetLong("Sicherheitsmedium") == 1)       // Datei
                            {
                                if (sicher == 1 || sicher == 11)            // Sicherheitsdatei oder HBCI Datei
                                    return Convert.ToInt32(arr[i]);
                            }
                        }
                    }
                }
            }
            // 0 means no media entry qualified.
            return ret;
        }

        /// <summary>
        /// id is a position in Global.gKonten.Items, not an account ID. bNoApp true puts the row
        /// into grdKonten; false puts it into grdKontenApp.
        /// </summary>
        private void AddKonto(int id, int idBank = 0, bool bNoApp = true)
        {
            clsKonto kto = new clsKonto
            {
                isChecked = true,
                Kontonummer = Global.gKonten.Items[id].KontoNummer,
                Kontoname = Global.gKonten.Items[id].KontoName,
                KontoID = Global.gKonten.Items[id].KontoID,
                BankID = idBank
            };
            if (kto.Kontoname == "")
                kto.Kontoname = kto.Kontonummer;
            if (bNoApp)
                grdKonten.Items.Add(kto);
            else
                grdKontenApp.Items.Add(kto);
        }
        public void SetKontos(string IDs)
        {
            string[] ids = IDs.Split(';');

            // Clears every check mark first; this relies on DoCheckEvent being true, as it is
            // outside CheckIfAllChecked.
            chkSelectAll_Unchecked(null, null);

            if (ids[0] == "0")
            {
                chkSelectAll.IsChecked = true ;
                chkSelectAll_Checked(null, null);
            }
            else
            {
                chkSelectAll.IsChecked = false ;

                // Rows are matched by comparing the account ID as text, so "12;15" checks accounts
                // 12 and 15. IDs with no row are ignored, and repeated IDs do no harm.
                foreach (string s in ids)
                {
                    foreach (clsKonto Test in grdKonten.Items)
                    {
                        if ( Test.KontoID.ToString() == s)
                            Test.isChecked = true;
                    }
                }
            }
        }

        public int GetSelectedKontoCount()
        {
            int iCount = 0;
            foreach (clsKonto Test in grdKonten.Items)
            {
                if (Test.isChecked)
                    iCount += 1;
            }

            return iCount;
        }

        public string GetSelectedIDs()
        {
            string s = "";
            int iCount = 0;

            // Inverse of SetKontos: "0" when the select-all box is set or every row is checked.
            // Otherwise the checked IDs are joined with semicolons, and "" is returned when none
            // is checked. Example: rows 4, 7 and 9 with 4 and 9 checked give "4;9".
            if (chkSelectAll.IsChecked.Value)
            {
                return "0";
            }
            else
            {
                foreach (clsKonto Test in grdKonten.Items)
                {
                    if (Test.isChecked)
                    {
                        s = s + Test.KontoID.ToString() + ";";
                        iCount += 1;
                    }
                }
                // An empty grid also gives "0", since 0 checked rows equal 0 rows.
                if (iCount == grdKonten.Items.Count)
                    return "0";
                else
                    return s.Length > 0 ? s.Substring(0,s.Length-1) : "";
            } 
        }

        public int GetKontoID(int ind)
        {
            // Positions past the end give 0 instead of throwing.
            if (ind > grdKonten.Items.Count - 1)
                return 0;

            clsKonto Test = (clsKonto)grdKonten.Items[ind];
            return Test.KontoID;
        }

        public bool IsChecked(int ind)
        {
            if (ind > grdKonten.Items.Count - 1)
                return false;

            clsKonto Test = (clsKonto)grdKonten.Items[ind];
            return Test.isChecked;
        }

        private void chkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            if (!DoCheckEvent)
                return;

            foreach (clsKonto Test in grdKonten.Items)
            {
                Test.isChecked = true;
            }
        }

        private void chkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!DoCheckEvent)
                return;

            foreach (clsKonto Test in grdKonten.Items)
            {
                Test.isChecked = false;
            }
        }

        private void grdKonten_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void grdKonten_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Toggles the clicked row. With no selected row the index is -1, and the exception
                // is swallowed so the header sync still runs.
                clsKonto Test = (clsKonto)grdKonten.Items[grdKonten.SelectedIndex];
                Test.isChecked = !Test.isChecked;
            }
            catch
            {
            }
            CheckIfAllChecked();
        }
        private void  CheckIfAllChecked()
        {
            bool b = true;

            // Logical AND of all check marks; an empty grid counts as all checked.
            foreach (clsKonto Test in grdKonten.Items)
            {
                b &= Test.isChecked;
            }
            // Example: unchecking one of three rows clears the select-all box. With the handlers
            // suppressed, the other two rows keep their check marks.
            DoCheckEvent = false;
            chkSelectAll.IsChecked = b;
            DoCheckEvent = true;
        }

    }
}
