/*
 * Loads the accounts the logged-in user may see from the Konten table into a list, with lookup by
 * list position or database ID. Read checks the function permission and the login, then opens the
 * shared connection and calls Fill. It then blanks the balances the user may not read and closes
 * the connection. Fill joins each account with its bank row and registers it with BralaLia.Rechte
 * before the rights check. It renumbers the Nr column when the user holds the account right on all
 * accounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using System.Windows;

namespace Mibelix.Banco.NetApi
{
    public class clsKonten
    {
        /// <summary>
        /// Rebuilt from scratch by each Fill, which adds only the accounts the rights check allows.
        /// </summary>
        private List<MibelixKontoDaten> mKonten = new List<MibelixKontoDaten>();

        public int Count => mKonten.Count;

        ///-----------------------------------------------------------------------------
        /// <summary>
        /// Get Kontodaten by index
        /// </summary>
        /// <param name="Index">Index of account data</param>
        /// <returns>Account data</returns>
        ///-----------------------------------------------------------------------------
        public MibelixKontoDaten Item(int Index)
        {
            // An out-of-range index returns null instead of throwing.
            if (Index >= 0 && Index < mKonten.Count) {
                return mKonten[Index];
            }
            return null;
        }

        ///-----------------------------------------------------------------------------
        /// <summary>
        /// Get Kontodaten for a specific ID of the DB
        /// </summary>
        /// <param name="KontoID">ID in the database to be found for</param>
        /// <returns>Account data</returns>
        ///-----------------------------------------------------------------------------
        public MibelixKontoDaten ItemByKontoID(int KontoID)
        {
            // Returns the first match by database ID, or null when no loaded account has that ID,
            // for example an account hidden by rights.
            MibelixKontoDaten konto = mKonten.Where(kont => kont.KontoID == KontoID).FirstOrDefault(); ;
            return konto;
        }

        /// <summary>
        /// Returns false when the function is not allowed (IsAllowed records the error) or the user
        /// is not logged in (nothing is recorded). If any check or OpenDB fails, the list keeps its
        /// previous contents because only Fill clears it.
        /// </summary>
        public bool Read()
        {
            if (!Global.IsAllowed(enFunctions.Konten))
                return false;

            if (!Global.User.IsLoggedIn)
                return false;

            if (Global.OpenDB()) {
                Fill(Global.Db, mibelixKontoTyp.None);

                // remove balance
                for (int i = 0; i < Count; i++) {
                    // Fill copies the stored balance for every permitted account, and this loop
                    // clears it afterwards where the user lacks the balance-reading right.
                    if (!BralaLia.Rechte.HasRight(BralaLia.mibelixRights.IsSaldoLesen, mKonten[i].KontoID))
                        mKonten[i].Saldo = "";
                }
                Global.CloseDB();
                return true;
            }
            return false;
        }

        /// <summary>
        /// onlyType None loads every type; any other value filters on KontoTyp. Exceptions are
        /// shown in a message box, and the list keeps the accounts added before the failure.
        /// </summary>
        private void Fill(Connection conn, mibelixKontoTyp onlyType)
        {
            try {
                int j = 0;
                int x = 0;
                RecordSet rsKonten = null;
                bool ChgRec = false;
                bool bHatAlleRechte = false;

                // Decided once before the loop. It controls whether renumbered Nr values are
                // written back.
                bHatAlleRechte = BralaLia.Rechte.HasRightAll(BralaLia.mibelixRights.IsKontoErlaubt);

                mKonten.Clear();

                if (onlyType == mibelixKontoTyp.None) {
                    rsKonten = new RecordSet("SELECT * FROM Konten ORDER BY Nr", conn);
                }
                else {
                    rsKonten = new RecordSet("SELECT * FROM Konten WHERE KontoTyp = " + (int)onlyType + " ORDER BY Nr", conn);
                }
                RecordSet rsBanken = new RecordSet("SELECT * FROM BankDaten", conn);

                while (!rsKonten.EOF) {
                    // Gruppen liegen jenseits von MaxInt
                    x = rsKonten.GetLong("Nr");
                    // Rows with Nr of zero or below are skipped without advancing j. j counts
                    // every row with a positive Nr, including rows the user may not see, so it is
                    // the dense position of the current row.
                    if (x > 0) {
                        MibelixKontoDaten konto = new MibelixKontoDaten();

                        j++;
                        konto.KontoID = rsKonten.GetLong("ID");
                        konto.Gruppe = rsKonten.GetLong("Gruppe");
                        konto.KontoNummer = rsKonten.GetValue("KontoNummer");
                        konto.BLZ_Konto = rsKonten.GetValue("BLZ_Konto");
                        konto.UnterKonto = rsKonten.GetValue("UnterKonto");

                        // Every row with a positive Nr is registered here, including rows the
                        // following rights check then rejects.
                        BralaLia.Rechte.SetKontoID(konto.KontoID, konto.BLZ_Konto, konto.KontoNummer, konto.UnterKonto, false, true);

                        if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.IsKontoErlaubt, konto.KontoID)) {
                            konto.IBAN = rsKonten.GetValue("IBAN");
                            konto.BIC = rsKonten.GetValue("BIC");
                            konto.KundenID = rsKonten.GetValue("KundenID");
                            konto.OnlineModus = rsKonten.GetLong("OnlineKonto");
                            konto.BankID = rsKonten.GetLong("BankID");

                            konto.KontoName = rsKonten.GetValue("KontoName");
                            // An empty name falls back to the account number, so KontoName is
                            // empty after Fill only when the number is empty too.
                            if (string.IsNullOrEmpty(konto.KontoName))
                                konto.KontoName = konto.KontoNummer;

                            konto.KontoWährung = rsKonten.GetValue("KontoWährung");

                            konto.Saldo = rsKonten.GetValue("Saldo");
                            konto.SaldoStand = rsKonten.GetValue("SaldoDatum");
                            konto.SaldoZeit = rsKonten.GetValue("SaldoZeit");
                            konto.SaldoAbruf = rsKonten.GetValue("SaldoAbruf");

                            konto.UmsStand = rsKonten.GetValue("UmsStand");

                            konto.KontoMin = rsKonten.GetValue("KontoMin");
                            konto.KontoMax = rsKonten.GetValue("KontoMax");
                            konto.AnlageGrenze = rsKonten.GetValue("AnlageGrenze");

                            konto.KontoFlags = rsKonten.GetLong("Flags");

                            konto.Inhaber = rsKonten.GetValue("Name");
                            konto.Icon = rsKonten.GetValue("Icon");

                            konto.KontoTyp = (mibelixKontoTyp)rsKonten.GetLong("KontoTyp");
                            konto.Strasse = rsKonten.GetValue("Strasse");
                            konto.Ort = rsKonten.GetValue("Ort");
                            konto.Medien = rsKonten.GetValue("Medien");

                            konto.UmsZeitraum = (int)rsKonten.GetLong("UmsZeitraum");

                            konto.GVs = rsKonten.GetValue("GVs");
                            konto.EbicsOrders = rsKonten.GetValue("EbicsOrders");
                            konto.NurErlaubteGVs = rsKonten.GetBool("NurErlaubteGVs");

                            // The bank fields come from different sources. PayPal uses the
                            // customer ID as bank name. OnlineModus 99 takes the bank name from
                            // KontoInfos and reuses the account's BLZ and customer ID. All other
                            // accounts look up the BankDaten row by BankID.
                            if (konto.KontoTyp == mibelixKontoTyp.PayPal) {
                                konto.BankName = konto.KundenID;
                            }
                            else if (konto.OnlineModus == 99) {
                                konto.BLZ_Bank = konto.BLZ_Konto;
                                konto.BankName = rsKonten.GetValue("KontoInfos");
                                konto.Benutzer = konto.KundenID;
                            }
                            else {
                                rsBanken.Find("ID", konto.BankID.ToString());
                                if (rsBanken.RecordCount > 0) {
                                    konto.BankName = rsBanken.GetValue("BankName");
                                    konto.BLZ_Bank = rsBanken.GetValue("Bankleitzahl");
                                    konto.Benutzer = rsBanken.GetValue("Benutzerkennung");
                                    konto.BankFlags = rsBanken.GetLong("Flags");
                                    konto.HBCIVersion = rsBanken.GetLong("HBCIVersion");
                                    konto.SecModus = (HbSecModus)rsBanken.GetLong("SicherheitsModus");
                                    // With NurErlaubteGVs set, the account's own list wins and the
                                    // bank list is only a fallback when it is empty. Without the
                                    // flag, the bank list always replaces the account list.
                                    if (konto.NurErlaubteGVs) {
                                        if (konto.GVs == "") {
                                            konto.GVs = rsBanken.GetValue("GVs");
                                        }
                                    }
                                    else
                                        konto.GVs = rsBanken.GetValue("GVs");

                                }
                            }

                            // With all rights, a row whose Nr differs from its position j is
                            // rewritten. For example, stored Nr values 1, 3, 4 become 1, 2, 3.
                            if (bHatAlleRechte) {
                                if (x != j) {
                                    rsKonten.SetLong("Nr", j);
                                    ChgRec = true;
                                }
                            }

                            mKonten.Add(konto);
                        }
                    }
                    rsKonten.MoveNext();
                }

                // Update runs once after the loop, and only when at least one Nr was changed.
                if (ChgRec) {
                    rsKonten.Update();
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, "FillKonten");
            }
        }

    }
}
