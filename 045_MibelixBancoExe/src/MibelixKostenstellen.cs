/*
 * Keeps an in-memory list of cost centres read from the Kostenstellen table and shows it in WPF
 * list and combo boxes. The list is a static field, so the static Add and every instance share the
 * same entries. Load empties the list and refills it only when the permission check passes, so
 * Load must run before Exists, NameById or the Zeige methods give useful results. The ListBox view
 * can also add a hyperlink that opens the cost-centre window.
 */
using System.Collections.Generic;
using Mibelix.Banco.Db;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe
{
    class MibelixKostenstellen
    {
        /// <summary>
        /// Static, so Clear or Load on any instance empties the list that every other instance
        /// sees.
        /// </summary>
        private static List<KostenDaten> mKosten = new List<KostenDaten>();

        /// <summary>
        /// Appends without checking for an existing ID or name, so duplicates are kept; Load calls
        /// Clear first so rows are not doubled.
        /// </summary>
        public static void Add(int ID, string Name)
        {
            var _KST = new KostenDaten();
            _KST.ID = ID;
            _KST.Name = Name;
            mKosten.Add(_KST);
        }

        public void Clear()
        {
            mKosten.Clear();
        }

        public int Count()
        {
            return mKosten.Count;
        }

        public bool Exists(string name)
        {
            // Exact, case-sensitive name comparison; finding the first match is enough.
            var k = mKosten.Where(x => x.Name == name).FirstOrDefault();
            return k != null;
        }

        public string NameById(int ID)
        {
            // Linear scan that returns the first matching entry's name; an unknown ID gives an
            // empty string, not null.
            for (int i = 0; i < mKosten.Count; i++)
            {
                if (mKosten[i].ID == ID)
                {
                    return mKosten[i].Name;
                }
            }
            return "";
        }

        public void Load()
        {
            Clear();

            // Without the permission the list stays empty after Clear, so the display methods then
            // show their "none" text.
            if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.pKostenstellen, false))
                return;

            var rstmp = new RecordSet("select * from Kostenstellen", User.Db);
            // If the recordset did not open, nothing is added and the list stays empty.
            if (rstmp.State() == RecordSet.mibelixDbState.adStateOpen)
            {
                rstmp.MoveFirst();
                while (!rstmp.EOF)
                {
                    Add(rstmp.GetLong("ID"), rstmp.GetValue("Name"));
                    rstmp.MoveNext();
                }
                rstmp.Close();
            }
        }

        public void ZeigeListBox(ListBox lstBox, bool showAdd)
        {
            lstBox.Items.Clear();

            foreach (var item in mKosten)
            {
                lstBox.Items.Add(item);
            }

            // The placeholder string appears only when there are no entries. With showAdd, the
            // "(keine)" entry with ID 0 goes in at index 0 only when real entries exist.
            if (lstBox.Items.Count == 0)
            {
                lstBox.Items.Add("keine Kostenstellen vorhanden");
            }
            else if (showAdd)
            {
                KostenDaten ks = new KostenDaten();
                ks.Name = "(keine)";
                ks.ID = 0;
                lstBox.Items.Insert(0, ks);
            }

            // The add link is appended even when the list only holds the placeholder.
            if (showAdd)
            {
                Hyperlink addLink = new Hyperlink();
                addLink.Inlines.Add("Kostenstelle hinzufügen");
                addLink.Click += new RoutedEventHandler(AddKostenstelle);
                TextBlock addLink_Text = new TextBlock();
                addLink_Text.Margin = new Thickness(0, 5, 0, 0);
                addLink_Text.HorizontalAlignment = HorizontalAlignment.Center;
                addLink_Text.Inlines.Add(addLink);
                lstBox.Items.Add(addLink_Text);
            }
        }
        
        /// <summary>
        /// Only opens the cost-centre window; this list is not reloaded here.
        /// </summary>
        void AddKostenstelle(object sender, RoutedEventArgs e)
        {
            clsForms.ShowKostenWindow();
        }

        /// <summary>
        /// Fills the combo box and selects the entry whose ID equals aktID, falling back to
        /// "(keine)" at index 0.
        /// </summary>
        public void ZeigeCboBox(ComboBox cbo, long aktID)
        {
            cbo.Items.Clear();
            if (mKosten.Count == 0)
            {
                cbo.Items.Add("(keine Kostenstellen vorhanden)");
                cbo.SelectedIndex = 0;
                cbo.IsEnabled = false;
            }
            else
            {
                // Index 0 is "(keine)", so the entry at index i+1 is mKosten[i]. With duplicate
                // IDs the last match wins, and an aktID with no match (for example 0) selects
                // index 0.
                cbo.Items.Add("(keine)");
                for (int i = 0; i < mKosten.Count; i++)
                {
                    cbo.Items.Add(mKosten[i]);
                    if (mKosten[i].ID == aktID) cbo.SelectedIndex = cbo.Items.Count - 1;
                }
                if (cbo.SelectedIndex < 0) cbo.SelectedIndex = 0;
                cbo.IsEnabled = true;
            }
        }
    }
}
