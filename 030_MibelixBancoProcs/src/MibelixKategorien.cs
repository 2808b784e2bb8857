/*
 * Builds an in-memory category tree from the Kategorien table and serves lookups, filtering, path
 * names and write-back of last-used dates. Fill reads rows ordered by Parent and hangs each row
 * under its parent, found through ItemById. Rows whose parent is not yet present are retried until
 * a pass makes no progress. Roots are then sorted with KatComparer and children by name, and
 * pseudo entries are optionally put in front. Filter and FilterUsedKats walk every root's subtree
 * into the shared KatFilter list. Save writes Zuletzt back only for nodes whose WasUsed setter ran
 * with true.
 */
namespace Mibelix.Banco.Procs
{
    using Mibelix.Banco.Db;
    using Mibelix.Banco.Grids;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// A node of the category tree. Its children live in mChilds, and the recursive methods below
    /// each walk the whole subtree depth-first, starting at this node.
    /// </summary>
    public class KategorieDaten
    {
        private List<KategorieDaten> mChilds = new List<KategorieDaten>();

        public string SuchWorte;
        public int AutoSuche;

        public KategorieDaten()
        {
        }

        /// <summary>
        /// Set only through WasUsed. Save reads it to decide whether this node's Zuletzt goes back
        /// to the table.
        /// </summary>
        private bool mWasUsed { get; set; } = false;

        public string Name { get; set; }
        public int ID { get; set; }
        public int ParentID { get; set; }
        public List<KategorieDaten> Childs
        {
            get
            {
                return this.mChilds;
            }
        }

        public bool IsSelected { get; set; }
        public int Stand { get; set; }
        public bool Einnahme { get; set; }
        public bool Aktiv { get; set; }
        public string Zuletzt { get; set; }
        public int Count { get; set; }
        public bool HasBeenUsed { get; set; }


        /// <summary>
        /// The setter stamps Zuletzt with MibelixProcs.TodayHbci whether the new value is true or
        /// false. With false the stamp stays in memory only, because Save skips nodes whose flag is
        /// false.
        /// </summary>
        public bool WasUsed
        {
            get
            {
                return this.mWasUsed;
            }
            set
            {
                this.mWasUsed = value;
                this.Zuletzt = MibelixProcs.TodayHbci();
            }
        }

