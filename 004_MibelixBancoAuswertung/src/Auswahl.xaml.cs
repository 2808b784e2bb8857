/*
 * Drives a wizard page where the user picks either recipients or categories for a report, as set
 * by Global.gAusw.Variante. FillGrid loads the tree tvKat from the database: recipients as a flat
 * list, categories as a hierarchy with two extra rows for uncategorised income and expenses.
 * GetAll then checks everything or restores the last stored selection, and Plausi writes the
 * checked rows back into the parallel lists of Global.gAusw together with the chosen cost center.
 * Manual clicks arrive through chkClick, which pushes the new state down to descendants and up to
 * ancestors. The field bDoClick is cleared while code sets check states so that chkClick ignores
 * them, and mParentID carries the walk position between the upward-search methods.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Auswertung
{
    /// <summary>
    /// Row of the cost-center combo box. FillKostenstelle creates one per Kostenstellen record plus
    /// a leading "alle" entry with ID 0; the combo shows Name and uses ID as its value.
    /// </summary>
    public class clsKostenstellen
    {
        public string Name { get; set; }
        public int ID { get; set; }
        public int Parent { get; set; }
        public int Flags { get; set; }
        public bool Einnahme { get; set; }
    }

    /// <summary>
    /// Interaction logic for Auswahl.xaml
    /// </summary>
    public partial class Auswahl : MibelixWizardPage
    {
        /// <summary>
        /// List bound as ItemsSource of cboKostenstellen; rebuilt by FillKostenstelle and left as
        /// it is when cost centers are not allowed.
        /// </summary>
        public List<clsKostenstellen> cKStellen;

        /// <summary>
        /// Category source loaded by FillGridKat; GetOutlineLevel looks up parents in it while the
        /// tree is built.
        /// </summary>
        MibelixKategorien mKat = null;
        /// <summary>
        /// While false, chkClick returns at once, so check states set by code are not propagated a
        /// second time.
        /// </summary>
        private bool bDoClick = true;
        /// <summary>
        /// Category ID that the upward walk in CheckParentWithID is looking for;
        /// CheckParentWithIDRecursive moves it to the next parent when it finds the match, and the
        /// walk stops once it is 0 or less.
        /// </summary>
        int mParentID = 0;
        /// <summary>
        /// Number of tree nodes visited by GetAuswahl; it equals the number of checked IDs only
        /// when every node is checked.
        /// </summary>
        int anzAuswahl = 0;

        /// <summary>
        /// Set by the income or expense button and cleared by the other bulk buttons and by manual
        /// clicks, so GetAuswahl can record that the selection came from one of these buttons (code
        /// 2 or 3).
        /// </summary>
        private bool mbEinnahmen = false;
        private bool mbAusgaben = false;

        #region -------------- Constructors -------------------
        public Auswahl()
        {
            InitializeComponent();
        }
        #endregion --------- Constructors -------------------

        #region --------------- Publics --------------

        public Grid GetGrid()
        {
            return grd;
        }

        /// <summary>
        /// Sets the heading for the variant. Only category variants restore the sum checkbox from
        /// HauptKatSumme, and an unlisted variant leaves the heading unchanged.
        /// </summary>
        public override bool OnLoad()
        {
            switch (Global.gAusw.Variante)
            {
                case Global.eVariante.EmpfängerVergleich:
                case Global.eVariante.EmpfängerUmsätze:
                case Global.eVariante.EmpfängerKategorie:
                    lblAuswahl.Text = "Auswahl Empfänger und Zahlungspflichtige";
                    break;
                case Global.eVariante.KategorieVergleich:
                case Global.eVariante.KategorieUmsätze:
                case Global.eVariante.KategorieEmpfänger:
                    lblAuswahl.Text = "Auswahl der Kategorien für die Auswertung";
                    chkSumme.IsChecked = Global.gAusw.HauptKatSumme;
                    break;
            }
            return true;
        }


        /// <summary>
        /// Collects the checked rows into fresh lists in Global.gAusw, warns and returns false when
        /// nothing is checked, and stores the cost-center ID in either case.
        /// </summary>
        public override bool Plausi()
        {
            bool retValue = false;
            // New lists are needed because GetAuswahl only appends to them.
            Global.gAusw.AuswahlIDs = new List<int>();
            Global.gAusw.AuswahlEmpf = new List<string>();
            Global.gAusw.AuswahlEmpfUpper = new List<string>();
            Global.gAusw.OutlineLevel = new List<int>();

            // The sub-category checkbox state is saved to the current user's options.
            Option.BralaLia.Serializer.CurUser.Option.Flag.AuswParentKat = (bool)chkUnterkat.IsChecked;

            if (!GetAuswahl())
                MessageBox.Show("Bitte wählen Sie zumindest einen Eintrag aus!", "Auswertung", MessageBoxButton.OK, MessageBoxImage.Warning);
            else
                retValue = true;

            // The cost center is read from the combo only while its row is shown; otherwise 0 is
            // stored, the same ID as the "alle" entry.
            if (grdKStelle.Visibility == Visibility.Visible)
            {
                clsKostenstellen obj = (clsKostenstellen)cboKostenstellen.SelectedItem;
                Global.gAusw.Kostenstelle = obj.ID;
            }
            else
            {
                Global.gAusw.Kostenstelle = 0;
            }

            return retValue;
        }

        /// <summary>
        /// Rebuilds the tree and either checks everything or, with bAll false, restores the
        /// selection still held in Global.gAusw from the last run. The lists are replaced only
        /// after that, because SetAuswahl and SetEmpfAuswahl read the old ones; GetAuswahl then
        /// refills them and recomputes iAnzAuswahl from the tree.
        /// </summary>
        public void GetAll(bool bAll = true)
        {
            FillGrid();
            if (bAll)
                btnCheck_Click(null, null);
            else
            {
                switch (Global.gAusw.Variante)
                {
                    case Global.eVariante.KategorieVergleich:
                    case Global.eVariante.KategorieUmsätze:
                    case Global.eVariante.KategorieEmpfänger:
                        if (Global.gAusw.AuswahlIDs != null)
                            SetAuswahl();
                        break;
                    case Global.eVariante.EmpfängerVergleich:
                    case Global.eVariante.EmpfängerUmsätze:
                    case Global.eVariante.EmpfängerKategorie:
                        if (Global.gAusw.AuswahlEmpf != null)
                            SetEmpfAuswahl();
                        break;
                }
            }
            Global.gAusw.AuswahlIDs = new List<int>();
            Global.gAusw.AuswahlEmpf = new List<string>();
            Global.gAusw.AuswahlEmpfUpper = new List<string>();
            Global.gAusw.OutlineLevel = new List<int>();

            GetAuswahl();
        }

        /// <summary>
        /// Appends each checked row to the Global.gAusw lists and returns whether at least one row
        /// is checked. It also sets iAnzAuswahl: 1 when all rows are checked; for categories 2 or 3
        /// when the income or expense button made the last change; otherwise 0. SetAuswahl uses
        /// this code to restore the selection.
        /// </summary>
        private bool GetAuswahl()
        {
            anzAuswahl = 0;
            switch (Global.gAusw.Variante)
            {
                case Global.eVariante.EmpfängerVergleich:
                case Global.eVariante.EmpfängerUmsätze:
                case Global.eVariante.EmpfängerKategorie:
                    // Recipients are flat, so all four lists get one entry per checked row with
                    // outline level 0.
                    foreach (clsCheckView cKat in tvKat.Items)
                    {
                        if (cKat.isChecked)
                        {
                            Global.gAusw.AuswahlEmpf.Add(cKat.Name.Trim());
                            Global.gAusw.AuswahlEmpfUpper.Add(cKat.Name.Trim().ToUpper());
                            Global.gAusw.AuswahlIDs.Add(cKat.dKat.ID);
                            Global.gAusw.OutlineLevel.Add(0);
                        }
                    }
                    // Example: 40 rows in the tree and 40 collected names give 1; 39 collected
                    // names give 0.
                    Global.gAusw.iAnzAuswahl = tvKat.Items.Count == Global.gAusw.AuswahlEmpf.Count ? 1 : 0;
                    return Global.gAusw.AuswahlEmpf.Count > 0;
                case Global.eVariante.KategorieVergleich:
                case Global.eVariante.KategorieUmsätze:
                case Global.eVariante.KategorieEmpfänger:
					// anzAuswahl counts every node, the top-level rows here and their descendants
					// in GetCheckedRecursive. Example: the two uncategorised rows plus one root
					// with two children make 5; if all 5 are checked, AuswahlIDs has 5 entries and
					// the code is 1.
					foreach (clsCheckView cKat in tvKat.Items)
					{
						anzAuswahl++;
						GetCheckedRecursive(cKat);
					}
					// The else chain reads: mbEinnahmen gives 2, otherwise mbAusgaben gives 3,
					// otherwise 0.
					if (anzAuswahl == Global.gAusw.AuswahlIDs.Count)
						Global.gAusw.iAnzAuswahl = 1;
					else	// mind. 1 ist nicht gesetzt
                        if (mbEinnahmen)
                        Global.gAusw.iAnzAuswahl = 2;
                    else
						if (mbAusgaben)
							Global.gAusw.iAnzAuswahl = 3;
						else
							Global.gAusw.iAnzAuswahl = 0;
					return Global.gAusw.AuswahlIDs.Count > 0;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Walks depth-first with each parent before its children, so AuswahlIDs follow tree order.
        /// An empty string is added to AuswahlEmpf to keep it the same length as AuswahlIDs and
        /// OutlineLevel; AuswahlEmpfUpper stays empty for categories.
        /// </summary>
        private void GetCheckedRecursive(clsCheckView cKat)
        {
            if (cKat.isChecked)
            {
                Global.gAusw.AuswahlEmpf.Add("");
                Global.gAusw.AuswahlIDs.Add(cKat.dKat.ID);
                Global.gAusw.OutlineLevel.Add(cKat.OutlineLevel);
            }
            foreach (clsCheckView c in cKat.Children)
            {
                anzAuswahl++;
                GetCheckedRecursive(c);
            }
        }

        /// <summary>
        /// Clears the tree, fills it for the variant and adjusts the controls. Recipient variants
        /// hide the income, expense, sub-category, sum and expand controls; category variants show
        /// them, with the sum checkbox only for KategorieVergleich.
        /// </summary>
        public void FillGrid()
        {
            tvKat.Items.Clear();
            switch (Global.gAusw.Variante)
            {
                case Global.eVariante.EmpfängerVergleich:
                case Global.eVariante.EmpfängerUmsätze:
                case Global.eVariante.EmpfängerKategorie:
                    FillGridEmpf();
                    lblEmpfInfo.Visibility = Visibility.Visible;

                    btnAusgaben.Visibility = Visibility.Hidden;
                    btnEinnahmen.Visibility = Visibility.Hidden;
                    grdKStelle.Visibility = Visibility.Collapsed;
                    tvKat.Margin = new Thickness(60, 55,10,94);

                    chkUnterkat.Visibility = Visibility.Hidden;
                    chkSumme.Visibility = Visibility.Hidden;
                    btnKlappen.Visibility = Visibility.Collapsed;
                    break;
                case Global.eVariante.KategorieVergleich:
                case Global.eVariante.KategorieUmsätze:
                case Global.eVariante.KategorieEmpfänger:
                    FillGridKat();
                    lblEmpfInfo.Visibility = Visibility.Collapsed;

                    btnAusgaben.Visibility = Visibility.Visible;
                    btnEinnahmen.Visibility = Visibility.Visible;
                    // The cost-center row appears only when the combo has items, which requires
                    // FillKostenstelle to have run first; the tree then moves 31 units down to
                    // make room.
                    if (cboKostenstellen.Items.Count > 0)
                    {
                        grdKStelle.Visibility = Visibility.Visible;
                        tvKat.Margin = new Thickness(60, 86, 10, 94);
                    }
                    else
                    {
                        grdKStelle.Visibility = Visibility.Collapsed;
                        tvKat.Margin = new Thickness(60, 55, 10, 94);
                    }

                    chkUnterkat.Visibility = Visibility.Visible;
                    chkSumme.Visibility = Global.gAusw.Variante == Global.eVariante.KategorieVergleich ? Visibility.Visible : Visibility.Hidden;
                    btnKlappen.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Reads all recipients ordered by name, turns tabs into spaces, trims each name and adds
        /// one unchecked row per distinct name. When several records share a normalized name, only
        /// the first record's ID is kept, found by a linear scan over the rows added so far.
        /// </summary>
        public void FillGridEmpf()
        {
            clsCheckView cKat;
            RecordSet rsEmpf = new RecordSet("Select * from Empfänger order by Name", Global.gDB);
            rsEmpf.MoveFirst();
            string sEmpf = "";
            bool bFound = false;

            while (!rsEmpf.EOF)
            {
                cKat = new clsCheckView();
                sEmpf = rsEmpf.GetValue("Name").Replace("\t", " ").Trim();
                foreach (clsCheckView c in tvKat.Items)
                {
                    if (c.Name == sEmpf)
                    {
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    KategorieDaten D = new KategorieDaten();    // Hilfstruktur
                    D.Name = sEmpf;
                    D.ID = rsEmpf.GetLong("ID");
                    cKat.dKat = D;
                    cKat.Empfaenger = true;
                    cKat.isChecked = false;
                    tvKat.Items.Add(cKat);
                }
                // bFound must be reset before the next record is compared.
                bFound = false;
                rsEmpf.MoveNext();
            }

            // Sorting the view on the normalized Name keeps the list ordered even where replaced
            // tabs or trimmed spaces change the order the database returned.
            tvKat.Items.SortDescriptions.Clear();
            tvKat.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));
        }

        /// <summary>
        /// Builds the category tree with bDoClick off. It first adds two pseudo-rows, "Einnahmen
        /// ohne Kategorie" with ID 0 and "Ausgaben ohne Kategorie" with ID -1, then one top-level
        /// row per root category with its subtree. The source entry with ID 0 is skipped, since the
        /// first pseudo-row already uses that ID.
        /// </summary>
        public void FillGridKat()
        {
            mKat = new MibelixKategorien(Global.gDB, true);
            bDoClick = false;
            clsCheckView cKat;
            cKat = new clsCheckView();
            KategorieDaten X = new KategorieDaten();
            X.Name = "Einnahmen ohne Kategorie";
            X.Einnahme = true;
            cKat.OutlineLevel = 0;
            X.ID = 0;
            cKat.isChecked = false;
            cKat.dKat = X;
            tvKat.Items.Add(cKat);
            cKat = new clsCheckView();
            X = new KategorieDaten();
            X.Name = "Ausgaben ohne Kategorie";
            X.Einnahme = false;
            cKat.OutlineLevel = 0;
            X.ID = -1;
            cKat.isChecked = false;
            cKat.dKat = X;
            tvKat.Items.Add(cKat);

            foreach (KategorieDaten Root in mKat.Items)
            {
                if (Root.ID == 0)
                {
                    continue;   // offset für 'keine Kategorien'
                }
                else
                {
                    mParentID = 0;
                    // First create the top-level item's ViewModel
                    cKat = new clsCheckView();
                    // Each root gets its whole subtree before it is added to the tree; its outline
                    // level is fixed to 0 here, while descendants get theirs from GetOutlineLevel.
                    AddItemToListViewRecursive(cKat, Root);
                    cKat.OutlineLevel = 0;
                    tvKat.Items.Add(cKat);
                }
            }
            bDoClick = true;
        }

        /// <summary>
        /// Loads the cost centers into the combo, or hides the combo when Option.BralaLia.IsAllowed
        /// refuses the cost-center function. The leading "alle" entry with ID 0 is added only when
        /// the table has rows, so an empty table leaves the combo empty and FillGrid keeps the
        /// cost-center row collapsed; otherwise the first entry is selected.
        /// </summary>
        public void FillKostenstelle()
        {
            if ( !Option.BralaLia.IsAllowed(Option.BralaLia.mibelixFunctions.fctDoKostenstellen))
            {
                cboKostenstellen.Visibility = Visibility.Collapsed;
                return;
            }
            cKStellen = new List<clsKostenstellen>();

            cKStellen.Clear();
            // ItemsSource is reset first because WPF does not allow Items.Clear while an
            // ItemsSource is set.
            cboKostenstellen.ItemsSource = null;
            cboKostenstellen.Items.Clear();

            RecordSet rsK = new RecordSet("Select * from Kostenstellen", Global.gDB);
            rsK.MoveFirst();

            if (!rsK.EOF)
            {
                clsKostenstellen clsK = new clsKostenstellen();
                clsK.Name = "alle";
                clsK.ID = 0;
                cKStellen.Add(clsK);
            }

            while (!rsK.EOF)
            {
                clsKostenstellen clsK = new clsKostenstellen();
                clsK.Name = rsK.GetValue("Name");
                clsK.ID = rsK.GetLong("ID");
                clsK.Parent = rsK.GetLong("Parent");
                clsK.Flags = rsK.GetLong("Flags");
                clsK.Einnahme = rsK.GetBool("Einnahmen");

                cKStellen.Add(clsK);
                rsK.MoveNext();
            }

            cboKostenstellen.ItemsSource = cKStellen;
            cboKostenstellen.DisplayMemberPath = "Name";
            cboKostenstellen.SelectedValuePath = "ID";
            if(cKStellen.Count>0)
               cboKostenstellen.SelectedIndex = 0;
        }


        /// <summary>
        /// Checks each row whose name occurs exactly in the stored AuswahlEmpf; the stored names
        /// were trimmed in the same way as the row names, so they match. Rows are only checked
        /// here, never cleared.
        /// </summary>
        public void SetEmpfAuswahl()
        {
            foreach (clsCheckView cKat in tvKat.Items)
            {
                if (Global.gAusw.AuswahlEmpf.IndexOf(cKat.Name) > -1)
                    cKat.isChecked = true;
            }

        }

        /// <summary>
        /// Replays the stored selection. Codes 1 to 3 repeat the matching button, so the flags and
        /// NurEinKat/NurAusKat are set again; any other code checks each stored ID on its own,
        /// without propagating to parents or children. Afterwards the combo is set to the stored
        /// cost center, and if no entry has that ID the current selection stays.
        /// </summary>
        public void SetAuswahl()
        {
            bDoClick = false;
            switch (Global.gAusw.iAnzAuswahl)
            {
                case 1:     // alle checken
                    btnCheck_Click(null, null);
                    break;
                case 2:     // mache Einnahmen
                    btnEinnahmen_Click(null, null);
                    break;
                case 3:     // mach Ausgaben
                    btnAusgaben_Click(null, null);
                    break;
                default:
					if (Global.gAusw.AuswahlIDs != null)
					{
						foreach (int ID in Global.gAusw.AuswahlIDs)
						{
							SelectKategorieWithID(ID);
						}
					}
					break;
            }//switch

            int i = 0;
            foreach (clsKostenstellen cK in cboKostenstellen.Items)
            {
                if (cK.ID == Global.gAusw.Kostenstelle)
                {
                    cboKostenstellen.SelectedIndex = i;
                    break;
                }
                i++;
            }
            bDoClick = true;
        }

        /// <summary>
        /// Searches every subtree, so an ID is checked wherever it appears, including the
        /// pseudo-rows with ID 0 and -1.
        /// </summary>
        private void SelectKategorieWithID(int ID)
        {
			foreach (clsCheckView cKat in tvKat.Items)
			{
                CheckItemWithIDRecursive(cKat, ID,true);
			}
		}

		private void CheckItemWithIDRecursive(clsCheckView c, int ID, bool bEin)
		{
			if (c.dKat.ID == ID)
                c.isChecked = bEin;
			foreach (clsCheckView clsC in c.Children)
			{
				CheckItemWithIDRecursive(clsC, ID, bEin);
			}
		}

		/// <summary>
		/// Binds the root row to its category and appends each child subtree; mParentID is also set
		/// here, but CheckParentWithID assigns it anew before its walk.
		/// </summary>
		private void AddItemToListViewRecursive(clsCheckView cKV, KategorieDaten kat)
        {
            cKV.isChecked = false;
            cKV.isExpanded = false;
            cKV.dKat = kat;
            mParentID = kat.ID;
            foreach (KategorieDaten kat2 in kat.Childs)
            {
                AddChildToListViewRecursive(cKV, kat2);
            }
        }

        /// <summary>
        /// Builds a child row with its full subtree before adding it to cKV and marks cKV as
        /// expanded, so every row that has children starts expanded, roots included.
        /// </summary>
        private void AddChildToListViewRecursive(clsCheckView cKV, KategorieDaten kat)
        {
            clsCheckView cNew = new clsCheckView();

            cNew.isChecked = false;
            cKV.isExpanded = true;
            cNew.dKat = kat;
            cNew.OutlineLevel = GetOutlineLevel(kat);

            foreach (KategorieDaten kat2 in kat.Childs)
            {
                AddChildToListViewRecursive(cNew, kat2);
            }
            cKV.Children.Add(cNew);
        }

        /// <summary>
        /// Counts ancestors by following ParentID through mKat until a ParentID of 0 or less is
        /// reached. The first step jumps straight to 2 and each further step adds 1: a child of a
        /// root gets 2 and a grandchild gets 3. Level 1 is never returned, and roots get 0 in
        /// FillGridKat.
        /// </summary>
        private int GetOutlineLevel(KategorieDaten kat)
        {
            int retValue = 0;
            while (kat.ParentID > 0)
            {
                if (retValue < 1)
                    retValue = 2;
                else
                    retValue++;
                kat = mKat.ItemById(kat.ParentID);
            }
            return retValue;
        }


        #endregion --------------- Publics --------------

        #region ---------------- Button - Click --------------
        /// <summary>
        /// Global.bAufgeklappt lives in Global, so the expand state outlasts this page and
        /// DoKlappen applies it again on load.
        /// </summary>
        private void btnKlappen_Click(object sender, RoutedEventArgs e)
        {
            Global.bAufgeklappt = !Global.bAufgeklappt;
            DoKlappen();
        }

        /// <summary>
        /// Labels the button with the opposite action and expands or collapses every top-level row
        /// and its descendants. Rows whose containers WPF has not generated yet give null from
        /// ContainerFromItem and are skipped.
        /// </summary>
        private void DoKlappen()
        {
            if (Global.bAufgeklappt)
            {
                btnKlappen.Content = "alle zuklappen";
            }
            else
            {
                btnKlappen.Content = "alle aufklappen";
            }

            foreach (var item in tvKat.Items)
            {
                // get the TreeViewItem associated with the iterated "item"
                TreeViewItem treeItem = tvKat.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (treeItem != null)
                {
                    ExpandAll(treeItem, Global.bAufgeklappt);
                    treeItem.IsExpanded = Global.bAufgeklappt;
                }
            }
        }

        /// <summary>
        /// Works depth-first, setting the children before the row itself; only items that already
        /// have a container are reached.
        /// </summary>
        private void ExpandAll(ItemsControl items, bool expand)
        {
            foreach (object obj in items.Items)
            {
                ItemsControl childControl = items.ItemContainerGenerator.ContainerFromItem(obj) as ItemsControl;
                if (childControl != null)
                {
                    ExpandAll(childControl, expand);
                    TreeViewItem item = childControl as TreeViewItem;
                    if (item != null)
                        item.IsExpanded = expand;
                }
            }
        }


        /// <summary>
        /// Checks all rows and clears the income and expense flags, so GetAuswahl reports code 1.
        /// GetAll and SetAuswahl also call it with null arguments.
        /// </summary>
        private void btnCheck_Click(object sender, RoutedEventArgs e)
        {
            bDoClick = false;
            foreach (clsCheckView cKat in tvKat.Items)
            {
                CheckItemsRecursive(cKat, true);
            }
            mbAusgaben = false;
            mbEinnahmen = false;
            Global.gAusw.NurEinKat = false;
            Global.gAusw.NurAusKat = false;

            bDoClick = true;
        }

        private void btnUncheck_Click(object sender, RoutedEventArgs e)
        {
            bDoClick = false;
            foreach (clsCheckView cKat in tvKat.Items)
            {
                CheckItemsRecursive(cKat, false);
            }
            mbAusgaben = false;
            mbEinnahmen = false;
            Global.gAusw.NurEinKat = false;
            Global.gAusw.NurAusKat = false;

            bDoClick = true;
        }

        /// <summary>
        /// Each top-level row's Einnahme value decides for its whole subtree, so children are
        /// checked or cleared together with their root rather than by their own type.
        /// </summary>
        private void btnEinnahmen_Click(object sender, RoutedEventArgs e)
        {
            bDoClick = false;
            foreach (clsCheckView cKat in tvKat.Items)
            {
                CheckItemsRecursive(cKat, cKat.Einnahme);
            }
            mbEinnahmen = true;
            mbAusgaben = false;
            Global.gAusw.NurEinKat = true;
            Global.gAusw.NurAusKat = false;

            bDoClick = true;
        }

        /// <summary>
        /// Mirror of the income button using the negated Einnahme value; it sets the expense flags
        /// instead.
        /// </summary>
        private void btnAusgaben_Click(object sender, RoutedEventArgs e)
        {
            bDoClick = false;
            foreach (clsCheckView cKat in tvKat.Items)
            {
                CheckItemsRecursive(cKat, !cKat.Einnahme);
            }
            mbAusgaben = true;
            mbEinnahmen = false;
            Global.gAusw.NurEinKat = false;
            Global.gAusw.NurAusKat = true;

            bDoClick = true;
        }
        #endregion ---------------- Button - Click --------------

        #region --------------- CheckBox-Stuff -----------
        /// <summary>
        /// Sets the row and all its descendants to bEin. bDoClick is cleared while the row is set
        /// and turned back on when each call returns.
        /// </summary>
        private void CheckItemsRecursive(clsCheckView c, bool bEin)
        {
            bDoClick = false;
            c.isChecked = bEin;
            foreach (clsCheckView cs in c.Children)
            {
                CheckItemsRecursive(cs, bEin);
            }
            bDoClick = true;
        }


        /// <summary>
        /// Reacts to a manual check change on cKat. The income and expense flags are dropped
        /// because the selection no longer matches a button, the new state is pushed to all
        /// descendants, and ancestors are updated through CheckParentWithID. Returns at once while
        /// bDoClick is false.
        /// </summary>
        public void chkClick(clsCheckView cKat)
        {
            if (!bDoClick) return;

            mbEinnahmen = false;
            mbAusgaben = false;
            // alle Children auf  mIsChecked...
            foreach (clsCheckView c in cKat.Children)
            {
                CheckItemsRecursive(c, cKat.isChecked);
            }
            // alle dadrüber...
            bDoClick = false;
            if (cKat.dKat.ParentID > 0)
                CheckParentWithID(cKat.dKat.ParentID, cKat.isChecked);
            bDoClick = true;
        }
 

        /// <summary>
        /// ruft Prozedur auf, die nachprüft ob es noch andere Kategorien in dieser Hauptkategorie
        /// gibt, die mIsChecked == false haben, wenn bCheck (in diesem Fall: isChecked) == false ist
        /// </summary>
        /// <param name="ParentID"></param>
        /// <param name="bCheck"></param>
        private void CheckParentWithID(int ParentID, bool bCheck)
        {
            mParentID = ParentID;
            while (mParentID > 0)   // CallBack hat verändertes mParentID!
            {
                // Each pass scans the top-level rows. A match on mParentID sets that row and moves
                // one level up; otherwise CheckParentWithIDRecursive searches the row's subtree
                // and may move mParentID itself. Example: unchecking grandchild G under child C
                // under root R starts with C's ID; the subtree search in R finds C, keeps it
                // checked only if another descendant is checked, and moves to R; the next pass
                // sets R and moves to R's parent 0, which ends the loop.
                foreach (clsCheckView c in tvKat.Items)
                {
                    if (c.Children.Count > 0)
                    {
                        if (c.dKat.ID == mParentID)
                        {
                            // Once a still-checked descendant is found, bCheck stays true for all
                            // higher ancestors.
                            if (!bCheck) // nachsehen ob nicht noch welche sind!
                                bCheck = CheckChildrenThisParent(c);
                            c.isChecked = bCheck;
                            mParentID = c.dKat.ParentID;
                            break;
                        }
                        else
                        {
                            CheckParentWithIDRecursive(c, c.dKat.ID, bCheck);
                        }//if
                    }// if
                }//foreach
            }//while
        }

        /// <summary>
        /// checken, ob im Cls (und seinen Kindern) noch checked Children sind, wenn ja, 
        /// return true, sonst false
        /// </summary>
        /// <param name="cls"></param>
        /// <returns></returns>
        private bool CheckChildrenThisParent(clsCheckView cls)
        {
            bool retValue = false;
            // Returns on the first checked descendant found depth-first; a row without children
            // gives false.
            foreach (clsCheckView c in cls.Children)
            {
                if (c.isChecked) return true;
                if (c.Children.Count > 0)
                    retValue = CheckChildrenThisParent(c);
                if (retValue) return true;
            }
            return retValue;
        }

        /// <summary>
        /// Searches cStart's descendants that have children for the row whose ID is mParentID. On a
        /// match it sets that row, keeping it checked while any of its descendants is checked, and
        /// moves mParentID to that row's parent, which the caller's loop picks up.
        /// </summary>
        private void CheckParentWithIDRecursive(clsCheckView cStart, int ParentID, bool bCheck)
        {
            bDoClick = false;
            foreach (clsCheckView c in cStart.Children)
            {
                if (c.Children.Count > 0)
                {
                    if (c.dKat.ID == mParentID)
                    {
                        // When unchecking, the parent stays checked while any other descendant
                        // is still checked, as for top-level rows.
                        c.isChecked = bCheck || CheckChildrenThisParent(c);
                        mParentID = c.dKat.ParentID;
                        break;
                    }
                    else
                    {
                        CheckParentWithIDRecursive(c, c.dKat.ID, bCheck);
                    }
                }
            }
        }

        #endregion "------------- CheckBox-Stuff ----------"

        #region "---------- Event-Handler  ------------ "
        /// <summary>
        /// Saved into HauptKatSumme, from which OnLoad restores it for category variants.
        /// </summary>
        private void chkSumme_Click(object sender, RoutedEventArgs e)
        {
            Global.gAusw.HauptKatSumme = chkSumme.IsChecked.Value;
        }

        /// <summary>
        /// The stored expand state is applied both when the page and when the tree finishes
        /// loading; DoKlappen reaches only rows whose containers already exist.
        /// </summary>
        private void MibelixWizardPage_Loaded(object sender, RoutedEventArgs e)
        {
            DoKlappen();
        }

        private void tvKat_Loaded(object sender, RoutedEventArgs e)
        {
            DoKlappen();
        }
        #endregion "---------- Event-Handler  ------------ "
    }
}
