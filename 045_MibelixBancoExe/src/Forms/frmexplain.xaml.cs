/*
 * Shows a help window for a transaction-rule assistant. The upper text says the conditions are
 * AND-linked and ends with a sentence chosen by the rule type. The lower text explains the
 * checkboxes and the extra condition rows. Both constructors call InitializeComponent before Init,
 * which colours the window, sets its owner, adds a single OK button and fills both texts. The
 * button handler closes the window whatever key arrives.
 */
using System.Windows;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmExplain : MibelixFormBase
	{
        #region Variablen

        /// <summary>
        /// Selects the end of the upper sentence; the default 0 gives the category wording.
        /// </summary>
        private int _Typ = 0;
        #endregion
        public frmExplain()
		{
			InitializeComponent();
            // Without an argument the window uses type 0.
            Init();
        }

        public frmExplain(int Typ)
        {
            InitializeComponent();
            // Must be assigned before Init, because Init reads _Typ to build the text.
            _Typ = Typ;
            Init();
        }

        private void Init()
        {
            Background =  BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.HintergrundForm);
            // The button bar takes the same background so it blends into the form.
            tbUnten.Background = Background;
            Owner = Global.MainWin;
            tbUnten.Add("OK", "ok");
            Title = BralaLia.GetSetting(BralaLia.mibelixSettings.BankName) + " : Umsatz-Regel Assistent ausführlichere Erläuterungen";
            // This sentence deliberately ends in "und ", so the switch below can append the
            // matching clause.
            txtTop.Text = "Die hier angegebenen Bedingungen sind UND-verknüpft.\r\nDas bedeutet, wurden mehrere Bedingungen erfasst, müssen alle eingetragenen Bedingungen erfüllt sein, damit die Regel greift und ";
            // The cases are not in numeric order; for example, 1 gives the counter-booking wording
            // and 4 the split wording. A value outside 0 to 6 appends nothing, so the text stops
            // after "und ".
            switch (_Typ)
            {
                case 0:
                    txtTop.Text += "die gewünschte Kategorie bei einem neuen Umsatz in Zukunft automatisch gewählt wird.";
                    break;
                case 2:
                    txtTop.Text += "der gewünschte VWZ-Empfänger bei einem neuen Umsatz in Zukunft automatisch gewählt wird.";
                    break;
                case 4:
                    txtTop.Text += "ein neuer Umsatz in Zukunft automatisch wie gewünscht gesplittet wird.";
                    break;
                case 1:
                    txtTop.Text += "die gewünschte Gegenbuchung bei einem neuen Umsatz in Zukunft automatisch erstellt wird.";
                    break;
                case 3:
                    txtTop.Text += "die gewünschte Farbmarkierung bei einem neuen Umsatz in Zukunft automatisch gewählt wird.";
                    break;
                case 5:
                    txtTop.Text += "die gewünschte Notiz bei einem neuen Umsatz in Zukunft automatisch gewählt wird.";
                    break;
                case 6:
                    txtTop.Text += "der gewünschte Empfängername bei einem neuen Umsatz in Zukunft automatisch gewählt wird.";
                    break;
            }
            txtBottom.Text = "In den oberen sechs Standardbedingungen muss das Häkchen gesetzt sein, damit die Bedingung erfasst werden kann. Ist das Häkchen gesetzt, wird diese Bedingung auch geprüft. Über < Neue 'UND' verknüpfte Bedingung hinzufügen > werden bis zu 3 weitere Zeilen für Bedingungen erzeugt. Sind diese Zeilen vorhanden, werden auch die enthaltenen Bedingungen geprüft. Nicht benötigte Zusatz-Zeilen löschen Sie über < entfernen >. " +
	                             "\r\n\r\nBitte Speichern Sie die erfassten Bedingungen.";
		}

        private void tbUnten_Click(string key)
        {
	        // The key is ignored because there is only the OK button.
	        Close();
        }
	}
}
