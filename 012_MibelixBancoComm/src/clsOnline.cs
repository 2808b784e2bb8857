/*
 * Runs the online registration and purchase steps through a MibelixComm object, taking mode and
 * purchase settings from Global. StartOnline first sends user data, or a user check in Upgrade
 * mode. Only if that succeeds does it either run the manual purchase exchange or offer the bank
 * transfer; in Lizenzen mode it goes straight to the transfer. The transfer path asks the user and
 * checks the payee data from comm.User. It then writes a matching order row into the shared
 * database and hands the order to MibelixSend. That row carries Global.HKCCS_Bestand_ID, which
 * Database.CheckFreischaltAuftrag uses to find it again.
 */
using System;
using System.Windows;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Send;

namespace Mibelix.Banco.Comm
{
    internal static class clsOnline
    {
        public static bool StartOnline(MibelixComm comm, bool bZahlung, Window owner)
        {
            if (Global.Mode != WizMode.Lizenzen)
            {
                if (Global.Mode == WizMode.Upgrade)
                    comm.Modus = mibelixCommModus.CheckUser;
                else
                    comm.Modus = mibelixCommModus.SendUserData;

                // The result is read from comm after each Send; if this first send fails,
                // StartOnline returns false without any payment step.
                comm.Send();
                if (comm.Result == mibelixCommResult.Success)
                {
                    if (Global.ManuellerKauf)
                    {
                        // Manual purchase: Pay is sent, and CheckUser follows only if Pay
                        // succeeds; neither result changes the return value.
                        comm.Modus = mibelixCommModus.Pay;
                        comm.Send();
                        if (comm.Result == mibelixCommResult.Success)
                        {
                            comm.Modus = mibelixCommModus.CheckUser;
                            comm.Send();
                        }
                    }
                    else if (bZahlung)
                    {
                        // The outcome of the transfer is not passed on; StartOnline returns true
                        // because the first send succeeded.
                        DoZahlung(comm, owner);
                    }

                    return true;
                }
                else
                    return false;
            }
            else
                return DoZahlung(comm, owner);
        }

