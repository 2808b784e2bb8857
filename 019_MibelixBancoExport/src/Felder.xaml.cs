/*
 * Lets the user choose which fields of the current export type are exported and in what order, and
 * passes that choice to the shared Global state the export line builders read. mFelder is bound to
 * grdFelder and holds one entry per field number. FillFelder builds it from the name table that
 * Global.gExport selects, SetFelder rebuilds it from a saved "number:flag" string, and
 * GetSortString writes it back out. SetExportSortierung copies the order into Global.gSort and
 * SetExportFields copies the selection into Global.gbChecked, position by position, so the two
 * must run together; Plausi and SetFelder call them in that order. GetHeader reads both lists, so
 * its header is only current after they have been set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Export
{
    /// <summary>
    /// Auswahl und Reihenfolge der Exportfelder. Die Feldnummern sind die, nach denen die
    /// Zeilenbauer in Export.cs (GetExportLine_CSV, GetExportLine_Empf, GetExportLineDepot,
    /// ExportKat_CSV) verzweigen.
    /// </summary>
    public partial class Felder : MibelixWizardPage
    {
        #region members
        /// <summary>
        /// One grid row. Index is the field number, which is the position of Name in the active
        /// name table. Checked marks the field for export. The class raises no change
        /// notifications.
        /// </summary>
        public class clsFeld
        {
            public bool Checked { get; set; }
            public string Name { get; set; }
            public long Index { get; set; }
        }

        /// <summary>
        /// The order of this list is the export order. Move reorders it in place, and gSort and
        /// gbChecked are rebuilt from it.
        /// </summary>
        private ObservableCollection<clsFeld> mFelder = new ObservableCollection<clsFeld>();

        /// <summary>Feldnamen in Feldnummer-Reihenfolge</summary>
        static readonly string[] Umsaetze = { "Gegen Name 1", "Gegen Name 2", "Gegen Kontonummer", "Gegen BLZ", "Gegen Bank",
                                     "Eigene Kontonummer", "Betrag", "Währung", "Verwendungszweck", "Valuta", "Buchungsdatum",
                                     "Saldo vor", "Saldo nach", "Buchungstext", "Geschäftsvorfallcode", "Kategorie",
                                     "Vollständige Kategorie", "Notiz", "Enthaltene Splits", "Auszugsnummer", "Seitennummer",
                                     "Buchungsnummer", "Ursprungsdateiname", "EndToEndID", "Mandatsreferenz", "Gläubiger ID",
                                     "Primanota", "Verwendungszweck 1", "Verwendungszweck 2", "Verwendungszweck 3",
                                     "Verwendungszweck 4", "Verwendungszweck 5", "Flags", "Eigene IBAN", "Kostenstelle" };

        /// <summary>
        /// As with Umsaetze, the array position is the field number the export code branches on,
        /// here for recipient exports.
        /// </summary>
        static readonly string[] Empfaenger = { "Name 1", "Name 2", "IBAN/Kontonummer", "BIC/Bankleitzahl", "Bank", "Bankort",
                                     "Betrag", "Währung", "Verwendungszweck", "Straße", "Ort", "Telefon", "Mandatsreferenz",
                                     "Datum der Mandatsreferenz", "Unterschrift", "Notiz", "EndToEnd-ID" };

        static readonly string[] Depot = { "ISIN", "WKN", "Wertpapiername", "Wertpapierart", "Anzahl", "Kurs", "Kurswährung",
                                     "Saldo", "Währung", "Code", "Qualifier", "Kursdatum", "Kurszeit", "Börse" };

        static readonly string[] Kategorien = { "Einnahme/Ausgabe", "Kategorie" };
        #endregion

        #region init
        public Felder()
        {
            InitializeComponent();
            // Because the grid is bound to the ObservableCollection, Clear, Add and Move appear in
            // the grid at once.
            grdFelder.ItemsSource = mFelder;
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            // The list is filled only while it is empty, so an order set by SetFelder or by the
            // user is kept when the page loads again.
            if (mFelder.Count == 0) FillFelder();
            return true;
        }

        /// <summary>
        /// Mindestens ein Feld muss exportiert werden.
        /// </summary>
        public override bool Plausi()
        {
            // The first checked field is enough to push order and selection to Global and accept
            // the page. With no checked field, including an empty list, the warning is shown and
            // the wizard stays on the page.
            foreach (clsFeld f in mFelder)
            {
                if (f.Checked)
                {
                    SetExportSortierung();
                    SetExportFields();
                    return true;
                }
            }
            MessageBox.Show("Bitte wählen Sie mindestens ein Feld für den Export aus.", "Export", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }
        #endregion

        #region Felder
        /// <summary>
        /// Any export type other than Empfänger, Depot and Kategorien, such as Umsätze, Access,
        /// Gespeichert or Auto, uses the transaction field names.
        /// </summary>
        private string[] GetNamen()
        {
            switch (Global.gExport)
            {
                case Global.eExport.Empfänger: return Empfaenger;
                case Global.eExport.Depot: return Depot;
                case Global.eExport.Kategorien: return Kategorien;
                default: return Umsaetze;
            }
        }

        /// <summary>
        /// Füllt die Liste mit allen Feldern der aktuellen Exportart in Grundreihenfolge, alle ausgewählt.
        /// </summary>
        public void FillFelder()
        {
            string[] namen = GetNamen();
            mFelder.Clear();
            for (int i = 0; i < namen.Length; i++)
            {
                // Index = i ties each entry to its field number, and that link survives any later
                // reordering.
                mFelder.Add(new clsFeld { Checked = true, Name = namen[i], Index = i });
            }
        }

        /// <summary>
        /// Stellt Reihenfolge und Auswahl aus einem gespeicherten Export her: "Nr:1;Nr:0;..."
        /// (Feldnummer, 1 = exportieren). Nicht genannte Felder folgen abgewählt.
        /// </summary>
        public void SetFelder(string sSort)
        {
            // A null or empty string leaves the current list untouched and does not update Global.
            if (string.IsNullOrEmpty(sSort)) return;
            string[] namen = GetNamen();
            List<clsFeld> neu = new List<clsFeld>();
            // Example with the two Kategorien names: "1:1;0" gives field 1 checked, then field 0
            // checked, because a missing flag counts as checked. "1:0;5:1;1:1" keeps field 1
            // unchecked, drops 5 as out of range and skips the repeated 1.
            foreach (string s in sSort.Split(';'))
            {
                string[] a = s.Split(':');
                int ind;
                // Entries with a non-numeric or out-of-range number are dropped, so a string saved
                // for a longer name table loads with its extra fields ignored.
                if (!int.TryParse(a[0], out ind) || ind < 0 || ind >= namen.Length) continue;
                // The first occurrence of a field number wins, and later duplicates are ignored.
                if (neu.Exists(f => f.Index == ind)) continue;
                neu.Add(new clsFeld { Checked = (a.Length < 2 || a[1] == "1"), Name = namen[ind], Index = ind });
            }
            // Fields the string does not name are appended unchecked in base order, so the list
            // holds every field exactly once.
            for (int i = 0; i < namen.Length; i++)
            {
                if (!neu.Exists(f => f.Index == i)) neu.Add(new clsFeld { Checked = false, Name = namen[i], Index = i });
            }
            mFelder.Clear();
            foreach (clsFeld f in neu) mFelder.Add(f);
            // The restored order and selection go to Global immediately, without waiting for
            // Plausi.
            SetExportSortierung();
            SetExportFields();
        }

        /// <summary>
        /// Reihenfolge und Auswahl als Text zum Speichern (Gegenstück zu SetFelder).
        /// </summary>
        public string GetSortString()
        {
            List<string> l = new List<string>();
            // Each field is written as its number and a 1/0 flag in display order, for example
            // "2:1;0:0;1:1". SetFelder reads this back into the same list.
            foreach (clsFeld f in mFelder) l.Add(f.Index.ToString() + ":" + (f.Checked ? "1" : "0"));
            return string.Join(";", l);
        }

        /// <summary>
        /// Global.gSort bekommt die Feldnummern in der angezeigten Reihenfolge.
        /// </summary>
        public void SetExportSortierung()
        {
            // An empty list is filled first, so gSort always gets a full field order.
            if (mFelder.Count == 0) FillFelder();
            // Position i of gSort holds the field number exported as column i.
            Global.gSort.Clear();
            foreach (clsFeld f in mFelder) Global.gSort.Add(f.Index);
        }

        /// <summary>
        /// Global.gbChecked bekommt die Auswahl (gleiche Reihenfolge wie gSort), dazu Anzahl und Namen
        /// der gewählten Felder.
        /// </summary>
        public void SetExportFields()
        {
            if (mFelder.Count == 0) FillFelder();
            // gbChecked is indexed by display position, not by field number, so gbChecked[i]
            // belongs to gSort[i].
            Global.gbChecked.Clear();
            Global.gExpFelder = 0;
            List<string> namen = new List<string>();
            foreach (clsFeld f in mFelder)
            {
                Global.gbChecked.Add(f.Checked);
                if (f.Checked)
                {
                    Global.gExpFelder++;
                    namen.Add(f.Name);
                }
            }
            // gExpFelder counts the checked fields. gFeldNamen joins their names with ';' whatever
            // the export separator is.
            Global.gFeldNamen = string.Join(";", namen);
        }

        /// <summary>
        /// Kopfzeile: die Namen der gewählten Felder in Anführungszeichen, mit dem Trennzeichen
        /// verbunden wie die Datenzeilen.
        /// </summary>
        public string GetHeader()
        {
            string sRet = "";
            // The loop stops at the shorter of the two Global lists and looks up each checked
            // number's name in mFelder. Example with separator ";" and Betrag then Valuta checked:
            // "Betrag";"Valuta", each name quoted.
            for (int i = 0; i < Global.gSort.Count && i < Global.gbChecked.Count; i++)
            {
                if (!Global.gbChecked[i]) continue;
                foreach (clsFeld f in mFelder)
                {
                    if (f.Index == Global.gSort[i])
                    {
                        sRet = sRet + "\"" + f.Name + "\"" + Global.gTrennzeichen;
                        break;
                    }
                }
            }
            // The trailing separator is cut by its full length, so separators of several
            // characters work. With no checked field the result is "".
            if (sRet.Length > 0) sRet = sRet.Substring(0, sRet.Length - Global.gTrennzeichen.Length);
            return sRet;
        }
        #endregion

        #region Ereignisse
        /// <summary>
        /// iRichtung is -1 for up and +1 for down. With no selection, or when the row would move
        /// past either end, nothing happens.
        /// </summary>
        private void Move(int iRichtung)
        {
            int i = grdFelder.SelectedIndex;
            int j = i + iRichtung;
            if (i < 0 || j < 0 || j >= mFelder.Count) return;
            mFelder.Move(i, j);
            // The moved row is selected again, so repeated clicks keep moving the same field.
            grdFelder.SelectedIndex = j;
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            Move(-1);
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            Move(1);
        }

        /// <summary>
        /// clsFeld raises no change notifications, so each item is removed and added again in its
        /// original order to make the grid show the new check state.
        /// </summary>
        private void SetAlle(bool b)
        {
            List<clsFeld> l = new List<clsFeld>(mFelder);
            mFelder.Clear();
            foreach (clsFeld f in l)
            {
                f.Checked = b;
                mFelder.Add(f);
            }
        }

        private void btnAlle_Click(object sender, RoutedEventArgs e)
        {
            SetAlle(true);
        }

        private void btnKeine_Click(object sender, RoutedEventArgs e)
        {
            SetAlle(false);
        }
        #endregion
    }
}
