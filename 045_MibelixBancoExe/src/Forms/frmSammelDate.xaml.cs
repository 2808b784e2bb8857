/*
 * A small dialog for picking an execution date. The calendar opens on today. OK stores the chosen
 * date in Date and sets DialogResult to true; Cancel only closes the window.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using System;
using System.Windows;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmSammelDate.xaml
    /// </summary>
    public partial class frmSammelDate : MibelixFormBase
    {

        private DateTime dSent;

        /// <summary>
        /// Konstruktor, legt das Ausführungsdatum ist Heute an.
        /// </summary>
        public frmSammelDate()
        {
            InitializeComponent();
            Owner = Global.MainWin;
            Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.colTitle);
            tbUnten.Background = Background;

            // The calendar opens on today's date, converted from its HBCI form.
            dtAm.DisplayDate = MibelixProcs.ConvHbci2Date(MibelixProcs.TodayHbci());

            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");

        }
        /// <summary>
        ///  Erhalte Ausführungsdatum
        /// </summary>
        public DateTime Date { get => dSent; }
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    // Without a selected day the displayed date is returned. Cancel leaves Date at
                    // the default DateTime value.
                    dSent = dtAm.SelectedDate ?? dtAm.DisplayDate;
                    DialogResult = true;
                    break;
                case "cancel":
                    Close();
                    break;
            }
        }

    }
}
