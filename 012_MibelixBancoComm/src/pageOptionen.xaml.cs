using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Kauf-Optionen: Anzahl der Arbeitsplätze und EBICS-Modul; daraus der Kaufpreis (KaufPreis)
    /// für die Zahlung. Grundlage ist der Preis der gewählten Version (ggf. per Gutschein), dazu
    /// der Platzpreis je weiteren Platz und der Modulpreis aus den Zahlungsdaten des Servers.
    /// Beim Kauf weiterer Plätze (Lizenzen) und beim Kauf des EBICS-Moduls zählt nur der Zukauf.
    /// </summary>
    public partial class pageOptionen : MibelixWizardPage
    {
        private Wizard mWiz = null;
        private UserDaten mUser = null;
        private double mBasisPreis = 0;
        private bool mNurZukauf = false;
        private string mGesetzterPreis = null;                  // von Plausi in KaufPreis geschriebene Summe

        public pageOptionen(Wizard wiz, UserDaten user)
        {
            InitializeComponent();
            mWiz = wiz;
            mUser = user;
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            mNurZukauf = Global.Mode == WizMode.Lizenzen || Global.Mode == WizMode.BuyEBICS;
            // Zurück und wieder vor: KaufPreis trägt dann schon die Summe aus Plausi, die Grundlage bleibt
            if (mNurZukauf || mUser.KaufPreis != mGesetzterPreis)
                mBasisPreis = mNurZukauf ? 0 : MibelixProcs.BetragWert(mUser.KaufPreis);
            int plaetze = mUser.KaufPlaetze;
            if (Global.Mode == WizMode.Lizenzen)
            {
                tbPlaetze.Text = "Zusätzliche Arbeitsplätze:";
                if (plaetze < 1) plaetze = Math.Max(1, mUser.LizInfo.AnzGenutzt - mUser.LizInfo.PlaetzeServer);
            }
            else if (plaetze < 1)
            {
                plaetze = Global.Mode == WizMode.BuyEBICS ? 0 : 1;
            }
            txtPlaetze.Text = plaetze.ToString();
            chkEbics.IsChecked = mUser.KaufModule == 1 || Global.Mode == WizMode.BuyEBICS;
            ZeigePreis();
            return true;
        }

        public override bool Plausi()
        {
            int plaetze = MibelixProcs.StringToInt(txtPlaetze.Text);
            if (plaetze < (mNurZukauf ? 0 : 1) || plaetze > 99)
            {
                MessageBox.Show("Bitte geben Sie eine gültige Anzahl Arbeitsplätze ein.", "Freischaltung", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            mUser.KaufPlaetze = plaetze;
            mUser.KaufModule = chkEbics.IsChecked == true ? 1 : 0;
            mUser.KaufPreis = MibelixProcs.Betrag2String(Preis(plaetze, mUser.KaufModule));
            mGesetzterPreis = mUser.KaufPreis;
            return true;
        }

        private double Preis(int plaetze, int modul)
        {
            string platzPreis = mUser.LizInfo.PreisProPlatz;
            string modulPreis = "";
            clsPayVersion pv = mUser.PayData.GetPayByVersion(mUser.KaufVersion);
            if (pv != null)
            {
                if (!string.IsNullOrEmpty(pv.PlatzPreis)) platzPreis = pv.PlatzPreis;
                modulPreis = pv.ModulPreis;
            }
            int zusatz = mNurZukauf ? plaetze : plaetze - 1;
            return mBasisPreis + zusatz * MibelixProcs.BetragWert(platzPreis) + modul * MibelixProcs.BetragWert(modulPreis);
        }

        private void ZeigePreis()
        {
            if (tbPreis == null || txtPlaetze == null || chkEbics == null) return;
            double preis = Preis(MibelixProcs.StringToInt(txtPlaetze.Text), chkEbics.IsChecked == true ? 1 : 0);
            tbPreis.Text = "Preis: " + MibelixProcs.FormatBetragOut(preis) + " Euro";
        }

        private void txtPlaetze_TextChanged(object sender, TextChangedEventArgs e)
        {
            ZeigePreis();
        }

        private void chkEbics_Changed(object sender, RoutedEventArgs e)
        {
            ZeigePreis();
        }
    }
}
