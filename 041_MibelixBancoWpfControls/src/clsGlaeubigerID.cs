/*
 * Keeps a list of creditor IDs, each with an optional name and a colon-separated list of account
 * ids, and stores the whole list in the single Daten row of the GlaeubigerId record type. Add is
 * the main entry point. When the premium creditor-ID function is allowed, it attaches the account
 * to the entry with that ID, creating the entry if needed, and strips the account from every entry
 * with a different ID. Otherwise it replaces the list with one bare entry. Add then calls Save.
 * Load rebuilds the list from the row, and GetIDByKonto resolves an account to its ID.
 */
using System.Collections.ObjectModel;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// One creditor ID with its name and the accounts assigned to it. Account membership is kept as
    /// text and changed only through AddKonto and RemoveKonto.
    /// </summary>
    public class clsGlaeubigerDaten
    {
        public string GlaeubigerID { get; set; }
        public string Name { get; set; }
        public string Konten { get; set; }            //colon-seperated list of konto-ids

        /// <summary>
        /// Appends the account only when it is not already listed. With Konten "3:7", adding 9
        /// gives "3:7:9" and adding 7 leaves it unchanged. A null or empty list becomes just "9".
        /// Any exception is swallowed.
        /// </summary>
        public void AddKonto(int KontoID)
        {
            try
            {
                string kID = KontoID.ToString();
                if (!string.IsNullOrEmpty(Konten))
                {
                    if (!HasKonto(KontoID))
                    {
                        Konten = Konten + ":" + kID;
                    }
                }
                else
                {
                    Konten = kID;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Rebuilds the list without the given account. With Konten "3:7:9", removing 7 gives
        /// "3:9". Parts that are not integers are dropped during the rebuild.
        /// </summary>
        public void RemoveKonto(int KontoID)
        {
            if (!string.IsNullOrEmpty(Konten))
            {
                if (HasKonto(KontoID))
                {
                    string kID = KontoID.ToString();
                    string[] kontos = Konten.Split(':');
                    // Resetting to empty makes the first re-added account take AddKonto's empty
                    // branch, so no leading colon appears.
                    Konten = "";
                    for (int y = 0; y < kontos.Length; y++)
                    {
                        int otherKonto;
                        if (kontos[y] != kID && int.TryParse(kontos[y], out otherKonto))
                        {
                            AddKonto(otherKonto);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Matches whole parts as text, so account 1 does not match "12". A null list gives false.
        /// An empty list splits into one empty part, which never matches.
        /// </summary>
        public bool HasKonto(int KontoID)
        {
            string[] kontos = null;
            string sKonto = KontoID.ToString();
            if (Konten == null)
            {
                return false;
            }
            else
            {
                kontos = Konten.Split(':');
                for (int x = 0; x < kontos.Length; x++)
                {
                    if (kontos[x] == sKonto)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
    /// <summary>
    /// The creditor-ID list plus its load and save logic against the Daten table.
    /// </summary>
    public class clsGlaeubigerID
    {
        /// <summary>
        /// Separates ID, name and accounts inside one stored record; records are separated by tabs,
        /// as in "ID~Name~3:7".
        /// </summary>
        private const char TRENN = '~';
        ObservableCollection<clsGlaeubigerDaten> mDaten = new ObservableCollection<clsGlaeubigerDaten>();
        public void Add(string ID, int KontoID, Mibelix.Banco.Db.Connection Db)
        {
            try
            {
                clsGlaeubigerDaten Daten =null;
                bool EintragExists = false;
                // Premium path. The first entry with a matching ID receives the account.
                if (Option.BralaLia.IsAllowed(Option.BralaLia.mibelixFunctions.PremiumGlaeubigerId))
                {
                    //Allow more than one entry
                    for (int x = 0; x < mDaten.Count; x++)
                    {
                        Daten = mDaten[x];
                        if (Daten.GlaeubigerID==ID)
                        {
                            EintragExists = true;
                            break;
                        }
                    }
                    if (EintragExists)
                    {
                        Daten.AddKonto(KontoID);
                    }
                    else
                    {
                        Daten = new clsGlaeubigerDaten();
                        Daten.GlaeubigerID = ID;
                        Daten.AddKonto(KontoID);
                        mDaten.Add(Daten);
                        Daten = null;
                    }
                    //check for same id holded by another account
                    for (int x = 0; x < mDaten.Count; x++)
                    {
                        Daten = mDaten[x];
                        if (Daten.GlaeubigerID != ID)
                        {
                            Daten.RemoveKonto(KontoID);
                        }
                    }
                }
                else
                {
                    //free user has 1 entry only
                    Clear();
                    // The single entry gets no account attached. GetIDByKonto still returns its ID
                    // for any account, because one entry is its default.
                    Daten = new clsGlaeubigerDaten();
                    Daten.GlaeubigerID = ID;
                    mDaten.Add(Daten);
                    Daten = null;
                }
                // Any exception in Add is swallowed silently; Save shows its own error message
                // box.
                Save(Db);
            }
            catch (System.Exception)
            {

            }
        }
        public void AddItem(clsGlaeubigerDaten oID)
        {
            mDaten.Add(oID);
        }
        /// <summary>
        /// Empties the list; ObservableCollection then raises a reset notification to any bound
        /// view.
        /// </summary>
        public void Clear()
        {
            while (mDaten.Count > 0)
            {
                mDaten.Clear();
            }
        }
        public int Count
        {
            get
            {
                return mDaten.Count;
            }
        }
        /// <summary>
        /// Starts with the first entry's ID as the default. When there are several entries, the
        /// first entry holding the account wins. With entries A{3} and B{7}, account 7 gives B and
        /// account 5 gives A. An empty list gives "".
        /// </summary>
        public string GetIDByKonto(int KontoID)
        {
            try
            {
                string TEST = "";
                if (mDaten.Count > 0)
                {
                    TEST = Item(0).GlaeubigerID;
                    if(mDaten.Count >1)
                    {
                        for (int x = 0; x < mDaten.Count; x++)
                        {
                            if (Item(x).HasKonto(KontoID))
                            {
                                TEST = Item(x).GlaeubigerID;
                                break;
                            }
                        }
                    }
                }
                return TEST;
            }
            catch (System.Exception)
            {
                return "";
            }
        }
        public ObservableCollection<clsGlaeubigerDaten> Items
        {
            get
            {
                return mDaten;
            }
        }
        /// <summary>
        /// An out-of-range index returns null instead of throwing, so callers must check the
        /// result.
        /// </summary>
        public clsGlaeubigerDaten Item(int Index)
        {
            try
            {
                return mDaten[Index];
            }
            catch (System.Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Clears the list, then reads the first row of the GlaeubigerId type. The stored text is
        /// split on tabs into records and each record on '~'. Records with fewer fields leave Name
        /// or Konten null. Errors are shown in a message box and leave whatever was read so far.
        /// </summary>
        public void Load(Mibelix.Banco.Db.Connection Db)
        {
            try
            {
                Mibelix.Banco.Db.RecordSet rsDaten;
                string sDaten = "";
                rsDaten = new Mibelix.Banco.Db.RecordSet();
                Clear();
                rsDaten.Open("select * from Daten where Typ = " + ((int)Mibelix.Banco.Serialize.mibelixRecordTypes.GlaeubigerId).ToString(), Db);
                if (!rsDaten.EOF)
                {
                    rsDaten.MoveFirst();
                    sDaten = rsDaten.GetValue("Daten");
                }
                // A missing row or a blank value leaves the list empty.
                if (!string.IsNullOrWhiteSpace(sDaten))
                {
                    string[] dArr = sDaten.Split('\t');
                    for (int x = 0; x < dArr.Length; x++)
                    {
                        if (dArr[x] != "")
                        {
                            string[] dArr2 = dArr[x].Split(TRENN);
                            clsGlaeubigerDaten daten = new clsGlaeubigerDaten();
                            daten.GlaeubigerID = dArr2[0];
                            if (dArr2.Length > 1)
                            {
                                daten.Name = dArr2[1];
                                if (dArr2.Length > 2)
                                {
                                    daten.Konten = dArr2[2];
                                }
                            }
                            mDaten.Add(daten);
                            daten = null;
                        }
                    }
                }
            }
            catch (System.Exception Ex)
            {
                System.Windows.MessageBox.Show(Ex.Message, "GID Load");
            }
        }
        /// <summary>
        /// Writes the list into the single GlaeubigerId row, creating it with the next ID (current
        /// maximum plus one) when absent. Premium users store every record. Others store only the
        /// first ID.
        /// </summary>
        public void Save(Mibelix.Banco.Db.Connection Db)
        {
            try
            {
                Mibelix.Banco.Db.RecordSet rsDaten = new Mibelix.Banco.Db.RecordSet();
                rsDaten.Open("select * from Daten where Typ = " + ((int)Mibelix.Banco.Serialize.mibelixRecordTypes.GlaeubigerId).ToString(), Db);
                if (rsDaten.EOF)
                {
                    Mibelix.Banco.Db.RecordSet rsTEMP = new Mibelix.Banco.Db.RecordSet();
                    int Max = rsTEMP.GetMax("ID", "Daten", Db) + 1;
                    rsTEMP = null;
                    rsDaten.AddNew();
                    rsDaten.SetLong("ID", Max);
                    rsDaten.SetLong("Typ", (int)Mibelix.Banco.Serialize.mibelixRecordTypes.GlaeubigerId);
                }
                else
                {
                    rsDaten.MoveFirst();
                }
                if (Option.BralaLia.IsAllowed(Option.BralaLia.mibelixFunctions.PremiumGlaeubigerId))
                {
                    System.Text.StringBuilder sDaten = new System.Text.StringBuilder();
                    for (int x = 0; x < mDaten.Count; x++)
                    {
                        sDaten.Append(Item(x).GlaeubigerID + TRENN);
                        sDaten.Append(Item(x).Name + TRENN);
                        sDaten.Append(Item(x).Konten);
                        // The condition holds for every index in the loop, so each record, the
                        // last included, ends with a tab. Load skips the empty piece this leaves.
                        if (x < mDaten.Count)
                        {
                            sDaten.Append('\t');
                        }
                    }
                    rsDaten.SetValue("Daten", sDaten.ToString());
                }
                else
                {
                    // Only the first ID is stored, with no name or accounts. Load reads this back
                    // as a single entry.
                    rsDaten.SetValue("Daten", Item(0).GlaeubigerID);
                }
                rsDaten.Update();
                rsDaten.Close();
            }
            catch (System.Exception Ex)
            {
                System.Windows.MessageBox.Show("Fehler bei Speichern der Gläubiger-ID:\n" + Ex.ToString(), "Gläubiger-ID");
            }
        }
    }    
}