        private static bool DoZahlung(MibelixComm comm, Window owner)
        {
            if (Mibelix.Banco.Option.BralaLia.MsgBox("Möchten Sie jetzt den Freischalt-Betrag überweisen?", "Freischaltung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                MibelixSend send = new MibelixSend();
                // Uses the connection opened by Database.Login, and the account is looked up by
                // Global.KaufKontoID.
                MibelixKonten konten = new MibelixKonten(Database.Db);
                KontoDaten konto = konten.ItemByID(Global.KaufKontoID);

                if (konto == null)
                {
                    System.Windows.MessageBox.Show("Kein gültiges Konto gefunden: " + Global.KaufKontoID.ToString(),
                                                   "DoZahlung");
                    return false;
                }


                MibelixAuftrag auftr = new MibelixAuftrag();

                auftr.GegenKonto.IBAN  = comm.User.PayData.IBAN;     // Empfänger IBAN
                auftr.GegenKonto.BIC = comm.User.PayData.BIC;   // Empfänger BIC
                auftr.Empfaenger	  = comm.User.PayData.Name;   // Empfänger-Name
                auftr.Betrag.Wert       = comm.User.KaufPreis;      // Überweisungsbetrag
                auftr.Betrag.Waehrung		  = "EUR";            // Überweisungswährung
                auftr.Verwendungszweck	  = comm.User.PayData.VWZ + " " + comm.User.MailAsVwz;      // Verwendungszweck
                // Checks: IBAN at least 22 characters, BIC at least 8, name at least 5, and an
                // amount that is not empty and that BetragWert evaluates above zero. Example: a
                // 22-character IBAN, an 8-character BIC and a 5-letter name pass these length
                // checks.
                if (auftr.GegenKonto.IBAN.Length < 22 || auftr.GegenKonto.BIC.Length < 8 ||
                    auftr.Empfaenger.Length < 5 || auftr.Betrag.Wert == "" ||
                    MibelixProcs.BetragWert(auftr.Betrag.Wert) <= 0)
                {
                    System.Windows.MessageBox.Show("Die Zahlungsdaten sind nicht korrekt:" + System.Environment.NewLine +
                                                   "Konto: " + auftr.GegenKonto.BIC + "/" + auftr.GegenKonto.IBAN + System.Environment.NewLine +
                                                   "Name/Betrag:" + auftr.Empfaenger + "/" + auftr.Betrag.Wert,
                                                   "Freischaltung", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                // The order row is written before sending; if writing fails, the error is only
                // shown and the transfer is still attempted.
                ZahlungAuftragErstellen(auftr);
                bool bSuccess;
                string sError;
                // Only the return value of SendFreischalt decides the result, and an empty sError
                // selects the general message.
                if (!send.SendFreischalt(Database.Db, konten, comm, owner, auftr, Global.KaufKontoID, out bSuccess, out sError))
                {
                    if (string.IsNullOrEmpty(sError))
                        System.Windows.MessageBox.Show("Beim Überweisen des Freischalt-Betrags ist ein Fehler aufgetreten. Bitte prüfen Sie, ob der Betrag überwiesen wurde.",
                            "Freischaltung");
                    else
                        System.Windows.MessageBox.Show("Beim Überweisen des Freischalt-Betrags ist ein Fehler aufgetreten:" + System.Environment.NewLine + sError,
                            "Freischaltung");
                }

                else
                    return true;
            }

            return false;
        }

        private static void ZahlungAuftragErstellen(MibelixAuftrag auftr)
        {
            try
            {
                Mibelix.Banco.Db.Connection db = Mibelix.Banco.Comm.Database.Db;

                // The selected rows are not read; the recordset serves as the target for AddNew on
                // the Aufträge table.
                Mibelix.Banco.Db.RecordSet rs = new Mibelix.Banco.Db.RecordSet("SELECT * FROM Aufträge WHERE ID = 0",
                                                                        db);

                rs.AddNew();
                rs.SetValue("Kennung", "HKCCS");
                rs.SetLong("Typ", 0);
                rs.SetLong("KontoID", Global.KaufKontoID);
                rs.SetLong("Status", (long)mibelixAufStat.NeuOnline);
                rs.SetValue("Datum", MibelixProcs.TodayHbci());
                rs.SetValue("Zeit", MibelixProcs.NowHbci());
                // The new ID is the current maximum plus one, for example 41 gives 42.
                rs.SetLong("ID", FindLastID("Aufträge") + 1);
                rs.SetValue("EmpfKonto", auftr.GegenKonto.IBAN);
                rs.SetValue("EmpfBLZ", auftr.GegenKonto.BIC);
                rs.SetValue("Name", auftr.Empfaenger);
                rs.SetValue("Betrag", auftr.Betrag.Wert);
                rs.SetValue("Währung", auftr.Betrag.Waehrung);
                rs.SetValue("Vwz", auftr.Verwendungszweck);
                rs.SetLong("KategorieID", 0);
                rs.SetValue("TextSchl", "");
                rs.SetValue("EndToEndId", "");
                rs.SetValue("Notiz", "");
                // This BestandID and the NeuOnline status set above are among the fields
                // Database.CheckFreischaltAuftrag filters on when the database is closed.
                rs.SetLong("BestandID", Global.HKCCS_Bestand_ID);

                rs.Update();
                rs.Close();
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show(exc.Message, "ZahlungAuftragErstellen");
            }
        }

        private static int FindLastID(string sTable)
        {
            Mibelix.Banco.Db.RecordSet rs = new Mibelix.Banco.Db.RecordSet();
            // The same lookup as Global.FindLastIDByDB, fixed to the shared Database.Db
            // connection.
            return rs.GetMax("ID", sTable, Database.Db);

        }
    }
}
