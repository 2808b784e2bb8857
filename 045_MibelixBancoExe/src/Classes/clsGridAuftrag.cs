/*
 * Fills the order grids from the Aufträge table. Each method builds an SQL WHERE tail out of " AND
 * ..." fragments and puts it behind "WHERE Typ = 0" for open orders or "WHERE Typ = 1" for sent
 * ones. It walks the records, keeps only accounts the user may see, resolves the account name and
 * writes one grid row per kept record. It then binds the grid with SetItemSource. GridFillAuftr
 * serves the order lists, GridFillAuftrStartSeite the start page, and GridFillAuftrZahlZusatz a
 * fixed list of the last 60 sent orders of the active account. Errors are shown in a message box
 * and reported as false.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Update;
using System;
using System.Linq;

namespace Mibelix.Banco.Exe.Classes
{
    class clsGridAuftrag
    {
        /// <summary>
        /// Each order kind maps to a set of Kennung codes in GridFillAuftr. Alle adds no condition.
        /// </summary>
        public enum AuftragsTyp
        {
            Alle,
            Abruf,
            Ausland,
            Dauer,
            Echtzeit,
            Handy,
            Lastschrift,            
            SammelGut,            
            SammelLast,
            Termin,
            Überweisung,
            Umbuchung
        }


        /// <summary>
        /// Convenience overload that throws away the report flag.
        /// </summary>
        public static bool GridFillAuftr(MibelixDataGrid grdDaten, ref RecordSet rsDaten, Boolean AlteAufträge, Boolean AlleKonten, AuftragsTyp typ)
        {
            bool hasBericht;
            return GridFillAuftr(grdDaten, ref rsDaten, AlteAufträge, AlleKonten, typ, out hasBericht);
        }       

        /// <summary>
        /// Same as the full overload with pageZahlung set. That flag only changes the grid mode for
        /// open orders (AlteAufträge false), and no date range is applied.
        /// </summary>
        public static bool GridFillAuftrZahlung(MibelixDataGrid grdDaten, ref RecordSet rsDaten, Boolean AlteAufträge, Boolean AlleKonten, AuftragsTyp typ, int oldID = 0)
        {
            bool hasBericht;
            return GridFillAuftr(grdDaten, ref rsDaten, AlteAufträge, AlleKonten, typ, out hasBericht, oldID, "", "", true );
        }

        /// <summary>
        /// rsDaten is reused and stays open for the caller afterwards. bBericht comes back true
        /// when at least one shown open order has bit 1 set in Flags. For sent orders von and bis
        /// limit Datum, but only when both are non-empty. oldID above 0 reselects that order after
        /// filling.
        /// </summary>
        public static bool GridFillAuftr(MibelixDataGrid grdDaten, ref RecordSet rsDaten, Boolean AlteAufträge, Boolean AlleKonten, AuftragsTyp typ, out bool bBericht, int oldID = 0, string von="", string bis="", bool pageZahlung = false)
        {
            bBericht = false;

            try
            {
                // A null record set is created, and an open one is closed so it can run the new
                // query.
                if (rsDaten == null)
                    rsDaten = new RecordSet();

                if (rsDaten.State() == RecordSet.RecordSetStates.Open)
                    rsDaten.Close();
                string filter = "";

                // Each fragment starts with " AND" because it is appended after a WHERE clause
                // that already holds the Typ condition.
                if (!AlleKonten)
                    filter = filter + " AND KontoID = " + User.AktivKontoId;

                switch (typ)
                {
                    case AuftragsTyp.Alle:
                        break;
                    case AuftragsTyp.Abruf:
                        filter = filter + " AND (Kennung = 'HKKAZ' OR Kennung = 'HKSAL' OR Kennung = 'HKWPD' OR Kennung = 'HKDAB' OR Kennung = 'HKTUB' OR Kennung = 'HKEKA' OR Kennung = 'HKKAU' OR Kennung = 'DKKKU' OR Kennung = 'DKKKS' OR Kennung = 'DKBUM' OR Kennung = 'DKBKU' OR Kennung = 'HKCSB' OR Kennung = 'HKCDB'  OR Kennung = 'HKDBS' OR Kennung = 'HKCAZ')";
                        break;
                    case AuftragsTyp.Ausland:
                        filter = filter + " AND (Kennung = 'HKAUB' OR Kennung = 'HKAUP')";
                        break;
                    case AuftragsTyp.Dauer:
                        // Matches every HKCD code except HKCDB, which is listed under Abruf.
                        // Termin below treats HKCS and HKCSB the same way.
                        filter = filter + " AND Kennung LIKE 'HKCD%' AND Kennung <> 'HKCDB'";
                        break;
                    case AuftragsTyp.Echtzeit:
                        // HKIPZ also appears under Überweisung, so such an order shows in both
                        // lists.
                        filter = filter + " AND Kennung = 'HKIPZ'";
                        break;
                    case AuftragsTyp.Handy:
                        filter = filter + " AND Kennung = 'HKPPD'";
                        break;
                    case AuftragsTyp.Lastschrift:
                        filter = filter + " AND (Kennung = 'HKDSE' OR Kennung = 'HKDSC' OR Kennung = 'HKBSE')";
                        break;                    
                    case AuftragsTyp.SammelGut:
                        filter = filter + " AND (Kennung = 'HKIPM' OR Kennung = 'HKCCM'  OR Kennung = 'HKCME')";
                        break;
                    case AuftragsTyp.SammelLast:
                        filter = filter + " AND (Kennung = 'HKDME'  OR Kennung = 'HKBME' OR Kennung = 'HKDMC')";
                        break;
                    case AuftragsTyp.Termin:
                        filter = filter + " AND Kennung LIKE 'HKCS%' AND Kennung <> 'HKCSB'";
                        break;
                    case AuftragsTyp.Überweisung:
                        filter = filter + " AND (Kennung = 'HKCCS' OR Kennung = 'HKIPZ')";
                        break;
                    case AuftragsTyp.Umbuchung:
                        filter = filter + " AND (Kennung = 'HKCUM' OR Kennung = 'HKUMB')";
                        break;
                    default:
                        break;
                }

                // Sent orders (Typ 1) are sorted by date, open ones (Typ 0) by ID.
                if (AlteAufträge)
                {
                    if (string.IsNullOrEmpty(von) || string.IsNullOrEmpty(bis))
                    {
                        filter = "SELECT * FROM Aufträge WHERE Typ = " + 1 + filter + " ORDER BY Datum";
                    }
                    else
                    {
                        // Datum is compared against the two strings, with single quotes doubled
                        // inside the literals. Example: von "01.05" and bis "31.05" give "AND
                        // Datum >= '01.05' AND Datum <= '31.05'".
                        filter = "SELECT * FROM Aufträge WHERE Typ = " + 1 + filter + " AND Datum >= '" + von.Replace("'", "''") + "' AND Datum <= '" + bis.Replace("'", "''") + "' ORDER BY Datum";
                    }
                    rsDaten.Open(filter, User.Db);
                }
                else
                {
                    filter = "SELECT * FROM Aufträge WHERE Typ = " + 0 + filter + " ORDER BY ID";
                    rsDaten.Open(filter, User.Db);
                }

                grdDaten.Clear();                
                grdDaten.Images = Global.Images;

                // The grid mode decides the column layout, so the named columns written below must
                // exist in the chosen mode.
                if (AlteAufträge)
                    grdDaten.Init(MibelixGridBase.eModus.Auftragslisten);
                else
                {
                    if (pageZahlung)
                        grdDaten.Init(MibelixGridBase.eModus.ZahlungenListe);
                    else
                        grdDaten.Init(MibelixGridBase.eModus.Übersicht);
                }
                


            
                if (!rsDaten.EOF)
                {
                    rsDaten.MoveFirst();
                    // x counts rows that were actually added. Skipped records do not advance it,
                    // so grid row x is not the record index.
                    int x = 0;
                    while (!rsDaten.EOF)
                    {
                        string kontoname = "";
                        int id = rsDaten.GetLong("KontoID");
                        // This reduces to all OR printonly OR view. Together with visible below it
                        // forms the same test the other two methods use.
                        bool bHasRightId = !(!BralaLia.Rechte.HasRight(BralaLia.mibelixRights.all, id) && !BralaLia.Rechte.HasRight(BralaLia.mibelixRights.printonly, id))
                                             || BralaLia.Rechte.HasRight(BralaLia.mibelixRights.view, id);
                        if (bHasRightId &&
                            BralaLia.Rechte.HasRight(BralaLia.mibelixRights.visible, id))
                        {
                            // The grid grows one row at a time, just before that row is written.
                            grdDaten.Rows = x + 1;
                            KontoDaten kd = User.Konten.ItemByID(id);
                            // An account missing from the loaded list is labelled inactive if it
                            // is still in the database, and removed otherwise.
                            if (kd == null)
                            {
                                if (clsDb.KontoExists(id))
                                {
                                    kontoname = "(Konto inaktiv)";
                                }
                                else
                                {
                                    kontoname = "(Konto nicht mehr vorhanden)";
                                }
                            }
                            else
                            {
                                kontoname = kd.KontoName;
                            }
                            if (AlteAufträge)
                            {
                                grdDaten.SetText(x, "Datum", rsDaten.GetValue("Datum"));
                            }
                            else
                            {
                                grdDaten.SetText(x, "Erstellt am", rsDaten.GetValue("Datum"));
                                // Column 0 carries the numeric status for open orders only. Sent
                                // orders show Datum instead.
                                grdDaten.SetText(x, 0, rsDaten.GetLong("Status").ToString()); //Status
                                if ((rsDaten.GetLong("Flags") & 1) == 1)
                                    bBericht = true;
                            }
                            grdDaten.SetText(x, "Ausführung", rsDaten.GetValue("AusfDatum"));
                            grdDaten.SetText(x, "auf Konto", clsSepa.FormatIBAN(rsDaten.GetValue("EmpfKonto")));
                            grdDaten.SetText(x, "Name", clsDb.DbSplitWert(rsDaten.GetValue("Name"), 1));
                            // Tabs in the purpose text are turned into spaces so it fits on one
                            // line in the cell.
                            grdDaten.SetText(x, "Verwendungszweck", rsDaten.GetValue("Vwz").Replace('\t', ' '));
                            grdDaten.SetText(x, "Betrag", MibelixProcs.FormatBetragOut(rsDaten.GetValue("Betrag")));
                            int iId = rsDaten.GetLong("ID");
                            String sBetrag = rsDaten.GetValue("Betrag");
                            String sKennung = clsGVs.SegmentText(rsDaten.GetValue("Kennung"));
                            // Direct debit kinds are detected by their segment text, checked
                            // without case. Their raw amount gets a leading minus in the row data,
                            // so "25.00" is stored as "-25.00", while the Betrag cell keeps the
                            // formatted unsigned value.
                            if (sKennung.ToLower().Contains("lastschrift") ) {
                                sBetrag = "-" + sBetrag;
                            }

                            // The amount is stored under the order ID, and the ID is then bound to
                            // grid row x, which lets callers get both from a selected row.
                            grdDaten.SetRowDataAsObject(iId, sBetrag);
                            grdDaten.SetRowData(x, iId);
                            grdDaten.SetText(x, "von Konto", kontoname);
                            grdDaten.SetText(x, "Notiz", rsDaten.GetValue("Notiz"));
                            grdDaten.SetText(x, "Auftrag", sKennung);
                            x = x + 1;
                        }
                        rsDaten.MoveNext();
                    }
                }
                grdDaten.SetItemSource(false);
                // Runs after the grid is bound. An oldID of 0 or less leaves the selection
                // untouched.
                if (oldID > 0)
                {
                    grdDaten.SelectRowWithID((int)oldID);
                }
                return (true);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "GridFillAuftr");
                return (false);
            }
        }

        /// <summary>
        /// Uses a local record set, so nothing stays open for the caller. Sent orders are limited
        /// to the 60 newest by ID, while open orders are all listed.
        /// </summary>
        public static bool GridFillAuftrStartSeite(MibelixDataGrid grdDaten, Boolean AlleKonten, Boolean AlteAufträge)
        {
            try
            {
                RecordSet rsDaten = new RecordSet();
                string cmdstring = "";

                if (!AlleKonten)
                    cmdstring = cmdstring + " AND KontoID = " + User.AktivKontoId;

                if (AlteAufträge)
                {
                    // SQL Server needs TOP, the other database needs LIMIT, and both give the same
                    // 60 rows.
                    if (User.IsSqlServer)
                    {
                        cmdstring = "SELECT TOP 60 * FROM Aufträge WHERE Typ = " + 1 + cmdstring + " ORDER BY ID DESC";
                    }
                    else
                    {
                        cmdstring = "SELECT * FROM Aufträge WHERE Typ = " + 1 + cmdstring + " ORDER BY ID DESC LIMIT 60";
                    }
                    rsDaten.Open(cmdstring, User.Db);
                }
                else
                {
                    cmdstring = "SELECT * FROM Aufträge WHERE Typ = " + 0 + cmdstring + " ORDER BY ID";
                    rsDaten.Open(cmdstring, User.Db);
                }

                grdDaten.Clear();
                grdDaten.Images = Global.Images;                
                if (AlteAufträge)
                {
                    grdDaten.Init(MibelixGridBase.eModus.StartSeiteAlteAufträge);
                }
                else
                {
                    grdDaten.Init(MibelixGridBase.eModus.StartSeiteNeueAufträge);
                }

                if (!rsDaten.EOF)
                {
                    rsDaten.MoveFirst();
                    int x = 0;
                    while (!rsDaten.EOF)
                    {
                        string kontoname = "";
                        int id = rsDaten.GetLong("KontoID");
                        if ((BralaLia.Rechte.HasRight(BralaLia.mibelixRights.all, id) || BralaLia.Rechte.HasRight(BralaLia.mibelixRights.printonly, id) || BralaLia.Rechte.HasRight(BralaLia.mibelixRights.view, id)) && BralaLia.Rechte.HasRight(BralaLia.mibelixRights.visible, id))
                        {
                            grdDaten.Rows = x + 1;
                            KontoDaten kd = User.Konten.ItemByID(id);
                            if (kd == null)
                            {
                                if (clsDb.KontoExists(id))
                                {
                                    kontoname = "(Konto inaktiv)";
                                }
                                else
                                {
                                    kontoname = "(Konto nicht mehr vorhanden)";
                                }
                            }
                            else
                            {
                                kontoname = kd.KontoName;
                            }
                            // Start page columns are addressed by index: 0 holds the date or
                            // status, 1 the account, 2 the note and 3 the order text built from
                            // the whole record.
                            grdDaten.SetText(x, 1, kontoname);
                            grdDaten.SetText(x, 2, rsDaten.GetValue("Notiz"));
                            grdDaten.SetText(x, 3, clsHbSubs.HbAuftragsText(rsDaten));
                            // Unlike GridFillAuftr, the amount is stored here without a sign for
                            // debits.
                            grdDaten.SetRowDataAsObject(rsDaten.GetLong("ID"), rsDaten.GetValue("Betrag"));
                            grdDaten.SetRowData(x, rsDaten.GetLong("ID"));
                            if (AlteAufträge)
                            {                                
                                grdDaten.SetText(x, 0, rsDaten.GetValue("Datum"));
                            }
                            else
                            {
                                grdDaten.SetText(x, 0, rsDaten.GetLong("Status").ToString()); //Status
                            }
                            x = x + 1;
                        }
                        rsDaten.MoveNext();
                    }
                }

                grdDaten.SetItemSource(false);

                return (true);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "GridFillAuftrStartSeite");
                return (false);
            }
        }


        /// <summary>
        /// Always limited to the active account and to sent orders (Typ 1), newest 60 first.
        /// gutschrift true selects credit transfer kinds, false selects debit kinds.
        /// </summary>
        public static bool GridFillAuftrZahlZusatz(MibelixDataGrid grdDaten, bool gutschrift)
        {
            try
            {
                string cmdstring = " AND KontoID = " + User.AktivKontoId;
                if (gutschrift)
                    cmdstring = cmdstring + " AND (Kennung = 'HKUEB' OR Kennung = 'HKCCS' OR Kennung = 'HKIPZ')";
                else
                    cmdstring = cmdstring + " AND (Kennung = 'HKLAS' OR Kennung = 'HKDSE' OR Kennung = 'HKDSC' OR Kennung = 'HKBSE')";



                if (User.IsSqlServer)
                {
                    cmdstring = "SELECT TOP 60 * FROM Aufträge WHERE Typ = " + 1 + cmdstring + " ORDER BY ID DESC";
                }
                else
                {
                    cmdstring = "SELECT * FROM Aufträge WHERE Typ = " + 1 + cmdstring + " ORDER BY ID DESC LIMIT 60";
                }

                RecordSet rsDaten = new RecordSet(cmdstring, User.Db);

                grdDaten.Clear();
                grdDaten.Images = Global.Images;              

                grdDaten.Init(MibelixGridBase.eModus.EtikettenHinzufügen);

                if (!rsDaten.EOF)
                {
                    rsDaten.MoveFirst();
                    int x = 0;
                    while (!rsDaten.EOF)
                    {
                        string kontoname = "";
                        int id = rsDaten.GetLong("KontoID");
                        if ((BralaLia.Rechte.HasRight(BralaLia.mibelixRights.all, id) || BralaLia.Rechte.HasRight(BralaLia.mibelixRights.printonly, id) || BralaLia.Rechte.HasRight(BralaLia.mibelixRights.view, id)) && BralaLia.Rechte.HasRight(BralaLia.mibelixRights.visible, id))
                        {
                            grdDaten.Rows = x + 1;
                            KontoDaten kd = User.Konten.ItemByID(id);
                            if (kd == null)
                            {
                                if (clsDb.KontoExists(id))
                                {
                                    kontoname = "(Konto inaktiv)";
                                }
                                else
                                {
                                    kontoname = "(Konto nicht mehr vorhanden)";
                                }
                            }
                            else
                            {
                                kontoname = kd.KontoName;
                            }
                            grdDaten.SetText(x, 0, rsDaten.GetValue("Datum"));
                            grdDaten.SetText(x, 1, kontoname);
                            grdDaten.SetText(x, 2, clsSepa.FormatIBAN(rsDaten.GetValue("EmpfKonto")));
                            grdDaten.SetText(x, 3, clsDb.DbSplitWert(rsDaten.GetValue("Name"), 1));
                            // Both tabs and line breaks become spaces, so multi-line purpose text
                            // fits in one cell.
                            grdDaten.SetText(x, 4, rsDaten.GetValue("Vwz").Replace('\t', ' ').Replace('\n', ' '));
                            grdDaten.SetText(x, 5, MibelixProcs.FormatBetragOut(rsDaten.GetValue("Betrag")));
                            grdDaten.SetRowDataAsObject(rsDaten.GetLong("ID"), rsDaten.GetValue("Betrag"));
                            grdDaten.SetRowData(x, rsDaten.GetLong("ID"));
                            x = x + 1;
                        }
                        rsDaten.MoveNext();
                    }
                }

                grdDaten.SetItemSource(false);

                return (true);
            }
            catch (Exception ex)
            {
                // The caption reads GridFillAuftr here as well.
                System.Windows.MessageBox.Show(ex.Message, "GridFillAuftr");
                return (false);
            }
        }
    }
}
