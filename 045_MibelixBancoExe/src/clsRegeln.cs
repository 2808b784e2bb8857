/*
 * Imports spending categories and categorization rules from a semicolon-separated text file into
 * the Kategorien and Regeln tables. It can also export both tables in the same block format and
 * turn a rule string into readable German text. An import runs ImportRegelnStd or DoImportRegeln,
 * which read the file and its optional version header, and then ImportKatUndRegeln. That method
 * works inside one database transaction. It handles the category block first, then the rule block.
 * When a file category's ID is already taken under another name, the category gets a new ID, and
 * rules pointing to it are redirected. The static mbLog, set anew by each import, decides whether
 * DoRegelLog writes RegelUpdate.log.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;

namespace Mibelix.Banco.Exe
{
    internal static class clsRegeln
    {
        /// <summary>
        /// Regel-Typen (Spalte Typ der Tabelle Regeln), wie frmRegelEdit sie auswertet.
        /// </summary>
        public enum enTyp { KAT = 0, KT_AUSZUG = 1, VWZ_NAMEN = 2, FARBE = 3, SPLIT = 4, NOTIZ = 5, NAME = 6 }
        /// <summary>
        /// Set from bSilent at the start of each import, and read by DoRegelLog.
        /// </summary>
        static bool mbLog;
        public static void ImportRegelnStd(bool bSilent)
        {
            // The standard rule file comes from the fixed-data folder.
            string s = Global.PathFixData + "BanCoRegeln.arg";
            DoImportRegeln(s, bSilent);
        }
        /// <summary>
        /// A version header such as "#VER=12" is read after "#VER=", and it is only read when the
        /// file has at least two lines. Without the header the version stays 0.
        /// </summary>
        public static void DoImportRegeln(string sDatei, bool bSilent)
        {
            int nVerNeu = 0;
            // A missing file shows a message even when bSilent is set, and nothing is imported.
            if (!File.Exists(sDatei))
            {
                BralaLia.MsgBox("Die Datei " + sDatei + " existiert nicht!");
                return;
            }
            // Encoding.Default is the system ANSI code page, the same encoding ExportRegeln writes
            // with.
            var lines = System.IO.File.ReadAllLines(sDatei, Encoding.Default);
            if (lines.Length > 1)
                if (lines[0].StartsWith("#VER="))
                {
                    string s = lines[0].Substring(5);
                    nVerNeu = MibelixProcs.StringToInt(s);
                }
            ImportKatUndRegeln(lines, false, bSilent, nVerNeu);
        }
        /// <summary>
        /// Each category line is "ID;Parent;Income(1/0);Name[;Stand]" and each rule line is
        /// "Typ;KontoID;KatID;Text[;Stand[;Daten]]". A row is imported only when its Stand is greater
        /// than the RegelVersion stored in the database. A manual import compares against -1, so
        /// every row qualifies.
        /// </summary>
        public static void ImportKatUndRegeln(string[] sLines, bool bAutoUpdate, bool bSilent, int VerNeu)
        {
            string sLine;
            string[] sParts;
            int cKatID = 0, nCount = 0, nRegelCount = 0;
            int RegelKatID, RegelTyp, RegelStand, RegelKonto;
            string RegelText;
            List<int> oldNewKats = new List<int>();
            List<int> oldNewKat2 = new List<int>();
            int iCount2 = 0;
            int ptr;
            MibelixKategorien kategorien = new MibelixKategorien();
            KategorieDaten cKat = null;
            long nDBStand;
            MibelixProgress progress;
            double dbProgr = 0;
            // Index 0 holds the version header if there is one (an export starts with "#Begin_Kat"),
            // so reading starts at line 1 or 0.
            int i = sLines[0].StartsWith("#VER=") ? 1 : 0;
            bool toAdd = false;

            // The options row is read up front. RegelVersion is the import threshold on auto
            // updates and may be written back once both blocks are done.
            RecordSet rsOption = new RecordSet("SELECT * FROM Optionen", User.Db);
            if (bAutoUpdate) nDBStand = rsOption.GetLong("RegelVersion");
            else nDBStand = -1; // Beim ersten Einlesen wird auf jeden Fall importiert
            mbLog = !bSilent;
            progress = new MibelixProgress();
            // Passing bNew as true starts a fresh log file for this import.
            DoRegelLog("", true);
            DoRegelLog("Kategorien einlesen");
            DoRegelLog(" Anz Kat vorher = " + User.Kategorien.Count);
            progress.Show("Einlesen", "Kategorien einlesen", true);
            // A single transaction spans the category and rule blocks. It is committed only after
            // both are processed.
            User.Db.BeginTrans();
            RecordSet rs = new RecordSet("SELECT * FROM Kategorien", User.Db);
            if (rs.State() == 1)
            {
                if (VerNeu > 0)
                {
                    if (sLines[i] != "#Begin_Kat") BralaLia.MsgBox("Dateiformat nicht korrekt");
                }
                i++;
                while (i < sLines.Length)
                {
                    sLine = sLines[i];
                    i++;
                    // Any line starting with '#' ends the category block, normally "#End_Kat".
                    // That line is consumed, so the next line read is expected to be "#Begin_Reg".
                    if (sLine.StartsWith("#"))
                        break;
                    sParts = sLine.Split(';');
                    // Lines with fewer than four fields are skipped silently.
                    if (sParts.Length > 3)
                    {
                        cKat = new KategorieDaten();
                        cKat.ID = MibelixProcs.StringToInt(sParts[0]);
                        cKat.ParentID = MibelixProcs.StringToInt(sParts[1]);
                        cKat.Einnahme = MibelixProcs.StringToInt(sParts[2]) == 1;
                        cKat.Name = sParts[3];
                        // SuchWorte carries the file ID as text. AddKat stores it in RegelID, so a
                        // stored category keeps the ID it had in the file even after it is moved.
                        cKat.SuchWorte = sParts[0];
                        // Without a Stand column, an auto update uses 0, so the row passes only if
                        // the stored RegelVersion is below 0. A manual import uses the file
                        // version instead.
                        if (sParts.Length == 4)
                        {
                            if (bAutoUpdate) RegelStand = 0;
                            else RegelStand = VerNeu;
                        }
                        else RegelStand = MibelixProcs.StringToInt(sParts[4]);
                        cKat.AutoSuche = RegelStand;
                        // Every parsed category goes into the local list, whether or not it is
                        // written. The rule block later looks up categories there by ID.
                        kategorien.Add(cKat);
                        // Example: with a stored RegelVersion of 12, a row with Stand 13 goes
                        // through this branch. A row with Stand 12 is added only if its ID is
                        // still free.
                        if (RegelStand > nDBStand)
                        {
                            // Same ID with the same name: nothing is written. Same ID with a
                            // different name: the file category gets the highest ID + 1, and the
                            // pair is recorded in the parallel lists oldNewKats and oldNewKat2,
                            // counted by iCount2. Example: file ID 40 "Miete", database ID 40
                            // "Strom", last ID 87 gives new ID 88 with RegelID 40, and the pair
                            // (40, 88).
                            if ((User.Kategorien.NameByID(cKat.ID) != ""))
                            {
                                if (User.Kategorien.NameByID(cKat.ID) != cKat.Name)
                                {
                                    oldNewKats.Add(cKat.ID);
                                    cKat.SuchWorte = cKat.ID.ToString();
                                    cKat.ID = clsDb.FindLastID("Kategorien") + 1;
                                    oldNewKat2.Add(cKat.ID);
                                    iCount2++;
                                    AddKat(rs, cKat);
                                    nCount += 1;
                                    DoRegelLog(" Move Kat1 " + oldNewKats[oldNewKats.Count - 1] + " to " + cKat.ID + " " + cKat.Name);
                                }
                            }
                            else
                            {
                                // The ID is free in the database, but an earlier move may have
                                // already handed it out. Example: 88 was given above, and a later
                                // file row with ID 88 is moved to 89.
                                if (iCount2 > 0)
                                {
                                    for (int k = 0, loopTo = iCount2; k < loopTo; k++)
                                    {
                                        if (oldNewKat2[k] == cKat.ID)
                                        {
                                            oldNewKats.Add(cKat.ID);
                                            cKat.SuchWorte = cKat.ID.ToString();
                                            cKat.ID = clsDb.FindLastID("Kategorien") + 1;
                                            oldNewKat2.Add(cKat.ID);
                                            iCount2++;
                                            DoRegelLog(" Move Kat2 " + oldNewKats[oldNewKats.Count - 1] + " to " + cKat.ID + " " + cKat.Name);
                                            break;
                                        }
                                    }
                                }
                                AddKat(rs, cKat);
                                DoRegelLog(" Add Kat " + cKat.ID + "  " + cKat.Name);
                                nCount += 1;
                            }
                        }
                        else if (User.Kategorien.NameByID(cKat.ID) == "")
                        {
                            AddKat(rs, cKat);
                            nCount += 1;
                            DoRegelLog(" Add Kat Stand = " + RegelStand + "  " + cKat.ID + " " + cKat.Name);
                        }
                        cKat = null;
                        dbProgr = dbProgr + 1;
                        // The counter wraps at 1000 and updates the progress bar every tenth row,
                        // which keeps the value between 0 and 100.
                        if (dbProgr > 1000) dbProgr = 0;
                        if (dbProgr % 10 == 0)
                        {
                            progress.Progress = dbProgr / 10;
                        }
                    }
                }
                rs.Update();
            }
            // The category cache is reloaded so that the NameByID checks in the rule block see the
            // rows just added.
            User.Kategorien.Fill(User.Db);
            DoRegelLog(" Anz Kat danach = " + User.Kategorien.Count);
            progress.Text = "Regeln einlesen";
            DoRegelLog("");
            DoRegelLog("Regeln einlesen");

            // Rule IDs continue from the highest existing ID, and each new rule gets the same
            // running number as both ID and Nr.
            cKatID = clsDb.FindLastID("Regeln");
            RecordSet rsRegeln = new RecordSet("SELECT * FROM Regeln ORDER BY Nr", User.Db);
            if (rsRegeln.State() == 1)
            {
                // The expected "#Begin_Reg" line is consumed here. A mismatch only shows a
                // message.
                sLine = sLines[i];
                i++;
                if (sLine != "#Begin_Reg") BralaLia.MsgBox("Dateiformat nicht korrekt");
                while (i < sLines.Length)
                {
                    sLine = sLines[i];
                    i++;
                    if (sLine.StartsWith("#"))
                        break;
                    sParts = sLine.Split(';');
                    if (sParts.Length > 3)
                    {
                        RegelTyp = MibelixProcs.StringToInt(sParts[0]);
                        RegelKonto = MibelixProcs.StringToInt(sParts[1]);
                        RegelKatID = MibelixProcs.StringToInt(sParts[2]);
                        RegelText = sParts[3];
                        if (sParts.Length == 4)
                        {
                            if (bAutoUpdate) RegelStand = 0;
                            else RegelStand = VerNeu;
                        }
                        else RegelStand = MibelixProcs.StringToInt(sParts[4]);
                        // Rules use the same Stand threshold as categories.
                        if (RegelStand > nDBStand)
                        {
                            toAdd = true;
                            // Category checks run only on a non-silent import and only for rule
                            // type 0 (KAT). Silent imports store KatID exactly as it appears in
                            // the file.
                            if ((!bSilent))
                            {
                                if (RegelTyp == 0)
                                {
                                    // The remap pairs from the category block are applied, and the
                                    // first pair whose old ID matches supplies the new ID.
                                    for (int k = 0, loopTo1 = iCount2; k < loopTo1; k++)
                                    {
                                        if (oldNewKats[k] == RegelKatID)
                                        {
                                            RegelKatID = oldNewKat2[k];
                                            break;
                                        }
                                    }
                                    // The loop leaves cKat pointing at the file category with this
                                    // ID, or null if the file defines none.
                                    for (ptr = 0; ptr < kategorien.Count; ptr++)
                                    {
                                        cKat = kategorien.Items[ptr];
                                        if (RegelKatID == cKat.ID)
                                        {
                                            break;
                                        }
                                        cKat = null;
                                    }
                                    // A rule whose category is not in the file's category block is
                                    // skipped and logged.
                                    if (cKat == null)
                                    {
                                        toAdd = false;
                                        DoRegelLog(" cKat nothing: " + Convert.ToString(RegelKatID) + "  " + RegelText);
                                    }
                                    else if (!(User.Kategorien.NameByID(RegelKatID) != ""))
                                    {
                                        cKat.AutoSuche = VerNeu;
                                        AddKat(rs, cKat);
                                        User.Kategorien.Fill(User.Db);
                                        nCount += 1;
                                        DoRegelLog(" Kat add 1: " + cKat.ID + "  " + cKat.Name, false);
                                    }
                                    else if (User.Kategorien.NameByID(RegelKatID) != cKat.Name)
                                    {
                                        toAdd = false;
                                        RecordSet rsKat;
                                        rsKat = new RecordSet("SELECT * FROM Kategorien WHERE RegelID = " + RegelKatID, User.Db);
                                        if (rsKat.State() == 1)
                                        {
                                            RegelKatID = (int)rsKat.GetLong("ID");
                                            toAdd = true;
                                            rsKat.Close();
                                        }
                                        rsKat = null;
                                        if (toAdd)
                                        {
                                            if ((User.Kategorien.NameByID(RegelKatID) != cKat.Name))
                                                toAdd = false;
                                        }
                                        if (!toAdd)
                                        {
                                            oldNewKats.Add(RegelKatID);
                                            RegelKatID = clsDb.FindLastID("Kategorien") + 1;
                                            cKat.ID = RegelKatID;
                                            cKat.AutoSuche = VerNeu;
                                            AddKat(rs, cKat);
                                            User.Kategorien.Fill(User.Db);
                                            nCount += 1;
                                            oldNewKat2.Add(RegelKatID);
                                            iCount2++;
                                            DoRegelLog(" Kat add 2: " + cKat.ID + "  " + cKat.Name, false);
                                            toAdd = true;
                                        }
                                    }
                                }
                            }


                            if (toAdd)
                            {
                                rsRegeln.AddNew();
                                cKatID += 1;
                                rsRegeln.SetLong("ID", cKatID);
                                rsRegeln.SetLong("Nr", cKatID);
                                rsRegeln.SetLong("Typ", RegelTyp);
                                rsRegeln.SetLong("KontoID", RegelKonto);
                                rsRegeln.SetLong("KatID", RegelKatID);
                                rsRegeln.SetValue("Regel", RegelText);
                                // Fields from index 5 onward are joined back with ';', so Daten
                                // may itself contain semicolons. Example: "4;0;12;V=*Miete;5;a;b"
                                // stores Daten "a;b" and Stand 5.
                                if (sParts.Length > 5) rsRegeln.SetValue("Daten", string.Join(";", sParts, 5, sParts.Length - 5));
                                rsRegeln.SetLong("Stand", RegelStand);
                                DoRegelLog(" Regel add : " + Convert.ToString(cKatID) + " KatID= " + Convert.ToString(RegelKatID) + "  " + RegelText, false);
                                nRegelCount += 1;
                                dbProgr = dbProgr + 1;
                                if (dbProgr > 1000) dbProgr = 0;
                                if (dbProgr % 10 == 0)
                                {
                                    progress.Progress = dbProgr / 10;
                                }
                            }
                        }
                    }
                }
                // The pending rule rows are written before the recordset is closed.
                rsRegeln.Update();
                rsRegeln.Close();
            }
            rs.Close();
            rs = null;
            // Both blocks are committed together here.
            User.Db.CommitTrans();
            DoRegelLog("");
            progress.Close();
            progress = null;
            // RegelVersion is stored only on an auto or silent import that added at least one
            // category or rule. A manual import with messages leaves it unchanged.
            if (bAutoUpdate | bSilent)
            {
                if (nRegelCount > 0 | nCount > 0)
                {
                    rsOption.SetLong("RegelVersion", VerNeu);
                    rsOption.Update();
                    DoRegelLog("DB: RegelVersion = " + VerNeu, false);
                }
            }
            rsOption.Close();
            rsOption = null;
            DoRegelLog("Neue Kat/Regeln: " + nCount + " / " + nRegelCount, false);
            // The summary message appears only on non-silent imports.
            if (!bSilent)
            {
                if (nRegelCount == 0 & nCount == 0)
                    BralaLia.MsgBox("Es wurden keine Kategorien und Regeln hinzugefügt.");
                else
                    BralaLia.MsgBox("Es wurden " + Convert.ToString(nCount) + " neue Kategorien und " + Convert.ToString(nRegelCount) + " neue Regeln hinzugefügt.");
            }
        }
        /// <summary>
        /// The new row is stored at once, so that clsDb.FindLastID sees it. The RegelID value comes from
        /// the number in SuchWorte.
        /// </summary>
        private static void AddKat(RecordSet rs, KategorieDaten cKat)
        {
            rs.AddNew();
            rs.SetLong("ID", cKat.ID);
            rs.SetLong("Parent", cKat.ParentID);
            rs.SetBool("Einnahmen", cKat.Einnahme);
            rs.SetValue("Kategorie", cKat.Name);
            rs.SetLong("Stand", cKat.AutoSuche);
            rs.SetLong("RegelID", MibelixProcs.StringToInt(cKat.SuchWorte));
            rs.Update();
        }
        private static void DoRegelLog(string Text, bool bNew = false)
        {
            if (mbLog)
            {
                // bNew overwrites the log file, otherwise the text is appended. Each line ends
                // with a newline.
                if (bNew)
                    System.IO.File.WriteAllText(Global.PathAppData + "RegelUpdate.log", Text + Environment.NewLine);
                else
                    System.IO.File.AppendAllText(Global.PathAppData + "RegelUpdate.log", Text + Environment.NewLine);
            }
        }
        // Hilfsroutine: Baue eine Beschreibung
        public static string RegelText(string Regel)
        {
            string[] sParts;
            string prefix, Op, SearchArg;
            int nDiv;
            string Text = "";
            // A rule string is a list of conditions joined by '~'. Each condition reads location,
            // then operator, then '*', then the search text. Example: "E=*Meier~BG*20" becomes: in
            // Empfänger/Zahlungspfl. (Name) ist enthalten "Meier" UND Betrag ist genau "20".
            sParts = Regel.Split(new char[] { '~' });
            long Cnt = sParts.Length;
            for (int i = 0; i < Cnt; i++)
            {
                nDiv = sParts[i].IndexOf("*");
                // Parts with no '*', or with '*' in first position, add no text. If the prefix is
                // a single character, that character serves as both location and operator.
                if (nDiv > 0)
                {
                    prefix = sParts[i].Substring(0, nDiv);
                    SearchArg = sParts[i].Substring(nDiv + 1);
                    Op = prefix.Substring(prefix.Length - 1, 1);
                    prefix = prefix.Substring(0, 1);
                    Text += OrtText(prefix, Op);
                    Text = Text + " \"" + SearchArg + "\"";
                    if (i < Cnt - 1L)
                        Text += " UND ";
                }
            }
            return Text;
        }
        public static string OrtText(string Ort, string Bed)
        {

            // An empty location means "A", anywhere in the transaction.
            if (Ort == "") Ort = "A";
            string Text;
            // Operator "N" puts "nicht " in front of the location text.
            if (Bed == "N") Text = "nicht "; else Text = "";
            // An unknown location code returns only the negation prefix, or an empty string.
            switch (Ort ?? "")
            {
                case "A":   // Alle
                    Text += "irgendwo ist enthalten";
                    break;
                case "E":
                    if (Bed == "=") Text += "in Empfänger/Zahlungspfl. (Name) ist enthalten";
                    else if (Bed == "G") Text += "Empfänger/Zahlungspfl. (Name) ist genau";
                    else if (Bed == "L") Text += "Empfänger/Zahlungspfl. (Name) ist leer";
                    break;
                case "V":
                    Text += "in Verwendungszweck ist enthalten";
                    break;
                case "T":
                    Text += "in Buchungstext ist enthalten";
                    break;
                case "K":
                    Text += "in Konto/IBAN ist enthalten";
                    break;
                case "C":
                    Text += "BLZ/BIC ist";
                    break;
                case "B":
                    // For the amount, '=' means contains, 'G' exact, '<' smaller, and any other
                    // operator greater.
                    if (Bed == "=") Text += "in Betrag ist enthalten";
                    else if (Bed == "G") Text += "Betrag ist genau";
                    else if (Bed == "<") Text += "Betrag ist kleiner";
                    else Text += "Betrag ist größer";
                    break;
            }
            return Text;
        }
        /// <summary>
        /// Writes every category and every rule in the block format that the import reads. Categories
        /// carry no Stand column, so on re-import each takes 0 or the file version; rules carry their
        /// Stand and Daten (note, name or split template).
        /// </summary>
        public static void ExportRegeln()
        {
            // Answering No to the confirmation leaves everything unchanged.
            if (BralaLia.MsgBox("Möchten Sie alle Regeln und alle Kategorien exportieren?",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                string sDatei, sLine, sKat;
                var dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.DefaultExt = ".aop7";
                dlg.Filter = "Alle Dateien (*.*)|*.*|Regel-Datei (*.arg)|*.arg";
                dlg.InitialDirectory = Global.PathAppData;
                dlg.FileName = "MIBELIXBanCo_Regeln.arg";
                // Cancelling the save dialog writes nothing.
                if (dlg.ShowDialog().Value)
                {
                    sDatei = dlg.FileName;
                    if (File.Exists(sDatei))
                    {
                        if (BralaLia.MsgBox("Diese Datei existiert bereits. Möchten Sie sie überschreiben?",
                            "Überschreiben?", MessageBoxButton.YesNo, MessageBoxImage.Question)
                            == MessageBoxResult.No) return;
                    }
                    // The file is overwritten rather than appended, in the same ANSI encoding the
                    // import reads.
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(sDatei, false, Encoding.Default))
                    {
                        var rs = new RecordSet("SELECT * FROM Kategorien ORDER BY ID", User.Db);
                        if (rs.State() == 1)
                        {
                            rs.MoveFirst();
                            // Category lines have four fields, with Einnahmen written as 1 or 0.
                            sw.WriteLine("#Begin_Kat");
                            while (!rs.EOF)
                            {
                                if (rs.GetBool("Einnahmen"))
                                    sKat = "1";
                                else
                                    sKat = "0";
                                sLine = rs.GetLong("ID").ToString() + ";" + rs.GetLong("Parent").ToString() + ";" + sKat + ";" + rs.GetValue("Kategorie");
                                sw.WriteLine(sLine);
                                rs.MoveNext();
                            }
                            sw.WriteLine("#End_Kat");
                            rs.Close();
                        }
                        // The same RecordSet object is reopened for the rules table.
                        rs.Open("SELECT * FROM Regeln ORDER BY Nr", User.Db);
                        if (rs.State() == 1)
                        {
                            rs.MoveFirst();
                            sw.WriteLine("#Begin_Reg");
                            while (!rs.EOF)
                            {
                                // Rule lines have six fields with Daten last, so semicolons inside
                                // Daten survive the import, which joins the trailing fields back
                                // together.
                                sLine = rs.GetLong("Typ").ToString() + ";" + rs.GetLong("KontoID").ToString()
                                    + ";" + rs.GetLong("KatID").ToString() + ";" + rs.GetValue("Regel")
                                    + ";" + rs.GetLong("Stand").ToString() + ";" + rs.GetValue("Daten");
                                sw.WriteLine(sLine);
                                rs.MoveNext();
                            }
                            sw.WriteLine("#End_Reg");
                            rs.Close();
                        }
                    }
                }
            }
        }
    }
}
