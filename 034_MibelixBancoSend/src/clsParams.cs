/*
 * Applies the parameter data from a bank dialogue to the database: the account list (UPD), the
 * allowed business transactions (BPD) and the TAN-method data. CheckParamUpdate drives the
 * sequence. When the UPD changed, NeueUPD matches each UPD account against the Konten table and
 * then inserts, refreshes or skips it, and frmKontoNeu is shown if anything was inserted. After
 * that, the BPD version and GVs go onto the bank record, and for PIN/TAN access outside the first
 * start CheckTANVerf settles the TAN method. NeueUPD depends on CheckDoubleKto running first,
 * because that call may blank sub-account numbers that take part in the matching done by
 * CheckKontoNew and SucheKonto.
 */
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;
using System;
using System.Windows;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Send
{
    static class clsParams
    {
        /// <summary>
        /// Runs in a fixed order: UPD accounts, then BPD, then TAN method. Passing bFirstInit =
        /// true skips the TAN step completely, so CheckTANVerf is reached from here with bFirstInit
        /// false.
        /// </summary>
        public static void CheckParamUpdate(MibelixDialogBase dlg, clsBank bank, bool bFirstInit = false)
        {
            string sBpdVers;
            //PUPD bearbeiten
            if (dlg.Upd.Changed)
            {
                //Wenn es neue Konten gibt
                if (dlg.Upd.Konten.Count > 0)
                {
                    //wird im Erststart immer an "KontenBearbeiten" weitergereicht
                    if (clsFirstInit.IsInit)
                    {
                        // Set only while the first start is running and the UPD carries at least
                        // one account. Outside the first start the UPD accounts are still
                        // processed below.
                        clsFirstInit.NeueKonten = true;
                    }
                }

                int iBankflags = 0;
                // iBankflags stays 0 when bank is null and is only passed on to the new-accounts
                // dialog.
                if (bank != null) iBankflags = bank.Flags;

                // The dialog opens only when NeueUPD reports at least one inserted account.
                // NeueUPD returns false after an exception, so no dialog appears then.
                if (NeueUPD(dlg))
                {
                    zeigeNeueKonten(iBankflags, dlg);
                }
            }

            //BPD bearbeiten und UPD-Version speichern
            RecordSet rs = new RecordSet();
            if (clsDb.SucheBankByID(bank.BankID, rs))
            {
                // An empty stored GVs value forces the BPD to be written even when the dialog
                // reports no BPD change.
                sBpdVers = rs.GetValue("GVs");
                // The non-short-circuit | evaluates both operands. Nothing is written when
                // BPDVersion is 0 or less, even if the stored GVs are empty. Example: Changed =
                // false, stored GVs "" and BPDVersion 0 leads to no update.
                if (dlg.Bpd.Changed | sBpdVers == "")
                {
                    if (dlg.Bpd.BPDVersion > 0)
                    {
                        Log.Add("Neue BPD in DB schreiben: " + dlg.Bpd.BPDVersion.ToString());
                        //Daten aus dem BPD in die Datenbank für den Bank-Zugang
                        rs.SetLong("BPDVersion", dlg.Bpd.BPDVersion);
                        rs.SetValue("GVs", dlg.Bpd.GVs.ToString());
                        rs.Update();
                    }
                }
                // rs is closed only in the found branch. The not-found branch only logs.
                rs.Close();
            }
            else
            {
                //läuft im ErstStart auf
                Log.Add("CheckParamUpdate: Bank not found! " + bank.BankID.ToString());
            }

            //TAN-Verf bearbeiten
            if (bFirstInit == false)
            {
                // The TAN method is checked only for PIN/TAN access.
                if (dlg.Zugang.IsPinTan)
                {
                    CheckTANVerf(dlg.Zugang, dlg.Bpd, bank, bFirstInit);
                }
            }
        }

        /// <summary>
        /// Neue UPD: neues Konto in der Datenbank speichern
        /// </summary>
        /// <returns></returns>
        public static bool NeueUPD(MibelixDialogBase dlg)
        {
            string BLZ, Konto, Unterkonto, Waehrung;
            string GVS;
            bool bNewKonto;
            bool bErstStart;
            bool bBankOk;
            int lKtLast;
            bool bNewKontoLoc = false;

            // Walks the UPD accounts once against a recordset holding the whole Konten table. The
            // search helpers leave the cursor on the matching row, so for an existing account the
            // SetValue calls below overwrite that row. For a new account they fill the row created
            // by AddNew. Returns true only if at least one account was inserted.
            try
            {
                Log.Add("---Neue UPD--- BankFlags = " + Global.BankFlags.ToString() + " IsAdmin = " + MibelixHbciAdmin.IsAdmin.ToString());

                // New accounts may be inserted during the first start, for an admin user, or when
                // the bit with value 8 in Global.BankFlags is clear. Example: BankFlags = 9 gives
                // 9 & 8 = 8, so without first start or admin this is false and new accounts are
                // only logged. This reads Global.BankFlags, not the flags passed to the dialog.
                bErstStart = ((clsFirstInit.IsInit | MibelixHbciAdmin.IsAdmin) | (((int)Global.BankFlags & 8) == 0));

                Log.Add("  Neue Konten hinzufügen = " + bErstStart.ToString());

                // Must run before the matching loop, because it can blank Unterkonto in the UPD
                // objects and Unterkonto is one of the match keys.
                CheckDoubleKto(dlg.Upd);

                // New IDs are assigned locally by counting up from this value, one per inserted
                // account.
                lKtLast = clsDb.FindLastID("Konten");

                RecordSet rsBanken = new RecordSet();
                RecordSet rsKonten = new RecordSet("SELECT * FROM Konten", Global.Db);

                //die aktuellen Kontoinformationen aus der UPD extrahieren
                foreach (MibelixUPDKonto sk in dlg.Upd.Konten)
                {
                    Konto = sk.Nummer;
                    BLZ = sk.BLZ;
                    Waehrung = sk.Waehrung;
                    Unterkonto = sk.Unterkonto;

                    //Erlaubte GKs des Kontos
                    GVS = "";
                    // GVS is the account's allowed-transaction list as a single string. The plain
                    // substring tests below decide the retrieval modes and the account type.
                    GVS = sk.GVs.ToString();

                    //nur bei BLZ 12030000
                    if (dlg.Zugang.BLZ == "12030000")
                    {
                        // For access with BLZ 12030000 the sub-account is cleared before matching
                        // and before storing, so such accounts match and are saved with an empty
                        // Unterkonto.
                        Unterkonto = "";
                    }

                    // Outcomes: new = true with bBankOk = true means not found anywhere; new =
                    // false with bBankOk = true means found under this access (or under the
                    // product-type rule); new = false with bBankOk = false means found only under
                    // another access.
                    bNewKonto = CheckKontoNew(rsKonten, BLZ, Konto, Waehrung, Unterkonto, sk.Produktbezeichnung, out bBankOk);
                    if (bNewKonto)
                    {
                        // A new account is skipped when insertion is not allowed. Nothing is
                        // written for it, and UPDVersion is not stored either.
                        if (bErstStart == false)
                        {
                            Log.AddWithoutDate("Konto wäre neu (nicht hinzugefügt):");
                            LogKonto(Konto, BLZ, Unterkonto, Waehrung, sk.Produktbezeichnung, sk.IBAN);
                            continue;
                        }
                    }

                    if (bBankOk)
                    {
                        //bei jedem neuen Konto UPDVersion speichern
                        if (clsDb.SucheBankByID(Global.BankId, rsBanken))
                        {
                            rsBanken.SetLong("UPDVersion", dlg.Upd.UPDVersion);
                        }

                        if (bNewKonto)
                        {
                            bNewKontoLoc = true;
                            Log.AddWithoutDate("Konto neu:");
                            LogKonto(Konto, BLZ, Unterkonto, Waehrung, sk.Produktbezeichnung, sk.IBAN);
                            rsKonten.AddNew();
                            lKtLast += 1;
                            rsKonten.SetLong("ID", lKtLast);
                            // A new account starts with OnlineKonto -1, empty name, IBAN and BIC,
                            // and KontoTyp 1. IBAN and BIC may be filled further down.
                            rsKonten.SetLong("OnlineKonto", -1);
                            rsKonten.SetValue("BLZ_Konto", BLZ);
                            rsKonten.SetLong("Nr", clsDb.GetNextNr("Konten"));
                            rsKonten.SetValue("KontoName", "");
                            rsKonten.SetValue("IBAN", "");
                            rsKonten.SetValue("BIC", "");
                            sk.KontoID = lKtLast;
                            rsKonten.SetLong("KontoTyp", 1);
                            // The base modes are always set, and the camt modes are added when
                            // HKCDB or HKCSB occur in GVS. Example: GVS containing both gives
                            // optLimKum | optKontoauszug + optKontoauszugCamtDtaus +
                            // optKontoauszugCamtBasis.
                            int abrufmodi = (int)(AbrufModus.optLimKum | AbrufModus.optKontoauszug);
                            if (GVS.Contains("HKCDB"))
                            {
                                abrufmodi += (int)AbrufModus.optKontoauszugCamtDtaus;
                            }
                            if (GVS.Contains("HKCSB"))
                            {
                                abrufmodi += (int)AbrufModus.optKontoauszugCamtBasis;
                            }
                            rsKonten.SetLong("Abruf", abrufmodi);

                            //jetzt kommt im Erststart immer ein UPD
                            //wenn auch Depots bei der Bank übermittelt werden
                            if (GVS.Contains("HKWPD") || GVS.Contains("DKFAF"))
                            {
                                // With depot transactions plus a transaction query, the type
                                // becomes 5 and optDepot is added to the modes. Without a
                                // transaction query, the type becomes 4 and the modes are replaced
                                // by optDepot alone. DKBUM without depot transactions sets type
                                // 128 and keeps abrufmodi.
                                if (GVS.Contains("HKKAZ") || GVS.Contains("HKCAZ"))
                                {
                                    rsKonten.SetLong("KontoTyp", 5);
                                    rsKonten.SetLong("Abruf", abrufmodi + (int)AbrufModus.optDepot);
                                }
                                else
                                {
                                    rsKonten.SetLong("KontoTyp", 4);
                                    rsKonten.SetLong("Abruf", (int)AbrufModus.optDepot);
                                }
                            }
                            else if (GVS.Contains("DKBUM"))
                            {
                                rsKonten.SetLong("KontoTyp", 128);
                            }

                            // The bank record's KundenID is overwritten with the customer ID of
                            // each newly inserted account, so the last inserted account wins.
                            rsKonten.SetLong("BankID", rsBanken.GetLong("ID"));
                            rsBanken.SetValue("KundenID", sk.KundenID);
                        }
                        else
                        {
                            Log.AddWithoutDate("Konto bei diesem Zugang bereits vorhanden: KontoID = " + rsKonten.GetLong("ID").ToString());
                            LogKonto(Konto, BLZ, Unterkonto, Waehrung, sk.Produktbezeichnung, sk.IBAN);
                        }

                        // The fields from here on are written for new and for existing rows alike,
                        // so existing accounts are refreshed with the current UPD values.
                        rsKonten.SetValue("KontoNummer", Konto);

                        rsKonten.SetValue("UnterKonto", Unterkonto);

                        if (bErstStart)
                        {
                            // The holder name is written only when insertion is allowed, as the
                            // holder lines joined by tabs.
                            rsKonten.SetValue("Name", sk.Kontoinhaber.GetAll('\t'));
                        }

                        rsKonten.SetValue("KontoWährung", sk.Waehrung);

                        rsKonten.SetValue("KundenID", sk.KundenID);
                        rsKonten.SetValue("Kontoproduktbezeichnung", sk.Produktbezeichnung);
                        rsKonten.SetValue("GVs", GVS);
                        // Only the log is shortened to 100 characters. The full GVS string is
                        // stored.
                        if (GVS.Length > 100)
                            Log.AddWithoutDate("   GVs=" + GVS.Substring(0, 100) + "..");
                        else
                            Log.AddWithoutDate("   GVs=" + GVS);

                        /**** IBAN & BIC *************************/
                        if (rsKonten.GetLong("KontoTyp") == 4)
                        {
                            Log.AddWithoutDate("   Depot, IBAN nicht übernehmen");
                        }
                        else
                        {
                            // Blank UPD values never overwrite stored IBAN or BIC. New rows keep
                            // the empty defaults set above.
                            if (!string.IsNullOrWhiteSpace(sk.IBAN))
                                rsKonten.SetValue("IBAN", sk.IBAN);
                            if (!string.IsNullOrWhiteSpace(sk.BIC))
                                rsKonten.SetValue("BIC", sk.BIC);
                        }

                        rsKonten.SetBool("NurErlaubteGVs", dlg.Upd.NurErlaubteGVs);

                        rsBanken.Update();
                        rsBanken.Close();
                    }
                    else
                    {
                        // The account belongs to another bank access, so neither the account nor
                        // the bank record is touched.
                        Log.AddWithoutDate("Konto existiert bei anderem Zugang: KontoID = " + rsKonten.GetLong("ID").ToString());
                        LogKonto(Konto, BLZ, Unterkonto, Waehrung, sk.Produktbezeichnung, sk.IBAN);
                    }
                }
                rsKonten.Update();
                rsKonten.Close();
                return bNewKontoLoc;
            }
            catch (Exception exc)
            {
                // Errors are shown to the user and false is returned, so CheckParamUpdate opens no
                // new-accounts dialog.
                BralaLia.MsgBox("Fehler beim Lesen der Konto-Daten:" + Environment.NewLine + exc.Message, "Send.HbNeueUPD");
                return false;
            }
        }

        /// <summary>
        /// Ausgabe einer Konto-Info in das Log
        /// </summary>
        /// <param name="nummer"></param>
        /// <param name="blz"></param>
        /// <param name="unterkto"></param>
        /// <param name="waehrung"></param>
        /// <param name="typ"></param>
        private static void LogKonto(string nummer, string blz, string unterkto, string waehrung, string typ, string iban)
        {
            // Writes the account number and product description on one line, then BLZ,
            // sub-account, currency and IBAN on a second line.
            Log.AddWithoutDate(nummer + " / " + typ);
            Log.AddWithoutDate("   BLZ: " + blz + " / Unterkonto: " + unterkto + "  / Währung: " + waehrung + " / IBAN = " + iban);
        }

        /// <summary>
        /// Kontonummer ist schon vorhanden
        /// </summary>
        /// <param name="rsKonten">Record mit vorhandenen Konto</param>
        /// <param name="BLZ"></param>
        /// <param name="Konto"></param>
        /// <param name="UnterKonto"></param>
        /// <param name="Währung"></param>
        /// <returns></returns>
        static bool CheckKontoNew(RecordSet rsKonten, string BLZ, string Konto, string Währung, string UnterKonto, string produkt, out bool bBankOk)
        {
            // For BLZ 70033100 an account is matched by number plus product description instead of
            // by currency, sub-account and bank access. bBankOk is set to true on this path
            // whatever the search finds.
            if (BLZ == "70033100")
            {
                Log.Add("Baader Bank - zusätzlich Kontoart prüfen, statt UnterKonto");
                Log.Add("Konto-Typ = " + produkt);
                bBankOk = true;
                if (SucheKontoMitTyp(rsKonten, BLZ, Konto, produkt))
                {
                    Log.Add("Konto existiert mit Typ: " + produkt);
                    return false;
                }
                else
                {
                    Log.Add("Konto existiert nicht mit Typ: " + produkt);
                    return true;
                }
            }
            else if (SucheKonto(rsKonten, BLZ, Konto, Währung, UnterKonto, Global.BankId))
            {
                // Found under the current access (Global.BankId), so the cursor stays on that row
                // and it gets refreshed.
                bBankOk = true;
                return false;
            }
            else if (SucheKonto(rsKonten, BLZ, Konto, Währung, UnterKonto, 0))
            {
                // BankID 0 makes SucheKonto ignore the bank access. Because the previous search
                // already failed, a match here lies under another access.
                bBankOk = false;
                return false;
            }
            else
            {
                // Not found under any access, so the account is new.
                bBankOk = true;
                return true;
            }

        }

        /// <summary>
        /// Konto durchsuchen
        /// </summary>
        /// <param name="rsKonten"></param>
        /// <param name="BLZ"></param>
        /// <param name="Konto"></param>
        /// <param name="Währung"></param>
        /// <param name="UnterKonto"></param>
        /// <param name="BankID"></param>
        /// <returns>true = gefunden</returns>
        private static bool SucheKonto(RecordSet rsKonten, string BLZ, string Konto, string Währung = "", string UnterKonto = "", int BankID = 0)
        {
            string nr;
            string wae;
            string uk;
            int BankIdRec = 0;

            // Account numbers are compared left-padded with zeros to 10 characters, so "12345"
            // matches a stored "0000012345". BLZ, currency and sub-account must match exactly.
            nr = Konto.PadLeft(10, '0');
            // An empty recordset has both BOF and EOF set and returns false without moving the
            // cursor.
            if (!(rsKonten.BOF & rsKonten.EOF))
            {
                rsKonten.MoveFirst();
                while (!rsKonten.EOF)
                {
                    if (rsKonten.GetValue("BLZ_Konto") == BLZ & rsKonten.GetValue("KontoNummer").PadLeft(10, '0') == nr)
                    {
                        wae = "";
                        wae = rsKonten.GetValue("KontoWährung");
                        uk = "";
                        uk = rsKonten.GetValue("UnterKonto");
                        // With BankID 0 the stored BankID is never read. BankIdRec then stays 0
                        // and the bank-access test passes for every row.
                        if (BankID != 0)
                            BankIdRec = rsKonten.GetLong("BankID");
                        if (wae == Währung & uk == UnterKonto & BankIdRec == BankID)
                        {
                            // Returns with the cursor on the matching row. Callers rely on this to
                            // update that row. Without a match the cursor ends at EOF.
                            return true;
                        }
                    }
                    rsKonten.MoveNext();
                }
            }
            return false;
        }

        /// <summary>
        /// Konto durchsuchen
        /// </summary>
        /// <param name="rsKonten"></param>
        /// <param name="BLZ"></param>
        /// <param name="Konto"></param>
        /// <returns>true = gefunden</returns>
        private static bool SucheKontoMitTyp(RecordSet rsKonten, string BLZ, string Konto, string produkt)
        {
            string nr;

            // Same zero-padded number and BLZ comparison as SucheKonto, but the second key is the
            // product description. Currency, sub-account and bank access are ignored.
            nr = Konto.PadLeft(10, '0');
            if (!(rsKonten.BOF & rsKonten.EOF))
            {
                rsKonten.MoveFirst();
                while (!rsKonten.EOF)
                {
                    if (rsKonten.GetValue("BLZ_Konto") == BLZ & rsKonten.GetValue("KontoNummer").PadLeft(10, '0') == nr)
                    {
                        //Baader-Banknummer ist vorhanden, prüfe Progukttyp
                        if (produkt == rsKonten.GetValue("Kontoproduktbezeichnung"))
                        {
                            return true;
                        }
                    }
                    rsKonten.MoveNext();
                }
            }
            return false;
        }


        /// <summary>
        /// Neue UPD-Konten prüfen:
        /// Konten mit gleicher Bank und Kontonummer dürfen auf keinen Fall gelöscht werden, da sonst die Aufträge nicht mehr zugeordnet werden können.
        /// Deshalb werden im Erststart wenn gleiches Konto recht, bei neuer UPD nur UnterKonto geändert (sofern HKWPD nicht vorhanden ist)
        /// </summary>
        /// <param name="upd"></param>
        private static void CheckDoubleKto(MibelixUPD upd)
        {
            //Wenn Konten nicht löschen, muessen andere doppelte Konten vorher umbenannt werden.
            try
            {
                // Compares every pair of UPD accounts (i before j) by padded number, BLZ, currency
                // and sub-account. In each identical pair, every member that allows HKWPD but
                // neither HKKAZ nor HKCAZ gets its Unterkonto blanked. The UPD objects are changed
                // in place, and NeueUPD later reads these changed values.
                if (upd.Konten.Count > 1)
                {
                    string nr;
                    string blz;
                    string unterkto;
                    string waehr;
                    for (int i = 0; i < upd.Konten.Count; i++)
                    {
                        var sk = upd.Konten[i];
                        nr = sk.Nummer.PadLeft(10, '0');
                        blz = sk.BLZ;
                        waehr = sk.Waehrung;
                        unterkto = sk.Unterkonto;
                        for (int j = i + 1; j < upd.Konten.Count; j++)
                        {
                            var dk = upd.Konten[j];
                            if (nr == dk.Nummer.PadLeft(10, '0') && blz == dk.BLZ && waehr == dk.Waehrung && unterkto == dk.Unterkonto)
                            {
                                Log.Add("!Neue UPD : identisches Konto: " + blz + "/" + nr + "/" + unterkto);
                                //bei HKWPD wird bei Saxo 3 mal die gleiche Kontonummer gesendet, mit Kontoart 0,1 und 2.
                                //Es wird nur Art 2 angezeigt, deshalb setze Unterkonto auf leer

                                //erstes Konto prüfen
                                if (sk.GVs.IsAllowed("HKWPD"))
                                {
                                    if (!sk.GVs.IsAllowed("HKKAZ") && !sk.GVs.IsAllowed("HKCAZ"))
                                    {
                                        sk.Unterkonto = "";
                                        Log.Add("!Neue UPD : UnterKonto = ''");
                                    }
                                }

                                //zweites Konto prüfen
                                if (dk.GVs.IsAllowed("HKWPD"))
                                {
                                    if (!dk.GVs.IsAllowed("HKKAZ") && !dk.GVs.IsAllowed("HKCAZ"))
                                    {
                                        dk.Unterkonto = "";
                                        Log.Add("!Neue UPD : UnterKonto = ''");
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown but not rethrown, so NeueUPD carries on with the UPD
                // as it is.
                Log.Add("CheckDoubleKto: " + ex.ToString());
                BralaLia.MsgBox("Fehler beim Prüfen der Konto-Daten:" + Environment.NewLine + ex.Message, "Send.CheckDoubleKto");
            }
        }

        public static void zeigeNeueKonten(int bankFlags, MibelixDialogBase dlg)
        {
            // The dialog is modal, so CheckParamUpdate continues only after it is closed.
            frmKontoNeu frm = new frmKontoNeu(bankFlags, dlg);
            frm.ShowDialog();
        }

        public static bool CheckTANVerf(MibelixZugang zugang, MibelixBPD bpd, clsBank bank, bool bFirstInit)
        {
            // bAuswahl means the allowed-method string is longer than 6 characters. The result
            // sErg becomes true only through the selection dialog. Automatic assignment leaves it
            // false.
            bool bAuswahl = false;
            bool sErg = false;

            Log.Add("CheckTANVerf : " + zugang.TANVerfahren + " / " + zugang.TanVerfErlaubt);

            // With no allowed methods, only the first start shows a message. The later comparison
            // with the bank record is skipped, so nothing is stored.
            if (zugang.TanVerfErlaubt == "")
            {
                Log.Add("CheckTANVerf: Erlaubt = leer");
                if (bFirstInit)
                {
                    Log.Out("keine TAN-Verfahren verfügbar");
                    // A bank name containing the word checked here gets a specific explanation.
                    // All other banks get the general one.
                    if (bank.BankName.ToLower().Contains("sparda"))
                    {
                        MessageBox.Show("Die Sparda-Bank hat für Ihren Zugang keine erlaubten TAN-Verfahren übermittelt. Bitte beachten Sie, dass die Sparda-Bank das SecuraApp-Verfahren nur über die Homepage unterstützt. Per HBCI/FinTS können Sie nur chipTAN nutzen. Bitte prüfen Sie, ob chipTAN für Ihren Zugang aktiviert ist.", "Keine TAN-Verfahren", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        MessageBox.Show("Ihr Institut hat für Ihren Zugang keine erlaubten TAN-Verfahren übermittelt. Bitte melden Sie sich auf der Homepage des Instituts für das Banking mit gleicher Anmeldekennung an und prüfen Sie, ob dort ein TAN-Verfahren verfügbar ist.", "Keine TAN-Verfahren", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            else
            {
                // Example: a 7-character allowed string sets bAuswahl. A string of up to 6
                // characters does not, and then its first three characters become the fallback
                // method.
                if (zugang.TanVerfErlaubt.Length > 6)
                {
                    bAuswahl = true;
                    //mehr als ein Verfahren
                }

                //erlaubtes Verfahren mit MM
                string vMM;
                // "999" anywhere in the allowed string takes precedence as the fallback. Otherwise
                // the first three characters are used, which assumes the string has at least three
                // characters.
                if (zugang.TanVerfErlaubt.Contains("999"))
                    vMM = "999";
                else
                    vMM = zugang.TanVerfErlaubt.Substring(0, 3);

                // During the first start the selection dialog is always shown, in its first-start
                // form.
                if (bFirstInit)
                {
                    Log.Add("CheckTANVerf: FirstInit = true");
                    //erstes (Default) TANVerf anzeigen
                    sErg = GetTANVerf(zugang, bpd, bank, true);
                    Log.Out("GetTANVerf Result = " + sErg.ToString());
                    Log.Out("neues TAN-Verfahren: " + zugang.TANVerfahren);
                    Log.Out("TAN-Medium-Bezeichnung: " + zugang.TanMediumBezeichnung);
                }
                else
                {
                    //Abschalten, da das Verfahren bei zurückstellung des TAN versucht sonst geändert wird
                    if (zugang.TANVerfahren == "")
                    {
                        if (bAuswahl)
                        {
                            // No method set yet: with several allowed methods the user chooses,
                            // otherwise the single fallback is assigned. The notice appears only
                            // when the fallback is not "999".
                            sErg = GetTANVerf(zugang, bpd, bank);
                        }
                        else
                        {
                            zugang.TANVerfahren = vMM;
                            if (vMM != "999")
                            {
                                if (!bFirstInit)
                                {
                                    /** Hinweis TAN-Verfahren geändert **************************************************************/
                                    string bn = zugang.BankName;
                                    if (bn.Length > 60)
                                    {
                                        bn = bn.Substring(0, 60);
                                    }
                                    BralaLia.MsgBox("Das TAN-Verfahren wurde automatisch umgestellt, da das bisherige Verfahren nicht (mehr) zulässig ist." + Environment.NewLine + "Sie können die Aufträge nun nochmal mit dem neuen TAN-Verfahren versenden, wenn diese wegen des ungültigen TAN-Verfahrens abgelehnt wurden.", bn);
                                }
                            }
                        }
                        Log.Out("neues TAN-Verfahren: " + zugang.TANVerfahren);
                    }
                    else
                    {
                        // The stored method is tested as a substring of the allowed string. If it
                        // is missing, it is replaced, and a direct assignment always shows the
                        // notice.
                        if (!(zugang.TanVerfErlaubt.Contains(zugang.TANVerfahren)))
                        {
                            if (bAuswahl)
                            {
                                sErg = GetTANVerf(zugang, bpd, bank);
                            }
                            else
                            {
                                zugang.TANVerfahren = vMM;

                                /** Hinweis TAN-Verfahren geändert **************************************************************/
                                string bn = zugang.BankName;
                                if (bn.Length > 60)
                                {
                                    bn = bn.Substring(0, 60);
                                }

                                BralaLia.MsgBox("Das TAN-Verfahren wurde automatisch umgestellt, da das bisherige Verfahren nicht (mehr) zulässig ist." + Environment.NewLine + "Sie können die Aufträge nun nochmal mit dem neuen TAN-Verfahren versenden, wenn diese wegen des ungültigen TAN-Verfahrens abgelehnt wurden.", bn);
                            }
                            Log.Out("neues TAN-Verfahren: " + zugang.TANVerfahren);
                        }
                    }
                }
                Log.Add("CheckTANVerf: bank = " + bank.TANVerf + " / " + bank.TANVerfErlaubt);
                // Compares with the values cached in clsBank. Only a difference in allowed
                // methods, method or medium name triggers a write, and the cache is updated
                // afterwards so the next call sees no difference.
                if ((zugang.TanVerfErlaubt != bank.TANVerfErlaubt) || (zugang.TANVerfahren != bank.TANVerf) || zugang.TanMediumBezeichnung != bank.TANMediumBez)
                {
                    Log.Add("CheckTANVerf: TAN-Daten geändert");
                    RecordSet rsBank = new RecordSet();

                    // The bank record is looked up through Global.BankId, not through bank.BankID.
                    if (clsDb.SucheBankByID(Global.BankId, rsBank))
                    {
                        Log.Add("CheckTANVerf: TAN-MediumBez speichern: " + zugang.TanMediumBezeichnung);
                        rsBank.SetValue("TANMediumBez", zugang.TanMediumBezeichnung);
                        rsBank.SetValue("TANVerfErlaubt", zugang.TanVerfErlaubt);
                        rsBank.SetValue("TANVerfahren", zugang.TANVerfahren);
                        rsBank.Update();
                        rsBank.Close();
                        bank.TANVerfErlaubt = zugang.TanVerfErlaubt;
                        bank.TANVerf = zugang.TANVerfahren;
                        bank.TANMediumBez = zugang.TanMediumBezeichnung;
                    }
                    else
                    {
                        Log.Add("CheckParamUpdate: sucheBank NOT found");
                    }
                }
            }
            return sErg;
        }

        private static bool GetTANVerf(MibelixZugang zugang, MibelixBPD bpd, clsBank bank, bool firstInit = false)
        {
            // The dialog is modal. Its Result becomes the return value of CheckTANVerf.
            frmTANVerf frm = new frmTANVerf(bpd, zugang, bank, firstInit);
            frm.ShowDialog();
            return frm.Result;
        }
    }
}
