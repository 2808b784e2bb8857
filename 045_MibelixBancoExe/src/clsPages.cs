/*
 * Routes navigation through Global.MainWin. It opens the payment and planning pages with data
 * already filled in, and it keeps shared refresh flags. The payment helpers build a pageZahlung
 * and navigate to it. ZahlungAusDaten fills the page's zahlForm only after navigation.
 * ZahlungAusIBAN picks a payment mode by checking which bank transaction codes the account allows.
 * PlanungEdit reads the stored record's Typ to choose the planning page variant and to decide
 * whether a permission check is needed. Refresh marks pages as stale by setting the static flags.
 */
using Mibelix.Banco.Exe.Pages;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.WpfControls;
using System;

namespace Mibelix.Banco.Exe
{
    internal static class clsPages
    { 
        /// <summary>
        /// Shared page instances. They start null and nothing in this class assigns them.
        /// </summary>
        public static pageUebersicht pgUebersicht = null;
		public static pageUmsaetze pgUmsaetze = null;

        // Flags für Refresh
		public static bool RefreshUebersicht { get; set; } = true;
        /// <summary>
        /// All four refresh flags start true, so the first check of any of them reports a pending
        /// refresh.
        /// </summary>
        public static bool RefreshUmsaetze { get; set; } = true;
        public static bool RefreshUebersAlle { get; set; } = true;
        public static bool RefreshUebersGrid { get; set; } = true;

