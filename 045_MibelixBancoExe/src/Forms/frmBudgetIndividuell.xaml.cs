/*
 * Lets the user edit one budget category's individual monthly amounts per year, kept in marrYear
 * as records of '*'-separated fields whose last field is the year, and tab-joined back into the
 * data object on OK. FillData picks the start state: stored records are loaded, a suggested amount
 * with an interval is spread over the months, or an empty four-year range is offered. The year
 * combo box drives editing: on a selection change the twelve boxes of the previously shown year
 * are written back into marrYear, then the new year's record is shown, and the boxes are enabled
 * only for the current or a later year. mbNoComboUpdate and mbUpdateYear suppress that save or
 * load while code fills the combo itself, and mcboIndex remembers which year the boxes hold.
 * Values can also be copied from the year listed before, or rebuilt from the last twelve months of
 * transactions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Serialize;
using System.Windows.Input;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Auswertung;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmBudgetIndividuell : MibelixFormBase
    {
        /// <summary>
        /// The entry being edited; its Individuell string is replaced on OK or after loading from
        /// transactions, and Data returns this same object.
        /// </summary>
        private clsBudgetData _Individuell;
        /// <summary>
        /// When false, a selection change loads the chosen year without first writing the boxes
        /// back; only ShowStartValues clears it, around its own initial selection.
        /// </summary>
        private bool mbUpdateYear = true;
        /// <summary>
        /// While true, a selection change only updates the buttons and returns before saving or
        /// loading; set while code fills the combo box.
        /// </summary>
        private bool mbNoComboUpdate = false;
        /// <summary>
        /// One record per year: twelve monthly amounts, in 14-field records an extra field at index
        /// 12, and the year as the last field.
        /// </summary>
        private List<string> marrYear = new List<string>();
        /// <summary>
        /// Combo index whose year the boxes currently show; read before saving on the next
        /// selection change and updated at its end.
        /// </summary>
        private int mcboIndex = 0;

        #region Constructor
        public frmBudgetIndividuell()
        {
            InitializeComponent();
            Init();
        }

        public frmBudgetIndividuell(clsBudgetData Individuell)
        {
            InitializeComponent();
            _Individuell = Individuell;
            Init();
        }

        /// <summary>Initialisiere</summary>
        private void Init()
        {
            // Hintergrundfarben setzen. Der Wert wird aber wieder überschrieben, wenn das eigene Theme gesetzt wird.
            this.Background = Mibelix.Banco.Option.BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.ToolBar);
            tbUnten.Background = this.Background;

            Owner = Global.MainWin;
            // These keys are what tbUnten_Click switches on.
            tbUnten.Add("_OK", "ok");
            tbUnten.Add("_Abbrechen", "cancel");

            FillData();
        }
        #endregion

        #region Properties
        public clsBudgetData Data
        {
            get { return _Individuell; }
        }
        #endregion

        #region Functions
        /// <summary>
        /// In the third case the combo goes from no selection to index 0 with both flags allowing
        /// it, so the still empty boxes are saved as a new current-year record.
        /// </summary>
        private void FillData()
        {
            if (_Individuell.Individuell != "")                     // bisher wurden schon Werte eingegeben
                ShowStartValues();
            else if (_Individuell.Betrag != "" && _Individuell.Turnus != 0)   // es gibt einen Vorschlagsbetrag
            {
                // For expenses, a minus is put in front unless the amount already contains one.
                if (_Individuell.Einnahme == false && _Individuell.Betrag.IndexOf("-") < 0)
                    _Individuell.Betrag = "-" + _Individuell.Betrag;
                FillBetraege();
            }
            else      // Prozentuale Aufteilung 
            {
                int year = DateTime.Now.Year;
                for (int i = 0; i < 4; i++)
                {
                    cboJahr.Items.Add(year + i);
                }
                cboJahr.SelectedIndex = 0;
            }
            mbUpdateYear = true;
        }

        private void ShowStartValues()
        {
            string[] arr;

            int year = DateTime.Now.Year;
            if (string.IsNullOrEmpty(_Individuell.Individuell))
                marrYear = new List<string>();
            else
            {
                // Each tab-separated record becomes one entry, and its last '*' field is listed as
                // a year, so the combo shows stored years in stored order.
                marrYear = new List<string>(_Individuell.Individuell.Split('\t'));
                foreach (string s in marrYear)
                {
                    arr = s.Split('*');
                    cboJahr.Items.Add(arr[arr.Length - 1]);
                }
            }

            if (cboJahr.Items.Count < 1)
                cboJahr.Items.Add(year);

            // The last listed year, raised to at least 2011, decides how many years follow: with
            // current year Y and last stored year Y, cbomax is 1 and Y+1 to Y+3 are added.
            int max = Convert.ToInt32(cboJahr.Items[cboJahr.Items.Count - 1]);
            if (max < 2011)
                max = 2011;
            int cbomax = max - year + 1;

            for (int i = cbomax; i < 4; i++)
            {
                cboJahr.Items.Add(year + i);
            }

            // Selecting index 0 with mbUpdateYear false loads the first stored year without
            // writing the empty boxes over a record.
            mbUpdateYear = false;
            cboJahr.SelectedIndex = 0;
            mbUpdateYear = true;
        }

        private void FillBetraege()
        {
            // Month step by integer division: Turnus 1 gives 12/12 = 1, Turnus 3 gives 12/4 = 3,
            // Turnus 5 gives 12/2 = 6, Turnus 12 gives 12/1 = 12.
            int range = 12 / (12 / _Individuell.Turnus);
            string strBetrag = _Individuell.Betrag.FormatBetragOut();
            // Slots the loops skip stay null and become empty fields when joined; index 12 gets
            // the current year, giving a 13-field record.
            string[] arrS = new string[13];

            // Keeps the SelectionChanged raised by setting SelectedIndex below from saving or
            // reloading.
            mbNoComboUpdate = true;

            // Filling forward and then backward from the start month covers the whole year: Month
            // 5 with range 3 sets months 5, 8, 11 and then 5, 2.
            for (int i = _Individuell.Month; i < 13; i+=range)
            {
                SetValue(i, strBetrag);
                arrS[i - 1] = strBetrag;
            }
            for (int i = _Individuell.Month; i > 0; i-=range)
            {
                SetValue(i, strBetrag);
                arrS[i - 1] = strBetrag;
            }
            int year = DateTime.Now.Year;
            arrS[12] = year.ToString();

            // The suggestion becomes the first record, replacing any existing one.
            if (marrYear.Count > 0)
                marrYear[0] = string.Join("*", arrS);
            else
                marrYear.Add(string.Join("*", arrS));

            for (int i = 0; i < 4; i++)
            {
                cboJahr.Items.Add(year + i);
            }
            cboJahr.SelectedIndex = 0;

            mbNoComboUpdate = false;
        }

        private void ShowBetraege(bool bYear, int firstMonth)
        {
            string[] arr;
            int i = 0;
            int index = -1;

            mbNoComboUpdate = true;
            // Rebuilt from the string btnDB_Click just set; each record overwrites the boxes in
            // turn, so the last record's months stay visible.
            marrYear= new List<string>(_Individuell.Individuell.Split('\t'));
            for (int j = 0; j < marrYear.Count; j++)
            {
                arr = marrYear[j].Split('*');
                // nur 13 Werte oder kleiner
                if (arr.Length < 14)
                {
                    // A record with fewer than 14 fields zeroes all months and ends the whole
                    // method, leaving later records unshown and no year selected.
                    for (i = 1; i < 13; i++)
                    {
                        SetValue(i, "0,00");
                    }
                    mbNoComboUpdate = false;
                    return;
                }
                for (i = 0; i < 12; i++)
                {
                    // In this layout fields 0 to 11 become months 1 to 12, even when field 12 is
                    // filled.
                    SetValue(i + 1, arr[i].FormatBetragOut());
                }
                string str1 = arr[arr.Length - 1];
                if (str1 != "")
                {
                    // Finds the record's year among the items or appends it; either way i ends as
                    // its position.
                    for (i = 0; i < cboJahr.Items.Count; i++)
                    {
                        if (cboJahr.Items[i].ToString() == str1)
                            break;
                    }
                    if (i == cboJahr.Items.Count)
                    {
                        cboJahr.Items.Add(str1);
                    }
                    index = i;
                }
            }

            if (bYear)
            {
                int year = DateTime.Now.Year;
                int start = 0;
                // If the last listed year is already the current one, adding starts a year later
                // so it is not listed twice.
                if (Convert.ToInt32(cboJahr.Items[cboJahr.Items.Count - 1]) == year)
                    start = 1;

                for (i = start; i < 4; i++)
                {
                    cboJahr.Items.Add(year + i);
                }
            }

            // Runs with mbNoComboUpdate still true, so the boxes keep the values written above
            // instead of being reloaded.
            if (index > -1)
            {
                cboJahr.SelectedIndex = index;
            }
            mbNoComboUpdate = false;
        }

        // Betrag an die passende Stelle schreiben
        private void SetValue(int i, string Betrag)
        {
            switch (i)
            {
                case 1:
                    txtM1.Text = Betrag;
                    break;
                case 2:
                    txtM2.Text = Betrag;
                    break;
                case 3:
                    txtM3.Text = Betrag;
                    break;
                case 4:
                    txtM4.Text = Betrag;
                    break;
                case 5:
                    txtM5.Text = Betrag;
                    break;
                case 6:
                    txtM6.Text = Betrag;
                    break;
                case 7:
                    txtM7.Text = Betrag;
                    break;
                case 8:
                    txtM8.Text = Betrag;
                    break;
                case 9:
                    txtM9.Text = Betrag;
                    break;
                case 10:
                    txtM10.Text = Betrag;
                    break;
                case 11:
                    txtM11.Text = Betrag;
                    break;
                case 12:
                    txtM12.Text = Betrag;
                    break;
            }
        }

        // Betrag von der passenden Stelle auslesen
        private string GetValue(int i)
        {
            switch (i)
            {
                case 1:
                    return txtM1.Text;
                case 2:
                    return txtM2.Text;
                case 3:
                    return txtM3.Text;
                case 4:
                    return txtM4.Text;
                case 5:
                    return txtM5.Text;
                case 6:
                    return txtM6.Text;
                case 7:
                    return txtM7.Text;
                case 8:
                    return txtM8.Text;
                case 9:
                    return txtM9.Text;
                case 10:
                    return txtM10.Text;
                case 11:
                    return txtM11.Text;
                case 12:
                    return txtM12.Text;
            }
            // Months outside 1 to 12 give an empty string; SetValue and EnableValue ignore them.
            return "";
        }

        private void EnableValue(int i, bool bEnable)
        {
            switch (i)
            {
                case 1:
                    txtM1.IsEnabled = bEnable;
                    break;
                case 2:
                    txtM2.IsEnabled = bEnable;
                    break;
                case 3:
                    txtM3.IsEnabled = bEnable;
                    break;
                case 4:
                    txtM4.IsEnabled = bEnable;
                    break;
                case 5:
                    txtM5.IsEnabled = bEnable;
                    break;
                case 6:
                    txtM6.IsEnabled = bEnable;
                    break;
                case 7:
                    txtM7.IsEnabled = bEnable;
                    break;
                case 8:
                    txtM8.IsEnabled = bEnable;
                    break;
                case 9:
                    txtM9.IsEnabled = bEnable;
                    break;
                case 10:
                    txtM10.IsEnabled = bEnable;
                    break;
                case 11:
                    txtM11.IsEnabled = bEnable;
                    break;
                case 12:
                    txtM12.IsEnabled = bEnable;
                    break;
            }
        }
        #endregion

        #region Events
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    DialogResult = true;
                    // Called directly so the boxes of the shown year reach marrYear before the tab
                    // join; the handler never reads its arguments.
                    cboJahr_SelectionChanged(null, null);
                    _Individuell.Individuell = string.Join('\t'.ToString(), marrYear);
                    Close();
                    break;
                case "cancel":
                    // Cancel leaves Individuell as it was, except for a value already set by
                    // loading from transactions.
                    Close();
                    break;
            }

        }

        private void cboJahr_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int year = DateTime.Now.Year;

            // Buttons update on every call, even when the flag stops the rest: copying needs a
            // year listed before the selection, and loading from transactions is allowed only up
            // to the current year.
            btnVorjahr.IsEnabled = cboJahr.SelectedIndex > 0;
            // Items can be ints or strings, so the selection goes through text and BetragWert
            // before becoming an int year.
            int index = Convert.ToInt32(cboJahr.SelectedItem.ToString().BetragWert().ToString());
            btnDB.IsEnabled = index < year + 1;

            if (cboJahr.SelectedIndex == 0)
                btnVorjahr.Content = "Werte aus Vorjahr übernehmen";
            else
                btnVorjahr.Content = "Werte aus " + cboJahr.Items[cboJahr.SelectedIndex - 1] + " übernehmen";

            if (mbNoComboUpdate) return;

            string[] arr = new string[14];
            int i = 0;
            // str is the year the boxes held before this change, not the newly selected one.
            string str = cboJahr.Items[mcboIndex].ToString();
            if (mbUpdateYear && (Convert.ToInt32(str) > year-1))             // es bleiben 3 Jahre
            {
                for (int j = 0; j < marrYear.Count; j++)   // das alte wegschreiben
                {
                    if (!string.IsNullOrEmpty(marrYear[j]))
                    {
                        arr = marrYear[j].Split('*');
                        if (arr[arr.Length - 1] == str)
                        {
                            // Overwrites the twelve month fields of the matching record; i ends at
                            // 12, which tells the check below that a record existed.
                            for (i = 0; i < 12; i++)
                            {
                                arr[i] = GetValue(i + 1);
                            }
                            if (arr.Length == 14)                           // */05 -> neue Werte nur im Vorjahr eingetragen
                                arr[12] = "";
                            marrYear[j] = string.Join("*", arr);
                            break;
                        }
                    }
                }
                if (i==0)      // Eintrag neu hinzufügen
                {
                    // arr is the last split record, or the fresh 14-element array if nothing was
                    // split; its last field gets the year and its first twelve the boxes.
                    arr[arr.Length - 1] = str;
                    for (i = 0; i < 12; i++)
                    {
                        arr[i] = GetValue(i + 1);
                    }
                    marrYear.Add(string.Join("*", arr));
                }
            }
            // nur das aktuelle Jahr und die folgenden Jahre freigeben
            bool bEnable = false;
            if (year <= index)
                bEnable = true;

            for (i = 1; i < 13; i++)
            {
                EnableValue(i, bEnable);
            }

            // After the loop i is nonzero only if the selected year's record was found and shown.
            i = 0;
            for (int j = 0; j < marrYear.Count; j++)
            {
                if (!string.IsNullOrEmpty(marrYear[j]))
                {
                    arr = marrYear[j].Split('*');
                    // A 14-field record with field 12 filled is shown from fields 1 to 12 with
                    // offset 0; a 13-field one, or a 14-field one with field 12 empty, from fields
                    // 0 to 11 with offset 1.
                    int d1 = arr.Length > 13 ? 1 : 0;
                    int d2 = arr.Length > 13 ? 13 : 12;
                    if (arr.Length > 13)
                    {
                        if (string.IsNullOrEmpty(arr[12]))
                        {
                            d1 = 0;
                            d2 = 12;
                        }
                    }
                    int d3 = d1 == 0 ? 1 : 0;

                    if (arr[arr.Length - 1] == index.ToString())
                    {
                        for (i = d1; i < d2; i++)
                        {
                            SetValue(i + d3, arr[i].FormatBetragOut());
                        }
                        break;
                    }
                }
            }

            if (i == 0)      // kein Eintrag vorhanden -> Felder leeren
            {
                for (i = 1; i < 13; i++)
                {
                    SetValue(i, "");
                }
            }
            // Remembered so the next change saves the boxes under this year.
            mcboIndex = cboJahr.SelectedIndex;
        }

        private void btnDB_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var arrAuswahl = new List<string>();
                var arrLevel = new List<string>();
                var arrP = new string[7];
                DateTime d1 = DateTime.Now;
                DateTime d2 = DateTime.Now;
                string strKat = "";
                string strAuswahl = "";
                string strLevel = "";

                arrAuswahl.Add(_Individuell.KatID.ToString());
                arrLevel.Add("0");

                arrP[0] = "";
                arrP[1] = "0";   // Zeitraum
                arrP[2] = "2";   // Gruppierung
                arrP[3] = "1";   // Vorzeichen
                // Fills d1 and d2 with the bounds of the last twelve months, used as period start
                // and end.
                clsBudget.UmsBereichHolen("letzte 12 Monate", ref d1, ref d2, true);
                arrP[4] = d1.ConvDate2String();
                arrP[5] = d2.ConvDate2String();
                arrP[6] = "false";   // nur selektierte auswerten

                strAuswahl = string.Join("\t", arrAuswahl);
                strLevel = string.Join("\t", arrLevel);

                int index = 0;
                // The Typ 0 row of Daten supplies strKat; if it is missing or empty, every account
                // ID of the user is joined with ';' instead.
                using (RecordSet rs = new RecordSet("Select * from Daten where Typ = 0", User.Db))
                {
                    rs.MoveFirst();
                    if (!rs.EOF)
                    {
                        strKat = rs.GetValue("Daten");
                    }
                    if (string.IsNullOrEmpty(strKat))
                    {
                        string[] a2 = new string[User.Konten.Count];
                        foreach (KontoDaten kd in User.Konten.Items)
                        {
                            a2[index++] = kd.KontoID.ToString();
                        }
                        strKat = string.Join(";", a2);
                    }
                }
                // Fields are separated by NUL characters: the seven arrP values, selection,
                // levels, a field "9", strKat and a single space; in C# "\09" is a NUL followed by
                // the character 9.
                string strAll = string.Join("\0", arrP) + "\0" + strAuswahl + "\0" + strLevel + "\09" + "\0" + strKat + "\0 \0";
                BraneRel frm = new BraneRel(strAll, true, User.Db, User.Konten);
                bool erg = frm.Result;

                // Only on success are the results turned into a new Individuell string and shown
                // without adding years; the form is closed in both branches.
                if (erg)
                {
                    _Individuell.Individuell = clsBudget.GetIndividuell(frm, _Individuell.KatID);
                    ShowBetraege(false, d1.Month);
                    frm.Close();
                }
                else
                {
                    frm.Close();
                    MessageBox.Show("Konnte neue Werte nicht laden.", "Aktuelle Werte aus die Umsätze holen",
                            MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any exception, from the database or the evaluation, is reported here and leaves
                // the dialog open.
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(),
                "Aktuelle Werte aus die Umsätze holen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// Depth first: each child's ID and a level one deeper than its parent are appended, each
        /// child directly followed by its descendants; ind is handed down and returned unchanged.
        /// </summary>
        private int AddChildren(KategorieDaten kd, ref List<string> arrAuswahl, ref List<string> arrLevel,
            int level, int ind)
        {
            foreach (KategorieDaten kd1 in kd.Childs)
            {
                arrAuswahl.Add(kd1.ID.ToString());
                arrLevel.Add((level + 1).ToString());
                if (kd1.Childs.Count > 0)
                {
                    ind = AddChildren(kd1, ref arrAuswahl, ref arrLevel, level + 1, ind);
                }
            }
            return ind;
        }


        private void btnVorjahr_Click(object sender, RoutedEventArgs e)
        {
            // The button is enabled only when SelectedIndex is above 0, so the item before the
            // selection exists.
            int ivalue = Convert.ToInt32(cboJahr.Items[cboJahr.SelectedIndex - 1].ToString().BetragWert());
            string[] arr = new string[14];

            int i = 0;
            for (int j = 0; j < marrYear.Count; j++)
            {
                arr = marrYear[j].Split('*');
                if (arr[arr.Length - 1] == ivalue.ToString())
                {
                    for (i = 0; i < 12; i++)
                    {
                        // Copies fields 0 to 11 whatever the layout; they are saved under the
                        // selected year only on the next selection change or OK, and only if that
                        // year is not in the past.
                        SetValue(i + 1, arr[i].FormatBetragOut());
                    }
                    break;
                }
            }
            // i stays 0 only when no record for that year exists.
            if (i == 0)
            {
                MessageBox.Show("Es konnte keine bisherige Individuelle Werte für diese Kategorie gefunden werden.", "Werte aus Vorjahr übernehmen",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void txtM_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys handled by DoPreviewKeyDown are swallowed; CheckIsNumber decides the others
            // from the current text and the key.
            if (clsBudget.DoPreviewKeyDown(sender, e))
            {
                e.Handled = true;
            }
            else
            {
                MibelixTextBox atb = (MibelixTextBox)sender;
                e.Handled = clsBudget.CheckIsNumber(atb.Text, e.Key, e, true);
            }
        }

        private void txtM1_LostFocus(object sender, RoutedEventArgs e)
        {
            // Uses the sender, not txtM1, so any month box can share this handler; the text is
            // reformatted when focus leaves.
            MibelixTextBox atb = (MibelixTextBox)sender;
            atb.Text = atb.Text.FormatBetrag();
       
        }
        #endregion
    }
}
