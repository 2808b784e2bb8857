/*
 * Shows a fixed four-row sample grid next to a nested selection control. Anzeige and Monate are
 * passed straight through to gridAuswahl, so they follow its clamping and combo-box rules.
 * gridAuswahl_Changed relays that control's Changed event as this control's own Changed. The
 * constructor fills the grid once, and the grid never changes after that.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaction logic for MibelixGridVorschau.xaml
    /// </summary>
    public partial class MibelixGridVorschau : UserControl
    {
        public delegate void ChangedEventHandler();
        public event ChangedEventHandler Changed;

        public MibelixGridVorschau()
        {
            InitializeComponent();
            zeigeGrid(grdDaten);
            // Scroll bars are turned off because the four sample rows are meant to fit without
            // scrolling.
            grdDaten.ScrollBarVisibility(false);
        }

        public int Anzeige
        {
            get
            {
                return gridAuswahl.Anzeige;
            }
            set
            {
                gridAuswahl.Anzeige = value;
            }
        }

        public int Monate
        {
            get
            {
                return gridAuswahl.Monate;
            }
            set
            {
                gridAuswahl.Monate = value;
            }
        }

        private void gridAuswahl_Changed()
        {
            if (Changed != null)
            {
                Changed();
            }
        }

        private static void zeigeGrid(MibelixDataGrid grd)
        {
            // Sets the mode, images and row count before any cell is written, since SetText
            // addresses rows 0 to 3.
            grd.Init(MibelixGridBase.eModus.Readonly_Selection_MultiCell);

            grd.Images = Global.Images;

            grd.Rows = 4;

            int curRow = 0;
            grd.SetText(curRow, 0, MibelixProcs.TodayHbci());
            grd.SetText(curRow, 1, "Beispiel-Name");
            grd.SetText(curRow, 2, "Verwendungszweck");
            grd.SetText(curRow, 3, "Notiz");
            grd.SetText(curRow, 4, "12,34");
            // Column 5 is the running sum of the column 4 amounts: 112,34 + 10,00 = 122,34, then −
            // 22,34 = 100,00, then + 200,00 = 300,00. Any changed amount must keep the later sums
            // consistent.
            grd.SetText(curRow, 5, "112,34");
            curRow++;

            grd.SetText(curRow, 0, MibelixProcs.TodayHbci());
            grd.SetText(curRow, 1, "Beispiel-Name");
            grd.SetText(curRow, 2, "Verwendungszweck");
            grd.SetText(curRow, 3, "Notiz");
            grd.SetText(curRow, 4, "10,00");
            grd.SetText(curRow, 5, "122,34");
            curRow++;

            grd.SetText(curRow, 0, MibelixProcs.TodayHbci());
            grd.SetText(curRow, 1, "Beispiel-Name");
            grd.SetText(curRow, 2, "Verwendungszweck");
            grd.SetText(curRow, 3, "Notiz");
            grd.SetText(curRow, 4, "-22,34");
            grd.SetText(curRow, 5, "100,00");
            curRow++;

            grd.SetText(curRow, 0, MibelixProcs.TodayHbci());
            grd.SetText(curRow, 1, "Beispiel-Name");
            grd.SetText(curRow, 2, "Verwendungszweck");
            grd.SetText(curRow, 3, "Notiz");
            grd.SetText(curRow, 4, "200,00");
            grd.SetText(curRow, 5, "300,00");

            // Called last, after every cell has been written.
            grd.SetItemSource(false);
        }
    }
}
