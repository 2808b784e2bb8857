/*
 * Provides an account address tab whose only behaviour is exposing its XAML grid and reporting
 * success on load and validation.
 */
using Mibelix.Banco.Db;
using Microsoft.Win32;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Controls;
using Mibelix.Banco.DockControls;
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Text;
using System.Xml.Schema;

#pragma warning disable CA1416
namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Interaktionslogik für KontoEditAdresse.xaml
    /// </summary>
    public partial class KontoEditAdresse
    {
        /// <summary>
        /// Public access data field; nothing in this class sets or reads it.
        /// </summary>
        public KontoEdit.clsZugangsDaten Adresse;

        public KontoEditAdresse()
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

        public override bool Plausi()
        {
            return true;
        }
    }
}
#pragma warning restore CA1416
