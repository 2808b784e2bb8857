/*
 * Shows a color in the rectangle recFarbe and lets the user pick a new one in the Windows Forms
 * color dialog on mouse down. The color is held in mColor. It can be read or set as a packed int
 * (Farbe), as a System.Drawing.Color (FarbColor), or as a hex string without '#' (FarbString).
 * Each setter repaints the rectangle through ConvertColorToBrush. Changed turns true only after
 * the dialog is confirmed, never through the setters.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Color = System.Drawing.Color;


namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaktionslogik für MibelixColorPicker.xaml
    /// </summary>
    public partial class MibelixColorPicker : UserControl
    {
        /// <summary>
        /// Static, so all pickers share it. It is null until a dialog first returns OK, and it is
        /// handed to every later dialog.
        /// </summary>
        private static int[] CustomColors;
        private bool mChanged = false;
        private System.Drawing.Color mColor = System.Drawing.Color.Red;
        private int mFarbe = 0;

        public MibelixColorPicker()
        {
            InitializeComponent();
        }

        public int Farbe
        {
            get { return this.mFarbe; }
            set
            {
                this.mFarbe = value;
                // BitConverter uses machine byte order, so on a little-endian machine byte 0 is
                // the lowest byte. For example, 0x0000FF gives R=255, G=0, B=0, which is pure red.
                // The high byte is ignored and alpha is always 255.
                byte[] intBytes = BitConverter.GetBytes(mFarbe);
                mColor = System.Drawing.Color.FromArgb(255, intBytes[0], intBytes[1], intBytes[2]);
                recFarbe.Fill = ConvertColorToBrush(mColor);
            }
        }
        public System.Drawing.Color FarbColor
        {
            get { return this.mColor; }
            set
            {
                mColor = value;
                recFarbe.Fill = ConvertColorToBrush(value);
            }
        }

        public string FarbString
        {
            get
            {

                // Rebuilding the color from its ARGB value drops any color name, so ToHtml returns
                // the '#RRGGBB' hex form rather than a name such as 'Red'.
                Color cDraw = Color.FromArgb(this.mColor.ToArgb());
                string s = System.Drawing.ColorTranslator.ToHtml(cDraw);
                if (string.IsNullOrEmpty(s))
                {
                    return "";
                }
                else if (s.StartsWith("#"))
                {
                    return s.Substring(1);
                }
                else
                {
                    return s;
                }
            }
            set
            {
                System.Drawing.ColorConverter converter = new System.Drawing.ColorConverter();
                // The value is taken as six hex digits RRGGBB, and '#FF' adds full alpha. For
                // example, '00FF00' becomes '#FF00FF00', an opaque green.
                string s = "#FF" + value;
                System.Drawing.Color c = (System.Drawing.Color)converter.ConvertFromString(s);
                this.FarbColor = c;
            }
        }

        public int ID {get;set;}
        public string Text
        {
            get
            {
                return tbName.Text;
            }
            set
            {
                tbName.Text = value;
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
            dlg.CustomColors = CustomColors;
            dlg.Color = mColor;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Only a confirmed dialog updates mColor, mFarbe, the shared custom colors and the
                // Changed flag; Cancel leaves them all unchanged.
                mColor = dlg.Color;
                recFarbe.Fill = ConvertColorToBrush(mColor);
                mFarbe = this.ColorToInt(mColor);
                CustomColors = dlg.CustomColors;
                mChanged = true;
            }
        }
        private System.Windows.Media.Color ConvertColorType(System.Drawing.Color color)
        {
            byte A = color.A;
            byte R = color.R;
            byte B = color.B;
            byte G = color.G;

            return System.Windows.Media.Color.FromArgb(A, R, G, B);
        }
        private Brush ConvertColorToBrush(System.Drawing.Color color)
        {
            byte A = color.A;
            byte R = color.R;
            byte B = color.B;
            byte G = color.G;

            return new SolidColorBrush(System.Windows.Media.Color.FromArgb(A,R,G,B));
        }
        /// <summary>
        /// Packs the R, G, B, A bytes of mColor in that order, mirroring the Farbe setter. With
        /// alpha 255 in the high byte the int is negative: opaque red 255,0,0,255 gives -16776961
        /// on a little-endian machine.
        /// </summary>
        private int ColorToInt(System.Drawing.Color color)
        {
            byte[] res = new byte[4];
            res[0] = this.mColor.R;
            res[1] = this.mColor.G;
            res[2] = this.mColor.B;
            res[3] = this.mColor.A;

            return BitConverter.ToInt32(res, 0);
        }

    }
}
