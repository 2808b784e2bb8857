/*
 * Decides whether an EBICS business transaction may run for an account, and drives the EBICS
 * administration tasks. EbicsGVErlaubt turns a transaction code into an order type and compares it
 * with the account's stored order list; its refusal message gets the order's name from
 * EbicsOrderText. ChangePIN, PrintIniBrief and UpgradeKeys all go through EbicsAdmin. EbicsAdmin
 * hands the work to a new MibelixSend and, outside protocol mode, reloads the accounts in User and
 * in the main window afterwards.
 */
using System;
using System.Linq;
using System.Windows;
using Mibelix.Banco.Option;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Send;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Maps business transaction codes to EBICS order types and checks them against the orders
    /// stored for an account; also runs the key, PIN and protocol tasks through MibelixSend.
    /// </summary>
    public static class clsEbics
    {
        /// <summary>
        /// Returns true when the order type for GV is found in the account's EbicsOrders text, or
        /// when that text is empty. Otherwise it shows a message if bShow is set and returns false.
        /// A KontoID of 0 stands for the active account.
        /// </summary>
        public static bool EbicsGVErlaubt(string GV, bool bShow = true, int KontoID = 0)
        {
            string strOrder;
            // Several codes share one order type: the four HKC.. transfer codes become CCT, HKDMC
            // and HKDSC become CD1, and HKSUB, HKSLA, HKSLE and HKTSE all become IZV.
            switch (GV)
            {
                case "HKAUB":
                    strOrder = "AZV";
                    break;
                case "HKAUP":
                    strOrder = "AXZ";
                    break;
                case "HKBME":
                    strOrder = "CDB";
                    break;
                case "HKCAZ":
                    strOrder = "C53";
                    break;
                case "HKCCM":
                    strOrder = "CCT";
                    break;
                case "HKCCS":
                    strOrder = "CCT";
                    break;
                case "HKCME":
                    strOrder = "CCT";
                    break;
                case "HKCSE":
                    strOrder = "CCT";
                    break;
                case "HKDMC":
                    strOrder = "CD1";
                    break;
                case "HKDME":
                    strOrder = "CDD";
                    break;
                case "HKDSC":
                    strOrder = "CD1";
                    break;
                case "HKDSE":
                    strOrder = "CDD";
                    break;
                case "HKIPZ":
                    strOrder = "CIP";
                    break;
                case "HKEKA":
                case "HKEKP":
                    strOrder = "BKA";
                    break;
                case "HKSUB":
                case "HKSLA":
                    strOrder = "IZV";
                    break;
                case "HKSLE":
                    strOrder = "IZV";
                    break;
                case "HKTSE":
                    strOrder = "IZV";
                    break;
                case "HKKAZ":
                    strOrder = "STA";
                    break;
                default:
                    // An unlisted five-character code is refused at once, with no message and no
                    // look at the account. Input of any other length is taken as an order type
                    // itself, so "PTK" is checked as "PTK".
                    if (GV.Length == 5)
                        return false;
                    strOrder = GV;
                    break;
            }
            string sAuf = "";
            if (KontoID == 0)
                KontoID = User.AktivKontoId;
            // Trim makes a list made only of blanks count as empty, and an empty list allows every
            // order.
            sAuf = User.Konten.ItemByID(KontoID).EbicsOrders.Trim();
            if (sAuf.Length > 0)
            {
                // This is a substring search on the stored text. With EbicsOrders "CCT CDD", HKDSE
                // (mapped to CDD) passes and HKDMC (mapped to CD1) is refused.
                if (sAuf.Contains(strOrder))
                    return true;
            }
            else
                return true;
            if (bShow)
                BralaLia.MsgBox("Der Geschäftsvorfall \"" + EbicsOrderText(strOrder) + "\" kann für das aktuell gewählte EBICS-Konto nicht durchgeführt werden.", Global.ProgrammName);

            return false;
        }

        /// <summary>
        /// Returns the German display name of an order type, or an empty string for any code not
        /// listed; in that case the refusal message shows empty quotes.
        /// </summary>
        public static string EbicsOrderText(string Kennung)
        {
            switch (Kennung)
            {
                case "HKD":
                    return "Kontodaten abrufen";
                case "AZV":
                    return "Auslandsüberweisung";
                case "BKA":
                    return "pdf-Auszug abrufen";
                case "C53":
                    return "Umsätze abrufen CAMT";
                case "CCT":
                    return "SEPA-Überweisung";
                case "CD1":
                    return "SEPA-COR1-Lastschrift";
                case "CDB":
                    return "SEPA-Firmen-Lastschrift";
                case "CDD":
                    return "SEPA-Basis-Lastschrift";
                case "IZV":
                    return "Inlandszahlung (DTAUS)";
                case "PTK":
                    return "Protokolldatei abholen";
                case "STA":
                    return "Umsätze abrufen";
            }
            return "";
        }

        /// <summary>
        /// Asks for confirmation, lets EbicsAdmin change the PIN, then empties any PIN stored in
        /// the bank's database record and tells the user so. Returns true once the change
        /// succeeded, even if no bank record is found. Returns false when the user declines or the
        /// change fails.
        /// </summary>
        public static bool ChangePIN(int BankID)
        {
            if (BralaLia.MsgBox("Möchten Sie die PIN Ihres Sicherheitsmediums ändern?",
                   Global.ProgrammName, MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                   MessageBoxResult.Yes)
            {
                if (EbicsAdmin(EbicsAdm.PinAendern, BankID))
                {
                    RecordSet rs = new RecordSet();
                    if (clsDb.SucheBankByID(BankID, rs))
                    {
                        // The record is only updated, and the notice only shown, when a PIN was
                        // actually stored; the recordset is closed in either case.
                        if (rs.GetValue("PIN") != "")
                        {
                            rs.SetValue("PIN", "");
                            rs.Update();
                            BralaLia.MsgBox("Die PIN-Vorgabe in der Datenbank wurde gelöscht. Falls Sie diese benötigen, geben Sie bitte hier auch die neue PIN ein.");
                        }
                        rs.Close();
                    }
                    return true;
                }
            }
            return false;
        }

        public static void PrintIniBrief(int BankID)
        {
            // The outcome is not used further here; EbicsAdmin has already reloaded the accounts.
            if (EbicsAdmin(EbicsAdm.PrintIni, BankID))
            {
            }
        }


        public static void UpgradeKeys(int BankID)
        {
            // The key upgrade only runs after the user answers Yes; No calls nothing.
            if (MessageBox.Show("Möchten Sie die Schlüssel-Länge erhöhen bzw. den Schlüssel aktualisieren?\r\n" +
                "Dies ist in der Regel nur nötig, wenn Ihr Institut Sie dazu auffordert.",
                "EBICS: Schlüssel-Länge erhöhen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (EbicsAdmin(EbicsAdm.UkaReq, BankID))
                {
                }
            }
        }

        /// <summary>
        /// The protocol mode needs a date range from its dialog and returns false if that dialog is
        /// cancelled. Every other mode calls MibelixSend directly and then reloads the accounts,
        /// whether the call succeeded or not.
        /// </summary>
        public static bool EbicsAdmin(EbicsAdm modus, int BankID)
        {
            if (modus == EbicsAdm.Protokoll)
            {
                frmEbicsProtokoll form = new frmEbicsProtokoll();
                form.ShowDialog();
                // Only a confirmed dialog passes its VonDatum and BisDatum on. A cancelled one
                // falls through to the final return false.
                if (form.Result)
                {
                    MibelixSend sendbank = new MibelixSend();
                    return sendbank.EbicsAdmin(modus, BankID, User.Db, form.VonDatum, form.BisDatum);
                }
            }
            else
            {
                MibelixSend sendbank = new MibelixSend();
                // Modes other than the protocol pass empty strings for both dates.
                bool bRet = sendbank.EbicsAdmin(modus, BankID, User.Db, "", "");
                // FillKonten runs before RefreshKonten so that the main window redraws from the
                // freshly loaded account list.
                User.FillKonten();
                Global.MainWin.RefreshKonten(true);
                return bRet;
            }
            return false;
        }


        /// <summary>
        /// Passes one account and the user's database to MibelixSend.EbicsVEUKonto; nothing is
        /// returned or reloaded afterwards.
        /// </summary>
        public static void EbicsVEU(KontoDaten konto)
        {
            MibelixSend sendbank = new MibelixSend();
            sendbank.EbicsVEUKonto(konto, User.Db);
            sendbank = null;
        }
    }
}
