/*
 * A list entry that shows a name with an optional icon and keeps a selected state. Setting
 * Selected changes the border background and the name's font weight. Selected and IsBold both
 * write tbName.FontWeight, so whichever is set last decides it. IsEnabled is a plain field that
 * hides the inherited property and does not change it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaction logic for MibelixVorschauListItem.xaml
    /// </summary>
    public partial class MibelixVorschauListItem : UserControl
    {
        /// <summary>
        /// Defaults to false. Nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(MibelixVorschauListItem), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Backs Selected. The colour is only written, never read back.
        /// </summary>
        bool mIsSelected = false;
        bool mIsEnabled = true;

        /// <summary>
        /// A public field that the control itself does not read.
        /// </summary>
        public string Key;

        public MibelixVorschauListItem()
        {
            InitializeComponent();
        }

        #region Properties

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        /// <summary>
        /// Reading it reports the current weight, which Selected also changes.
        /// </summary>
        public bool IsBold
        {
            get { return tbName.FontWeight == FontWeights.Bold; }
            set { if (value) tbName.FontWeight = FontWeights.Bold; else tbName.FontWeight = FontWeights.Normal; }
        }

        /// <summary>
        /// Only stores the value. The inherited IsEnabled, and so input handling, is left
        /// unchanged.
        /// </summary>
        public bool IsEnabled
        {
            get { return mIsEnabled; }
            set { mIsEnabled = value; }
        }

        public ImageSource Icon
        {
            get { return imgIcon.Source; }
            set 
            { 
                imgIcon.Source = value;
                // A null icon is hidden but keeps its layout space.
                if (value == null)
                {
                    imgIcon.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    imgIcon.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        public string VorlagenName
        {
            get { return tbName.Text; }
            set { tbName.Text = value; }
        }

        /// <summary>
        /// Selected = true gives the MediumTürkis background and a bold name. False gives the
        /// BrushMessage background and a normal name. Either value is applied even when it equals
        /// the current state.
        /// </summary>
        public bool Selected
        {
            get { return mIsSelected; }
            set 
            { 
                if (value)
                {
                    bdMain.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.MediumTürkis);
                    tbName.FontWeight = FontWeights.Bold;
                }
                else
                {
                    bdMain.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.BrushMessage);
                    tbName.FontWeight = FontWeights.Normal;
                }
                mIsSelected = value; 
            }
        }

        #endregion
    }
}
