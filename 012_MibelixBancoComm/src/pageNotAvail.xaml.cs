/*
 * Wizard page telling the user that a function is not part of the current edition and how to get
 * it. Init gets the function's description and its required edition from Global.FunctionText and
 * stores that edition in mUser.NotAvailVersion. It then picks texts by whether the function is the
 * EBICS module and whether a test is running. Plausi switches the wizard to the EBICS purchase
 * tabs when the terms step is already done.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Comm
{
   public partial class pageNotAvail : MibelixWizardPage
   {
       Mibelix.Banco.Option.BralaLia.mibelixFunctions mFunct;
        private UserDaten mUser = null;

        public pageNotAvail(Wizard wiz, UserDaten user, Mibelix.Banco.Option.BralaLia.mibelixFunctions funct)
        {
            InitializeComponent();
            Wiz = wiz;
            mUser = user;
            mFunct = funct;
        }

        /// <summary>
        /// Initialisiert die ganze Seite
        /// </summary>
        public void Init()
        {
            mibelixCommState verText;

            tbFunction.Text = Global.FunctionText(mFunct, out verText);
            // Merke die Version, ab der die Funktion frei ist
            mUser.NotAvailVersion = verText;

            if (mFunct == BralaLia.mibelixFunctions.MibelixCommEBICS)
            {
                tbVersion.Text = "Sehr geehrter Kunde,\ndas EBICS-Modul ist nicht freigeschaltet.";
                if (mUser.State == mibelixCommState.TestStarted)
                    tbFreischalt.Text = "Um das EBICS-Modul zu testen, klicken Sie auf \"Weiter\"";
                else
                    tbFreischalt.Text = "Um das EBICS-Modul freizuschalten, klicken Sie auf \"Weiter\"";
            }
            else
            {
                // TestStarted picks the wording for a running test; any other state is described
                // as purchased.
                if (mUser.State == mibelixCommState.TestStarted)
                    tbVersion.Text = "Sehr geehrter Kunde,\ndieser Programmpunkt ist in der von Ihnen getesten " + mUser.VersionName(mUser.State) +
                        " nicht enthalten, sondern erst ab der " + mUser.VersionName(verText);
                else
                    tbVersion.Text = "Sehr geehrter Kunde,\ndieser Programmpunkt ist in der von Ihnen erworbenen " + mUser.VersionName(mUser.State) +
                        " nicht enthalten, sondern erst ab der " + mUser.VersionName(verText);

                // A free 14-day trial is offered only while RestartVer lies below the required
                // edition. A running test is only told to test the higher version.
                if (mUser.State == mibelixCommState.TestStarted)
                    tbFreischalt.Text = "Um diese höhere Version zu testen, klicken Sie auf \"Weiter\"";
                else if (mUser.RestartVer < verText)
                    tbFreischalt.Text = "Um diese höhere Version für 14 Tage kostenlos zu testen oder direkt freizuschalten, klicken Sie auf \"Weiter\"";
                else
                    tbFreischalt.Text = "Um diese höhere Version freizuschalten, klicken Sie auf \"Weiter\"";
            }
        }

        /// <summary>
        /// Returns the grid of this page
        /// </summary>
        public Grid GetGrid()
        {
            return grd;
        }

        /// <summary>
        /// Relies on the numeric order of mibelixCommState: every state from AGBOk upward counts as
        /// past the terms step. The method always returns true.
        /// </summary>
        public override bool Plausi()
        {
            // if already completed AGB dialog then go to the payment dialog
            if(mUser.State >= mibelixCommState.AGBOk)
            {
                if(mFunct == BralaLia.mibelixFunctions.MibelixCommEBICS)
                {
                    Wiz.SetKaufTabsEBICS();
                }
            }
            return true;
        }

        public override bool OnLoad()
        {

            return true;
        }

        /// <summary>
        /// Set in the constructor and used by Plausi to change the wizard's tabs.
        /// </summary>
        public Wizard Wiz
        {
            get; set;
        }

    }
}
