/*
 * Shows a notice with how many invoices and discount dates are overdue or due, taken from a
 * clsFaelligeRechung passed to the constructor. Init colours the window, sets its owner and adds
 * two buttons. Only when data was passed does ZeigeFaelligkeit add lines. The invoices button sets
 * DialogResult to true before closing, and the close button closes without setting it, so the
 * caller can tell the two choices apart.
 */
using System.Windows;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmRechnungFaellig : MibelixFormBase
    {
        /// <summary>
        /// The empty instance is replaced when the constructor receives data; the parameterless
        /// constructor never displays it.
        /// </summary>
        clsFaelligeRechung clsF = new clsFaelligeRechung();

        #region Variablen

        private bool mbDaten = false;
        #endregion
        public frmRechnungFaellig()
		{
			InitializeComponent();
            Init();
        }

        public frmRechnungFaellig(clsFaelligeRechung cls)
        {
            InitializeComponent();
            clsF = cls;
            // Set before Init, because Init only fills the list when this flag is true.
            mbDaten = true;
            Init();
        }

        private void Init()
        {
            Background =  BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.HintergrundForm);
            tbUnten.Background = Background;
            Owner = Global.MainWin;
            tbUnten.Add("Zu Rechnungen", "rechnung", "ok");
            tbUnten.Add("Schließen", "cancel");

            if (mbDaten) ZeigeFaelligkeit();
        }

        /// <summary>
        /// Adds one line for each counter greater than 0, in this order: overdue invoices, due
        /// invoices, overdue discount dates, due discount dates. A count of 1 uses singular
        /// wording; for example, Rechnung_UF = 3 gives "- 3 überfällige Rechnungen". A zero or
        /// negative count adds nothing.
        /// </summary>
        private void ZeigeFaelligkeit()
        {
            if (clsF.Rechnung_UF > 0)
            {
                if (clsF.Rechnung_UF > 1) lstRechnung.Items.Add("- " + clsF.Rechnung_UF + " überfällige Rechnungen");
                else lstRechnung.Items.Add("- eine überfällige Rechnung");
            }
            if (clsF.Rechnung_F > 0)
            {
                if (clsF.Rechnung_F > 1) lstRechnung.Items.Add("- " + clsF.Rechnung_F + " fällige Rechnungen");
                else lstRechnung.Items.Add("- eine fällige Rechnung");
            }
            if (clsF.SKonto_UF > 0)
            {
                if (clsF.SKonto_UF > 1) lstRechnung.Items.Add("- " + clsF.SKonto_UF + " Rechnungen mit überfälligem Skonto Datum");
                else lstRechnung.Items.Add("- eine Rechnung mit überfälligem Skonto Datum");
            }
            if (clsF.SKonto_F > 0)
            {
                if (clsF.SKonto_F > 1) lstRechnung.Items.Add("- " + clsF.SKonto_F + " Rechnungen mit fälligem Skonto Datum");
                else lstRechnung.Items.Add("- eine Rechnung mit fälligem Skonto Datum");
            }
        }

        private void tbUnten_Click(string key)
        {
	        // Keys other than these two do nothing.
	        switch (key)
            {
                case "rechnung":
                    // Set before Close so the caller sees true for the invoices choice.
                    DialogResult = true;
                    Close();
                    break;
                case "cancel":
                    Close();
                    break;
            }
        }
	}
}
