/*
 * Stacks option checkboxes, bold headers and other elements in the panel spOptionen in the order
 * they are added, giving each kind its own margin. Save then writes back every OptionControl in
 * the panel at once, which suits options built with AutoSave off.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Mibelix.Banco.Option
{
    /// <summary>
    /// Interaction logic for OptionTable.xaml
    /// </summary>
    public partial class OptionTable : Grid
    {
        public OptionTable()
        {
            InitializeComponent();
        }

        public void Add(OptionControl opt)
        {
            opt.Margin = new Thickness(2, 4, 2, 4);
            spOptionen.Children.Add(opt);
        }

        public void AddContainer(FrameworkElement ctl)
        {
            ctl.Margin = new Thickness(2, 1, 0, 1); 
            spOptionen.Children.Add(ctl);
        }

        /// <summary>
        /// Works like the overload above but takes a caller-chosen left margin, for example 20 to
        /// indent the element under a header.
        /// </summary>
        public void AddContainer(FrameworkElement ctl, double MarginLeft)
        {
            ctl.Margin = new Thickness(MarginLeft, 1, 0, 1);
            spOptionen.Children.Add(ctl);
        }

        public void AddHeader(string Text)
        {
            Label lbl = new Label();
            lbl.Content = Text;
            lbl.Background = Brushes.AntiqueWhite;
            lbl.Opacity = 1;
            lbl.Height = 24;
            lbl.FontWeight = FontWeights.Bold;
            lbl.Margin = new Thickness(0, 6, 0, 3);
            spOptionen.Children.Add(lbl);
        }

        public void Clear()
        {
            spOptionen.Children.Clear();
        }

        /// <summary>
        /// Only direct children are checked, so headers and containers are skipped, and an
        /// OptionControl nested inside an added container is not saved here.
        /// </summary>
        public void Save()
        {
            foreach (object obj in spOptionen.Children)
            {
                if (obj is OptionControl)
                    ((OptionControl)obj).Save();
            }
        }
    }
}
