using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using System;
using Mibelix.Banco;
using System.Windows;


namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Interaction logic for frmAuswVerschieben.xaml
    /// Fragt das neue Auswertungsdatum (HBCI-Format JJJJMMTT) eines Umsatzes ab.
    /// </summary>
    public partial class frmAuswVerschieben : Window
    {
        #region Felder
        string _AuswDatum = "";
        #endregion

        #region Konstruktor
        /// <summary>
        /// AuswDatum ist das bisherige Auswertungsdatum im HBCI-Format; es wird vorbelegt.
        /// </summary>
        public frmAuswVerschieben(string AuswDatum)
        {
            InitializeComponent();
            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.FormsBack);
            tbUnten.Background = this.Background;
            _AuswDatum = AuswDatum;
            if (!String.IsNullOrEmpty(AuswDatum))
                dtpDatum.SelectedDate = MibelixProcs.ConvHbci2Date(AuswDatum);
            tbUnten.Add("_OK", "ok");
            tbUnten.Add("A_bbrechen", "cancel");
        }
        #endregion

        #region Public
        /// <summary>
        /// Das gewählte Auswertungsdatum im HBCI-Format.
        /// </summary>
        public string AuswDatum { get { return _AuswDatum; } }
        /// <summary>
        /// true, wenn die Auswertung danach neu berechnet werden soll.
        /// </summary>
        public bool Aktualisieren { get { return chkAktualisieren.IsChecked == true; } }
        #endregion

        #region Private
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    if (!dtpDatum.SelectedDate.HasValue)
                    {
                        MessageBox.Show("Bitte geben Sie ein gültiges Datum ein!", Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        dtpDatum.Focus();
                        return;
                    }
                    _AuswDatum = MibelixProcs.ConvDate2Hbci(dtpDatum.SelectedDate.Value);
                    this.DialogResult = true;
                    return;
                case "cancel":
                    this.DialogResult = false;
                    break;
            }
        }
        #endregion
    }
}