        /// <summary>
        /// Pre-order walk: a node that passes IsFilter is appended before any of its children.
        /// Nodes with ID 0 or below are never appended, yet their children are still visited.
        /// </summary>
        public void Filter(MibelixKatFilter filter, List<KategorieDaten> katList)
        {
            if (IsFilter(filter) && ID > 0)
            {
                katList.Add(this);
            }
            foreach (KategorieDaten kat in mChilds)
            {
                kat.Filter(filter, katList);
            }
        }
        /// <summary>
        /// Post-order walk that appends every category that is neither used itself nor has a used
        /// descendant, so children land in the list before their parent. A used descendant sets
        /// HasBeenUsed on each ancestor, and that change stays on the nodes. The non-short-circuit
        /// |= visits every child. A node with ID 0 or below skips its subtree and just returns its
        /// flag.
        /// </summary>
        public bool FilterUsedKats(List<KategorieDaten> katList)
        {
            if (ID > 0)
            {
                bool childNotEmpty = false;
                foreach (KategorieDaten kat in mChilds)
                {
                    childNotEmpty |= kat.FilterUsedKats(katList);
                }
                if (childNotEmpty)
                {
                    HasBeenUsed = true;
                }
                if (HasBeenUsed == false)
                {
                    katList.Add(this);
                }
            }
            return HasBeenUsed;
        }
        /// <summary>
        /// Each test rejects on its own, and a category passes only if none of them fires.
        /// </summary>
        private bool IsFilter(MibelixKatFilter filter)
        {
            if (filter.NurAktive && !this.Aktiv)
            {
                return false;
            }
            else if (filter.EinAus == MibelixKatFilter.eEinAus.Einnahmen && !this.Einnahme)
            {
                return false;
            }
            else if (filter.EinAus == MibelixKatFilter.eEinAus.Ausgaben && this.Einnahme)
            {
                return false;
            }
            else if (filter.ZuletztHbci != null && filter.ZuletztHbci.Length == 8 && (string.Compare(filter.ZuletztHbci, this.Zuletzt) > 0))
            {
                // Reached when the eight-character cutoff sorts after Zuletzt as a string. A null
                // Zuletzt sorts before any string, so such a category is dropped whenever a cutoff
                // is set.
                return false;
            }
            else if (filter.SuchText != null && filter.SuchText != "" && (this.Name.ToLower().Contains(filter.SuchText) == false))
            {
                // Only the name is lower-cased here. SuchText must already be lower case, which
                // MibelixKategorien.Filter ensures before the walk.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Positions the shared recordset on the row with this ID via Find and writes Zuletzt only
        /// if a row was found. Children are saved whether or not this node was used, and posting
        /// the change is left to the caller's single Update.
        /// </summary>
        public void Save(RecordSet rs)
        {
            if (mWasUsed)
            {
                rs.Find("ID", this.ID.ToString());
                if (!rs.EOF)
                {
                    rs.SetValue("zuletzt", this.Zuletzt);
                }
            }
            foreach (KategorieDaten kat in this.mChilds)
            {
                kat.Save(rs);
            }
        }

        /// <summary>
        /// Orders children by Name with string.CompareTo, then repeats for every level below. Roots
        /// are ordered separately by KatComparer in Fill.
        /// </summary>
        public void Sort()
        {
            Childs.Sort((x, y) => x.Name.CompareTo(y.Name));
            foreach (KategorieDaten kat in mChilds)
            {
                kat.Sort();
            }
        }

        /// <summary>
        /// Einnahme is checked first, so only non-income entries with a positive ID read as
        /// expenses, and pseudo entries return an empty string.
        /// </summary>
        public string SubText
        {
            get
            {
                if (Einnahme) return "Einnahme";
                else if (ID > 0) return "Ausgabe";
                else return "";
            }
        }

        /// <summary>
        /// First match of a pre-order search, or null.
        /// </summary>
        public KategorieDaten ItemById(int KatID)
        {
            if (KatID == ID) return this;
            foreach (KategorieDaten kat in mChilds)
            {
                KategorieDaten retVal = kat.ItemById(KatID);
                if (retVal != null) return retVal;
            }
            return null;
        }
        /// <summary>
        /// Pseudo entries with ID 0 or below get black, income green, everything else red.
        /// </summary>
        public Brush GetColor
        {
            get
            {
                if (ID <= 0) return Brushes.Black;
                if (Einnahme)
                    return Brushes.Green;
                return Brushes.Red;
            }
        }
        /// <summary>
        /// Matches name and parent ID together. Only positive IDs propagate up from children, so 0
        /// means not found, while a match on this node itself returns its ID unchanged.
        /// </summary>
        public int IdByName(string KatName, int Parent)
        {
            if (KatName == Name && Parent == ParentID) return ID;
            foreach (KategorieDaten kat in mChilds)
            {
                int KatID = kat.IdByName(KatName, Parent);
                if (KatID > 0) return KatID;
            }
            return 0;
        }
    }

    public class MibelixKategorien
    {
        /// <summary>
        /// Pseudo IDs for entries not stored in the table. All of them are 0 or below, which the
        /// node methods treat as not a real category.
        /// </summary>
        public const int ID_UMB = -2;
        public const int ID_LEER_EIN = 0;
        public const int ID_LEER_AUS = -1;

        private List<KategorieDaten> mKategorien = new List<KategorieDaten>();
        /// <summary>
        /// Rebuilt by Filter and FilterUsedKats, each clearing it first. It holds the tree's own
        /// node objects.
        /// </summary>
        public List<KategorieDaten> KatFilter = new List<KategorieDaten>();

        public MibelixKategorien()
        {
        }
        public MibelixKategorien(Connection conn)
        {
            this.Fill(conn);
        }
        public MibelixKategorien(Connection conn, bool AddUmbuchung)
        {
            this.Fill(conn, AddUmbuchung);
        }
        public MibelixKategorien(Connection conn, bool AddUmbuchung, bool AddKeine)
        {
            this.Fill(conn, AddUmbuchung, AddKeine);
        }

        public void Add(KategorieDaten kat)
        {
            this.mKategorien.Add(kat);
        }
        /// <summary>
        /// Also resets TotalCount, which Fill then counts up once per table row.
        /// </summary>
        private void Clear()
        {
            this.mKategorien.Clear();
            this.TotalCount = 0;
        }

        public int Count
        {
            get
            {
                return this.mKategorien.Count;
            }
        }
        public List<KategorieDaten> Items
        {
            get
            {
                return this.mKategorien;
            }
        }

        /// <summary>
        /// Checks the roots directly first, then searches each root's subtree. Returns null when no
        /// node has the ID.
        /// </summary>
        public KategorieDaten ItemById(int KatID)
        {
            KategorieDaten retVal = mKategorien.Where(kat => kat.ID == KatID).FirstOrDefault();
            if (retVal == null)
            {
                foreach(KategorieDaten kat in mKategorien)
                {
                    retVal = kat.ItemById(KatID);
                    if (retVal != null)
                    {
                        break;
                    }
                }
            }
            return retVal;
        }

        public void Fill(Connection conn)
        {
            this.Fill(conn, true, true);
        }
        public void Fill(Connection conn, bool AddUmbuchung)
        {
            this.Fill(conn, AddUmbuchung, true);
        }
        public void Fill(Connection conn, bool AddUmbuchung, bool AddKeine)
        {
            try
            {
                // ParentID whose node is cached in Base, so consecutive rows with the same parent
                // skip the ItemById lookup. It is updated only after a successful attach.
                int Ebene = 0;
                KategorieDaten Base = null;
                // Rows whose parent is not in the tree yet. Example: a row with Parent 7 sorts
                // before row 7 itself when row 7 has Parent 50, so it waits here until row 7 is
                // attached.
                List<KategorieDaten> Others = new List<KategorieDaten>();

                this.Clear();
                RecordSet rs = new RecordSet("SELECT * FROM Kategorien ORDER BY Parent", conn);
                while (!rs.EOF)
                {
                    KategorieDaten Kat = new KategorieDaten();
                    this.TotalCount++;
                    Kat.ID = rs.GetLong("ID");
                    Kat.Name = rs.GetValue("Kategorie");
                    Kat.Einnahme = rs.GetBool("Einnahmen");
                    Kat.ParentID = rs.GetLong("Parent");
                    Kat.Stand = rs.GetLong("Stand");
                    // A stored value of 0 means active, and any other value means inactive.
                    Kat.Aktiv = (rs.GetLong("Aktiv") == 0);
                    Kat.Zuletzt = rs.GetValue("Zuletzt");
                    if (Kat.ParentID == 0)
                    {
                        mKategorien.Add(Kat);
                    }
                    else
                    {
                        if (Ebene != Kat.ParentID)
                        {
                            Base = this.ItemById(Kat.ParentID);
                        }
                        if (Base == null)
                        {
                            Others.Add(Kat);
                        }
                        else
                        {

                            Base.Childs.Add(Kat);
                            Ebene = Kat.ParentID;
                        }
                    }
                    rs.MoveNext();
                }
                int LastOtherCount = Others.Count;
                // Repeats passes over the waiting rows while each pass attaches at least one.
                // Removal leaves i unchanged because the next row shifts into slot i.
                while (LastOtherCount > 0)
                {
                    int i = 0;
                    while (i < Others.Count)
                    {
                        KategorieDaten kat = Others[i];
                        Base = this.ItemById(kat.ParentID);
                        if (Base != null)
                        {
                            Base.Childs.Add(kat);
                            Others.Remove(kat);
                        }
                        else
                            i++;
                    }
                    if (LastOtherCount == Others.Count)
                    {
                        break;
                    }
                    LastOtherCount = Others.Count;
                }
                // Rows whose parent never appeared, including rows in a parent cycle, become
                // roots.
                foreach (KategorieDaten kat in Others)
                {
                    mKategorien.Add(kat);
                }
                Others.Clear();
                mKategorien.Sort(new KatComparer());
                foreach (KategorieDaten kat in mKategorien)
                {
                    kat.Sort();
                }
                // Each pseudo entry is inserted at index 0 and (Keine) goes in last, so the order
                // becomes (Keine), (Umbuchung), then the sorted roots. Neither entry counts toward
                // TotalCount.
                if (AddUmbuchung)
                {
                    KategorieDaten kat = new KategorieDaten();
                    kat.Name = "(Umbuchung)";
                    kat.ID = MibelixKategorien.ID_UMB;
                    kat.ParentID = 0;
                    kat.Aktiv = true;
                    mKategorien.Insert(0, kat);
                }
                if (AddKeine)
                {
                    KategorieDaten kat = new KategorieDaten();
                    kat.Name = "(Keine)";
                    kat.ID = MibelixKategorien.ID_LEER_EIN;
                    kat.ParentID = 0;
                    kat.Aktiv = true;
                    mKategorien.Insert(0, kat);
                }

            }
            catch (Exception ex)
            {
                // On error the message is shown and the tree keeps whatever was loaded so far.
                MessageBox.Show(ex.Message, "FillKategorien");
            }
        }
        /// <summary>
        /// ZuletztHbci is set only when ZuletztMonate is positive. SuchText is lower-cased in place
        /// on the caller's filter object.
        /// </summary>
        public void Filter(MibelixKatFilter filter)
        {
            try
            {
                KatFilter.Clear();
                if (filter.ZuletztMonate > 0)
                {
                    filter.ZuletztHbci = MibelixProcs.ConvDate2Hbci(DateTime.Today.AddMonths(-filter.ZuletztMonate));
                }
                if (filter.SuchText != null && filter.SuchText.Length > 0)
                {
                    filter.SuchText = filter.SuchText.ToLower();
                }
                foreach (KategorieDaten kat in mKategorien)
                {
                    kat.Filter(filter, KatFilter);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Filter");
            }
        }
        public void FilterUsedKats()
        {
            try
            {
                KatFilter.Clear();
                foreach (KategorieDaten kat in mKategorien)
                {
                    kat.FilterUsedKats(KatFilter);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "FilterUsedKats");
            }
        }

        /// <summary>
        /// Builds a colon-separated path from the top ancestor down. Example: ID 12 "Auto" under ID
        /// 5 "Mobil", whose ParentID is 0, gives "Mobil:Auto". A missing ancestor ends the walk
        /// without adding a part, and an unknown ID returns "".
        /// </summary>
        public string FullName(int ID)
        {
            string Name = "";
            int Ebene = 10; // Überlauf-Begrenzung bei zyklischen Parent-Referenzen
            KategorieDaten kat = this.ItemById(ID);
            if (kat != null)
            {
                Name = kat.Name;
                for (int parent = kat.ParentID; parent > 0 && Ebene > 0; Name = kat.Name + ":" + Name, parent = kat.ParentID, Ebene--)
                {
                    kat = this.ItemById(parent);
                    if (kat == null)
                    {
                        break;
                    }
                }
            }
            return Name;
        }
        /// <summary>
        /// Searches the roots first, then each subtree, and returns 0 when nothing matches.
        /// </summary>
        public int IdByName(string KatName, int Parent)
        {
            KategorieDaten found = mKategorien.Where(kat => kat.Name == KatName && kat.ParentID == Parent).FirstOrDefault();
            int KatID = 0;
            if (found != null)
            {
                KatID = found.ID;
            }
            else
            {
                foreach (KategorieDaten Item in mKategorien)
                {
                    KatID = Item.IdByName(KatName, Parent);
                    if (KatID > 0)
                    {
                        break;
                    }
                }
            }
            return KatID;
        }

        /// <summary>
        /// Both empty-category IDs read as an empty name, the same as an unknown ID.
        /// </summary>
        public string NameByID(int ID)
        {
            KategorieDaten kat = this.ItemById(ID);
            if (kat != null)
            {
                if (kat.ID == MibelixKategorien.ID_LEER_EIN || kat.ID == MibelixKategorien.ID_LEER_AUS)
                {
                    return "";
                }
                return kat.Name;
            }
            return "";
        }

        /// <summary>
        /// Returns "" for an unknown ID, for a top-level category, and when the parent ID is not in
        /// the tree.
        /// </summary>
        public string ParentName(int ID)
        {
            KategorieDaten kat = this.ItemById(ID);
            if (kat != null)
            {
                int parentID = kat.ParentID;
                kat = parentID > 0 ? this.ItemById(parentID) : null;
                if (kat != null)
                {
                    return kat.Name;
                }
                return "";
            }
            return "";
        }

        /// <summary>
        /// One recordset over the whole table serves the recursive Save of every node. Update runs
        /// once after all nodes are written, then the recordset is closed.
        /// </summary>
        public void Save(Connection conn)
        {
            try
            {
                RecordSet rs = new RecordSet("SELECT * FROM Kategorien", conn);
                foreach (KategorieDaten kat in this.mKategorien)
                {
                    kat.Save(rs);
                }
                rs.Update();
                rs.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SaveKategorien");
            }
        }

        public int TotalCount { get; set; }

        public void Show(TreeView tv, bool AddUmbuchung)
        {
            Show(tv, AddUmbuchung, false);
        }
        /// <summary>
        /// The pseudo entries here are created fresh for the view and not added to mKategorien,
        /// with (Keine) placed before (Umbuchung). The category objects themselves become the
        /// tree's items.
        /// </summary>
        public void Show(TreeView tv, bool AddUmbuchung, bool AddKeine)
        {
            tv.Items.Clear();
            if (AddKeine)
            {
                KategorieDaten kat = new KategorieDaten();
                kat.Name = "(Keine)";
                kat.ID = MibelixKategorien.ID_LEER_EIN;
                AddRootItem(tv, kat);
            }
            if (AddUmbuchung)
            {
                KategorieDaten kat = new KategorieDaten();
                kat.Name = "(Umbuchung)";
                kat.ID = MibelixKategorien.ID_UMB;
                AddRootItem(tv, kat);
            }
            if (this.mKategorien.Count > 0)
            {
                foreach (KategorieDaten kat in this.mKategorien)
                {
                    AddRootItem(tv, kat);
                }
            }
        }
        public void Show(TreeView tv)
        {
            this.Show(tv, false);
        }
        private void AddRootItem(TreeView tv, KategorieDaten kat)
        {
            tv.Items.Add(kat);
        }
        /// <summary>
        /// Builds named TreeViewItems recursively through AddChilds, one level per call.
        /// </summary>
        private void AddItem(TreeViewItem parentItem, KategorieDaten kat)
        {
            TreeViewItem newItem = new TreeViewItem();
            newItem.Header = kat.Name;
            parentItem.Items.Add(newItem);
            if (kat.Childs.Count > 0)
                this.AddChilds(newItem, kat);
        }
        private void AddChilds(TreeViewItem parentItem, KategorieDaten parentKat)
        {
            foreach (KategorieDaten kat in parentKat.Childs)
            {
                this.AddItem(parentItem, kat);
            }
        }

        /// <summary>
        /// The grid is initialised with this whole object only when roots exist; otherwise it is
        /// left untouched.
        /// </summary>
        public void Show(MibelixHierarchieGrid grd)
        {
            if (this.mKategorien.Count > 0)
            {
                grd.Init(this, MibelixGridBase.eKategorieModus.UseItemSource, false, false);
            }
        }
    }

    /// <summary>
    /// Whenever y has ID 0 or below, x sorts after it. Otherwise income comes before expense, then
    /// names decide. Example: income "Gehalt" against expense "Auto" gives true.CompareTo(false) =
    /// 1, negated to -1, so "Gehalt" comes first.
    /// </summary>
    internal class KatComparer : IComparer<KategorieDaten>
    {
        public int Compare(KategorieDaten x, KategorieDaten y)
        {
            if (x == null)
            {
                if (y == null) return 0;
                return -1;
            }
            if (y == null) return 1;
            if (y.ID <= 0) return 1;
            int cmp = x.Einnahme.CompareTo(y.Einnahme);
            if (cmp != 0)
            {
                return -cmp;
            }
            return x.Name.CompareTo(y.Name);
        }
    }
}
