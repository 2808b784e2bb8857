/*
 * Shows a list of account entries with a search box, a filter and selection tracking, and raises
 * events for selection, double-click, menu clicks and adding an account. Callers run Clear, then
 * Add once per account, then Show. Show sets the search box, may insert a combined entry with id
 * 0, appends an add link and applies colours. The KontoID setter and the SelectionChanged handler
 * share the mNoEvent flag, which stops KontoChanged from firing for selection changes made by
 * code. SelectItem keeps each entry's Selected flag in step with mKontoID.
 */
using Mibelix.Banco.Option;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Documents;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaktionslogik für MibelixKontoListe.xaml
    /// </summary>
    public partial class MibelixKontoListe : UserControl
    {

        /// <summary>
        /// With fewer list items than this, the search box is hidden.
        /// </summary>
        private const int ANZ_SUCHBOX = 10;

        /// <summary>
        /// Id of the current account. It is -1 until something is set, and 0 is the combined entry
        /// that Show inserts.
        /// </summary>
        private int mKontoID = -1;
        /// <summary>
        /// The account id that was current just before the id switched to 0.
        /// </summary>
        private int mLastKontoID = -1;
        /// <summary>
        /// While this is true, the next SelectionChanged is used up without raising KontoChanged.
        /// It starts true, so the first selection change raises nothing.
        /// </summary>
        private bool mNoEvent = true;
        private List<MibelixKontoInfo> mItems = new List<MibelixKontoInfo>();
        /// <summary>
        /// Tracks whether the search box is showing. It starts true so that the first SetSuchBox
        /// can hide it.
        /// </summary>
        private bool mbSuchbox = true;

        /// <summary>
        /// Nesting depth of SelectItem, used by the guard inside it.
        /// </summary>
        private int SelectItemCount = 0;

        public event KontoChangedDel KontoChanged;
        public event DoubleClickDel DoubleClick;
        public event KontoAddDel KontoAdd;
        public event MenuClickDel MenuClick;

        public delegate void KontoChangedDel(int NewKontoId);        
        public delegate void DoubleClickDel(int NewKontoId);
        public delegate void KontoAddDel();
        public delegate void MenuClickDel(string key,int kontoId);


        public MibelixKontoListe()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Appends the entry to both the list box and mItems, so their indexes stay aligned. The
        /// search box and colours are only updated when Show runs.
        /// </summary>
        public void Add(string Konto, string Saldo, int KontoId, ImageSource Icon, string SaldoStand,string Iban,bool IsBold,bool IsEnabled)
        {
            MibelixKontoInfo Info = new MibelixKontoInfo();
            Info.KontoName = Konto;
            Info.Saldo = Saldo;
            Info.KontoId = KontoId;
            Info.Icon = Icon;
            Info.Stand = SaldoStand;
            Info.IsActive = true;
            Info.IBAN = Iban;
            Info.IsBold = IsBold;
            Info.IsEnabled = IsEnabled;
            Info.MenuClick += new MibelixKontoInfo.DelMenuClick(Info_MenuClick);

            lstKonten.Items.Add(Info);
            mItems.Add(Info);

            Info = null;
        }

        public void SetColors()
        {
            Background = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Mitte);            
            Foreground = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.MitteVordergrund);
            lstKonten.Background = Background;

            // A balance counts as negative when its text starts with '-'. With the flag on,
            // "-12,50" turns red, while the combined entry's empty balance does not.
            bool Rot = BralaLia.Flag.AnzKontenSaldoRot;
            for (int i = 0; i < lstKonten.Items.Count; i++)
            {
                MibelixKontoInfo k = lstKonten.Items[i] as MibelixKontoInfo;
                if (k != null)
                {
                    k.Background = Background;
                    k.Foreground = Foreground;
                    if (Rot && k.Saldo.StartsWith("-"))
                    {
                        k.ForegroundSaldo = Brushes.Red;
                    }
                }
            }
        }

        /// <summary>
        /// Hides the search grid when it is showing and there are fewer than 10 list items. Shows
        /// it, and moves the list down 24 px, when it is hidden and there are at least 10. Show
        /// calls this before adding the combined entry and the link, so neither of them is counted.
        /// </summary>
        private void SetSuchBox()
        {
            if (mbSuchbox)
            {
                if (lstKonten.Items.Count < ANZ_SUCHBOX)
                {
                    lstKonten.Margin = new Thickness(0);
                    grdSuche.Visibility = Visibility.Collapsed;
                    mbSuchbox = false;
                }
            }
            else
            {
                if (lstKonten.Items.Count >= ANZ_SUCHBOX && !mbSuchbox)
                {
                    mbSuchbox = true;
                    lstKonten.Margin = new Thickness(0, 24, 0, 0);
                    grdSuche.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Passes an entry's menu click on to MenuClick with the same key and account id.
        /// </summary>
        private void Info_MenuClick(string key, int kontoId)
        {
            if (MenuClick != null) MenuClick(key, kontoId);
        }

        /// <summary>
        /// Empties both collections. mKontoID and mLastKontoID are left unchanged.
        /// </summary>
        public void Clear()
        {
            lstKonten.Items.Clear();
            mItems.Clear();
        }

        public void Show(bool showAddLink,bool showAllKonten, ImageSource AlleKontenIcon)
        {

            SetSuchBox();

            // With no entries, the hint panel appears instead of the list.
            if (lstKonten.Items.Count == 0)
            {
                lstKonten.Visibility = Visibility.Hidden;
                spHinweis.Visibility = Visibility.Visible;
            }
            else
            {
                lstKonten.Visibility = Visibility.Visible;
                spHinweis.Visibility = Visibility.Hidden;

                // The combined entry appears only when there are at least two accounts. With 3
                // accounts, index 0 holds the combined entry, and mItems has 4 entries while the
                // list box, with the link, has 5.
                if (showAllKonten && lstKonten.Items.Count > 1)
                {
                    MibelixKontoInfo Info = new MibelixKontoInfo();
                    Info.KontoName = "ALLE KONTEN";
                    Info.Saldo = "";
                    Info.IBAN = "";
                    Info.Stand = "";
                    Info.KontoId = 0;
                    Info.Icon = AlleKontenIcon;
                    Info.IsActive = true;
                    Info.MenuClick += new MibelixKontoInfo.DelMenuClick(Info_MenuClick);
                    lstKonten.Items.Insert(0, Info);
                    mItems.Insert(0, Info);
                }
            
                // The link is a TextBlock, not an MibelixKontoInfo, so the loops that cast items
                // skip it.
                if (showAddLink)
                {
                    Hyperlink Lnk = new Hyperlink();
                    Lnk.Inlines.Add("Konto hinzufügen");
                    Lnk.Click += new RoutedEventHandler(Lnk_Click);

                    TextBlock tbLink = new TextBlock();
                    tbLink.Margin = new Thickness(0, 5, 0, 0);
                    tbLink.HorizontalAlignment = HorizontalAlignment.Center;
                    tbLink.Inlines.Add(Lnk);              
                    lstKonten.Items.Add(tbLink);


                }
            }
            SetColors();
        }

        /// <summary>
        /// Returns the list field itself, so changes made by a caller affect this control.
        /// </summary>
        public List<MibelixKontoInfo> Items
        {
            get
            {
                return mItems;
            }
        }
        
        private void Lnk_Click(object sender, RoutedEventArgs e)
        {
            if (KontoAdd != null)
            {
                KontoAdd();
            }
        }


        /// <summary>
        /// Code that sets the same id, or goes back from 0 to the remembered id, sets mNoEvent, so
        /// the SelectionChanged that follows raises no KontoChanged. Setting any other id leaves
        /// the flag alone. For example, going from 3 to 7 selects entry 7, and its SelectionChanged
        /// raises KontoChanged(7).
        /// </summary>
        public int KontoID
        {
            get { return mKontoID; }
            set
            {


                bool gleich = value == mKontoID;
                object vorher = lstKonten.SelectedItem;
                if (value == mKontoID)
                {
                    mNoEvent = true;
                }
                else
                    if (mKontoID == 0 && value == mLastKontoID)
                    {
                        mNoEvent = true;
                    }


                // Only a switch from a real account to 0 records the previous id. So 5 then 0
                // stores 5, and setting 5 again is then silent.
                if (value == 0 && mKontoID != 0)                
                {
                    mLastKontoID = mKontoID;                 
                }

                mKontoID = value; 
               SelectItem();
                // No SelectionChanged follows when the selection stayed the same.
                if (gleich && lstKonten.SelectedItem == vorher) mNoEvent = false;
    
            }
        }

        private void lstKonten_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mNoEvent)
            {
                mNoEvent = false;
            }
            else
            {
                // Selecting the link TextBlock, or clearing the selection, gives null here, and
                // nothing happens.
                MibelixKontoInfo Info = lstKonten.SelectedItem as MibelixKontoInfo;
                if (Info != null)
                {
                    mKontoID = Info.KontoId;

                    // Syncs the Selected flags before listeners get the new id.
                    SelectItem();

                    if (KontoChanged != null)
                    {
                        KontoChanged(KontoID);
                    }
                }
            }
        }

        private void txtSuche_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Matches a trimmed, upper-cased substring of the name. For example, "spar" matches
            // "Sparkonto". Empty text makes every entry active again.
            string txt = txtSuche.Text.Trim().ToUpper();


            foreach (var item in lstKonten.Items)
            {
                MibelixKontoInfo Info = item as MibelixKontoInfo;
                if (Info != null)
                {
                    
                    if (txt=="" || Info.KontoName.ToUpper().Contains(txt))
                    {
                        Info.IsActive = true;
                        
                    }
                    else
                    {
                        Info.IsActive = false;
                    }
                }
            }

        }

     

        private void btnSuche_Click(object sender, RoutedEventArgs e)
        {
            // Setting the text to empty raises TextChanged, which makes every entry active again.
            txtSuche.Text = "";
        }

        private void SelectItem()
        {
            SelectItemCount++;

            // Depth above two means SelectItem is nested through SelectionChanged; returning here
            // stops the recursion. The counter is decremented on both paths.
            if (SelectItemCount > 2) { SelectItemCount--; return; }
            
            // If no entry has mKontoID, as with -1, every entry is deselected. If several share
            // the id, each one is marked Selected and the last becomes SelectedItem.
            for (int i = 0; i < lstKonten.Items.Count; i++)
            {
                MibelixKontoInfo Info = lstKonten.Items[i] as MibelixKontoInfo;
                if (Info != null)
                {
                    if (Info.KontoId == mKontoID)
                    {
                        try
                        {
                            // Setting SelectedItem raises SelectionChanged, which may call
                            // SelectItem again while this call is still running. Exceptions are
                            // caught and ignored here.
                            lstKonten.SelectedItem = Info;
                            lstKonten.ScrollIntoView(Info);
                            Info.Selected = true;
                            
                        }
                        catch
                        {

                        }
                    }
                    else
                    {
                        if (Info.Selected)
                        {
                            Info.Selected = false;
                            // Stops the list box from keeping an entry selected when that entry no
                            // longer matches the current id.
                            if (lstKonten.SelectedItem == Info) lstKonten.SelectedItem = null;
                        }
                    }
                }
            }
            SelectItemCount--;
        }

        /// <summary>
        /// Renames the first entry with the given id and sets its bold flag. If no entry has that
        /// id, nothing changes.
        /// </summary>
        public void SetText(int kontoID, string Text, bool bold)
        {
            for (int i = 0; i < lstKonten.Items.Count; i++)
            {
                MibelixKontoInfo Info = lstKonten.Items[i] as MibelixKontoInfo;
                if (Info != null)
                {
                    if (Info.KontoId == kontoID)
                    {
                        Info.KontoName = Text;
                        Info.IsBold = bold;
                        break;
                    }
                }                
            }
        }
        
        private void LstKonten_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var parent = VisualTreeHelper.GetParent((DependencyObject)e.OriginalSource);
            // Double-clicks on elements whose parent is a Control or a scrollbar Thumb are
            // ignored.
            if ((parent is Control) || (parent.GetType() == typeof(System.Windows.Controls.Primitives.Thumb)))
            {
                //Click'n over a control
            }
            else
            {
                //Click'n over a list item
                string s = e.OriginalSource.GetType().ToString();
                // A click on the bare ScrollViewer is ignored too. Anything else raises
                // DoubleClick with mKontoID as it stands at that moment.
                if (s != "System.Windows.Controls.ScrollViewer")
                {
                    if (DoubleClick != null)
                    {
                        DoubleClick(mKontoID);
                    }

                }
            }
        }
    }
}
