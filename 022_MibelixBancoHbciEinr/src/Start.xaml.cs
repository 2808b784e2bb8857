/*
 * Shows the wizard's opening page and picks its wording from shared Global flags. Adding a medium
 * gets a short prompt. Changing the medium or the profile switches to a convert panel, whose text
 * depends on the old security mode and the old medium. Init must run with the hosting wizard
 * before the checks that hide later wizard pages through it. PruefeWeiterConvert decides whether
 * the user may go on. PruefeWeiterProfilwechselDisk adds HBCI-version and bank-parameter checks
 * for a profile change on a key file.
 */
using System;
using Mibelix.Banco.Option;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Wizard;
using System.Windows.Controls;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Hbci.Einr
{
    public partial class Start : MibelixWizardPage
    {
        /// <summary>
        /// Hosting wizard set by Init; it stays null until then, so the page-hiding steps below
        /// depend on Init having run.
        /// </summary>
        private frmWizard mWiz;


        public Start()
        {
            InitializeComponent();
        }

        public void Init(frmWizard wiz)
        {
            mWiz     = wiz;
        }

        public Grid GetGrid()
        {
            return this.grd;
        }

        /// <summary>
        /// Accepts every state, since nothing on this page is checked here.
        /// </summary>
        public override bool Plausi()
        {
            return true;
        }

        public override bool OnLoad()
        {
            // AddMedium is tested first, so it wins over ChangeMedium and Profil when several
            // flags are set; with none set, the page keeps its designer text.
            if (Global.AddMedium)
            {
                // A zero OldBankID gets the wording for assigning a first HBCI/FinTS procedure;
                // any other value gets the wording for adding a further one.
                if (Global.OldBankID == 0)
                    tbVorgang.Text = "Um Ihrem Konto ein HBCI/FinTS-Sicherheitsverfahren zuzuordnen, klicken Sie bitte auf 'Weiter'";
                else
                    tbVorgang.Text = "Um Ihrem Konto ein weiteres Sicherheitsverfahren hinzuzufügen, klicken Sie bitte auf 'Weiter'";
            }
            else if (Global.ChangeMedium || Global.Profil)
                zeigeStartConvert();
            
            
            return true;
        }


        private void zeigeStartConvert()
        {
            // Swaps the standard panel for the convert panel; Hidden keeps the standard panel's
            // layout space reserved.
            this.spConvert.Visibility = System.Windows.Visibility.Visible;
            this.spStandard.Visibility = System.Windows.Visibility.Hidden;
            // WAP mode and automatic profile changes offer no choice, so the option button is
            // hidden and only an explanation is shown.
            if (Global.OldModus == HbSecModus.SECURITY_MODE_WAP)
            {
                tbConvert.Text = "Um Ihren Zugang auf ein anderes Sicherheitsverfahren umzustellen, klicken Sie bitte auf 'Weiter'";

                this.optConvert.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (Global.ProfilAuto)
            {
                // The institution's message from ProfilText follows after a blank line.
                tbConvert.Text = "Ihr Institut hat gemeldet, dass Ihr Sicherheitsmedium (Ihre Schlüssel) nur noch kurze Zeit gültig sind. Bitte klicken Sie auf 'Weiter', um auf ein höheres Sicherheits-Profil umzustellen" +
                                 Environment.NewLine + Environment.NewLine +
                                 "Meldung des Instituts:" + Environment.NewLine + Global.ProfilText;
                this.optConvert.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                // Disk gets wording for a key file; any other medium gets the chip-card wording.
                if (Global.OldMedium == HbMedium.Disk)
                {
                    tbConvert.Text = "Bitte wählen Sie, was Sie mit Ihrem Zugang machen möchten:";
                    tbMedium.Text = "Auf ein anderes Sicherheitsverfahren (Chipkarte oder PIN/TAN) oder eine neue Sicherheitsdatei (z.B. mit höherer Verschlüsselung) umstellen";
                }
                else
                {
                    tbConvert.Text = "Bitte wählen Sie, was Sie mit Ihrem Chipkarten-Zugang machen möchten:";
                    tbMedium.Text = "Auf ein anderes Sicherheitsverfahren (Datei oder PIN/TAN) oder eine neue Chipkarte umstellen";
                }
            }
        }

        private bool PruefeWeiterConvert()
        {
            // An automatic profile change on a key file must pass the version and bank-parameter
            // checks; on any other medium it skips the three pages at once.
            if (Global.ProfilAuto)
            {
                if (Global.OldMedium == HbMedium.Disk)
                    return PruefeWeiterProfilwechselDisk();
                else
                {
                    mWiz.wiz.Visible("Verfahren", System.Windows.Visibility.Hidden);
                    mWiz.wiz.Visible("Institut", System.Windows.Visibility.Hidden);
                    mWiz.wiz.Visible("Zugangsdaten", System.Windows.Visibility.Hidden);
                    return true;
                }
            }
            else
            {
                // These pages are hidden before any check, so they stay hidden even when this
                // returns false.
                mWiz.wiz.Visible("Verfahren", System.Windows.Visibility.Hidden);
                mWiz.wiz.Visible("Institut", System.Windows.Visibility.Hidden);
                mWiz.wiz.Visible("Zugangsdaten", System.Windows.Visibility.Hidden);
                if (Global.OldModus == HbSecModus.SECURITY_MODE_WAP)
                    return true;
                else
                {
                    if (Global.OldMedium == HbMedium.Disk)
                    {
                        // For a key file the user must tick the convert option; otherwise a
                        // message is shown and control falls through to return false.
                        if (this.optConvert.IsChecked.Value)
                        {
                            if (Global.Profil)
                                return PruefeWeiterProfilwechselDisk();
                            else
                                return true;
                        }
                        else
                            BralaLia.MsgBox("Bitte wählen Sie eine Option");
                    }
                    else
                    {
                        if (Global.Profil)
                        {
                            mWiz.wiz.Visible("Verfahren", System.Windows.Visibility.Hidden);
                            mWiz.wiz.Visible("Institut", System.Windows.Visibility.Hidden);
                            mWiz.wiz.Visible("Zugangsdaten", System.Windows.Visibility.Hidden);
                        }
                        return true;
                    }
                    return false;
                }
            }
        }


        private bool PruefeWeiterProfilwechselDisk()
        {
            // The version is compared as an integer, with 300 standing for HBCI 3.0; for example,
            // 220 is refused with the message.
            if (Global.HbciVersion < 300)
            {
                BralaLia.MsgBox("Für einen Profilwechsel wird HBCI-Version 3.0 benötigt. Bitte ändern Sie die HBCI-Version zuerst in der Kontenverwaltung");
                return false;
            }

            // HoleBPD must deliver bank parameters, and at least one of bRDH2, bRDH10 or bRAH10
            // must be set. Only then is the procedure page hidden and the institution and
            // access-data pages follow.
            if (Global.HoleBPD())
                if (Global.bRDH2 || Global.bRDH10 || Global.bRAH10)
                    mWiz.wiz.Visible("Verfahren", System.Windows.Visibility.Hidden);
                else
                {
                    BralaLia.MsgBox("Ein höheres Sicherheits-Verfahren (RDH-10 oder RAH-10) wird laut Bankparameter nicht unterstützt!");
                    return false;
                }
            else
            {
                BralaLia.MsgBox("Keine Bankparameter für diesen Zugang vorhanden!");
                return false;
            }
            mWiz.wiz.Visible("Institut", System.Windows.Visibility.Hidden);
            mWiz.wiz.Visible("Zugangsdaten", System.Windows.Visibility.Hidden);
            return true;
        }
    }
}
