/*
 * Builds HBCI order objects for one bank account, using the account data and, for most orders, the
 * current row of a recordset of stored orders. Each public entry point checks the account right
 * through BralaLia.Rechte.HasRight, and most also check a function permission through
 * BralaLia.IsAllowed. If a check fails the result is null, and callers must treat null as no
 * order. Simple queries start from MakeAuftrag, which copies the account into a fresh order, and
 * then copy a few row columns. Transfers and debits go through MakeEinzelAuftrag, which picks the
 * fields from the row's own Kennung. ZDF and ZDL read a payment-file row through Global.Db and
 * build a raw segment with MakeSegmentZahlDatei.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.Sepa;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Send
{
    /// <summary>
    /// Stateless: it declares no fields. The only state a call changes is the order it returns and
    /// the UmsAuftr or SaldoAuftr dictionary that the caller passes in.
    /// </summary>
    internal static class clsFillAuftrag
    {
        /// <summary>
        /// Needs both the Berechtigung_Utransfer function and the Aufträge_anlegen right on this
        /// account. The result is whatever MakeEinzelAuftrag builds, and that is chosen by the
        /// row's Kennung column, not by this method's name. It can therefore still be null if that
        /// Kennung fails a later permission check.
        /// </summary>
        public static MibelixHbciAuftrag AUB(KontoDaten konto, RecordSet rsAufträge)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_Utransfer))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Aufträge_anlegen, konto.KontoID))
                {
                    return MakeEinzelAuftrag(konto, rsAufträge);
                }
            }
            return null;
        }

        /// <summary>
        /// Needs Berechtigung_BuchAz and the read right. It returns a bare order holding only the
        /// account data, with no dates and no row values.
        /// </summary>
        public static MibelixHbciAuftrag BAZ(KontoDaten konto)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_BuchAz))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Umsätze_lesen, konto.KontoID))
                {
                    MibelixHbciAuftrag auftrag = MakeAuftrag(konto);
                    return auftrag;
                }
            }
            return null;
        }

        /// <summary>
        /// Needs no function permission, only the read right on the account. The Typ value ends up
        /// as the order's Turnus text.
        /// </summary>
        public static MibelixHbciAuftrag BUM(KontoDaten konto, int Typ, Dictionary<int, bool> UmsAuftr)
        {
            if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Umsätze_lesen, konto.KontoID))
            {
                MibelixHbciAuftrag auftrag = MakeAuftrag(konto);
                // Typ 4 is folded into 3 before it is stored. For example, Typ 4 gives Turnus "3",
                // while Typ 2 stays "2".
                if (Typ == 4) Typ = 3;
                auftrag.AuftragsDaten.Turnus = Typ.ToString();
                // With Global.UmsAutom set, the account is marked in the caller's dictionary so
                // the caller can tell which accounts already have a turnover order. UmsAuftr must
                // then be non-null.
                if (Global.UmsAutom)
                {
                    // The ContainsKey guard matters because Dictionary.Add throws on a duplicate
                    // key. A second call for the same account leaves the existing entry as it is.
                    if (!UmsAuftr.ContainsKey(konto.KontoID)) //Konto wurde noch nicht bearbeitet
                    {
                        UmsAuftr.Add(konto.KontoID, true);
                    }
                }
                return auftrag;
            }
            else
                return null;
        }

        /// <summary>
        /// Same flow as KAZ, but the allowed date range is read from the bank parameters stored
        /// under HICAZS. DatumVon may come back moved forward before it is stored on the order.
        /// </summary>
        public static MibelixHbciAuftrag CAZ(KontoDaten konto, string DatumVon, string DatumBis, Dictionary<int, bool> UmsAuftr, MibelixBPD bpd)
        {
            if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Umsätze_lesen, konto.KontoID))
            {
                // This has to run before DatumVon is copied at 68, because the corrected value
                // only reaches the order through the ref parameter.
                CheckDatumVon(ref DatumVon, DatumBis, bpd, "HICAZS");
                MibelixHbciAuftrag auftrag = MakeAuftrag(konto);
                auftrag.VonDatum = DatumVon;
                auftrag.BisDatum = DatumBis;
                if (Global.UmsAutom)
                {
                    if (!UmsAuftr.ContainsKey(konto.KontoID)) //Konto wurde noch nicht bearbeitet
                    {
                        UmsAuftr.Add(konto.KontoID, true);
                    }
                }
                return auftrag;
            }
            else
                return null;
        }
        
        /// <summary>
        /// CDB and CSB run the same checks and return the same bare account order:
        /// Berechtigung_TermAz plus the read right.
        /// </summary>
        public static MibelixHbciAuftrag CDB(KontoDaten konto)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_TermAz))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Umsätze_lesen, konto.KontoID))
                {
                    return MakeAuftrag(konto);
                }
            }
            return null;
        }

        public static MibelixHbciAuftrag CSB(KontoDaten konto)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_TermAz))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Umsätze_lesen, konto.KontoID))
                {
                    return MakeAuftrag(konto);
                }
            }
            return null;
        }

        /// <summary>
        /// The SEPA function permission is paired here with the read right, not with
        /// Aufträge_anlegen. It returns only the account data.
        /// </summary>
        public static MibelixHbciAuftrag DBS(KontoDaten konto)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_SEPA))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Umsätze_lesen, konto.KontoID))
                {
                    return MakeAuftrag(konto);
                }
            }
            return null;
        }

        /// <summary>
        /// Needs Berechtigung_Sammel and the read right, and returns a bare account order.
        /// </summary>
        public static MibelixHbciAuftrag SammelBestand(KontoDaten konto)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_Sammel))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Umsätze_lesen, konto.KontoID))
                {
                    MibelixHbciAuftrag auftrag = MakeAuftrag(konto);
                    return auftrag;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks only the Aufträge_anlegen right, with no function permission. Unlike PPD and WPO,
        /// the EmpfKonto and EmpfBLZ columns go into the counter account's IBAN and BIC, not into
        /// Nummer and BLZ.
        /// </summary>
        public static MibelixHbciAuftrag DSW(KontoDaten konto, RecordSet rsAufträge)
        {
            if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Aufträge_anlegen, konto.KontoID))
            {
                MibelixHbciAuftrag auftrag = MakeAuftrag(konto);
                // Every GetValue below copies one column of the current row unchanged. Renaming a
                // column in the stored-order table silently changes what these fields receive.
                auftrag.AuftragsDaten.GegenKonto.IBAN = rsAufträge.GetValue("EmpfKonto");
                auftrag.AuftragsDaten.GegenKonto.BIC = rsAufträge.GetValue("EmpfBLZ");
                auftrag.AuftragsDaten.Kennung = rsAufträge.GetValue("Kennung");
                auftrag.AuftragsDaten.Betrag.Wert = rsAufträge.GetValue("Betrag");
                auftrag.AuftragsDaten.Betrag.Waehrung = rsAufträge.GetValue("Währung");
                auftrag.AuftragsDaten.Empfaenger = rsAufträge.GetValue("Name");
                auftrag.AuftragsDaten.AuftragsId = rsAufträge.GetValue("AuftragsID");
                auftrag.AuftragsDaten.AusfDatum = rsAufträge.GetValue("AusfDatum");
                auftrag.AuftragsDaten.ZeitEinheit = rsAufträge.GetValue("ZeitEinheit");
                auftrag.AuftragsDaten.EndToEndID = rsAufträge.GetValue("EndToEndId");
                auftrag.AuftragsDaten.GläubigerID = rsAufträge.GetValue("GläubigerID");
                auftrag.AuftragsDaten.Mandatsref = rsAufträge.GetValue("MandatsRef");
                auftrag.AuftragsDaten.Verwendungszweck = rsAufträge.GetValue("VWZ");
                auftrag.AuftragsDaten.RefNr = rsAufträge.GetValue("Memo");
                auftrag.AuftragsDaten.ErstmalsAusf = rsAufträge.GetValue("Memo");
                return auftrag;
            }
            return null;
        }

        /// <summary>
        /// Needs Berechtigung_EKR and the read right. AusfDatum is copied in every case, but
        /// AusfTag only when it lies in range.
        /// </summary>
        public static MibelixHbciAuftrag EKA(KontoDaten konto, RecordSet rsAufträge)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_EKR))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Umsätze_lesen, konto.KontoID))
                {
                    MibelixHbciAuftrag auftrag = MakeAuftrag(konto);
                    long AusfTag = rsAufträge.GetLong("AusfTag");
                    // Only 1 to 99999 is accepted. AusfTag 20 becomes "20", while 0, a negative
                    // value or 100000 leave AusfTag unset.
                    if (AusfTag > 0 && AusfTag < 100000)
                    {
                        auftrag.AuftragsDaten.AusfTag = AusfTag.ToString();
                    }
                    auftrag.AuftragsDaten.AusfDatum = rsAufträge.GetValue("AusfDatum");
                    return auftrag;
                }
            }
            return null;
        }

        /// <summary>
        /// Same as EKA, except that the AusfTag range is narrower.
        /// </summary>
        public static MibelixHbciAuftrag EKP(KontoDaten konto, RecordSet rsAufträge)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_EKR))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Umsätze_lesen, konto.KontoID))
                {
                    MibelixHbciAuftrag auftrag = MakeAuftrag(konto);
                    long AusfTag = rsAufträge.GetLong("AusfTag");
                    // Only 1 to 999 is accepted. 500 becomes "500", while 1500 leaves AusfTag
                    // unset.
                    if (AusfTag > 0 && AusfTag < 1000)
                    {
                        auftrag.AuftragsDaten.AusfTag = AusfTag.ToString();
                    }
                    auftrag.AuftragsDaten.AusfDatum = rsAufträge.GetValue("AusfDatum");
                    return auftrag;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks only the read right, with no function permission, and returns the bare account
        /// order.
        /// </summary>
        public static MibelixHbciAuftrag KAU(KontoDaten konto)
        {
            if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Umsätze_lesen, konto.KontoID))
            {
                return MakeAuftrag(konto);
            }
            else
                return null;
        }

        /// <summary>
        /// Needs no function permission, only the read right. The bank parameters stored under
        /// HIKAZS can shift DatumVon forward before both dates are stored, and the account is
        /// marked in UmsAuftr when Global.UmsAutom is set.
        /// </summary>
        public static MibelixHbciAuftrag KAZ(KontoDaten konto, string DatumVon, string DatumBis, Dictionary<int, bool> UmsAuftr, MibelixBPD bpd)
        {
            if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Umsätze_lesen, konto.KontoID))
            {
                // The ref parameter lets CheckDatumVon replace DatumVon in place, so the
                // assignment on the next lines already sees the clamped date.
                CheckDatumVon(ref DatumVon, DatumBis, bpd,   "HIKAZS");
                MibelixHbciAuftrag auftrag = MakeAuftrag(konto);
                auftrag.VonDatum = DatumVon;
                auftrag.BisDatum = DatumBis;
                if (Global.UmsAutom)
                {
                    if (!UmsAuftr.ContainsKey(konto.KontoID)) //Konto wurde noch nicht bearbeitet
                    {
                        UmsAuftr.Add(konto.KontoID, true);
                    }
                }
                return auftrag;
            }
            else
                return null;
        }

        /// <summary>
        /// Needs Berechtigung_Kontodaten and the Aufträge_anlegen right. The Memo column goes into
        /// Verwendungszweck and the EmpfKonto column into Empfaenger.
        /// </summary>
        public static MibelixHbciAuftrag KDM(KontoDaten konto, RecordSet rsAufträge)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_Kontodaten))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Aufträge_anlegen, konto.KontoID))
                {
                    MibelixHbciAuftrag auftrag = MakeAuftrag(konto);
                    auftrag.AuftragsDaten.Name = rsAufträge.GetValue("Name");
                    auftrag.AuftragsDaten.Verwendungszweck = rsAufträge.GetValue("Memo");
                    auftrag.AuftragsDaten.Empfaenger = rsAufträge.GetValue("EmpfKonto");
                    auftrag.AuftragsDaten.Kennung = rsAufträge.GetValue("Kennung");
                    return auftrag;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks only the read right and returns the bare account order.
        /// </summary>
        public static MibelixHbciAuftrag KKS(KontoDaten konto)
        {
            if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Umsätze_lesen, konto.KontoID))
            {
                MibelixHbciAuftrag auftrag = MakeAuftrag(konto);
                return auftrag;
            }
            else
                return null;
        }

        /// <summary>
        /// Unlike CAZ and KAZ, there is no CheckDatumVon call and no bank parameter object. Both
        /// dates reach the order exactly as passed, and the start date is logged first.
        /// </summary>
        public static MibelixHbciAuftrag KKU(KontoDaten konto, string DatumVon, string DatumBis, Dictionary<int, bool> UmsAuftr)
        {
            if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Umsätze_lesen, konto.KontoID))
            {
                MibelixHbciAuftrag auftrag = MakeAuftrag(konto);
                Log.Add("FillAuftrag KKU : vonDatum = " + DatumVon);
                auftrag.VonDatum = DatumVon;
                auftrag.BisDatum = DatumBis;
                if (Global.UmsAutom)
                {
                    if (!UmsAuftr.ContainsKey(konto.KontoID)) //Konto wurde noch nicht bearbeitet
                    {
                        UmsAuftr.Add(konto.KontoID, true);
                    }
                }
                return auftrag;
            }
            else
                return null;
        }

        /// <summary>
        /// Needs Berechtigung_Bereitst and Aufträge_anlegen. It copies the counter account number,
        /// bank code, Kennung and amount with currency from the row.
        /// </summary>
        public static MibelixHbciAuftrag PPD(KontoDaten konto, RecordSet rsAufträge)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_Bereitst))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Aufträge_anlegen, konto.KontoID))
                {
                    MibelixHbciAuftrag auftrag = MakeAuftrag(konto);
                    auftrag.AuftragsDaten.GegenKonto.Nummer = rsAufträge.GetValue("EmpfKonto");
                    auftrag.AuftragsDaten.GegenKonto.BLZ = rsAufträge.GetValue("EmpfBLZ");
                    auftrag.AuftragsDaten.Kennung = rsAufträge.GetValue("Kennung");
                    auftrag.AuftragsDaten.Betrag.Wert = rsAufträge.GetValue("Betrag");
                    auftrag.AuftragsDaten.Betrag.Waehrung = rsAufträge.GetValue("Währung");
                    return auftrag;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks only the read right. With Global.SaldenAutom set, the account is added to
        /// SaldoAuftr once, and a repeat call for the same account leaves the entry unchanged.
        /// </summary>
        public static MibelixHbciAuftrag SAL(KontoDaten konto, Dictionary<int, bool> SaldoAuftr)
        {
            if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Umsätze_lesen, konto.KontoID))
            {
                MibelixHbciAuftrag auftrag = MakeAuftrag(konto);
                if (Global.SaldenAutom)
                {
                    if (!SaldoAuftr.ContainsKey(konto.KontoID)) //Konto wurde noch nicht bearbeitet
                    {
                        SaldoAuftr.Add(konto.KontoID, true);
                    }
                }
                return auftrag;
            }
            else
                return null;
        }

        /// <summary>
        /// Checks only Aufträge_anlegen. Any function permission is checked later inside
        /// MakeEinzelAuftrag, according to the row's Kennung. For HKUMB that step may switch to
        /// DKURK or give null.
        /// </summary>
        public static MibelixHbciAuftrag UMB(KontoDaten konto, RecordSet rsAufträge)
        {
            if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Aufträge_anlegen, konto.KontoID))
            {
                return MakeEinzelAuftrag(konto, rsAufträge);
            }
            else
                return null;
        }

        /// <summary>
        /// WPD and FAF run the same checks, Berechtigung_Depot plus the read right, and both return
        /// only the account data.
        /// </summary>
        public static MibelixHbciAuftrag WPD(KontoDaten konto)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_Depot))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Umsätze_lesen, konto.KontoID))
                {
                    MibelixHbciAuftrag auftrag = MakeAuftrag(konto);
                    return auftrag;
                }
            }
            return null;
        }

        public static MibelixHbciAuftrag FAF(KontoDaten konto)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_Depot))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Umsätze_lesen, konto.KontoID))
                {
                    MibelixHbciAuftrag auftrag = MakeAuftrag(konto);
                    return auftrag;
                }
            }
            return null;
        }

        /// <summary>
        /// Needs Berechtigung_DaueraufZ and Aufträge_anlegen. The VWZ column is stored as the
        /// counter account's Unterkonto, and Memo becomes Verwendungszweck.
        /// </summary>
        public static MibelixHbciAuftrag WPO(KontoDaten konto, RecordSet rsAufträge)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_DaueraufZ))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Aufträge_anlegen, konto.KontoID))
                {
                    MibelixHbciAuftrag auftrag = MakeAuftrag(konto);
                    auftrag.AuftragsDaten.GegenKonto.Nummer = rsAufträge.GetValue("EmpfKonto");
                    auftrag.AuftragsDaten.GegenKonto.BLZ = rsAufträge.GetValue("EmpfBLZ");
                    auftrag.AuftragsDaten.GegenKonto.Unterkonto = rsAufträge.GetValue("VWZ");
                    auftrag.AuftragsDaten.Verwendungszweck = rsAufträge.GetValue("Memo");
                    return auftrag;
                }
            }
            return null;
        }

        /// <summary>
        /// Same checks as WPO. Here VWZ becomes AuftragsId and Memo becomes Empfaenger.
        /// </summary>
        public static MibelixHbciAuftrag WPS(KontoDaten konto, RecordSet rsAufträge)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_DaueraufZ))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Aufträge_anlegen, konto.KontoID))
                {
                    MibelixHbciAuftrag auftrag = MakeAuftrag(konto);
                    auftrag.AuftragsDaten.AuftragsId = rsAufträge.GetValue("VWZ");
                    auftrag.AuftragsDaten.Empfaenger = rsAufträge.GetValue("Memo");
                    return auftrag;
                }
            }
            return null;
        }

        /// <summary>
        /// Needs Berechtigung_DaueraufZ but only the read right, not Aufträge_anlegen. The Memo
        /// column is used as the order ID.
        /// </summary>
        public static MibelixHbciAuftrag WPR(KontoDaten konto, RecordSet rsAufträge)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_DaueraufZ))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Umsätze_lesen, konto.KontoID))
                {
                    MibelixHbciAuftrag auftrag = MakeAuftrag(konto);
                    auftrag.AuftragsDaten.AuftragsId = rsAufträge.GetValue("Memo");
                    return auftrag;
                }
            }
            return null;
        }

        /// <summary>
        /// Turnus is read as a number and written back as decimal text, so a stored 12 gives "12".
        /// WSD below does the same with the same checks.
        /// </summary>
        public static MibelixHbciAuftrag WPK(KontoDaten konto, RecordSet rsAufträge)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_DaueraufZ))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Umsätze_lesen, konto.KontoID))
                {
                    MibelixHbciAuftrag auftrag = MakeAuftrag(konto);
                    auftrag.AuftragsDaten.Turnus = rsAufträge.GetLong("Turnus").ToString();
                    auftrag.AuftragsDaten.AuftragsId = rsAufträge.GetValue("Memo");
                    return auftrag;
                }
            }
            return null;
        }

        public static MibelixHbciAuftrag WSD(KontoDaten konto, RecordSet rsAufträge)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_DaueraufZ))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Umsätze_lesen, konto.KontoID))
                {
                    MibelixHbciAuftrag auftrag = MakeAuftrag(konto);
                    auftrag.AuftragsDaten.Turnus = rsAufträge.GetLong("Turnus").ToString();
                    auftrag.AuftragsDaten.AuftragsId = rsAufträge.GetValue("Memo");
                    return auftrag;
                }
            }

            return null;
        }

        /// <summary>
        /// Needs Berechtigung_DaueraufZ and the read right, and returns only the account data.
        /// </summary>
        public static MibelixHbciAuftrag WSO(KontoDaten konto)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_DaueraufZ))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Umsätze_lesen, konto.KontoID))
                {
                    MibelixHbciAuftrag auftrag = MakeAuftrag(konto);
                    return auftrag;
                }
            }
            return null;
        }

        /// <summary>
        /// The whole body sits in a try block. Any exception, including one from the database
        /// lookup, is shown in a message box and logged, and the method returns null. Without the
        /// Aufträge_anlegen right, or when the payment file is missing, the result is also null.
        /// </summary>
        public static MibelixHbciAuftrag ZDF(KontoDaten konto, RecordSet rsAufträge, MibelixBPD bpd)
        {
            try
            {
                Log.Add("SendZDF - Start");
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Aufträge_anlegen, konto.KontoID))
                {
                    MibelixHbciAuftrag auftrag = MakeAuftrag(konto);


                    // BestandID links the stored order to a row of the Zahlungsverkehr table, and
                    // only that row feeds the segment.
                    int ID = rsAufträge.GetLong("BestandID");
                    Log.Add("SendZDF - ID = " + ID.ToString());
                    RecordSet rs = new RecordSet("SELECT * FROM Zahlungsverkehr WHERE ID = " + ID.ToString(), Global.Db);
                    // EOF right after the query means no row with this ID. The user is told, the
                    // recordset is closed, and control falls through to the final return null.
                    if (rs.EOF)
                    {
                        MessageBox.Show("Zahlungsverkehrsdatei mit ID = " + ID.ToString() + " nicht gefunden.", "SendZDF");
                        rs.Close();
                    }
                    else
                    {
                        // The row's AusfDatum is passed on as the new execution date.
                        // MakeSegmentZahlDatei writes it only when it is not blank.
                        string NeuDatum = rsAufträge.GetValue("AusfDatum");
                        Log.Add("SendZDF - AusfDatumNeu = " + NeuDatum);

                        string Kennung = "HKZDF";
                        // HKZDF is kept unless the bank parameters reject it and allow DKZDF. If
                        // neither is allowed, HKZDF is still used.
                        if (!bpd.GVs.IsAllowed("HKZDF") && bpd.GVs.IsAllowed("DKZDF"))
                        {
                            Kennung = "DKZDF";
                        }
                        Log.Add("SendZDF - Kennung = " + Kennung);
                        // The chosen Kennung is stored on the order and passed to
                        // MakeSegmentZahlDatei, so both agree on the segment type.
                        auftrag.Kennung = Kennung;

                        // The order is returned only when the segment could be built. A false
                        // result returns null.
                        if (MakeSegmentZahlDatei(rs, auftrag, konto, NeuDatum, Kennung, bpd))
                        {
                            Log.Add("SendZDF - Freigabe");
                        }
                        else
                        {
                            // The recordset is closed on every path that returns from the else
                            // branch.
                            rs.Close();
                            return null;
                        }

                        rs.Close();
                        return auftrag;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "SendZDF");
                Log.Add(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Same flow as ZDF, but without its try block. An exception raised outside
        /// MakeSegmentZahlDatei, such as one from the database lookup, is not caught here.
        /// </summary>
        public static MibelixHbciAuftrag ZDL(KontoDaten konto, RecordSet rsAufträge, MibelixBPD bpd)
        {
            if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Aufträge_anlegen, konto.KontoID))
            {
                MibelixHbciAuftrag auftrag = MakeAuftrag(konto);

                int ID = rsAufträge.GetLong("BestandID");
                // When no row matches, the user sees a message and the method ends at the final
                // return null.
                RecordSet rs = new RecordSet("SELECT * FROM Zahlungsverkehr WHERE ID = " + ID.ToString(), Global.Db);
                if (rs.EOF)
                {
                    MessageBox.Show("Zahlungsverkehrsdatei mit ID = " + ID.ToString() + " nicht gefunden.", "SendZDL");
                    rs.Close();
                }
                else
                {
                    string Kennung = "HKZDL";
                    // HKZDL is preferred. DKZDL is used only when HKZDL is not allowed and DKZDL
                    // is.
                    if (!bpd.GVs.IsAllowed("HKZDL") && bpd.GVs.IsAllowed("DKZDL"))
                    {
                        Kennung = "DKZDL";
                    }
                    Log.Add("SendZDL - Kennung = " + Kennung);
                    auftrag.Kennung = Kennung;

                    // No new execution date is passed, so WunschAusf stays unset. A false
                    // result returns null.
                    if (!MakeSegmentZahlDatei(rs, auftrag, konto, "", Kennung, bpd))
                    {
                        rs.Close();
                        return null;
                    }


                    rs.Close();
                    return auftrag;
                }
            }
            return null;
        }

        /// <summary>
        /// Fills a segment from a Zahlungsverkehr row, with the ordering account in the Geldbetrag
        /// element and the file data in Sammelauftrag sub-elements. It returns true on success. Any
        /// exception shows a message, is logged, and gives false, which makes ZDF and ZDL return
        /// null.
        /// </summary>
        static bool MakeSegmentZahlDatei(RecordSet rs, MibelixHbciAuftrag auftr, KontoDaten kto, string AusfDatumNeu, string kennung, MibelixBPD bpd)
        {
            try
            {
                Log.Add("SetZahlDatei - Start");
                MibelixSegment seg = new MibelixSegment(kennung, bpd);
                // The segment is attached to the order before it is filled. If filling fails, the
                // caller discards the order.
                auftr.AuftragsSegment = seg;
                Log.Add("SetZahlDatei - Konto");
                SetzeAuftraggeberKontoImSegment(seg, bpd, kto);
                // The national account number, bank code and country code are written here
                // whatever the bank parameter flag decided in the previous call.
                SetzeNationaleKontoverbindung(seg, kto);
                seg.SetValue(Elements.Zahlungsbezugsdaten, rs.GetValue("AuftragsId"));
                // Flags and Anzahl are read as numbers and written as decimal text. Currency
                // always comes from the account, not from the payment-file row.
                seg.SetValue(Elements.Sammelauftrag, SubElements.Sammelauftrag, rs.GetLong("Flags").ToString());
                seg.SetValue(Elements.Sammelauftrag, SubElements.Anzahl, rs.GetLong("Anzahl").ToString());
                seg.SetValue(Elements.Sammelauftrag, SubElements.Ausfuehrungsdatum, rs.GetValue("AusführungsDatum"));
                seg.SetValue(Elements.Sammelauftrag, SubElements.Betrag, rs.GetValue("Betrag"));
                seg.SetValue(Elements.Sammelauftrag, SubElements.Waehrung, kto.KontoWährung);

                string Erstelldatum = rs.GetValue("ErstellDatum");
                Log.Add("Erstelldatum = " + Erstelldatum);
                // A colon splits the value in two: the first part goes to Uhrzeit and the second
                // to Erstelldatum, so "A:B" gives Uhrzeit "A" and Erstelldatum "B". Any parts
                // after a second colon are dropped.
                if (Erstelldatum.Contains(":"))
                {
                    string[] split = Erstelldatum.Split(':');
                    seg.SetValue(Elements.Sammelauftrag, SubElements.Uhrzeit, split[0]);
                    seg.SetValue(Elements.Sammelauftrag, SubElements.Erstelldatum, split[1]);
                }
                else
                {
                    // Without a colon, the whole value goes to Uhrzeit and Erstelldatum stays
                    // unset.
                    seg.SetValue(Elements.Sammelauftrag, SubElements.Uhrzeit, Erstelldatum);
                }
                // Only the first character of GutLast is sent.
                seg.SetValue(Elements.Sammelauftrag, SubElements.Guthabenart, MibelixProcs.Left(rs.GetValue("GutLast"), 1));
                seg.SetValue(Elements.Sammelauftrag, SubElements.Name, rs.GetValue("Einreichername"));
                seg.SetValue(Elements.Sammelauftrag, SubElements.DateiID, rs.GetValue("DateiId"));
                // The hash is written through SetBinaryValue, not as plain text like the other
                // values.
                seg.SetBinaryValue(Elements.Sammelauftrag, SubElements.nachrichtenhashwert, rs.GetValue("HashWert"));
                // Blank or whitespace-only input, which is what ZDL always passes, leaves
                // WunschAusf unset.
                if (!string.IsNullOrWhiteSpace(AusfDatumNeu))
                {
                    seg.SetValue(Elements.Sammelauftrag, SubElements.WunschAusf, AusfDatumNeu);
                }
                Log.Add("SetZahlDatei - Finished");
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Send.SetZahlDatei");
                Log.Add(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Needs the SEPA function permission and Aufträge_anlegen. If the account allows HKBSE, a
        /// single debit is built from the row. Otherwise the row is handed to
        /// clsSammel.EinzelSammelLast with the bank parameters.
        /// </summary>
        public static MibelixHbciAuftrag FirmenEinzelLastschrift(KontoDaten konto, RecordSet rsAufträge, MibelixBPD bpd)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_SEPA))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Aufträge_anlegen, konto.KontoID))
                {
                    if (konto.GVErlaubt("HKBSE"))
                    {
                        return MakeEinzelAuftrag(konto, rsAufträge);
                    }
                    else
                    {
                        return clsSammel.EinzelSammelLast(konto, rsAufträge, bpd);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Needs Berechtigung_Sammel and Aufträge_anlegen. MakeEinzelAuftrag then also needs
        /// Berechtigung_Sammel for the HKCML, HKBML and HKDML deletion Kennungen.
        /// </summary>
        public static MibelixHbciAuftrag SammelLoeschen(KontoDaten konto, RecordSet rsAufträge)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_Sammel))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Aufträge_anlegen, konto.KontoID))
                {
                    return MakeEinzelAuftrag(konto, rsAufträge);
                }
            }
            return null;
        }

        /// <summary>
        /// Needs Berechtigung_Sammel and Aufträge_anlegen. The row's SendDirekt column picks the
        /// builder.
        /// </summary>
        public static MibelixHbciAuftrag Sammelauftrag(KontoDaten konto, RecordSet rsAufträge, string Kennung, MibelixBPD bpd)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_Sammel))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Aufträge_anlegen, konto.KontoID))
                {
                    // 0 builds the collective order with the given Kennung and bank parameters.
                    // Any other value, such as 1, goes through SammelSepaSendDirekt, which gets
                    // only the row and the account.
                    if (rsAufträge.GetLong("SendDirekt") == 0)
                        return clsSammel.MakeSammelauftrag(rsAufträge, Kennung, konto, bpd);
                    else
                        return clsSammel.SammelSepaSendDirekt(rsAufträge, konto);
                }
            }
            return null;
        }

        /// <summary>
        /// Same pattern as FirmenEinzelLastschrift, but keyed on HKDSE. If the account allows
        /// HKDSE, a single debit is built. Otherwise clsSammel.EinzelSammelLast builds it.
        /// </summary>
        public static MibelixHbciAuftrag EinzelLastschrift(KontoDaten konto, RecordSet rsAufträge, MibelixBPD bpd)
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_SEPA))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Aufträge_anlegen, konto.KontoID))
                {
                    if (konto.GVErlaubt("HKDSE"))
                    {
                        return MakeEinzelAuftrag(konto, rsAufträge);
                    }
                    else
                    {
                        return clsSammel.EinzelSammelLast(konto, rsAufträge, bpd);
                    }
                }
            }
            return null;
        }

        public static MibelixHbciAuftrag DauerEinzelLastschrift(KontoDaten konto, RecordSet rsAufträge)
        {
            // This is logged before the permission checks, so the log also shows calls that end up
            // returning null.
            Log.Add("DauerEinzelLastschrift");
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_SEPA))
            {
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Aufträge_anlegen, konto.KontoID))
                {
                    Log.Add("DauerEinzelLastschrift erzeugen");
                    return MakeEinzelAuftrag(konto, rsAufträge);
                }
            }
            return null;
        }

        /// <summary>
        /// The Kennung parameter only takes part in the permission check. MakeEinzelAuftrag reads
        /// the Kennung again from the row.
        /// </summary>
        public static MibelixHbciAuftrag EinzelAuftrag(KontoDaten konto, RecordSet rsAufträge, string Kennung)
        {
            if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Aufträge_anlegen, konto.KontoID))
            {
                string KontoIBAN = rsAufträge.GetValue("EmpfKonto");
                // The check is a case-sensitive prefix test on the EmpfKonto column. "DE..." takes
                // this branch, while "AT..." or a lowercase "de..." go to the Utransfer branch.
                if (KontoIBAN.StartsWith("DE"))
                {
                    // A DE account needs either Kennung HKCCS or Berechtigung_TermAz. A Kennung
                    // other than HKCCS without TermAz gives null.
                    if (Kennung == "HKCCS" || BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_TermAz))
                    {
                        return MakeEinzelAuftrag(konto, rsAufträge);
                    }
                }
                else
                {
                    if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_Utransfer))
                    {
                        return MakeEinzelAuftrag(konto, rsAufträge);
                    }
                }
            }
            return null;
        }

        #region Hilfsfunktionen

        /// <summary>
        /// Builds two objects: the outer HBCI order and its data part. The data part is attached
        /// only at the end, so each early return null drops all partial work. Permission checks
        /// that depend on the Kennung run inside the switch. Any exception is logged, shown as an
        /// error box, and gives null.
        /// </summary>
        internal static MibelixHbciAuftrag MakeEinzelAuftrag(KontoDaten konto, RecordSet rsAufträge)
        {
            try
            {
                MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
                MibelixAuftrag Auftrag = new MibelixAuftrag();

                string kennung = rsAufträge.GetValue("Kennung");
                Auftrag.Kennung = kennung;

                // Tab characters in the holder name become spaces before trimming, so "A\tB "
                // gives "A B". The same value serves as Name and as AuftragGeber.
                Auftrag.Name = konto.Inhaber.Replace('\x09', ' ').Trim();
                FillAuftragsKonto(Auftrag.Konto, konto);
                Auftrag.AuftragGeber = konto.Inhaber.Replace('\x09', ' ').Trim();
                // These counter account values are provisional. The HKUMB branch below may
                // overwrite them with values derived from an IBAN.
                Auftrag.GegenKonto.Nummer = rsAufträge.GetValue("EmpfKonto");
                Auftrag.GegenKonto.BLZ = rsAufträge.GetValue("EmpfBLZ");
                Auftrag.Betrag.Wert = rsAufträge.GetValue("Betrag");
                Auftrag.Betrag.Waehrung = rsAufträge.GetValue("Währung");
                Auftrag.Empfaenger = rsAufträge.GetValue("Name").Trim();

                // For HKAUB, HKSTP and HKAUP, the Memo column holds the XML and is stored on the
                // outer order. Every other Kennung instead uses TextSchl as both the text key and
                // the purpose code.
                if (kennung == "HKAUB" || kennung == "HKSTP")
                {
                    auftrag.SepaXML = rsAufträge.GetValue("Memo");

                }
                else if (kennung == "HKAUP")
                {
                    auftrag.SepaXML = rsAufträge.GetValue("Memo");
                }
                else
                {
                    Auftrag.TextSchl = rsAufträge.GetValue("TextSchl");
                    Auftrag.PurposeCode = rsAufträge.GetValue("TextSchl");
                }

                Auftrag.EndToEndID = rsAufträge.GetValue("EndToEndId");
                // The VWZ text first passes through AutoText.Get, and tabs in the result are then
                // replaced with spaces.
                Auftrag.Verwendungszweck = AutoText.Get(rsAufträge.GetValue("VWZ")).Replace('\x09', ' ');

                // Kennungen not listed here get no extra fields and pass no extra permission
                // check. The order is returned with the common fields only.
                switch (kennung)
                {
                    case "HKUMB":   // Umbuchung

                        // If the account does not allow HKUMB, DKURK is used when allowed. If
                        // neither is allowed, a message is shown and the result is null.
                        if (!(konto.GVErlaubt("HKUMB")))
                        {
                            if (konto.GVErlaubt("DKURK"))
                            {
                                Auftrag.Kennung = "DKURK";
                            }
                            else
                            {
                                BralaLia.MsgBox("Umbuchung wird nicht unterstützt!", "Send.HbGVAuftrag");
                                return null;
                            }
                        }
                        string kto = "", blz = "";
                        // If the IBAN can be split into an account number and a bank code, they
                        // replace the raw EmpfKonto and EmpfBLZ values. If not, the raw values set
                        // earlier stay.
                        if (SepaCheck.GetKontoNrFromIBAN(rsAufträge.GetValue("EmpfKonto"), ref kto, ref blz))
                        {
                            Auftrag.GegenKonto.Nummer = kto;
                            Auftrag.GegenKonto.BLZ = blz;
                            Log.Add("HKUMB: Kto = " + kto + " BLZ = " + blz);
                        }
                        break;

                    case "HKCML":    // Sammellastaufträge löschen
                    case "HKBML":
                    case "HKDML":
                        // Deleting collective orders needs Berechtigung_Sammel. Here DatumVon
                        // becomes ErstmalsAusf and DatumBis becomes AusfDatum.
                        if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_Sammel)) return null;
                        Auftrag.AuftragsId = rsAufträge.GetValue("AuftragsID");
                        Auftrag.Turnus = rsAufträge.GetLong("Turnus").ToString();
                        Auftrag.ErstmalsAusf = rsAufträge.GetValue("DatumVon");
                        Auftrag.AusfDatum = rsAufträge.GetValue("DatumBis");
                        break;

                    case "HKCDE":  // Terminüberweisungen
                    case "HKCDL":
                    case "HKCDN":
                    case "HKIPD":
                        // All four need Berechtigung_TermAz. AusfTag and Turnus are read as
                        // numbers and written as text, so a stored 0 gives "0" rather than an
                        // unset field.
                        if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_TermAz)) return null;
                        Auftrag.AusfTag = rsAufträge.GetLong("AusfTag").ToString();
                        Auftrag.ErstmalsAusf = rsAufträge.GetValue("DatumVon");
                        Auftrag.ZeitEinheit = rsAufträge.GetValue("ZeitEinheit");
                        Auftrag.Turnus = rsAufträge.GetLong("Turnus").ToString();
                        Auftrag.LetztmalsAusf = rsAufträge.GetValue("DatumBis");
                        // HKCDE leaves AuftragsId unset, while HKCDL, HKCDN and HKIPD take it from
                        // the row.
                        if (kennung != "HKCDE") Auftrag.AuftragsId = rsAufträge.GetValue("AuftragsID");
                        Log.Add("AuftragsID: " + Auftrag.AuftragsId);
                        break;

                    case "HKDDE":  // Lastschriften
                    case "HKDDL":
                    case "HKDDN":
                    case "HKDSA":
                    case "HKDSE":
                    case "HKDSL":  // Lastschriften einzeln gebündelt
                    case "HKBSE":  // Business Lastschrift
                    case "HKDSC":
                    case "HKBSL":  // Bus-Lastschrift gebündelt
                        // Every debit Kennung in this group needs the SEPA function permission.
                        // The details are then copied by FillLastschriftDetails.
                        if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_SEPA))
                        {
                            Log.Add("FillSEPA: Lastschrift nicht erlaubt");
                            return null;
                        }
                        FillLastschriftDetails(Auftrag, rsAufträge);
                        break;

                    case "HKCSA":  // SEPA-Überweisungen einzeln
                    case "HKCSE":  // SEPA-Terminüberweisung
                    case "HKCSL":  // SEPA-Einzeln gebündelt
                    case "HKIPT":  // Integr. Zahlungsplattform
                        // These need Berechtigung_TermAz. Only AusfDatum is copied, and AuftragsId
                        // too for every Kennung here except HKCSE.
                        if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.Berechtigung_TermAz))
                        {
                            Log.Add("FillSEPA: Terminaufträge nicht erlaubt");
                            return null;
                        }
                        Auftrag.AusfDatum = rsAufträge.GetValue("AusfDatum");
                        if (kennung != "HKCSE")
                        {
                            Auftrag.AuftragsId = rsAufträge.GetValue("AuftragsID");
                        }
                        break;
                }

                auftrag.AuftragsDaten = Auftrag;
                return auftrag;
            }
            catch (Exception ex)
            {
                Log.Add("MakeEinzelAuftrag: " + ex.ToString());
                MessageBox.Show(ex.Message, "HbGVAuftrag", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
        }

        /// <summary>
        /// Copies scheduling, mandate and creditor data from the row into an existing order data
        /// object. Unlike the GetLong paths elsewhere, Turnus is copied as the raw column text
        /// here.
        /// </summary>
        public static void FillLastschriftDetails(MibelixAuftrag auftrag, RecordSet rsAufträge)
        {
            auftrag.AusfTag = rsAufträge.GetLong("AusfTag").ToString();
            auftrag.AusfDatum = rsAufträge.GetValue("AusfDatum");
            auftrag.ErstmalsAusf = rsAufträge.GetValue("DatumVon");
            auftrag.ZeitEinheit = rsAufträge.GetValue("ZeitEinheit");
            auftrag.Turnus = rsAufträge.GetValue("Turnus");
            auftrag.LetztmalsAusf = rsAufträge.GetValue("DatumBis");

            // The mandate column can carry a second, tab-separated value. SetzeMandatsDaten splits
            // it into the reference and the signature date.
            SetzeMandatsDaten(auftrag, rsAufträge);
            auftrag.GläubigerID = rsAufträge.GetValue("GläubigerID");
            Log.Add("Gläubiger-ID: " + auftrag.GläubigerID);

            auftrag.AuftragsId = rsAufträge.GetValue("AuftragsID");
            Log.Add("AuftragsID: " + auftrag.AuftragsId);
        }

        /// <summary>
        /// Copies six account fields into the given account object. Unlike MakeAuftrag, it does not
        /// set Waehrung.
        /// </summary>
        public static void FillAuftragsKonto(MibelixKonto kto, KontoDaten konto)
        {
            kto.Name = konto.KontoName;
            kto.Nummer = konto.KontoNummer;
            kto.BLZ = konto.BLZ_Konto;
            kto.Unterkonto = konto.UnterKonto;
            kto.IBAN = konto.IBAN;
            kto.BIC = konto.BIC;
        }

        /// <summary>
        /// Starting point for most entry points. It writes the account data straight into the Konto
        /// object of the new order's AuftragsDaten. It therefore relies on a new MibelixHbciAuftrag
        /// already holding both objects, and also copies the account currency.
        /// </summary>
        public static MibelixHbciAuftrag MakeAuftrag(KontoDaten konto)
        {
            MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
            MibelixKonto kto = auftrag.AuftragsDaten.Konto;
            kto.Name = konto.KontoName;
            kto.Nummer = konto.KontoNummer;
            kto.BLZ = konto.BLZ_Konto;
            kto.Unterkonto = konto.UnterKonto;
            kto.IBAN = konto.IBAN;
            kto.BIC = konto.BIC;
            kto.Waehrung = konto.KontoWährung;
            return auftrag;
        }

        /// <summary>
        /// Clamps the start date of a turnover request to the oldest date the bank accepts. It acts
        /// only when bpd is non-null and DatumVon has exactly 8 characters, and otherwise leaves
        /// DatumVon unchanged. DatumBis itself is never changed.
        /// </summary>
        private static void CheckDatumVon(ref string DatumVon, string DatumBis, MibelixBPD bpd, string kennung)
        {
            if (bpd != null && DatumVon != null && DatumVon.Length == 8)
            {
                // The limit comes from the bank parameters stored under the given Kennung, such as
                // HIKAZS or HICAZS. If it is missing or empty, nothing is checked.
                string sMaxTage = bpd.GetValue(kennung, Elements.Umsatzumfang, SubElements.maximale_Tage_ohne_terminliche_Einschraenkung);
                if (string.IsNullOrEmpty(sMaxTage))
                {
                    Log.Add("CheckDatumVon: MaxTage = null");
                    return;
                }

                int MaxTage = MibelixProcs.StringToInt(sMaxTage);
                Log.Add("CheckDatumVon: MaxTage = " + MaxTage.ToString());
                // Only limits from 11 to 365 are applied. Values such as 10, 366 or 400 skip the
                // check entirely.
                if (MaxTage > 10 && MaxTage < 366)
                {
                    DateTime VonDatum = MibelixProcs.ConvHbci2Date(DatumVon);
                    // Example: with MaxTage 90, MinDatum is today minus 90 days, so any start date
                    // older than that counts as too old.
                    DateTime MinDatum = DateTime.Today.AddDays(-MaxTage);
                    DateTime BisDatum = MibelixProcs.ConvHbci2Date(DatumBis);
                    Log.Add("CheckDatumVon: VonDatum = " + VonDatum.ToShortDateString());
                    Log.Add("CheckDatumVon: MinDatum = " + MinDatum.ToShortDateString());
                    Log.Add("CheckDatumVon: BisDatum = " + BisDatum.ToShortDateString());
                    // If even the end date is older than the limit, the whole range is out of
                    // reach. The user is warned, DatumVon stays as it was, and the order is still
                    // sent.
                    if (BisDatum < MinDatum)
                    {
                        Log.Add("CheckDatumVon: Warnung anzeigen");
                        MessageBox.Show("Der Abruf-Zeitraum " + VonDatum.ToShortDateString() + " bis " + BisDatum.ToShortDateString() + " liegt außerhalb des möglichen Bereichs." + Environment.NewLine + "Der Auftrag wird versendet, wird aber voraussichtlich von der Bank deshalb abgelehnt.", "Umsatz-Abruf");
                        return;
                    }
                    // Example: MaxTage 90 and a start date 180 days ago with an end date of
                    // yesterday. DatumVon is replaced by the date 90 days ago, in the same format
                    // ConvDate2Hbci produces.
                    if (VonDatum < MinDatum)
                    {
                        Log.Add("CheckDatumVon: VonDatum korrigiert");
                        DatumVon = MibelixProcs.ConvDate2Hbci(MinDatum);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The MandatsRef column holds the mandate reference, optionally followed by a tab and the
        /// signature date. "R\tD" gives Mandatsref "R" and DtOfSgntr "D", while "R" alone leaves
        /// DtOfSgntr unset.
        /// </summary>
        private static void SetzeMandatsDaten(MibelixAuftrag daten, RecordSet rs)
        {
            string mandat = rs.GetValue("MandatsRef");
            string[] split = mandat.Split('\x09');
            Log.Add("SetzeMandatsDaten: " + split.Length.ToString() + " " + mandat);
            // String.Split without options returns at least one element, so the first check holds
            // for any non-null value. A third tab-separated part is ignored.
            if (split.Count() > 0) daten.Mandatsref = split[0];
            if (split.Count() > 1) daten.DtOfSgntr = split[1];
        }

        /// <summary>
        /// IBAN and BIC are always written to the Geldbetrag element. What follows depends on the
        /// bank parameter flag for national account details.
        /// </summary>
        private static void SetzeAuftraggeberKontoImSegment(MibelixSegment seg, MibelixBPD bpd, KontoDaten konto)
        {
            seg.SetValue(Elements.Geldbetrag, SubElements.iban, konto.IBAN);
            seg.SetValue(Elements.Geldbetrag, SubElements.bic_swift, konto.BIC);
            // With an empty flag nothing more happens. With "J" the national fields are added too.
            if (!string.IsNullOrEmpty(bpd.NationaleKontoVerbindungErlaubt))
            {
                if (bpd.NationaleKontoVerbindungErlaubt == "J")
                {
                    SetzeNationaleKontoverbindung(seg, konto);
                }
                else
                {
                    // Any other non-empty flag with an empty IBAN only shows a message. Segment
                    // building carries on.
                    if (string.IsNullOrEmpty(konto.IBAN))
                    {
                        MessageBox.Show("IBAN leer");
                    }
                }
            }
        }

        /// <summary>
        /// Writes the account number, bank code and the fixed country code "280" into the
        /// Geldbetrag element.
        /// </summary>
        private static void SetzeNationaleKontoverbindung(MibelixSegment seg, KontoDaten konto)
        {
            seg.SetValue(Elements.Geldbetrag, SubElements.kontonummer, konto.KontoNummer);
            seg.SetValue(Elements.Geldbetrag, SubElements.kreditinstitutscode, konto.BLZ_Konto);
            seg.SetValue(Elements.Geldbetrag, SubElements.laendercode, "280");
            // The sub-account element is set only when the account has one, so an empty Unterkonto
            // leaves it unset.
            if (!string.IsNullOrEmpty(konto.UnterKonto))
            {
                seg.SetValue(Elements.Geldbetrag, SubElements.unterkontomerkmal, konto.UnterKonto);
            }
        }

        #endregion
    }
}
