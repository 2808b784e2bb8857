/*
 * User control whose Text property reads and writes the text of its inner ttText element.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Reminder
{
	/// <summary>
	/// Interaction logic for ToolTip.xaml
	/// </summary>
	public partial class ToolTip : UserControl
	{
		public ToolTip()
		{
			InitializeComponent();
		}

		public string Text
		{
			set { this.ttText.Text = value; }
			get {return this.ttText.Text; }
		}
	}
}
