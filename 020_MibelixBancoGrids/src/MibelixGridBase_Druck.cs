using System;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Grids
{
    public partial class MibelixGridBase : UserControl
    {
        #region Druck
        /// <summary>
        /// Zeigt die Druckoptionen (Spaltenauswahl, Ausrichtung) des Grids. Die gewählten Spalten
        /// werden in die Grid-Tabelle und die Benutzereinstellungen übernommen.
        /// MibelixUmsGrid_Detail überschreibt dies mit den Umsatz-spezifischen Angaben.
        /// </summary>
        public virtual bool ZeigeDruckOptions(ref bool Hochformat)
        {
            try
            {
                frmDruck frmD = new frmDruck(Hochformat, lColumns, mGrid.ActualWidth);
                frmD.ShowDialog();
                if (frmD.DialogResult.Value)
                {
                    Hochformat = frmD.Hochformat;
                    lColumns = frmD.Spalten;
                    mGridTable.Columns = lColumns;
                    Serialiser.CurUser.Grid.Tables[mTableInd] = mGridTable;
                    return true;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "ZeigeDruckOptions: Catch", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return false;
        }
        #endregion
    }
}
