/*
 * A clickable text snippet entry that shows at most 40 characters plus "..." and puts the full
 * text in its tooltip. Clicking the text raises Click, and clicking the image raises Delete with
 * Nr. Both events carry the full text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Interaktionslogik für MibelixTextbaustein.xaml
    /// </summary>
    public partial class MibelixTextbaustein : UserControl
    {
        public delegate void DeleteDel(int nr, string text);
        public delegate void ClickDel(string text);

        public event ClickDel Click;
        public event DeleteDel Delete;

        /// <summary>
        /// Holds the untruncated value, which both events pass on, whereas the Text getter returns
        /// the shortened display text: a 50-character value reads back as 43 characters.
        /// </summary>
        string mText;
        /// <summary>
        /// Set by the owner and only passed back through Delete, so the owner can tell which entry
        /// is to be removed.
        /// </summary>
        public int Nr;

        public MibelixTextbaustein()
        {
            InitializeComponent();
            
        }

      
        public string Text
        {
            get
            {
                return tbText.Text;
            }
            set
            {   
                mText = value;
                // A null value throws here before anything is stored.
                if (value.Length > 40)
                {
                    tbText.Text = value.Substring(0, 40) + "...";
                }
                else
                {
                    tbText.Text = value;
                }
                ToolTip = value;
            }
        }

        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Delete != null)
            {
                Delete(Nr, mText);
            }
        }

        private void TbText_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if(Click !=null)
            {
                Click(mText);
            }
        }
    }
}
