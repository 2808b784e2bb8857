/*
 * Password page of the database export wizard. It asks for the password twice and accepts it only
 * when both boxes match. SetPassword fills both boxes, and GetPassword returns the first one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Export
{
    /// <summary>
    /// Kennwort für den Datenbank-Export (ACCESS).
    /// </summary>
    public partial class Passwort : MibelixWizardPage
    {
        public Passwort()
        {
            InitializeComponent();
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            return true;
        }

        /// <summary>
        /// Beide Eingaben müssen gleich sein.
        /// </summary>
        public override bool Plausi()
        {
            // Two empty boxes count as equal, so an empty password passes.
            if (txtPwd.Password != txtPwd2.Password)
            {
                MessageBox.Show("Die beiden Kennwörter stimmen nicht überein.", "Export", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both boxes are filled so that a loaded password passes Plausi without being typed again.
        /// </summary>
        public void SetPassword(string sPwd)
        {
            txtPwd.Password = sPwd;
            txtPwd2.Password = sPwd;
        }

        public string GetPassword()
        {
            return txtPwd.Password;
        }
    }
}
