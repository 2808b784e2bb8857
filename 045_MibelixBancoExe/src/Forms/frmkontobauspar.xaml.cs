/*
 * Shows a building-savings account in a wizard: an overview page is always shown, plus one page
 * for each savings, credit or loan part listed in the active account's stored info string.
 * CheckDetails reads the account's "KontoInfos" field, BausparParseInfos turns it into up to three
 * clsBausparDaten records held in fields, and the part pages are rebuilt from those fields.
 * Refresh runs only when clsGVs.BausparHoleUebersicht returns true; it rebuilds the pages and
 * writes a bit mask of the parts that have transactions into the account's "Abruf" field. Either
 * wizard button detaches the overview page from the form, closes every page and then the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Exe.Tabs;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmKontobauspar.xaml
    /// </summary>
    public partial class frmKontoBauspar : MibelixFormBase
    {
        BausparUebersicht tabUebersicht;
        BausparSpar tabSpar;
        BausparKredit tabKredit;
        BausparDarlehen tabDarlehen;

        /// <summary>
        /// Parsed parts, set by BausparParseInfos and read by CheckDetails and Refresh; null when
        /// the info string holds no entry of that kind.
        /// </summary>
        private clsBausparDaten mSpar = null;
        private clsBausparDaten mKredit = null;
        private clsBausparDaten mDarlehen = null;

        public frmKontoBauspar()
        {
            InitializeComponent();
            tabUebersicht = new BausparUebersicht();
            // The overview page gets a reference back to this form, which both close handlers
            // clear again.
            tabUebersicht.BausparForm = this;
            wiz.AddPage("Übersicht", tabUebersicht, "");
            CheckDetails();
        }
        public void Refresh()
        {
            int bankid = User.AktivKonto.BankID;
            if (clsGVs.BausparHoleUebersicht(User.AktivKontoId, bankid))
            {
                CheckDetails();
                // abruf is a bit mask: 1 for savings, 2 for credit, 4 for loan. For example,
                // savings and loan with transactions give 1 + 4 = 5.
                int abruf = 0;
                if (mSpar != null)
                {
                    if (mSpar.HasUmsaetze)
                    {
                        abruf = 1;
                    }
                }
                if (mKredit != null)
                {
                    if (mKredit.HasUmsaetze)
                    {
                        abruf += 2;
                    }
                }
                if (mDarlehen != null)
                {
                    if (mDarlehen.HasUmsaetze)
                    {
                        abruf += 4;
                    }
                }
                // When no part has transactions the account record is left alone, so an earlier
                // Abruf value stays.
                if (abruf > 0)
                {
                    RecordSet rs = new RecordSet();
                    if (clsDb.SucheKontoByID(User.AktivKontoId, rs))
                    {
                        rs.SetLong("Abruf", abruf);
                        rs.Update();
                        rs.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Entries are separated by tabs and their fields by '~': kind number, holder, tariff, sum,
        /// account sum, balance, then optional "J" flags for details and transactions. Entries with
        /// fewer than six fields are skipped, a later entry of the same kind replaces an earlier
        /// one, and kinds other than the three handled are dropped.
        /// </summary>
        public void BausparParseInfos(string sInfos)
        {
            // Reset first, so a part missing from the new string does not survive from an earlier
            // parse.
            mSpar = null;
            mKredit = null;
            mDarlehen = null;
            long l, d;
            string[] parts = sInfos.Split('\t');

            l = 0;
            while (l < parts.Length)
            {
                string[] details = parts[l].Split('~');
                if (details.Length > 5)
                {
                    d = Procs.MibelixProcs.StringToInt(details[0]);
                    var daten = new clsBausparDaten
                    {
                        Art = (clsBausparDaten.eArt)d,
                        Vertragsinhaber = details[1],
                        Tarifname = details[2],
                        Bausparsumme = details[3],
                        Kontosumme = details[4],
                        Kontostand = details[5],
                        HasDetails = details.Length > 6 && details[6] == "J",
                        HasUmsaetze = details.Length > 7 && details[7] == "J"
                    };
                    if (daten.Art == clsBausparDaten.eArt.Spar)
                    {
                        mSpar = daten;
                    }
                    else if (daten.Art == clsBausparDaten.eArt.Kredit)
                    {
                    mKredit = daten;
                    }
                    else if (daten.Art == clsBausparDaten.eArt.Darlehen)
                    {
                        mDarlehen = daten;
                    }
                }
                l++;
            }
        }
        private void CheckDetails()
        {
            // If the account is not found, s stays empty; splitting it gives one entry with a
            // single field, which is skipped, so only the overview page remains.
            string s = "";
            RecordSet rs = new RecordSet();
            if (clsDb.SucheKontoByID(User.AktivKontoId, rs))
            {
                s = rs.GetValue("KontoInfos");
                rs.Close();
            }
            BausparParseInfos(s);
            // The pages of an earlier call are removed, so a Refresh does not show them twice.
            wiz.RemoveAllButFirstPage();
            if (mSpar != null)
            {
                tabSpar = new BausparSpar(mSpar);
                wiz.AddPage("Sparkonto", tabSpar, "");
            }
            if (mKredit != null)
            {
                tabKredit = new BausparKredit(mKredit);
                wiz.AddPage("Kreditkonto", tabKredit, "");
            }
            if (mDarlehen != null)
            {
                tabDarlehen = new BausparDarlehen(mDarlehen);
                wiz.AddPage("Darlehenskonto", tabDarlehen, "");
            }
        }
        /// <summary>
        /// Closes the same way as the forward button.
        /// </summary>
        private void wiz_BtnCloseClicked(object sender, EventArgs e)
        {
            tabUebersicht.BausparForm = null;
            wiz.CloseAllPages();
            CloseAll();
            Close();
        }

        private void wiz_BtnForwardClicked(object sender, EventArgs e)
        {
            tabUebersicht.BausparForm = null;
            wiz.CloseAllPages();
            CloseAll();
            Close();
        }
        /// <summary>
        /// Closes each page that was created and clears its field.
        /// </summary>
        private void CloseAll()
        {
            tabUebersicht.Close();
            tabUebersicht = null;

            if (tabSpar != null)
            {
                tabSpar.Close();
                tabSpar = null;
            }
            if (tabKredit != null)
            {
                tabKredit.Close();
                tabKredit = null;
            }
            if (tabDarlehen != null)
            {
                tabDarlehen.Close();
                tabDarlehen = null;
            }
        }
    }
}
