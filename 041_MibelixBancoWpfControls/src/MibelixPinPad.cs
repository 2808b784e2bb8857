/*
 * Builds an on-screen keyboard of 50 buttons in code, places them in a grid and labels them from
 * one of two 50-character strings chosen by the shift state. A click raises Click with the label
 * of the button pressed. The shift and mode toggles are written back to BralaLia.Flag, and the
 * constructor reads them from there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Mibelix.Banco;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Interaction logic for MibelixPinPad.xaml
    /// </summary>
    public partial class MibelixPinPad : UserControl 
    {
        #region	Events
        public delegate void mibelixKeyPress(object sender, mibelixKeyPressEventArgs e);
        public event mibelixKeyPress Click;
        #endregion

        #region Members
        private bool mbShift = false;
        private bool mbZiffern = false;
        /// <summary>
        /// Holds the 50 buttons in the same order as the characters of the label strings.
        /// </summary>
        private Button[] mTasten = null;
        #endregion

        public MibelixPinPad()
        {
            InitializeComponent();
            mbShift = BralaLia.Flag.OnlPinPadShift;
            mbZiffern = BralaLia.Flag.OnlPinPadNumbers;
            mTasten = new Button[50];
            // Each row takes 13 buttons: columns 0-9, then 11-13, with column 10 skipped. Rows 0-2
            // hold indices 0-38. In row 3, indices 39-46 fill columns 0-7, the jump from 8 to 11
            // applies, and indices 47-49 land in columns 11-13, for 50 in total.
            int row = 0;
            int cnt = 0;
            for (int i = 0; i < 50; i++)
            {
                mTasten[i] = new Button();
                Button taste = mTasten[i];
                SetTaste(taste, i);
                grdMain.Children.Add(mTasten[i]);
                Grid.SetRow(mTasten[i], row);
                Grid.SetColumn(mTasten[i], cnt);
                cnt++;
                if (cnt > 13)
                {
                    cnt = 0;
                    row++;
                }
                else if (cnt == 10)
                {
                    cnt++;
                }
                else if (row == 3 && cnt == 8)
                {
                    cnt += 3;
                }
            }
            DoRefresh();
        }

        /// <summary>
        /// Gives each button a fixed 22x24 size, a name built from its index and the shared click
        /// handler.
        /// </summary>
        private void SetTaste(Button taste, int i)
        {
            taste.Height = 22;
            taste.Width = 24;
            taste.Name = "Taste" + i.ToString();
            taste.Background = cmdShift.Background;
            taste.Margin = new Thickness(1);
            taste.HorizontalAlignment = HorizontalAlignment.Center;
            taste.VerticalAlignment = VerticalAlignment.Center;
            taste.Click += new RoutedEventHandler(MibelixPinPad_Click);
            taste.FontSize = 14;
            taste.BorderThickness = new Thickness(0,0,0,0);
            taste.Background = Brushes.LightGray;
        }

        #region MibelixKeyPress

        /// <summary>
        /// Sends the button's label as the key, and Handled keeps the click from bubbling further.
        /// </summary>
        private void MibelixPinPad_Click(object sender, RoutedEventArgs e)
        {
            Button taste = (Button)sender;
            string key = taste.Content.ToString();
            OnMyEvent(new MibelixPinPad.mibelixKeyPressEventArgs(key));
            e.Handled = true;
        }

        protected virtual void OnMyEvent(mibelixKeyPressEventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }
        #endregion

        #region Functions
        /// <summary>
        /// Both strings have exactly 50 characters, one per button index, and Substring(i, 1)
        /// depends on that. Shift on gives lowercase letters. Indices 10-12 ("789") fall into
        /// columns 11-13 of row 0, so the digits form a block beside the letters.
        /// </summary>
        private void DoRefresh()
        {
            string tex = "1234567890!$%&/()=?*+-,.;:";
            if (mbShift)
                tex = "qwertzuiop789asdfghjkl#456yxcvbnm:.-123!$%&/=?,0+*";
            else
                tex = "QWERTZUIOP789ASDFGHJKL#456YXCVBNM:.-123!$%&/=?;0+*";
            for (int i = 0; i < 50; i++)
            {
                mTasten[i].Content = tex.Substring(i, 1);
            }
            if (mbShift)
            {
                cmdShift.ToolTip = "Auf Klein-Buchstaben umschalten";
            }
            else
            {
                cmdShift.ToolTip = "Auf Groß-Buchstaben umschalten";
            }
        }
        #endregion

        #region cntl_ClickNullThru()

        private void cmdModus_Click(object sender, RoutedEventArgs e)
        {
            // Flips mbZiffern, redraws the labels and stores the new value in BralaLia.Flag.
            mbZiffern = !mbZiffern;
            DoRefresh();
            BralaLia.Flag.OnlPinPadNumbers = mbZiffern;
        }

        private void cmdShift_Click(object sender, RoutedEventArgs e)
        {
            // Flips the case, redraws the labels and the tooltip, and stores the new state in
            // BralaLia.Flag.
            mbShift = !mbShift;
            DoRefresh();
            BralaLia.Flag.OnlPinPadShift = mbShift;
        }

        #endregion

        /// <summary>
        /// Carries the pressed button's label; the key cannot be changed after construction.
        /// </summary>
        public class mibelixKeyPressEventArgs : EventArgs
        {
            private string mKey;
            public mibelixKeyPressEventArgs(string Key)
            {
                mKey = Key;
            }
            public string Key
            {
                get
                {
                    return mKey;
                }
            }
        }
    }
}
