/*
 * Presents one stored flag as a checkbox. GetFlag copies the stored value into IsChecked and
 * _wasChecked. Changes go back to the store either at once through the Checked and Unchecked
 * handlers when AutoSave is on, or later through Save. A Flag of zero or less binds nothing, so no
 * read or write happens.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Option
{
    /// <summary>
    /// Interaction logic for OptionControl.xaml
    /// </summary>
    public partial class OptionControl : Mibelix.Banco.Controls.MibelixCheckBox
    {
        public OptionControl()
        {
            InitializeComponent();       
        }

        /// <summary>
        /// Sets Flag before Content so the box already shows the stored value. AutoSave is turned
        /// off last, leaving writes to Save; the loads above cause no write because _wasChecked
        /// already matches IsChecked.
        /// </summary>
        public OptionControl(BralaLia.mibelixFlags flag, string Text)
        {
            InitializeComponent();
            this.Flag = flag;
            this.GetFlag();
            this.Content = Text;

            AutoSave = false;
        }

        public readonly static DependencyProperty FlagProperty =
            DependencyProperty.Register("Flag", typeof(BralaLia.mibelixFlags), typeof(OptionControl),
                new PropertyMetadata(new PropertyChangedCallback((d, e) => ((OptionControl)d).GetFlag())));

        /// <summary>
        /// Defaults to true, so controls made in XAML or by the parameterless constructor write to
        /// the store on every check or uncheck.
        /// </summary>
        public readonly static DependencyProperty AutoSaveProperty =
            DependencyProperty.Register("AutoSave", typeof(bool), typeof(OptionControl), new PropertyMetadata(true));

        public bool AutoSave
        {
            get { return (bool)GetValue(AutoSaveProperty); }
            set { SetValue(AutoSaveProperty, value); }
        }

        public BralaLia.mibelixFlags Flag
        {
            get { return (BralaLia.mibelixFlags)GetValue(FlagProperty); }
            set
            { 
                // XAML and bindings set FlagProperty directly; the property callback reloads for them.
                SetValue(FlagProperty, value);
                GetFlag();
            }
        }

        /// <summary>
        /// Holds the last value read from or written to the store. The handlers compare against it,
        /// so a load that sets IsChecked (for example, a stored true raising Checked) triggers no
        /// redundant write.
        /// </summary>
        bool _wasChecked = false;

        /// <summary>
        /// Writes the current state whatever AutoSave is, then records it as the stored value so
        /// later handler calls compare against it.
        /// </summary>
        public void Save()
        {
            if(Flag > 0)
            {
                BralaLia.SetFlag(Flag, IsChecked.Value);
                _wasChecked = IsChecked.Value;
            }

        }

        void GetFlag()
        {
            if(Flag > 0)
            {
                _wasChecked = BralaLia.GetFlag(Flag);
                IsChecked = _wasChecked;
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (AutoSave && _wasChecked && Flag > 0)
            {
                BralaLia.SetFlag(Flag, false);
                _wasChecked = false;
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!_wasChecked && AutoSave && Flag > 0)
            {
                BralaLia.SetFlag(Flag, true);
                _wasChecked = true;
            }
        }

        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
