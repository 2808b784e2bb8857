/*
 * Dialog for entering a name and colour for a new colour entry: Ok accepts only a name with at
 * least two characters, copies name and colour into the public fields, sets Result and closes.
 * Cancel sets Result to false; closing the window any other way leaves Result at its default
 * false.
 */
using Mibelix.Banco.Option;
using System.Windows;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmFarbenNeu.xaml
    /// </summary>
    public partial class frmFarbenNeu : MibelixFormBase
    {
        public bool Result;
        public string FarbName;
        public int Farbe;

        #region "Methoden"

        public frmFarbenNeu()
        {
            InitializeComponent();
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen","cancel");
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    Ok();
                    break;

                case "cancel":
                    Result = false;
                    Close();
                    break;
            }
        }

        private void Ok()
        {
            // A one-character name such as "A" is rejected with a message and the dialog stays
            // open.
            if (farbe.Name.Length  < 2)
            {
                BralaLia.MsgBox("Bitte geben Sie eine Bezeichnung ein");
                return;
            }

            FarbName = farbe.Name;
            Farbe = farbe.Farbe;
            Result = true;
            Close();
        }

        #endregion "Methoden"
    }
}
