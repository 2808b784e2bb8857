/*
 * Builds the contract preview step of a wizard from the bank transactions of the accounts in
 * Global.KontoIDs. ParseUms reads those rows for the chosen period and passes them through
 * kategorisieren to the categorisation object made in SetParams. It then fills the grid with one
 * checkable row per detected contract, so SetParams must run before ParseUms. The user adjusts
 * check marks and the contract type per row through a combo fed by the Arten collection. Plausi
 * rejects checked rows without a real type and then Save writes every checked row to the Vertraege
 * table. The flag mbLoaded keeps event handlers quiet while the code itself changes controls.
 */
using Mibelix.Banco.Db;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Mibelix.Banco.Vertraege
{
    /// <summary>
    /// Interaktionslogik für Vorschau.xaml
    /// </summary>
    public partial class Vorschau : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        /// <summary>
        /// Set only in SetParams; if it is still null, the call in kategorisieren throws, the catch
        /// there shows the error and ParseUms then reports that no contracts were found.
        /// </summary>
        private Mibelix.Vvw.Kategorien.KategorienVvw kat;
        /// <summary>
        /// Result of the last ParseUms run; each entry's Vertragsart is a position in the
        /// declaration-order enum array, with 10000 meaning no type.
        /// </summary>
        private List<Mibelix.Vvw.Handler.BancoHandler.VertraegeBanCo> lstVertraegeBanCo;
        /// <summary>
        /// The XAML resource "arten", filled once in the constructor with the contract types the
        /// installed licences allow, in alphabetical order; it feeds the type combo in each grid
        /// row.
        /// </summary>
        public Arten _Arten;

        public Vorschau()
        {
            InitializeComponent();
            _Arten = (Arten)FindResource("arten");

            // Two arrays over the same enum: enums keeps declaration order and yields ItemType,
            // while enumsSorted orders by the member name and sets the order of the combo entries.
            Mibelix.Vvw.Classes.MyEnums.EnumItemType[] enums = Enum.GetValues(typeof(Mibelix.Vvw.Classes.MyEnums.EnumItemType))
                .Cast<Mibelix.Vvw.Classes.MyEnums.EnumItemType>().ToArray();
            Mibelix.Vvw.Classes.MyEnums.EnumItemType[] enumsSorted = Enum.GetValues(typeof(Mibelix.Vvw.Classes.MyEnums.EnumItemType))
                .Cast<Mibelix.Vvw.Classes.MyEnums.EnumItemType>()
                .OrderBy(l => l.ToString())
                .ToArray();

            //Prüfen, ob eine SPA installiert ist. Dann werden Vertragsarten für andere Lizenzen nicht angezeigt.
            bool lbV1Active = clsVertragsart.IsVVW1Installed();
            bool lbV2Active = clsVertragsart.IsVVW2Installed();
            bool lbV3Active = clsVertragsart.IsVVW3Installed();

            // When no licence check succeeds, the V3 set is used so the combo is not empty;
            // lbV1Active only takes part in this test, since IncludeItem receives the V2 and V3
            // flags.
            if (!lbV1Active && !lbV2Active && !lbV3Active)
            {
                lbV3Active = true;
            }

           
            // Rebuilt on every construction and filled in step with _Arten, so a string's index
            // here equals its combo index, which CBOArtSelectedItemConverter relies on.
            Global.bArten = new List<string>();
            ComboBoxItemArt CboItem = new ComboBoxItemArt();
            for (int i = 0; i < enumsSorted.Length; i++)
            {
                // Types that IncludeItem rejects fall into the empty branch and are skipped.
                if (!clsVertragsart.IncludeItem((Mibelix.Vvw.Classes.MyEnums.EnumItemType)enumsSorted.GetValue(i), lbV2Active, lbV3Active))
                {
                }
                else
                {
                    CboItem = new ComboBoxItemArt();
                    CboItem.ValueArtEnum = (Mibelix.Vvw.Classes.MyEnums.EnumItemType)enumsSorted.GetValue(i);
                    CboItem.ValueArtString = Mapping.mapItemTypeToString(CboItem.ValueArtEnum);
                    // ItemType is the position in declaration order, not in the alphabetical list
                    // shown. The two orders differ, so the combo index and ItemType are separate
                    // numbers.
                    CboItem.ItemType =  enums.ToList().IndexOf(CboItem.ValueArtEnum);
                    _Arten.Add(CboItem);
                    Global.bArten.Add(CboItem.ValueArtString);
                }
            }
        }

        // *****************************************************************
        //
        // Navigation
        //
        // *****************************************************************

        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }

        // *****************************************************************
        //
        // Plausi
        //
        // *****************************************************************

        public override bool Plausi()
        {
            if (!_Plausi()) return false;
            Save();

            return true;
        }

        public override bool OnLoad()
        {
            mbLoaded = true;

            return true;
        }

        // *****************************************************************
        //
        // Allgemein
        //
        // *****************************************************************

        //Parameter setzen
        public void SetParams()
        {
            // The categorisation database is copied from the fixed-data folder into the app-data
            // folder, overwriting any earlier copy, and the categoriser is then opened on the
            // app-data folder with its log file there.
            string lsFile = Global.gsPathFixData + "DB_Kategorien.mdb";
            string lsAppFile = Global.gsPathAppData + "DB_Kategorien.mdb";
            System.IO.File.Copy(lsFile, lsAppFile, true);
            kat = new Mibelix.Vvw.Kategorien.KategorienVvw(Global.gsPathAppData, Global.gsPathAppData + "log.log", true);
        }

        //Verträge in Umsätzen suchen
        public bool ParseUms()
        {
            Global.prg = new Mibelix.Banco.Option.MibelixProgress();
            Global.prg.Show("Verträge", "Umsätze durchsuchen", false);
            //Umsätze auf Verträge untersuchen

            int ListCount = 0;
            // Cleared first so that a second run, for example after going back to change the
            // period, does not append to the old rows.
            grdVorschau.Items.Clear();

            List<Mibelix.Vvw.Handler.BancoHandler.UmsatzObject> lstUmsaetze = new List<Mibelix.Vvw.Handler.BancoHandler.UmsatzObject>();
            Mibelix.Vvw.Handler.BancoHandler.UmsatzObject anUms = new Mibelix.Vvw.Handler.BancoHandler.UmsatzObject();

            string sql = "Select * from Umsätze where";
            // Each ID is followed by a comma, and Substring drops the last character before the
            // closing parenthesis is added; IDs 3 and 7 give " KontoID in (3,7)".
            string lcID = " KontoID in (";
            for (int i = 0; i < Global.KontoIDs.Count; i++)
            {
                lcID += Global.KontoIDs[i] + ",";
            }
            lcID = lcID.Substring(0, lcID.Length - 1) + ")";
            sql += lcID;
            // With Bereich "alle" no date condition is added; otherwise both dates are converted
            // to the HBCI string form, compared as text against Buchungsdatum, and both ends are
            // inclusive.
            if (Global.Bereich != "alle")
            {
                sql += " and Buchungsdatum >='" + Mibelix.Banco.Procs.MibelixProcs.ConvDate2Hbci(Global.Von) + "' and Buchungsdatum <= '" +
                    Mibelix.Banco.Procs.MibelixProcs.ConvDate2Hbci(Global.Bis) + "'";
            }

            //Umsätze in eine Liste schreiben
            using (RecordSet rsUms = new RecordSet(sql, Global.Db))
            {
                rsUms.MoveFirst();
                // With no rows the user is told, the progress window is closed and false keeps the
                // wizard from moving on.
                if (rsUms.RecordCount < 1)
                {
                    MessageBox.Show("In diesem Zeitraum (" + Global.Von.ToShortDateString() + " bis " + Global.Bis.ToShortDateString() + ") gibt es keine Umsätze!", "Verträge aus Umsätzen übernehmen",
                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    Global.StopProgress();
                    return false;
                }

                // Reading counts as the first half of the progress bar, so the row count is
                // doubled; with 200 rows, row 100 shows 100*100/400 = 25 %.
                int iTotal = rsUms.RecordCount * 2;
                int i = 0;
                while (!rsUms.EOF)
                {
                    anUms = new Mibelix.Vvw.Handler.BancoHandler.UmsatzObject();
                    anUms.Buchungsdatum = rsUms.GetValue("Buchungsdatum");
                    anUms.Verwendungszweck = rsUms.GetValue("Vwz");
                    anUms.Name = rsUms.GetValue("Name");
                    anUms.Betrag = Mibelix.Banco.Procs.MibelixProcs.BetragWert(rsUms.GetValue("Betrag"));
                    anUms.Waehrung = rsUms.GetValue("Währung");
                    anUms.IBAN = rsUms.GetValue("Kontonummer");
                    anUms.GVCode = rsUms.GetValue("GVCode");
                    anUms.KontoID = rsUms.GetLong("KontoID");
                    lstUmsaetze.Add(anUms);

                    // Progress is only updated on every tenth row.
                    if (++i % 10 == 0)
                    {
                        Global.SetProgress(i * 100 / iTotal, "Umsätze untersuchen");
                    }

                    rsUms.MoveNext();
                }
            }

            Global.SetProgress(50, "Umsätze kategorisieren");

            // Umsätze analysieren
            lstVertraegeBanCo = kategorisieren(lstUmsaetze);
            // Declaration order, matching the index that comes back in Vertragsart; for example,
            // Vertragsart 3 selects the fourth enum member.
            var aEnum = Enum.GetValues(typeof(Mibelix.Vvw.Classes.MyEnums.EnumItemType)).Cast<Mibelix.Vvw.Classes.MyEnums.EnumItemType>().ToArray();
            if (lstVertraegeBanCo.Count < 1)
            {
                MessageBox.Show("Leider konnten keine Verträge im gewählten Zeitraum erkannt werden. \r\nBitte einen anderen Zeitraum wählen.",
                    "Verträge aus Umsätzen übernehmen", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Global.StopProgress();
                return false;
            }

            int Total = lstVertraegeBanCo.Count;
            int ii = 0;
            for (int i = 0; i < lstVertraegeBanCo.Count; i++)
            {
                // The value 10000 is handled apart because it is not an index; it maps to eNone.
                Mibelix.Vvw.Classes.MyEnums.EnumItemType art = lstVertraegeBanCo[i].Vertragsart == 10000 ? Mibelix.Vvw.Classes.MyEnums.EnumItemType.eNone : (Mibelix.Vvw.Classes.MyEnums.EnumItemType)aEnum.GetValue(lstVertraegeBanCo[i].Vertragsart);

                // A row is pre-checked only when it already has a real type, so rows that _Plausi
                // would reject start unchecked.
                clsVorschau item = new clsVorschau()
                {
                    isChecked = art != Mibelix.Vvw.Classes.MyEnums.EnumItemType.eNone && art != Mibelix.Vvw.Classes.MyEnums.EnumItemType.eGesamtliste,
                    Name = lstVertraegeBanCo[i].Name,
                    Verwendungszweck = lstVertraegeBanCo[i].Verwendungszweck,
                    Betrag = lstVertraegeBanCo[i].Betrag,
                    Art = art,
                    Datum = lstVertraegeBanCo[i].Buchungsdatum,
                    Turnus = GetBanCoTurnus(lstVertraegeBanCo[i].Turnus),
                    ItemType = lstVertraegeBanCo[i].Vertragsart,
                    Vertragsnummer = lstVertraegeBanCo[i].FoundedNumber,
                    KontoID = lstVertraegeBanCo[i].KontoID
                };
                grdVorschau.Items.Add(item);
                if (item.isChecked) ListCount++;
                ii++;
                Global.SetProgress(ii * 100 / Total + 50, "Verträge erkennen");
                // mbLoaded is cleared around the header checkbox change so that its Checked
                // handler does not check every row.
                mbLoaded = false;
                // The header checkbox is true only when all detected contracts so far are
                // pre-checked; after the last row it shows whether all of them are.
                chkSelectAll.IsChecked = (ListCount == lstVertraegeBanCo.Count);
                mbLoaded = true;
            }
            Global.StopProgress();
            return true;
        }

        /// <summary>
        /// Writes the transactions into the categoriser, then asks it for the contract table. A
        /// null input or any exception shows a message and yields an empty list, which ParseUms
        /// treats as "no contracts".
        /// </summary>
        private List<Mibelix.Vvw.Handler.BancoHandler.VertraegeBanCo> kategorisieren(List<Mibelix.Vvw.Handler.BancoHandler.UmsatzObject> lstUmsaetze)
        {
            Mibelix.Vvw.Handler.BancoHandler bh = new Mibelix.Vvw.Handler.BancoHandler();
            List<Mibelix.Vvw.Handler.BancoHandler.VertraegeBanCo> lstVertraegeBanCo = new List<Mibelix.Vvw.Handler.BancoHandler.VertraegeBanCo>();
            try
            {
                if(lstUmsaetze != null)
                    {
                    lstUmsaetze = kat.SchreibeUmsaetze(lstUmsaetze);
                    Global.SetProgress(95, "Kategorisieren");
                    lstVertraegeBanCo = kat.TabelleBanco(lstUmsaetze);
                }
                else
                {
                    MessageBox.Show("Keine Umsätze vorhanden", "Kategorisieren", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Fehler " + ex.Message, "Kategorisieren: Vorschau", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            lstUmsaetze = null;
            return lstVertraegeBanCo;
        }
        //Parameterplausibilität prüfen
        private bool _Plausi()
        {
            // Only checked rows are tested. The first one with eNone or eGesamtliste stops the
            // check, becomes the selected row and blocks saving.
            foreach (clsVorschau vtrg in grdVorschau.Items)
            {
                if (vtrg.isChecked)
                {
                    if(vtrg.Art == Mibelix.Vvw.Classes.MyEnums.EnumItemType.eNone ||
                        vtrg.Art == Mibelix.Vvw.Classes.MyEnums.EnumItemType.eGesamtliste)
                    {
                        MessageBox.Show("Bitte wählen Sie eine Vertragsart aus.", "Verträge speichern",
                            MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        grdVorschau.SelectedItem = vtrg;
                        return false;
                    }
                }
            }
            return true;
        }

        // *****************************************************************
        //
        // Helper functions
        //
        // *****************************************************************
        private int GetBanCoTurnus(int turnus)
        {
            // The incoming value is read as payments per year: 12 gives monthly, 4 quarterly, 2
            // half-yearly, 1 yearly; any other value, such as 6, gives eNone.
            switch (turnus)
            {
                case 1*12:  
                    return (int)Mibelix.Vvw.Classes.MyEnums.EnumTurnus.eMonatlich;
                case 4:
                    return (int)Mibelix.Vvw.Classes.MyEnums.EnumTurnus.eVierteljaehrlich;
                case 2:
                    return (int)Mibelix.Vvw.Classes.MyEnums.EnumTurnus.eHalbjaehrlich;
                case 1:
                    return (int)Mibelix.Vvw.Classes.MyEnums.EnumTurnus.eJaehrlich;
                default:
                    break;
            }
            return (int)Mibelix.Vvw.Classes.MyEnums.EnumTurnus.eNone;
        }

        /// <summary>
        /// Saves the accounts, then opens an empty recordset on Vertraege (ID = 0) only to append
        /// rows. IDs start at the value Global.GetMax returns and go up by one for each checked row
        /// only. Update is called once after the loop, and Global.Result is set to "OK" after it.
        /// </summary>
        private void Save()
        {
            Global.frm.k.SaveKonten();
            using (RecordSet rs = new RecordSet("Select * from Vertraege where ID = 0", Global.Db))
            {
                int i = Global.GetMax("ID", "Vertraege", true);

                foreach (clsVorschau item in grdVorschau.Items)
                {
                    if (item.isChecked)
                    {
                        rs.AddNew();
                        rs.SetLong("ID", i);
                        // The display date is turned back into the HBCI string form used in the
                        // database.
                        rs.SetValue("Buchung", Mibelix.Banco.Procs.MibelixProcs.ConvDateString2Hbci(item.Datum));
                        rs.SetValue("Name", item.Name);
                        rs.SetValue("Betrag", item.Betrag);
                        rs.SetValue("Vwz", item.Verwendungszweck);
                        rs.SetValue("Notiz", "");
                        rs.SetLong("Turnus", item.Turnus);
                        rs.SetLong("ItemType", item.ItemType);
                        // Vertragsart stores the enum member's name, while ItemType stores its
                        // declaration-order index.
                        rs.SetValue("Vertragsart", item.Art.ToString());
                        rs.SetValue("Vertragsnummer", item.Vertragsnummer);
                        rs.SetLong("KontoID", item.KontoID);
                        i++;
                    }
                }
                rs.Update();
                Global.Result = "OK";
            }
        }

        // *****************************************************************
        //
        // Eventhandler
        //
        // *****************************************************************
        private void chkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            // Ignored while ParseUms sets the header checkbox itself.
            if (!mbLoaded) return;
            try
            {
                // Exceptions during the loop are swallowed.
                foreach (clsVorschau itm in grdVorschau.Items)
                {
                    itm.isChecked = true;
                }
            }
            catch { }
        }

        private void chkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!mbLoaded) return;
            foreach (clsVorschau itm in grdVorschau.Items)
            {
                itm.isChecked = false;
            }
        }

        private void MibelixComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler returns early while mbLoaded is false and leaves the row unchanged when
            // the same type is picked again.
            if (!mbLoaded) return;
            try
            {
                System.Windows.Controls.ComboBox cbo = sender as System.Windows.Controls.ComboBox;
                ComboBoxItemArt cboItem = cbo.SelectedItem as ComboBoxItemArt;
                // The row is taken from the combo's data context, the row holding this combo box,
                // not from the grid's selected row. A combo created for a row only shows that
                // row's own type and changes nothing.
                clsVorschau itm = (clsVorschau)cbo.DataContext;
                if (itm.Art == cboItem.ValueArtEnum) return;
                // Choosing a type also checks the row, since a typed row is assumed to be wanted.
                itm.Art = cboItem.ValueArtEnum;
                itm.ItemType = cboItem.ItemType;
                itm.isChecked = true;
            }
            catch { }
        }

        /// <summary>
        /// Set while a type combo's dropdown is open, so that mouse clicks inside it do not toggle
        /// the row's check mark through the MouseUp handlers.
        /// </summary>
        bool bIsCBOOpen = false;
        private void MibelixComboBox_DropDownOpened(object sender, System.EventArgs e)
        {
            bIsCBOOpen = true;
        }

        private void MibelixComboBox_DropDownClosed(object sender, System.EventArgs e)
        {
            bIsCBOOpen = false;
        }

        /// <summary>
        /// Flips the check mark of the grid's selected row; with no selection the index is -1, the
        /// lookup throws and the catch ignores the click.
        /// </summary>
        private void grdKonten_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (bIsCBOOpen) return;
                clsVorschau itm = (clsVorschau)grdVorschau.Items[grdVorschau.SelectedIndex];
                itm.isChecked = !itm.isChecked;
            }
            catch { }
        }

        /// <summary>
        /// False until the page has loaded; OnLoad and the Loaded event both set it, and ParseUms
        /// clears it briefly.
        /// </summary>
        bool mbLoaded = false;
        private void MibelixWizardPage_Loaded(object sender, RoutedEventArgs e)
        {
            mbLoaded = true;
        }

        /// <summary>
        /// Same toggle as grdKonten_MouseUp: a click on a row flips its check mark unless a combo
        /// dropdown is open.
        /// </summary>
        private void grdVorschau_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (bIsCBOOpen) return;
                clsVorschau itm = (clsVorschau)grdVorschau.Items[grdVorschau.SelectedIndex];
                itm.isChecked = !itm.isChecked;
            }
            catch { }
        }
    }

    /// <summary>
    /// Maps an account-type name to a fixed index from 0 to 8; null, an unknown name or an error
    /// all give 0. ConvertBack returns the value unchanged.
    /// </summary>
    public class CBOSelectedItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
       System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return 0;
            try
            {
                switch (value.ToString())
                {
                    case "Bausparvertrag":
                        return 0;
                    case "Darlehensvertrag":
                        return 1;
                    case "Festgeld":
                        return 2;
                    case "Girokonto":
                        return 3;
                    case "Kreditkarte":
                        return 4;
                    case "Sparkonto":
                        return 5;
                    case "Tagesgeld":
                        return 6;
                    case "Wertpapierdepot":
                        return 7;
                    case "Sonstige Bankgeschäfte":
                        return 8;
                    default:
                        break;
                }
            }
            catch { }
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }

    /// <summary>
    /// An observable collection of clsKonto with no added behaviour.
    /// </summary>
    public class Konten : ObservableCollection<clsKonto>
    {
        public Konten()
        { }
    }

    /// <summary>
    /// One combo entry: the enum value, its display text from Mapping, and its declaration-order
    /// index written to the ItemType column.
    /// </summary>
    public class ComboBoxItemArt
    {
        public Mibelix.Vvw.Classes.MyEnums.EnumItemType ValueArtEnum { get; set; }
        public string ValueArtString { get; set; }
        public int ItemType { get; set; }
    }

    /// <summary>
    /// Turns a row's enum value into its display string and returns that string's position in
    /// Global.bArten, which matches the order of the combo entries. A string not in the list gives
    /// -1, and null or an error gives 0.
    /// </summary>
    public class CBOArtSelectedItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return 0;
            try
            {
                string s = Mapping.mapItemTypeToString((Mibelix.Vvw.Classes.MyEnums.EnumItemType)value);
                int i = Global.bArten.IndexOf(s);
                return i;
            }
            catch { }
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }

    public class Arten : ObservableCollection<ComboBoxItemArt>
    { public Arten() { } } // ist für die ComboBox in der DataGrid zuständig
}