		/// <summary>
		/// Both overloads forward to the main window: one takes a page enum value, the other a
		/// ready-built page instance.
		/// </summary>
		public static void NavigateToPage(BralaLia.mibelixPages page)
		{
			Global.MainWin.NavigateToPage(page); 
		}
        public static void NavigateToPage(MibelixPageBase page)
        {
            Global.MainWin.NavigateToPage(page);
        }
        public static void ZahlungEdit(int KontoID, int BestandID, int AuftrID = 0)
        {
            // The active account is switched before the payment page for stored record BestandID
            // is built. AuftrID defaults to 0.
            User.SetzeAktivesKonto(KontoID);
            pageZahlung page = new pageZahlung(BestandID, AuftrID);
            Global.MainWin.NavigateToPage(page);
        }
        public static void ZahlungAusDaten(int KontoID, string EmpfKonto, string EmpfBLZ, string Name, string Betrag, string Vwz, int Kategorie, bool bUmb = false)
        {
            // bUmb selects transfer mode (moUmbuchung); otherwise the form opens as a single
            // payment.
            MibelixZahlform.MibelixZahlModus modus;
            if (bUmb) modus = MibelixZahlform.MibelixZahlModus.moUmbuchung;
            else modus = MibelixZahlform.MibelixZahlModus.moEinzelZahlung;
            pageZahlung page = new pageZahlung(KontoID, modus);
            Global.MainWin.NavigateToPage(page);
            // The form fields are filled after navigation, on the page's own zahlForm. Betrag is
            // passed on as text without conversion.
            MibelixZahlform zf = page.zahlForm;
            zf.EmpfKontoNr = EmpfKonto;
            zf.EmpfBLZ = EmpfBLZ;
            zf.Betrag = Betrag;
            zf.EmpfName = Name;
            zf.Vwz = Vwz;
            zf.Kategorie = Kategorie;
        }
        public static void ZahlungAusIBAN(int KontoID, string EmpfIBAN, string EmpfBIC, string Name, string Betrag, string Vwz, int Kategorie)
        {
            // Checken, ob SEPA-Überweisungen möglich sind 
            KontoDaten kto = User.Konten.ItemByID(KontoID);
            // PayPal accounts skip the bank transaction check. IBAN and BIC go into the account
            // and bank-code fields of a single payment.
            if (kto != null && kto.KontoTyp == mibelixKontoTyp.ktPaypal)
            {
                ZahlungAusDaten(KontoID, EmpfIBAN, EmpfBIC, Name, Betrag, Vwz, Kategorie, false);
                return;
            }

            // The codes are tested in order and the first allowed one wins. Only HKCUM opens the
            // form in transfer mode. Example: if HKCCS is not allowed but HKCUM is, bUmb is true.
            // If none is allowed, a message box appears and no page opens.
            if (clsGVs.HbGVErlaubt("HKCCS", false, KontoID))
                ZahlungAusDaten(KontoID, EmpfIBAN, EmpfBIC, Name, Betrag, Vwz, Kategorie, false);
            else if (clsGVs.HbGVErlaubt("HKCUM", false, KontoID))
                ZahlungAusDaten(KontoID, EmpfIBAN, EmpfBIC, Name, Betrag, Vwz, Kategorie, true);
            else if (clsGVs.HbGVErlaubt("HKAUB", false, KontoID))
                ZahlungAusDaten(KontoID, EmpfIBAN, EmpfBIC, Name, Betrag, Vwz, Kategorie, false);
            else if (clsGVs.HbGVErlaubt("HKAUP", false, KontoID))
                ZahlungAusDaten(KontoID, EmpfIBAN, EmpfBIC, Name, Betrag, Vwz, Kategorie, false);
            else
                BralaLia.MsgBox("SEPA-Zahlungen oder Auslandsüberweisungen werden für dieses Konto nicht unterstützt", "Zahlung erstellen");
        }
        public static void PlanungAusDaten(int KontoID, string EmpfKonto, string EmpfBLZ, string Name, string Betrag, string Vwz, string Datum, bool bLast)
        {
            pagePlanung page = new pagePlanung(KontoID, bLast);
            Global.MainWin.NavigateToPage(page);
            page.txtIban.Text = EmpfKonto;
            page.txtBic.Text = EmpfBLZ;
            // A leading minus sign is dropped, so "-12,50" goes into txtBetrag as "12,50".
            if (Betrag.StartsWith("-"))
                page.txtBetrag.Text = Betrag.Substring(1);
            else
                page.txtBetrag.Text = Betrag;
            page.txtName.Text = Name;
            page.txtVwz.Text = Vwz;
            // Datum arrives in HBCI format and is converted to a date for the picker.
            page.dtpTermin.SelectedDate = MibelixProcs.ConvHbci2Date(Datum);
            
        }
        public static void PlanungEdit(int KontoID, int BestandID)
        {
            bool bZahlungNotAus = false;
            int nBestVar = 0;
            // --> Direktform einmaliger bzw Direktauftrag Dauerauftrag
            Db.RecordSet rsOuter = new Db.RecordSet();
            // If no stored record matches BestandID, the method does nothing.
            if (clsDb.sucheBestand(BestandID, rsOuter))
            {
                int nTyp = rsOuter.GetLong("Typ");
                // Standing and collective orders need the afBearbAuftr permission; without it the
                // method returns before navigating. nBestVar is 1 for a standing order and 0 for a
                // collective order.
                if (nTyp == (int)PlanFormType.Dauerauftrag || nTyp == (int)PlanFormType.Sammelauftrag)
                {
                    if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.afBearbAuftr))
                        return;
                    if (nTyp == (int)PlanFormType.Dauerauftrag) nBestVar = 1;
                    else nBestVar = 0;
                }
                else
                {
                    // Any other record type opens the planning page with bZahlungNotAus set and
                    // variant 0.
                    bZahlungNotAus = true;
                    nBestVar = 0;
                }
                pagePlanung page = new pagePlanung(KontoID, bZahlungNotAus, BestandID, nBestVar);
                Global.MainWin.NavigateToPage(page);
            }
            return;
        }
        public static void NavigateToUms(int KontoID)
        {
            // A KontoID of 0 or below leaves the current page unchanged.
            if (KontoID > 0)
            {
                mibelixKontoTyp aTyp = User.Konten.ItemByID(KontoID).KontoTyp;
                User.SetzeAktivesKonto(KontoID);
                // Giro and KK accounts go to paUmsaetze, savings accounts to paUmsaetzeAlle, and
                // every other type to paUebersicht. The non-short-circuit "|" evaluates both
                // comparisons, with the same result as "||".
                if ((aTyp == mibelixKontoTyp.ktGiro | aTyp == mibelixKontoTyp.ktKK))
                {
                    NavigateToPage(BralaLia.mibelixPages.paUmsaetze);
                }
                else if (aTyp == mibelixKontoTyp.ktSpar)
                {
                    NavigateToPage(BralaLia.mibelixPages.paUmsaetzeAlle);
                }
                else
                {
                    NavigateToPage(BralaLia.mibelixPages.paUebersicht);
                }
            }
        }
        public static void NavigateToZahlPage(int KontoID, MibelixZahlform.MibelixZahlModus modus)
        {
            var page = new pageZahlung(KontoID, modus);
            NavigateToPage(page);
        }
        public static void Zurueck()
        {
			Global.MainWin.Zurueck();
        }
        public static void Refresh(BralaLia.mibelixPages page)
        {
            // paUebersichtAlle marks all four flags. paUebersicht marks only the transactions
            // flag. Any other page changes nothing.
            if (page == BralaLia.mibelixPages.paUebersichtAlle)
            {
                RefreshUebersicht = true;
                RefreshUmsaetze = true;
                RefreshUebersAlle = true;
                RefreshUebersGrid = true;
            }
            else if (page == BralaLia.mibelixPages.paUebersicht)
            {
				RefreshUmsaetze = true;
            }
		}
    }
}
