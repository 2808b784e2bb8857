/*
 * Applies user-defined booking rules to bank transactions stored in the Umsätze table. Rules are
 * loaded once from a record set; each selected transaction row is then read into a MibelixUmsatz,
 * matched by CheckRegel and changed by Zuweisen, and the changed fields are written back.
 * RegelnAnwenden and RegelnCheckVorschau first copy the transaction's normalized text, amount and
 * counter-account into the m-fields that CheckRegel reads, so they must run before it for each
 * transaction. In direct mode UmsRegelnAnwenden writes results at once; in preview mode each match
 * becomes a MibelixRegelVorschau entry, and only entries confirmed in the preview dialog are
 * applied. Depending on the rule type, Zuweisen sets category, marker, note or name, moves purpose
 * text into the name, or inserts counter-bookings and split rows through Umbuchung and
 * Splittbuchung.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mibelix.Banco.Db;
using System.Windows.Documents;
using System.Windows;
using Mibelix.Banco.Procs;


namespace Mibelix.Banco.Parser
{
    public class MibelixRegeln
    {
        /// <summary>
        /// Database connection taken from the rule record set. RegelnAnwenden and
        /// RegelnCheckVorschau replace it with the connection they are given, and the queries in
        /// UmsRegelnAnwenden, Umbuchung and Splittbuchung run on it.
        /// </summary>
        Connection mDB;
        /// <summary>
        /// The fields from here to mBLZ hold the normalized values of the transaction being
        /// checked. RegelnAnwenden or RegelnCheckVorschau fills them and CheckRegel reads them.
        /// Mandate reference, name, purpose text and booking text are upper-cased, mBet is the raw
        /// amount string, and mKto and mBLZ hold the counter-account and bank code.
        /// </summary>
        string mMREF = "";
        string mEmpf = "";
        string mVWZ = "";
        string mBText = "";
        string mBet = "";
        string mKto = "";
        string mBLZ = "";
        /// <summary>
        /// Rules in record-set order; matching rules are applied in this order. The
        /// UmsRegelnAnwenden methods may replace it with a subset, which then stays for all later
        /// calls on this instance.
        /// </summary>
        List<MibelixRegel> m_regeln = new List<MibelixRegel>();
        /// <summary>
        /// Preview entries, one per matching rule and transaction, handed to the preview dialog.
        /// </summary>
        List<MibelixRegelVorschau> m_regelnVorschau = new List<MibelixRegelVorschau>();
        /// <summary>
        /// Category list used by Zuweisen to log category names and mark categories as used;
        /// recreated by UmsRegelnAnwenden and by each RegelnAnwenden call.
        /// </summary>
        Mibelix.Banco.Procs.MibelixKategorien mKat = null;

        /// <summary>
        /// Loads all rules at construction; with bSort the Nr column is renumbered as well (see
        /// Fill).
        /// </summary>
        public MibelixRegeln(RecordSet rs, bool bSort = false)
        {
            mDB = rs.Conn;
            Fill(rs, bSort);
        }

        /// <summary>
        /// Copies every row of rs into a MibelixRegel and returns true. With bSort, Nr is rewritten
        /// to the running position 1, 2, 3 … in record-set order, and only rows whose Nr differs
        /// get a new value; e.g. stored Nr values 1, 3, 4 become 1, 2, 3, and only the last two
        /// rows are changed.
        /// </summary>
        private bool Fill(RecordSet rs, bool bSort){
            int n = 0;
            m_regeln.Clear();
            rs.MoveFirst();
            while (!rs.EOF)
            {
                MibelixRegel regel = new MibelixRegel();
                regel.RegelID = rs.GetLong("ID");
                regel.Nr = rs.GetLong("Nr");
                regel.KontoID = rs.GetLong("KontoID");
                regel.KatID = rs.GetLong("KatID");
                regel.Typ = rs.GetLong("Typ");
                regel.Regel = rs.GetValue("Regel");
                regel.Daten = rs.GetValue("Daten");
                if(bSort){
                   n++;
                    if (regel.Nr != n){
                        regel.Nr = n;
                        rs.SetLong("Nr", n);
                    }
                }
                m_regeln.Add(regel);
                rs.MoveNext();
            }
            // A single Update after the loop writes the renumbered Nr values; without bSort no
            // Update is called.
            if (bSort)
                rs.Update();
            return true;
        }

        /// <summary>
        /// Returns the shared Logger's log text.
        /// </summary>
        public string Log
        {
            get { return Logger.Log; }
        }

        public void LogRegeln(){
            Logger.WriteLog("Alle Regeln");
            foreach (MibelixRegel regel in m_regeln)
            {
                Logger.WriteLog("Regel: " + regel.Regel);
            }
        }

        /// <summary>
        /// Reports the program-wide cancel flag, the same one the progress loops check.
        /// </summary>
        public bool IsCanceled()
        {
            return clsGlobal.bPrgCancel;
        }

        /// <summary>
        /// Same as the overload below with rule type 0, which is only passed on to the preview
        /// dialog.
        /// </summary>
        public int UmsRegelnAnwenden(int[] RegelIDs, System.Windows.Window winOwner = null, int KontoID = 0, bool bAlleKat = false, bool bVorschau = false)
        {
            return UmsRegelnAnwenden(0, RegelIDs, winOwner, KontoID, bAlleKat, bVorschau);
        }

        /// <summary>
        /// Runs the selected rules over all transactions, or over one account when KontoID &gt; 0.
        /// It returns how many transactions a rule changed, 0 on cancel, and the count reached so
        /// far on an error. With bVorschau the work goes to UmsRegelnAnwendenMitVorschau, which may
        /// also return -1. With bAlleKat each transaction is checked as if it had no category, so
        /// category rules can replace existing ones.
        /// </summary>
        public int UmsRegelnAnwenden(int Typ, int[] RegelIDs, System.Windows.Window winOwner = null, int KontoID = 0, bool bAlleKat = false, bool bVorschau = false)
        {
            Logger.CheckIfLog();
            // Created here before either path, because Zuweisen in the preview path reads mKat
            // without creating it.
            mKat = new MibelixKategorien(mDB);
            if (bVorschau)
                return UmsRegelnAnwendenMitVorschau(Typ, RegelIDs, KontoID, bAlleKat, winOwner);

            int nUmsCount = 0;
            int n = 0;
            int nUpdated = 0;
            MibelixUmsatz ums;

            // When the number of requested IDs differs from the number of loaded rules, m_regeln
            // is replaced by the rules whose RegelID appears in RegelIDs, in the order of
            // RegelIDs. IDs without a rule are dropped, and a repeated ID adds its rule twice.
            if (RegelIDs.Count() != m_regeln.Count)
            {
                List<MibelixRegel> rtmp = new List<MibelixRegel>();
                for(int i = 0; i < RegelIDs.Count(); i++)
                {
                    foreach(MibelixRegel regel in m_regeln)
                    {
                        if (regel.RegelID == RegelIDs[i])
                        {
                            rtmp.Add(regel);
                            break;
                        }
                    }
                }
                m_regeln = rtmp;
            }

            ums = new MibelixUmsatz();
            // Progress is updated every 100 rows and is closed on the normal end, on cancel and on
            // error.
            clsGlobal.NewProgress("Regeln anwenden", "Umsätze durchsuchen", false);
            try
            {
                string qry = "SELECT * FROM Umsätze";
                // Without an account filter, transactions of all accounts are read.
                if (KontoID > 0)
                    qry += " where KontoID = " + KontoID.ToString();

                using (RecordSet rs = new RecordSet(qry, mDB))
                {
                    rs.MoveFirst();
                    nUmsCount = rs.RecordCount;
                    while (!rs.EOF)
                    {
                        ums = new MibelixUmsatz();
                        ums.Flags = rs.GetLong("Flags");
                        ums.Name.SetAll(rs.GetValue("Name"));
                        ums.Buchungsdatum = rs.GetValue("BuchungsDatum");
                        ums.BuchungsID = rs.GetValue("BuchungsID");
                        ums.Buchungstext = rs.GetValue("Buchungstext");
                        ums.Betrag.Wert = rs.GetValue("Betrag");
                        ums.VWZ.SetAll(rs.GetValue("Vwz"));
                        ums.GegenKonto.Nummer = rs.GetValue("KontoNummer");
                        ums.GegenKonto.BLZ = rs.GetValue("BLZ_Konto");
                        ums.EditStatus = rs.GetLong("EditStatus");
                        // A category of 0 lets Zuweisen case 0 assign a new one, because it only
                        // fills categories that are not above 0.
                        if (bAlleKat)
                            ums.Kategorie = 0;
                        else
                            ums.Kategorie = rs.GetLong("Kategorie");
                        ums.Regeln = "";
                        ums.RegelAngewendet = false;
                        ums.UmbID = rs.GetLong("UmbID");
                        ums.MandatsRef = rs.GetValue("MandatsRef");
                        ums.Notiz = rs.GetValue("Notiz");
                        // RegelnAnwenden returns true exactly when it sets RegelAngewendet, so
                        // both checks agree and nUpdated counts the changed rows.
                        if (RegelnAnwenden(rs.GetLong("KontoID"), ums, mDB))
                        {
                            if(ums.RegelAngewendet){
                                rs.SetLong("Flags", ums.Flags);
                                // A category of 0 is not written, so a row read with bAlleKat
                                // keeps its stored category when no category rule matched.
                                if (ums.Kategorie != 0)
                                    rs.SetLong("Kategorie", ums.Kategorie);
                                rs.SetValue("Vwz", ums.VWZ.GetAll());
                                rs.SetValue("Name", ums.Name.GetAll());
                                rs.SetLong("UmbID", ums.UmbID);
                                rs.SetLong("EditStatus", ums.EditStatus);
                                rs.SetValue("Notiz", ums.Notiz);
                                rs.SetValue("Regeln", ums.Regeln);
                            }
                            nUpdated++;
                        }
                        rs.MoveNext();
                        n++;
                        // Example: after 300 of 1200 rows the bar shows 300*100/1200 = 25 percent.
                        // The cancel flag is only checked at these steps.
                        if (n % 100 == 0)
                        {
                            clsGlobal.SetProgress(n*100/nUmsCount, "Umsätze durchsuchen");
                            // On cancel the method returns 0 before the final Update call.
                            if (clsGlobal.bPrgCancel)
                            {
                                clsGlobal.CloseProgress();
                                return 0;
                            }
                        }
                    }
                    // Update is called once, after all rows have been visited.
                    rs.Update();
                }
                clsGlobal.CloseProgress();
            }catch (Exception e){
                clsGlobal.CloseProgress();
                MessageBox.Show("Ein Fehler ist aufgetreten!\r\n" + e.Message, "UmsRegelnAnwenden", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return nUpdated;
        }

        /// <summary>
        /// Preview variant. It collects every rule match as a MibelixRegelVorschau entry without
        /// changing rows, shows the entries in frmRegelVorschau, and on confirmation applies the
        /// returned entries to their rows. It returns the number of applied entries, 0 when nothing
        /// matched or on cancel, and -1 when the dialog is not confirmed. mKat must be set first,
        /// as UmsRegelnAnwenden does before delegating here.
        /// </summary>
        public int UmsRegelnAnwendenMitVorschau(int Typ, int[] RegelIDs, int KontoID, bool bAlleKat, Window winOwner)
        {
            int nUmsCount = 0;
            int n = 0;
            int nUpdated = 0;
            MibelixUmsatz ums;

            // Same rule narrowing as in UmsRegelnAnwenden; the result also replaces m_regeln.
            if (RegelIDs.Count() != m_regeln.Count)
            {
                List<MibelixRegel> rtmp = new List<MibelixRegel>();
                for (int i = 0; i < RegelIDs.Count(); i++)
                {
                    foreach (MibelixRegel regel in m_regeln)
                    {
                        if (regel.RegelID == RegelIDs[i])
                        {
                            rtmp.Add(regel);
                            break;
                        }
                    }
                }
                m_regeln = rtmp;
            }

            // The preview list is rebuilt on each run, so entries from an earlier preview are
            // dropped.
            m_regelnVorschau = new List<MibelixRegelVorschau>();

            ums = new MibelixUmsatz();
            clsGlobal.NewProgress("Regeln anwenden", "Umsätze durchsuchen", false);
            try
            {
                string qry = "SELECT * FROM Umsätze";
                // Unless bAlleKat is set, only rows without a category are read: Kategorie < 1
                // with an account filter, Kategorie = 0 without one. With bAlleKat and no account,
                // every row is read. The stored category is loaded unchanged and becomes the
                // entry's old category.
                if (KontoID > 0){
                    if (bAlleKat)
                        qry += " where KontoID = " + KontoID.ToString();
                    else
                        qry += " where Kategorie < 1 and KontoID = " + KontoID.ToString();
                }
                else if(!bAlleKat )
                    qry += " where Kategorie = 0";
                
                using (RecordSet rs = new RecordSet(qry, mDB))
                {
                    rs.MoveFirst();
                    nUmsCount = rs.RecordCount; 
                    while (!rs.EOF)
                    {
                        ums = new MibelixUmsatz();
                        ums.ID = rs.GetLong("ID");
                        ums.Flags = rs.GetLong("Flags");
                        ums.Name.SetAll(rs.GetValue("Name"));
                        ums.Buchungsdatum = rs.GetValue("BuchungsDatum");
                        ums.BuchungsID = rs.GetValue("BuchungsID");
                        ums.Buchungstext = rs.GetValue("Buchungstext");
                        ums.Betrag.Wert = rs.GetValue("Betrag");
                        ums.VWZ.SetAll(rs.GetValue("Vwz"));
                        ums.GegenKonto.Nummer = rs.GetValue("KontoNummer");
                        ums.GegenKonto.BLZ = rs.GetValue("BLZ_Konto");
                        ums.EditStatus = rs.GetLong("EditStatus");
                        ums.Kategorie = rs.GetLong("Kategorie");
                        ums.Regeln = "";
                        ums.RegelAngewendet = false;
                        ums.UmbID = rs.GetLong("UmbID");
                        ums.MandatsRef = rs.GetValue("MandatsRef");
                        ums.Notiz = rs.GetValue("Notiz");
                        // This pass only collects entries and changes no row; nUpdated counts
                        // transactions with at least one match.
                        if (RegelnCheckVorschau(rs.GetLong("KontoID"), ums, mDB))
                        {
                            nUpdated++;
                        }
                        rs.MoveNext();
                        n++;
                        if (n % 100 == 0)
                        {
                            clsGlobal.SetProgress(n * 100 / nUmsCount, "Umsätze durchsuchen");
                            if (clsGlobal.bPrgCancel)
                            {
                                clsGlobal.CloseProgress();
                                return 0;
                            }
                        }
                    }
                    // The progress window is closed before the modal dialog opens.
                    clsGlobal.CloseProgress();
                    if (nUpdated > 0)
                    {
                        // The category list is placed in clsGlobal before the dialog is shown.
                        clsGlobal.mKat = mKat;
                        var frmVor = new frmRegelVorschau(this, Typ, m_regelnVorschau, mDB);
                        frmVor.Owner = winOwner;
                        frmVor.ShowDialog();
                        // From here on, nUpdated counts applied entries instead of matching
                        // transactions.
                        nUpdated = 0;
                        // If the dialog is not confirmed, the method returns -1 without writing
                        // anything.
                        if (frmVor.DialogResult.Value)
                        {
                            // The list returned by the dialog replaces the collected one. Each
                            // entry is applied on its own, so a row matched by several rules is
                            // written once per entry.
                            m_regelnVorschau = frmVor.UmsListe;
                            foreach (MibelixRegelVorschau vor in m_regelnVorschau)
                            {
                                ums = vor.Ums;
                                // Find starts from the first row, and the entry is applied only
                                // when the record set is not at EOF afterwards.
                                rs.MoveFirst();
                                rs.Find("ID", ums.ID.ToString());
                                if (!rs.EOF)
                                {
                                   // Zuweisen case 0 only assigns when the category is not above
                                   // 0, so resetting it first lets the category rule apply to a
                                   // row that already has one.
                                   if (vor.Regel.Typ == 0)
                                        ums.Kategorie = 0; //Kat-Regeln: erst Kat auf 0, dann erst Zuweisen!
                                    // The KontoID passed here is the transaction's own account.
                                    // Umbuchung uses the rule's KatID instead, but Splittbuchung
                                    // uses this value as the account.
                                    Zuweisen(vor.KontoID, vor.Regel, ums);
                                    rs.SetLong("Flags", ums.Flags);
                                    // The stored category comes from the entry's KatIDNew, not
                                    // from ums.Kategorie.
                                    if (vor.Regel.Typ == 0) //Kat-Regeln: Kat zuweisen!
                                        rs.SetLong("Kategorie", vor.KatIDNew);
                                    rs.SetValue("Vwz", ums.VWZ.GetAll());
                                    rs.SetValue("Name", ums.Name.GetAll());
                                    rs.SetLong("UmbID", ums.UmbID);
                                    rs.SetLong("EditStatus", ums.EditStatus);
                                    rs.SetValue("Notiz", ums.Notiz);
                                    rs.SetValue("Regeln", ums.Regeln);
                                    nUpdated++;
                                }
                            }
                            // Update runs once, after all confirmed entries are set.
                            rs.Update();
                        }
                        else
                            return -1;
                    }
                }
            }
            catch (Exception e)
            {
                clsGlobal.CloseProgress();
                MessageBox.Show("Ein Fehler ist aufgetreten!\r\n" + e.Message, "UmsRegelnAnwenden", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return nUpdated;
        }

        /// <summary>
        /// Checks every rule that applies to the transaction's account and runs Zuweisen for each
        /// match, in m_regeln order. It sets ums.RegelAngewendet and returns true when at least one
        /// Zuweisen returned true. Each rule that writes ums.Regeln replaces the previous text, so
        /// only the last tag remains. For category rules the first match wins, since later ones
        /// find the category already set.
        /// </summary>
        public bool RegelnAnwenden(long KontoID, MibelixUmsatz ums, Connection DB)
        {
            // A new category list is loaded for every transaction checked here.
            mKat = new MibelixKategorien(mDB);

            long nRegelKontoID = 0;
            // The passed connection replaces mDB for this call and all later ones.
            mDB = DB;
            bool bUpdated = false;
            // Normalization for CheckRegel: name lines are joined with spaces and upper-cased. The
            // purpose text is upper-cased with tabs and spaces removed, so "Miete Jan 2" becomes
            // "MIETEJAN2". A null booking text or mandate reference becomes empty.
            mEmpf = ums.Name.GetAll(" ").ToUpper();
            mVWZ = ums.VWZ.AsString.ToUpper().Replace('\t',' ').Replace(" ","");
            mBet = ums.Betrag.Wert;
            mBText = ums.Buchungstext == null ? "" : ums.Buchungstext.ToUpper();
            mMREF = ums.MandatsRef == null ? "" : ums.MandatsRef.ToUpper();
            // The counter-account prefers IBAN over account number, and the bank code prefers BIC
            // over BLZ. Both fall back to an empty string, which an L rule part treats as empty.
            mKto = !string.IsNullOrEmpty(ums.GegenKonto.IBAN) ? ums.GegenKonto.IBAN : !string.IsNullOrEmpty(ums.GegenKonto.Nummer) ? ums.GegenKonto.Nummer : "";
            mBLZ = !string.IsNullOrEmpty(ums.GegenKonto.BIC) ? ums.GegenKonto.BIC : !string.IsNullOrEmpty(ums.GegenKonto.BLZ) ? ums.GegenKonto.BLZ : "";

            Logger.WriteLog("UmsSuchen: " + mEmpf + " : " + mVWZ);
            foreach (MibelixRegel regel in m_regeln)
            {
                // A rule with KontoID > 0 only applies to that account; 0 or below applies to
                // every account. Example: for a transaction on account 5, a rule on account 3 is
                // skipped and a rule with KontoID 0 is checked.
                nRegelKontoID = regel.KontoID > 0 ? regel.KontoID : KontoID;
                if (nRegelKontoID == KontoID)
                {
                    if (CheckRegel(regel))
                    {
                        Logger.WriteLog("Zuweisen: " + regel.Regel);
                        // Zuweisen gets the transaction's own account, which Splittbuchung uses as
                        // the account of the new split rows.
                        if (Zuweisen(KontoID, regel, ums))
                            bUpdated = true;
                    }
                }
            }
            ums.RegelAngewendet = bUpdated;
            return bUpdated;
        }




        /// <summary>
        /// Matches the same way as RegelnAnwenden, but instead of changing the transaction it adds
        /// one preview entry per matching rule and sets ums.RegelAnwendenVorschau. The same ums
        /// object is stored in every entry made for this transaction.
        /// </summary>
        public bool RegelnCheckVorschau(long KontoID, MibelixUmsatz ums, Connection DB)
        {

            long nRegelKontoID = 0;
            mDB = DB;
            bool bUpdated = false;
            mEmpf = ums.Name.GetAll(" ").ToUpper();
            mVWZ = ums.VWZ.AsString.ToUpper().Replace('\t', ' ').Replace(" ", "");
            mBet = ums.Betrag.Wert;
            mBText = ums.Buchungstext == null ? "" : ums.Buchungstext.ToUpper();
            mMREF = ums.MandatsRef == null ? "" : ums.MandatsRef.ToUpper();
            mKto = !string.IsNullOrEmpty(ums.GegenKonto.IBAN) ? ums.GegenKonto.IBAN : !string.IsNullOrEmpty(ums.GegenKonto.Nummer) ? ums.GegenKonto.Nummer : "";
            mBLZ = !string.IsNullOrEmpty(ums.GegenKonto.BIC) ? ums.GegenKonto.BIC : !string.IsNullOrEmpty(ums.GegenKonto.BLZ) ? ums.GegenKonto.BLZ : "";

            Logger.WriteLog("UmsSuchen: " + mEmpf + " : " + mVWZ);
            foreach (MibelixRegel regel in m_regeln)
            {
                nRegelKontoID = regel.KontoID > 0 ? regel.KontoID : KontoID;
                if (nRegelKontoID == KontoID)
                {
                    if (CheckRegel(regel))
                    {
                        Logger.WriteLog("Regel Check OK: " + regel.Regel + ", Typ: " + regel.Typ.ToString());
                        // Old and new category and note are kept side by side. NotizNew is always
                        // the rule's Daten, whatever the rule type.
                        MibelixRegelVorschau vor = new MibelixRegelVorschau();
                        vor.Checked = true;
                        vor.KontoID = KontoID;
                        vor.Name = ums.Name.GetFirst();
                        vor.VWZ = ums.VWZ.GetFirst();
                        vor.Betrag = MibelixProcs.FormatBetragOut(ums.Betrag.Wert);
                        vor.Buchungsdatum = MibelixProcs.ConvHbci2DateString(ums.Buchungsdatum);
                        vor.KatIDOld = ums.Kategorie;
                        vor.KatIDNew = regel.KatID;
                        vor.NotizOld = ums.Notiz;
                        vor.NotizNew = regel.Daten;
                        vor.Ums = ums;
                        vor.Regel = regel;
                        m_regelnVorschau.Add(vor);
                        bUpdated = true;
                    }
                }
            }
            ums.RegelAnwendenVorschau = bUpdated; //Flag für Preview
            return bUpdated;
        }

        /// <summary>
        /// CheckRegel         True = Regel stimmt
        /// </summary>
        /// <param name="regel"></param>
        /// <returns></returns>
        private bool CheckRegel(MibelixRegel regel)
        {
            // Evaluates one rule against the m-fields of the current transaction. Each
            // '~'-separated part has a field letter, then a comparison letter, then text up to
            // '*', then the compare value; e.g. "V=*MIETE" needs MIETE in the purpose text. All
            // evaluated parts must hold, and the first failing part ends with false. Skipped parts
            // leave the result true, so a rule whose parts are all skipped matches.
            int n = 0;
            char cRegel;
            string RT = "";
            string sCompVal = "";
            string sDatCompVal = "";
            // Starts as true; only a failing comparison or an exception makes the rule fail.
            bool bResult = true;
            double d1 = 0;
            double d2 = 0;

            //1. Kategorieregeln: einfacher regulärer Ausdruck ohne ~ aber auch mit ~ - es wird die erste Regel mit Gefunden verwendet
            //2. Prüfregeln:     mehrere reguläre Ausdrücke => alle müssen erfüllt sein

            try
            {
                //Regel zerlegen
                string[] sRegeln = regel.Regel.Split('~'); //mehrere Regeln => eingeschränkte Regelin!
                if (sRegeln.Count() == 0)
                {
                    regel.Typ = 2;
                    return bResult;
                }
                //einzelne Regelteile prüfen
                foreach (string sRegel in sRegeln)
                {
                    // n is the position of '*', and the text after it is the compare value; e.g.
                    // in "B<*100" n is 2 and the value is "100".
                    n = sRegel.IndexOf("*");
                    // An empty part, as produced by "~~" or an empty rule, throws here, and the
                    // catch below makes the whole rule fail.
                    cRegel = sRegel[0];

                    // For name rules (Typ 6) and Typ 2 rules, a part with 'L' as second character
                    // needs only the '*' and compares against an empty value. Any other part needs
                    // at least one character after '*' or is skipped.
                    if (regel.Typ == 6) //wenn Name prüfen und ersetzen!
                    {
                        if (n < 0)
                            continue;
                        if (sRegel[1] == 'L') //Gegenkonto gleich Leer
                        {
                            RT = sRegel.Substring(1, 1);
                            sCompVal = "";
                        }
                        else
                        {
                            if (sRegel.Length < (n + 2))
                                continue;
                            RT = sRegel.Substring(1, 1);
                            sCompVal = sRegel.Substring(n + 1);
                        }
                    }
                    else if(regel.Typ == 2){ //Prüfregel: immer Leer und gleich möglich
                        if (n < 0)
                            continue;
                        if (sRegel[1] == 'L') //Gegenkonto gleich Leer
                        {
                            RT = sRegel.Substring(1, 1);
                            sCompVal = "";
                        }
                        else
                        {
                            if (sRegel.Length < (n + 2))
                                continue;
                            RT = sRegel.Substring(1, 1);
                            sCompVal = sRegel.Substring(n + 1);
                        }
                    }
                    else
                    {
                        // For all other rule types, a part without '*' or with nothing after it is
                        // skipped, so an 'L' part only takes effect when some text follows the
                        // '*'.
                        if (sRegel.Length < n + 2 | n < 0)
                            continue;
                        RT = sRegel.Substring(1, 1);
                        sCompVal = sRegel.Substring(n + 1);
                    }

                    //Compare Value
                    //----------------
                    switch (cRegel)
                    {
                        // A searches one string built from name, purpose, booking text and mandate
                        // reference with spaces removed, followed by the amount string. The
                        // compare value is upper-cased and stripped of spaces to match.
                        case 'A':
                            sDatCompVal = (mEmpf + mVWZ + mBText + mMREF).Replace(" ", "");
                            sDatCompVal += mBet;
                            sCompVal = sCompVal.ToUpper().Replace(" ", "");
                            break;
                        // Name and booking text are compared with their spaces kept; only the
                        // compare value is upper-cased.
                        case 'E':
                            sDatCompVal = mEmpf;
                            sCompVal = sCompVal.ToUpper();
                            break;
                        // The purpose text already has its spaces removed, so the compare value
                        // drops them too.
                        case 'V':
                            sDatCompVal = mVWZ;
                            sCompVal = sCompVal.ToUpper().Replace(" ", "");
                            break;
                        case 'T':
                            sDatCompVal = mBText;
                            sCompVal = sCompVal.ToUpper();
                            break;
                        // B, K and C compare the raw strings without case changes. Any other field
                        // letter leaves sDatCompVal as the previous part set it, or empty for the
                        // first part.
                        case 'B':
                            sDatCompVal = mBet;
                            break;
                        case 'K':
                            sDatCompVal = mKto;
                            break;
                        case 'C':
                            sDatCompVal = mBLZ;
                            break;
                    }


                    //Compare Datum
                    //----------------
                    if (RT == "L")//Leer
                    {
                        // L passes only when the selected field is null or empty.
                        if (!string.IsNullOrEmpty(sDatCompVal))
                        {
                            bResult = false;
                            break;
                        }
                        else
                            Logger.WriteLog("CheckRegel: Gefunden");
                    }
                    else if (RT == "G" && regel.Typ == 6 && cRegel == 'E')//Gleich -> nur im Falle Name ersetzen
                    {
                        // Exact comparison after trimming, used only for name rules on field E. G
                        // in any other case falls through to the numeric comparison below.
                        if (sDatCompVal.Trim() != sCompVal)
                        {
                            bResult = false;
                            break;
                        }
                        else
                            Logger.WriteLog("CheckRegel: Gefunden");
                    }
                    else if (RT == "=")
                    {
                        // = is a substring test: the field must contain the compare value.
                        if (sDatCompVal.IndexOf(sCompVal) < 0)
                        {
                            bResult = false;
                            break;
                        }
                        else
                            Logger.WriteLog("CheckRegel: Gefunden");
                    }
                    else if (RT == "N")
                    {
                        // N is the negation: the part fails when the field contains the compare
                        // value.
                        if (sDatCompVal.IndexOf(sCompVal) > -1)
                        {
                            bResult = false;
                            break;
                        }
                    }
                    else
                    {
                        //CompNumbers
                        d1 = MibelixProcs.BetragWert(mBet);
                        // Every other comparison letter compares numbers, and the left side is
                        // always the transaction amount, whatever field letter the part names. An
                        // unknown comparison letter checks nothing, so the part passes.
                        d2 = MibelixProcs.BetragWert(sCompVal);
                        // < and > are strict: with an amount of 100 and a value of 100, both fail.
                        if (RT == "<")
                        {
                            if (d1 >= d2)
                            {
                                bResult = false;
                                break;
                            }
                        }
                        else if (RT == ">")
                        {
                            if (d1 <= d2)
                            {
                                bResult = false;
                                break;
                            }
                        }
                        else if (RT == "G")
                        {
                            // G compares absolute values, so amounts that BetragWert turns into
                            // -100 and 100 count as equal.
                            if (Math.Abs(d1) != Math.Abs(d2)) 
                            {
                                bResult = false;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception while parsing or comparing makes the rule not match.
                Logger.WriteLog("Parser: Regeln.CheckRegel " + e.ToString());
                return false;
            }
            return bResult;
        }

        /// <summary>
        /// Applies one matched rule to ums according to its type and returns whether it changed
        /// something. KatID carries the type's parameter (category, target account, purpose line or
        /// marker value), and Daten carries the text for notes, names and split templates. Unknown
        /// types return false, and an exception is logged and returns false.
        /// </summary>
        private bool Zuweisen(long KontoID, MibelixRegel regel, MibelixUmsatz ums)
        {
            bool bRetVal = false;
            try
            {
                switch (regel.Typ)
                {
                    // Assigns only when the category is not above 0, so the first matching
                    // category rule wins; the category is also marked as used in mKat.
                    case 0: //Kategorie
                        //wenn Kat wurde schon von einer Regel Gefunden
                        if (!(ums.Kategorie > 0))
                        {
                            ums.Kategorie = regel.KatID;
                            Logger.WriteLog("  Kat zuweisen: " + ums.Kategorie.ToString() + " / " + mKat.ItemById(ums.Kategorie).Name);
                            // Example: rule 12 with category 7 gives "Reg:12:Kat:7+".
                            ums.Regeln = "Reg:" + regel.RegelID.ToString() + ":Kat:" + regel.KatID.ToString() + "+";
                            bRetVal = true;
                            mKat.ItemById(ums.Kategorie).WasUsed = true;
                        }
                        else
                            Logger.WriteLog("  Kat bereits zugewiesen: " + ums.Kategorie.ToString() + " / " + mKat.ItemById(ums.Kategorie).Name);
                        break;
                    case 1: //Umbuchung
                        // A counter-booking is made only while UmbID is 0, and the UmbID set by
                        // Umbuchung blocks later runs. The tag is written before Umbuchung runs,
                        // even if no booking is added.
                        if (ums.UmbID == 0)
                        {
                            ums.Regeln = "Reg:" + regel.RegelID.ToString() + ":Umb:" + regel.KatID.ToString() + "+";
                            Logger.WriteLog("  Umbuchung erstellen: " + ums.Regeln);
                            // Here KatID is used as the ID of the target account.
                            bRetVal = Umbuchung(regel.KatID, ums);
                        }
                        break;
                    case 2: //Prüfregel: split name at: (1. VWZ da ist Name und <> VWZ (regel.KatID zeigt sich auf richtige Stelle über 1 nach unten verschoben)
                        ums.Name.SetText(0, ums.VWZ.GetText(regel.KatID-1));
                        for (int n = regel.KatID; n < ums.VWZ.Count; n++)
                        {
                            ums.VWZ.SetText(n - 1, ums.VWZ.GetText(n));
                        }
                        ums.VWZ.SetText(ums.VWZ.Count - 1, "");
                        bRetVal = true;
                        break;
                    case 3: //Markierung
                        // A transaction whose Flags value is 1 keeps it; any other value is
                        // replaced by the rule's KatID.
                        if (ums.Flags != 1)
                        {
                            ums.Flags = regel.KatID;
                            Logger.WriteLog("  Farbe zuweisen: " + ums.Flags.ToString());
                            ums.Regeln = "Reg:" + regel.RegelID.ToString() + ":Mrk:" + regel.KatID.ToString() + "+";
                            bRetVal = true;
                        }
                        else
                            Logger.WriteLog("  Farbe zuweisen: Flags = 1"  + ums.Flags.ToString());
                        break;
                    case 4: //SplitBuchung
                        Logger.WriteLog("  Splittbuchung erstellen: " + regel.Daten);
                        // The tag is written only when the split succeeds.
                        bRetVal = Splittbuchung(KontoID, regel.Daten, ums);
                        if (bRetVal)
                        {
                            ums.Regeln = "Reg:" + regel.RegelID.ToString() + ":Spl:" + regel.KatID.ToString() + "+";
                        }
                        break;
                    case 5: //Notiztext
                        // The note is replaced, not appended, and the tag includes the full note
                        // text.
                        ums.Notiz = regel.Daten;
                        Logger.WriteLog("  Notiz zuweisen: " + ums.Notiz);
                        ums.Regeln = "Reg:" + regel.RegelID.ToString() + ":Not:" + regel.Daten + "+";
                        bRetVal = true;
                        break;
                    case 6: //Namen setzen
                        // A new name object is built from the rule's Daten and replaces the whole
                        // name.
                        MibelixHbciText hbci = new MibelixHbciText(regel.Daten);
                        Logger.WriteLog("  Name geändert: " + ums.Name.GetAll() + ", Name: " + hbci);
                        ums.Name = hbci;
                        ums.Regeln = "Reg:" + regel.RegelID.ToString() + ":Name:" + regel.Daten + "+";
                        bRetVal = true;
                        break;
                }
            }catch(Exception e)
            {
                Logger.WriteLog("Parser: Regeln.Zuweisen " + regel.Typ.ToString() + Environment.NewLine + e.ToString());
                return false;
            }
            return bRetVal;
        }
        /// <summary>
        /// Creates the counter-booking in target account KontoID: the same amount with the opposite
        /// sign, on the same booking date. Returns true only when a new row was added. Returns
        /// false when a matching counter-booking already exists or on any exception, which is
        /// logged.
        /// </summary>
        private bool Umbuchung(int KontoID, MibelixUmsatz ums)
        {
            bool bFound = false;
            bool bAdded = false;
            long nRecNr = 0;
            string sBId = "";
            string sDaten = "";
            try
            {
                    //1. gibt es schon eine Gegenbuchung mit identischen Daten ?
                    //-----------------------------------------------------------
                    RecordSet rsd = new RecordSet("SELECT * FROM Umsätze WHERE KontoId = " + KontoID.ToString() + " AND Buchungsdatum = '" + (ums.Buchungsdatum ?? "").Replace("'", "''") + "' ORDER BY BuchungsID", mDB);
                    rsd.MoveFirst();
                    Logger.WriteLog("Parser: Regeln.Umbuchung Count: " + rsd.RecordCount.ToString());
                    // Any row of the target account on the same date whose amount is the exact
                    // negative counts as existing; e.g. a source amount of -250 finds a target row
                    // of 250.
                    while (!rsd.EOF)
                    {
                        sDaten = rsd.GetValue("VWZ").Replace("\t", " ");
                        if (MibelixProcs.BetragWert(rsd.GetValue("Betrag")) == -MibelixProcs.BetragWert(ums.Betrag.Wert))
                        {
                            bFound = true;
                            Logger.WriteLog("Parser: Regeln.Umbuchung bereits vorhanden: " + ums.Betrag.Wert + ", " + sDaten.Replace("\t"," "));
                            break;
                        }
                        rsd.MoveNext();
                    }
                    if (!bFound)
                    {
                        //2. Ziel KontenUmsätze durchsuchen - nach dem letzen Datensatz
                        //-------------------------------------------------------------
                        rsd.MoveLast();
                        sBId = ums.BuchungsID;
                        Logger.WriteLog("Parser: Regeln.Umbuchung AddNew: Ums.BuchungsID: " + sBId);
                        // The running number is the last four characters of the source BuchungsID
                        // plus one. The new BuchungsID is the booking date followed by that number
                        // padded to four digits; e.g. a source ID ending in 0007 gives the date
                        // followed by 0008. A source ID shorter than four characters throws, and
                        // the method returns false.
                        nRecNr = Convert.ToInt32(sBId.Substring(sBId.Length - 4)) + 1;
                        // The new ID is one above the highest ID in Umsätze.
                        int nNextID = rsd.GetMax("ID", "Umsätze", mDB) + 1;
                        rsd.AddNew();
                        rsd.SetLong("ID", nNextID);
                        rsd.SetValue("BuchungsID", ums.Buchungsdatum + nRecNr.ToString().PadLeft(4, '0'));
                        rsd.SetValue("BuchungsDatum", ums.Buchungsdatum);
                        rsd.SetValue("AuswDatum", ums.Buchungsdatum);
                        rsd.SetValue("WertstellungsDatum", ums.Buchungsdatum);
                        rsd.SetValue("Name", "");
                        rsd.SetValue("Währung", "");
                        rsd.SetValue("KontoNummer", "");
                        rsd.SetValue("BLZ_Konto", "");
                        rsd.SetValue("Buchungstext", "");
                        rsd.SetLong("KontoID", KontoID);
                        string sBetrag;
                        // The sign is flipped as text, so "-12,50" becomes "12,50" and "12,50"
                        // becomes "-12,50", before FormatBetrag formats the value.
                        if (ums.Betrag.Wert.IndexOf("-") < 0)
                            sBetrag = "-" + ums.Betrag.Wert;
                        else
                            sBetrag = ums.Betrag.Wert.Replace("-", "");
                        rsd.SetValue("Betrag", MibelixProcs.FormatBetrag(sBetrag));
                        sDaten = "Automat. Gegenbuchung: " + ums.VWZ.GetAll(" ");
                        rsd.SetValue("VWZ", sDaten);
                        rsd.Update();
                        Logger.WriteLog("Parser: Regeln.Umbuchung hinzugefügt: " + sDaten.Replace("\t", " "));
                        // The target account's balances are recalculated from the booking date.
                        // UmbID then takes the highest ID in Umsätze after the insert, which links
                        // the transaction to the new row and keeps Zuweisen case 1 from adding
                        // another.
                        MibelixProcs.UmsBerechneSaldoAb(KontoID, mDB, ums.Buchungsdatum);

                        //Gegenbuchung ist nun in Regel mit enthalten! Mit UmbID wird doppelte Prüfung vermieden! - bei Datenänderung neue Prüfung
                        ums.UmbID = rsd.GetMax("ID", "Umsätze", mDB);
                        rsd.Close();
                        bAdded = true;
                    }
            }catch(Exception e)
            {
                Logger.WriteLog("Parser: Regeln.Umbuchung " + e.ToString());
                return false;
            }
            return bAdded;
        }

        /// <summary>
        /// Copies the split rows of a template booking into this transaction; Daten holds the
        /// template's account ID and BuchungsID, separated by a tab. Returns false if the
        /// transaction already has split rows of type Spl, or on an exception such as Daten without
        /// a tab or a non-numeric account ID. Otherwise it returns true, even when the template has
        /// no split rows.
        /// </summary>
        private bool Splittbuchung(long KontoID, string sDaten, MibelixUmsatz ums)
        {
            RecordSet rsSpl = new RecordSet();
            RecordSet rsSplQry = new RecordSet();
            string[] sDat = sDaten.Split('\t');
            string sZielKontoId = "";
            string sSrcBuchId = "";
            int nNewZusatzID = 0;

            Logger.WriteLog("  Umsatz splitten anhand Regel");
            try
            {
                if (sDat.Count() > 0)
                {
                    // sDat[1] throws when Daten has no tab, and the catch turns this into false.
                    sZielKontoId = sDat[0];
                    sSrcBuchId = sDat[1];

                    //vorhandene Splitbuchungen im Zielkonto?
                    rsSpl.Open("SELECT * FROM UmsZusatz WHERE KontoId = " + KontoID.ToString() + " AND BuchungsID = '" + (ums.BuchungsID ?? "").Replace("'", "''") + "' AND Typ = " + (int)eUmsZusatzTyp.Spl, mDB);
                    // A transaction that is already split in its own account is left alone, so
                    // repeated runs add no duplicates.
                    if (rsSpl.RecordCount > 0)
                    {
                        Logger.WriteLog("   Umsatz bereits gesplittet - keine autom. Splitbuchung");
                        return false;
                    }
                    rsSpl.Close();

                    //jetzt werden die Zielinformationen geholt und in das Zielkonto eingefügt
                    rsSplQry.Open("SELECT * FROM UmsZusatz WHERE KontoId = " + Convert.ToInt64(sZielKontoId).ToString() + " AND BuchungsID = '" + sSrcBuchId.Replace("'", "''") + "' AND Typ = " + (int)eUmsZusatzTyp.Spl, mDB);
                    // rsSpl is reopened on the whole table to receive the new rows, while rsSplQry
                    // supplies the template rows.
                    rsSpl.Open("SELECT * FROM UmsZusatz", mDB);
                    rsSplQry.MoveFirst();
                    // New IDs start one above the highest UmsZusatz ID and rise by one for each
                    // copied row.
                    nNewZusatzID = mDB.GetMax("ID", "UmsZusatz") + 1;
                    while (!rsSplQry.EOF)
                    {
                        rsSpl.AddNew();
                        rsSpl.SetLong("ID", nNewZusatzID);
                        // Columns from index 1 onward are copied from the template row; ID was set
                        // just above.
                        for (int i = 1; i < rsSplQry.ColumnCount; i++)
                        {
                            rsSpl.SetField(i, rsSplQry.GetField(i));
                        }
                        // Booking ID, dates and account are then overwritten, so the copy belongs
                        // to this transaction.
                        rsSpl.SetValue("BuchungsID", ums.BuchungsID);
                        rsSpl.SetValue("BuchungsDatum", ums.Buchungsdatum);
                        rsSpl.SetValue("AuswDatum", ums.Buchungsdatum);
                        rsSpl.SetValue("WertstellungsDatum", ums.Wertstellungsdatum);
                        rsSpl.SetLong("KontoID", (int)KontoID);
                        rsSpl.Update();
                        Logger.WriteLog("   ID = " + nNewZusatzID + " Betrag = " + rsSpl.GetValue("Betrag"));
                        nNewZusatzID++;
                        rsSplQry.MoveNext();
                    }
                    // EditStatus marks the transaction as split; the caller writes it back to the
                    // row.
                    ums.EditStatus = (int)eEditStatus.Splitt;

                    rsSpl.Close();
                    rsSplQry.Close();
                }
            }
            catch (Exception e)
            {
                Logger.WriteLog("Parser: Regeln.Splittbuchung " + e.ToString());
                return false;
            }
            return true;
        }
    }
}
