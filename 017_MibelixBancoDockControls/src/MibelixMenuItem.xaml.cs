/*
 * Draws one entry of a side menu that can own sub-pages, which it shows in a popup to its right.
 * AddSubItem stores plain MibelixSubItem records, and every ShowPopup call builds new
 * MibelixSubMenuItem controls from them, so changes to the records appear on the next open. How
 * the popup opens depends on BralaLia.Setting.FunkMouseOver: on hover, on a click on the item, or
 * on a click on the arrow image. Closing is delayed by a 100 ms timer so the pointer can move from
 * the item into the popup. Item and sub-item clicks both leave through the single Click event,
 * carrying a key and a page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Controls;
using System.Timers;
using System.Windows.Threading;

namespace Mibelix.Banco.DockControls
{
  public partial class MibelixMenuItem : UserControl
  {
    private BralaLia.mibelixPages mPage;
    private List<MibelixSubItem> mChildren = new List<MibelixSubItem>();
    private bool mIsSelected = false;
    private bool mIsSubSelected = false;
    /// <summary>
    /// Set and cleared by the popup border's enter and leave handlers; while it is true, the timer
    /// does not close the popup.
    /// </summary>
    private bool mMouseInPopup = false;
    private bool mKeepPopupOpen = false;

    private int mFontSize = 12;
    private bool mBold = false;
    /// <summary>
    /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread, which is why
    /// timer_Elapsed goes through the Dispatcher.
    /// </summary>
    private Timer mTimer;
    private Border borderPopup = null;

    /// <summary>
    /// Set by item_Click; the next left-button-down that reaches this control clears it instead of
    /// raising Click.
    /// </summary>
    private bool mSubItemClicked = false;

    /// <summary>
    /// Compared as int with BralaLia.Setting.FunkMouseOver, so the member order (0, 1, 2) must
    /// stay as it is.
    /// </summary>
    private enum eMouseOver { 
      Automatisch,
      Klick,
      Pfeil,
    }

    public MibelixMenuItem()
    {
      InitializeComponent();

      // The timer is only configured here; it is started by the two MouseLeave handlers.
      mTimer = new Timer();
      mTimer.Interval = 100;
      mTimer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
    }

    //Sub - Items
    public void AddSubItem(BralaLia.mibelixPages page)
    {
      MibelixSubItem sMenu = new MibelixSubItem();

      sMenu.Text = BralaLia.GetPageTitle(page);
      sMenu.Background = BralaLia.GetPageColor(page);
      sMenu.Page = page;

      mChildren.Add(sMenu);
      // Any child shows the arrow image; Clear hides it with Hidden, which keeps its layout space.
      imgOpen.Visibility = Visibility.Visible;
    }

    public List<MibelixSubItem> Children
    {
      get { return mChildren; }
    }

    public void Clear()
    {
      mChildren.Clear();
      imgOpen.Visibility = Visibility.Hidden;
    }

    public BralaLia.mibelixPages Page
    {
      get { return mPage; }
      set 
      {         
        mPage = value;
        // Only Undefiniert removes the name margin; other pages leave the margin unchanged.
        if(value == BralaLia.mibelixPages.Undefiniert) {
          tbName.Margin = new Thickness(0);
        }
      }
    }

    public Brush MyBackground
    {
      get { return BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.ActiveCaption); }
      // The setter discards the value; the getter always returns the ActiveCaption palette colour.
      set { }
    }

    public Brush SelBackground
    {
      get 
      {
        if (mPage == BralaLia.mibelixPages.Undefiniert)
          return BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.MenuBack);
        else
          return BralaLia.GetPageColor(mPage);
      }
    }

    public bool Bold
    {
      get { return mBold; }
      set 
      { 
        mBold = value;
        if (value)
          tbName.FontWeight = FontWeights.Bold;
        else
          tbName.FontWeight = FontWeights.Normal;
      }
    }

    /// <summary>
    /// With children A, B and C and page B, B is marked and A and C are cleared, so IsSubSelected
    /// and IsSelected end up true. With no match or no children, IsSelected becomes false, which
    /// also clears IsSubSelected.
    /// </summary>
    public void CheckSelectSubItem(BralaLia.mibelixPages page)
    {
      bool mark = false;
      foreach (MibelixSubItem sub in mChildren)
      {
        if (sub.Page == page)
        {
          mark = true;
          IsSubSelected = true;
          sub.IsSelected = true;
        }
        else
        {
          if (sub.IsSelected)
            sub.IsSelected = false;
        }
      }
      IsSelected = mark;
    }

    public int FontSize
    {
      get { return mFontSize; }
      set 
      { 
        mFontSize = value; 
        tbName.FontSize = value; 
      }
    }

    public bool IsSelected
    {
      get { return mIsSelected; }
      set 
      { 
        // Deselecting also resets IsSubSelected, while selecting leaves it as it is.
        mIsSelected = value;
        if (value)
          bord.Tag = "1";
        else
        {
          bord.Tag = "0";
          IsSubSelected = false;
        }
      }
    }

    public bool IsSubSelected
    {
      get { return mIsSubSelected; }
      set 
      { 
        mIsSubSelected = value;
        if (value)
          imgOpen.HorizontalAlignment = HorizontalAlignment.Left;
        else
          imgOpen.HorizontalAlignment = HorizontalAlignment.Right;
      }
    }

    public bool PopupVisible { set; get; }

    public MibelixSubItem SubMenuItem(BralaLia.mibelixPages page)
    {
      // Returns the first child with this page, or null if there is none.
      foreach (MibelixSubItem item in mChildren)
      {
        if (item.Page == page)
        {
          return item;
        }
      }

      return null;
    }

    #region Properties

    public string Text
    {
      get { return tbName.Text; }
      set { tbName.Text = value; }
    }

    public double Pos { set; get; }

    public string Key { set; get; }

    #endregion

    public delegate void ClickDel(string key, BralaLia.mibelixPages page);
    public event ClickDel Click;

    #region UserControl

    private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // In click mode, an item with children opens its popup and raises no Click; an item without
      // children falls through to Click as in the other modes.
      if (BralaLia.Setting.FunkMouseOver == (int) eMouseOver.Klick && mChildren.Count > 0)
      {
        ShowPopup();
      }
      else
      {
        if (Click != null)
        {
          if (mSubItemClicked)
          {
            mSubItemClicked = false;
          }
          else
          {
            // Key takes precedence, and Text is the fallback when Key is null or empty.
            string key = Key;
            if (String.IsNullOrEmpty(key)) 
              key = Text;
            Click(key, mPage);
          }
        }
      }
    }

    private void UserControl_MouseEnter(object sender, MouseEventArgs e)
    {
      // Opens only in hover mode, and only if the popup is closed, so moving back onto the item
      // does not rebuild a popup that is already open.
      if (!popUp.IsOpen)
      {
        if (BralaLia.Setting.FunkMouseOver == (int)eMouseOver.Automatisch)
        {
          ShowPopup();
        }
      }
    }

    private void ShowPopup()
    {
      if (mChildren.Count > 0)
      {
        popUp.PlacementTarget = this;
        popUp.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
        popUp.HorizontalOffset = 0;
        popUp.VerticalOffset = 3;

        // A new border and stack replace the popup content on every open, so sub-entries always
        // reflect the current IsSelected and Bold of the records.
        borderPopup = new Border();
        borderPopup.Background = Brushes.White;
        borderPopup.MouseLeave += new MouseEventHandler(border_MouseLeave);
        borderPopup.MouseEnter += new MouseEventHandler(border_MouseEnter);

        borderPopup.BorderThickness = new Thickness(1);
        borderPopup.BorderBrush = Brushes.Gray;
        borderPopup.CornerRadius = new CornerRadius(6);
        popUp.Child = borderPopup;

        StackPanel stack = new StackPanel();

        stack.Width = 220;
        borderPopup.Child = stack;

        stack.Children.Clear();

        foreach (MibelixSubItem sub in mChildren)
        {
          MibelixSubMenuItem item = new MibelixSubMenuItem();
          item.Text = sub.Text;
          item.SelBackground = sub.Background;
          item.Page = sub.Page;
          item.IsSelected = sub.IsSelected;

          if (sub.Bold)
          {
            item.FontWeight = FontWeights.Bold;
          }

          // An item height strictly between 14 and 40 is copied to each sub-entry: 30 gives
          // margins of 2 and 4 and a name font of 14, while 18 gives 1, 2 and 12. Other heights
          // use 32, 4, 6 and 16. The font change applies to this item's own name, not to the
          // sub-entries.
          if (this.ActualHeight > 14 && this.ActualHeight < 40)
          {
            item.Height = this.ActualHeight;
            if (this.ActualHeight > 20)
            {
              item.Margin = new Thickness(2);
              stack.Margin = new Thickness(4);
              tbName.FontSize = 14;
            }
            else
            {
              item.Margin = new Thickness(1);
              stack.Margin = new Thickness(2);
              tbName.FontSize = 12;
            }

          }
          else
          {
            item.Height = 32;
            item.Margin = new Thickness(4);
            stack.Margin = new Thickness(6);
            tbName.FontSize = 16;
          }

          item.Click += new MibelixSubMenuItem.ClickDel(item_Click);
          stack.Children.Add(item);
          item = null;
        }

        // The stack's height is never set, so it stays NaN and the popup takes its height from the
        // content, while its width is the fixed 220.
        popUp.Height = stack.Height;
        popUp.Width = stack.Width;
        popUp.IsOpen = true;
      }
    }

    private void HidePopup()
    {
      popUp.IsOpen = false;
    }

    private void item_Click(BralaLia.mibelixPages page)
    {
      if (Click != null)
      {
        // The flag is set before raising Click, and the empty key marks the click as coming from a
        // sub-page.
        mSubItemClicked = true;
        Click("", page);
        HidePopup();
      }
    }

    private void border_MouseEnter(object sender, MouseEventArgs e)
    {
      mMouseInPopup = true;
      Console.WriteLine("border_MouseEnter");
    }

    private void UserControl_MouseLeave(object sender, MouseEventArgs e)
    {
      Console.WriteLine("UserControl_MouseLeave");
      mKeepPopupOpen = false;
      mTimer.Start();
    }

    void timer_Elapsed(object sender, ElapsedEventArgs e)
    {
        // Stopping first makes each start fire only once, since the timer would otherwise repeat
        // every 100 ms.
        mTimer.Stop();

        // The popup closes only if the pointer has not entered the popup border within the 100 ms.
        // Invoke moves the call onto the UI thread, which owns popUp.
        if (!mMouseInPopup && !mKeepPopupOpen)
          this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(HidePopup));
    }

    private void border_MouseLeave(object sender, MouseEventArgs e)
    {
      mMouseInPopup = false;
      mTimer.Start();
    }

    private void imgOpen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (BralaLia.Setting.FunkMouseOver == (int)eMouseOver.Pfeil)
      {
        ShowPopup();
        // Marking the event handled stops it from bubbling up to UserControl_MouseLeftButtonDown,
        // so an arrow click opens the popup without also raising Click.
        e.Handled = true;
      }
    }

    #endregion
  }
}
