/*
 * A user control that exposes the text of its tbName element as a plain Text property.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Syleno.DockControls
{
    /// <summary>
    /// 좌측 메뉴바의 버튼
    /// </summary>
    public partial class MibelixMenuButton : UserControl
    {
        public MibelixMenuButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Text keeps no value of its own; it needs tbName, which InitializeComponent sets up in
        /// the constructor.
        /// </summary>
        public string Text
        {
            get { return tbName.Text; }
            set { this.tbName.Text = value; }
        }
    }
}
