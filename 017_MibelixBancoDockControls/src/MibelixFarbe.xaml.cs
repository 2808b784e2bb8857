/*
 * Edits one named color entry: txtName holds its label and the rectangle recFarbe shows its color.
 * Clicking the rectangle opens the Windows Forms color dialog. The color is stored in mColor and
 * exposed as a packed int (Farbe) and as a System.Drawing.Color (FarbColor); each setter repaints
 * the rectangle. Changed becomes true after a confirmed dialog or any key pressed in the name box.
 * A Ref of 1 locks the name, and focusing the box then explains why.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;using System.Windows.Media.Imaging;

using Color = System.Drawing.Color;


namespace  Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaktionslogik für MibelixFarbe.xaml
    /// </summary>
    public partial class MibelixFarbe : UserControl
    {
        private bool mChanged = false;
        private Color mColor = Color.Red;
        private int mFarbe = 0;
        /// <summary>
        /// A value of 1 marks an entry whose name may not be edited; any other value leaves it
        /// editable.
        /// </summary>
        private int mRef = 0;

        public MibelixFarbe()
        {
            InitializeComponent();
        }

        public int Farbe
        {
            get { return this.mFarbe; }
            set 
            { 
                this.mFarbe = value;
                // Bytes 0 to 2 are taken as R, G, B in machine byte order. On a little-endian
                // machine, 0x00FF00 gives G=255, an opaque green. The top byte is ignored and
                // alpha is always 255.
                byte[] intBytes = BitConverter.GetBytes(mFarbe);
                mColor = System.Drawing.Color.FromArgb(255, intBytes[0], intBytes[1], intBytes[2]);
                recFarbe.Fill = this.ConvertColorToBrush(this.mColor);
            }
        }
        public System.Drawing.Color FarbColor
        {
            get { return this.mColor; }
            set 
            { 
                this.mColor = value;
                recFarbe.Fill = this.ConvertColorToBrush(value);
            }
        }

        public int ID
        {
            get;
            set;
        }
        public string Name
        {
            get { return txtName.Text; }
            set { txtName.Text = value; }
        }
        public int Ref
        {
            get { return this.mRef; }
            set
            {
                mRef = value;
                if (value == 1)
                    txtName.IsReadOnly = true;
                else
                    txtName.IsReadOnly = false;
            }
        }
        public bool Changed
        {
            get
            {
                return mChanged;
            }
        }

        private void recFarbe_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.ColorDialog dlg = new System.Windows.Forms.ColorDialog();
            // The dialog opens at its own default color, not at mColor. Cancel leaves everything
            // unchanged.
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                mColor = dlg.Color;
                recFarbe.Fill = ConvertColorToBrush(mColor);
                mFarbe = ColorToInt(mColor);
                mChanged = true;
            }
        }

        private System.Windows.Media.Color ConvertColorType(Color color)
        {
            byte A = color.A;
            byte R = color.R;
            byte B = color.B;
            byte G = color.G;

            return System.Windows.Media.Color.FromArgb(A, R, G, B);
        }
        private Brush ConvertColorToBrush(Color color)
        {
            byte A = color.A;
            byte R = color.R;
            byte B = color.B;
            byte G = color.G;

            return new SolidColorBrush(System.Windows.Media.Color.FromArgb(A, R, G, B));
        }
        /// <summary>
        /// Stores the R, G, B, A bytes of mColor in bytes 0 to 3, mirroring the Farbe setter, so
        /// the value reads back as the same color.
        /// </summary>
        private int ColorToInt(Color color)
        {
            byte[] res = new byte[4];
            res[0] = this.mColor.R;
            res[1] = this.mColor.G;
            res[2] = this.mColor.B;
            res[3] = this.mColor.A;

            return BitConverter.ToInt32(res, 0);
        }

        private void txtName_KeyDown(object sender, KeyEventArgs e)
        {
            // Any key, including navigation keys, counts as a change, because the text itself is
            // never compared.
            mChanged = true;
        }

        private void TxtName_GotFocus(object sender, RoutedEventArgs e)
        {
            // The read-only box can still take focus, so this message tells the user that only the
            // color can be changed.
            if (mRef == 1)
                System.Windows.Forms.MessageBox.Show("Die Bezeichnung der Lastschrift-Warnung kann nicht geändert werden. Sie können nur die Farbe anpassen.","Lastschrift-Warnung");
        }
    }
}
