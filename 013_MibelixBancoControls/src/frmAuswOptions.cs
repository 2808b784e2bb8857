/*
 * Edits four on/off chart settings held in a GrafikOptions object through a small modal dialog.
 * The constructor copies the object's values into the checkboxes. Only the OK button writes the
 * checkbox states back into that same instance and sets DialogResult to true, so the caller sees
 * the change through its own reference or through Options. Cancel closes the dialog and leaves the
 * object as it was.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using Mibelix.Banco;
using Mibelix.Banco.DockControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Plain mutable settings holder. It is passed by reference, so the dialog changes the caller's
    /// instance in place.
    /// </summary>
    public class GrafikOptions
    {
        public bool Farbig { get; set; }
        public bool Legend { get; set; }
        public bool Label { get; set; }
        public bool GridLines { get; set; }
    }

    /// <summary>
    /// Interaction logic for frmAuswOptions.xaml
    /// </summary>
    public partial class frmAuswOptions : Window
    {
        #region Felder
        private Window owner = null;
        GrafikOptions _graph;
        #endregion

        #region Konstruktor
        public frmAuswOptions(GrafikOptions graph)
        {
            InitializeComponent();
            _graph = graph;
            Init();
        }
        #endregion

        #region Public
        /// <summary>
        /// Returns the same instance that was handed to the constructor, not a copy.
        /// </summary>
        public GrafikOptions Options { get { return _graph; } }
        #endregion

        #region Private
        private void Init()
        {
            owner = this.Owner;
            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.FormsBack);
            tbUnten.Background = this.Background;
            chkFarbig.IsChecked = _graph.Farbig;
            chkLegende.IsChecked = _graph.Legend;
            chkBesch.IsChecked = _graph.Label;
            chkGridLines.IsChecked = _graph.GridLines;
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }
        /// <summary>
        /// Places the window so its lower-right corner sits at the mouse cursor. For example, a
        /// cursor at (800, 600) and a 300 by 200 window give Left 500 and Top 400. ActualWidth and
        /// ActualHeight are set by layout, which has run by the time Loaded fires.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            System.Drawing.Point pos = System.Windows.Forms.Control.MousePosition;
            this.Left = pos.X - this.ActualWidth;
            this.Top = pos.Y - this.ActualHeight;
        }
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    _graph.Farbig = chkFarbig.IsChecked.Value;
                    _graph.Legend = chkLegende.IsChecked.Value;
                    _graph.Label = chkBesch.IsChecked.Value;
                    _graph.GridLines = chkGridLines.IsChecked.Value;
                    this.DialogResult = true;
                    break;
                case "cancel":
                    this.Close();
                    break;
            }
        }
        #endregion
    }
}
