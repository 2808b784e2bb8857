/*
 * Partial code-behind for a grid of name/detail entries with a text brush. Init wires up the grid
 * and fetches the Details collection from the resources, AddDetails appends entries to that
 * collection, and a preview key handler routes Delete and other keys.
 */
using Mibelix.Banco.Controls;
using System;
using System.Windows;
using System.Windows.Input;

namespace Mibelix.Banco.Grids
{
    public partial class MibelixDetailsGrid
    {
        #region Feldelemente
        private Details _Details;
        #endregion

        #region Konstruktor
        public MibelixDetailsGrid()
        {
            InitializeComponent();
        }
        #endregion

        #region Methoden
        public void Init(eModus mod)
        {
            mGrid = aGrid;
            SetGridLookAndFeel();
            aGrid.DataContext = SetColors();
            // AddDetails relies on this lookup, so Init must run before any entry is added.
            _Details = (Details)FindResource("details");
        }

        public void AddDetails(string sName, string sDetail, System.Windows.Media.SolidColorBrush brush)
        {
            MibelixDetails n = new MibelixDetails();
            n.Name = sName;
            n.Detail = sDetail;
            n.TextColor = brush;
            _Details.Add(n);
        }

        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            string str = MibelixGridBase.FEHLER + e.Exception.ToString();
            MessageBox.Show(str, "MibelixDetailsGrid", MessageBoxButton.OK, MessageBoxImage.Hand);
            // Marking the exception handled stops the dispatcher from rethrowing it, so the
            // application keeps running after the message.
            e.Handled = true;
        }
        #endregion
        #region Event-Methoden

        private void MibelixGridBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete runs OnHotKeyDelete and still falls through to DoPreviewKeyDown; only a true
            // result from that call marks the key handled.
            if (e.Key == Key.Delete)
                OnHotKeyDelete();
            if (DoPreviewKeyDown(sender, e))
            {
                e.Handled = true;
            }
        }
        #endregion
    }
}
