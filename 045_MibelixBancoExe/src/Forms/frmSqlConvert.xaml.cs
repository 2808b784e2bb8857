/*
 * Dialog that asks whether to go ahead with a SQL Server conversion and whether to make a backup
 * first, and opens a PDF guide on request. The caller reads Result and MakeBackup after the window
 * closes. Both keep their defaults (Cancel and true) unless Ok is pressed.
 */
using System;
using System.Windows;
using Mibelix.Banco.DockControls;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmSqlConvert.xaml
    /// </summary>
    public partial class frmSqlConvert : MibelixFormBase
    {
        /// <summary>
        /// Stays Cancel when the window is closed by any route other than the Ok button.
        /// </summary>
        public MessageBoxResult Result = MessageBoxResult.Cancel;
        public bool MakeBackup = true;

        public frmSqlConvert()
        {
            InitializeComponent();

            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
        }

        //------------------------------------------------------------------------

        #region User Controls

        #region Toolbar_unten

        private void tbUnten_Click(string key)
        {

            switch (key)
            {
                case "ok":
                    Result = MessageBoxResult.OK;
                    // The checkbox is read only on Ok, so a cancelled dialog still reports the
                    // default true.
                    MakeBackup = chkBackup.IsChecked.Value;
                    break;

                default:
                    break;
            }

            Close();
        }
        #endregion        

        #endregion        

        //------------------------------------------------------------------------

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Global.StartProgram(Global.PathFixData + "SQL-Server-Konvertierung.pdf", "");
            }
            catch (Exception exx)
            {
                MessageBox.Show("Fehler beim Anzeigen der pdf-Datei\n" + exx.Message, "SQL-Server-Konvertierung");
            }
        }
    }
}
