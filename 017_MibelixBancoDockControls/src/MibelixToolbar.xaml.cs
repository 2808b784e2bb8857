/*
 * A horizontal toolbar that creates MibelixTbButton children in spButtons, passes their presses on
 * as Click or Popup events by key, and finds buttons by key to change their text or enabled state.
 * On load it climbs to the hosting Window, either directly or through the Frame that holds a Page,
 * and subscribes to its PreviewKeyDown; that handler is removed on unload. This lets Ctrl plus an
 * access letter, Escape and Return fire buttons. Button widths are shared out of the control
 * width, less a margin that depends on Page, and clamped to the range 80–160.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


using Mibelix.Banco.Controls;

using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using System.Windows.Input;

namespace Mibelix.Banco.DockControls
{
	/// <summary>
	/// Interaction logic for MibelixToolbar.xaml
	/// </summary>
	public partial class MibelixToolbar : UserControl
	{
		#region Event Declarations
		public delegate void ClickDel(string key);
		public event ClickDel Click;

		public delegate void PopupDel(string key, MibelixContextMenu.PopupClickEvent clickEvent);
		public event PopupDel Popup;

		public delegate void PopupClickEvent(string key);
		public event PopupClickEvent PopupClick;


		public enum eModus
		{
			OkCancel,
		}
		#endregion

		#region Field Variable

		private Window winKeyDown = null;

		private Option.BralaLia.mibelixPages mPage = Option.BralaLia.mibelixPages.none;
		public eModus Modus = eModus.OkCancel;

		#endregion
		#region Ctor

		public MibelixToolbar()
		{
			InitializeComponent();
			// Colors come from the shared color table, light for the background and dark for the
			// text. The Add methods copy the values in effect when each button is created.
			Background = Mibelix.Banco.Option.BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.ColLight1);
			Foreground = Mibelix.Banco.Option.BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.ColDark1);
		}

		/// <summary>
		/// Handed to the Popup handler as a callback, so that clicks on menu items come back out as
		/// PopupClick with their key.
		/// </summary>
		private void MibelixToolbar_PopupClick(string key)
		{
			if (PopupClick != null) PopupClick(key);
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// The icon name is the lowercased key, so key "Save" loads the toolbar image "save".
		/// Background changes reach existing buttons through the Background setter, but later
		/// Foreground changes do not.
		/// </summary>
		public void Add(string Caption, string Key)
		{
			MibelixTbButton bt = new MibelixTbButton();
			bt.Text = Caption;
			bt.Key = Key;
			bt.Icon = Key.ToLower();
			bt.Click += new MibelixTbButton.ClickDel(Button_Click);
			bt.Background = this.Background;
			bt.Foreground = this.Foreground;
			spButtons.Children.Add(bt);
		}
		public void Add(string Caption, string Key, string Image)
		{
			MibelixTbButton bt = new MibelixTbButton()
			{
				Text = Caption,
				Key = Key,
				Icon = Image.ToLower()
			};
			bt.Click += new MibelixTbButton.ClickDel(Button_Click);
			bt.Background = Background;
			bt.Foreground = this.Foreground;
			spButtons.Children.Add(bt);

		}
		public void Add(string Caption, string Key, string Image, string ToolTipText)
		{
			MibelixTbButton bt = new MibelixTbButton()
			{
				Text = Caption,
				Key = Key,
				Icon = Image.ToLower(),
				ToolTip = ToolTipText
			};
			bt.Click += new MibelixTbButton.ClickDel(Button_Click);
			bt.Background = this.Background;
			bt.Foreground = this.Foreground;
			spButtons.Children.Add(bt);
		}

		/// <summary>
		/// The button raises Popup instead of Click; its icon also comes from the lowercased key.
		/// </summary>
		public void AddPopup(string Caption, string Key)
		{
			MibelixTbButton bt = new MibelixTbButton();
			bt.Text = Caption;
			bt.Key = Key;
			bt.IsPopup = true;
			bt.Icon = Key.ToLower();
			bt.Popup += new MibelixTbButton.PopupDel(Button_Popup);
			bt.Background = this.Background;
			bt.Foreground = this.Foreground;
			spButtons.Children.Add(bt);
		}
		public void AddPopup(string Caption, string Key, string ToolTipText)
		{
			MibelixTbButton bt = new MibelixTbButton();
			bt.Text = Caption;
			bt.Key = Key;
			bt.IsPopup = true;
			bt.Icon = Key.ToLower();
			bt.ToolTip = ToolTipText;
			bt.Popup += new MibelixTbButton.PopupDel(Button_Popup);
			bt.Background = this.Background;
			bt.Foreground = this.Foreground;
			spButtons.Children.Add(bt);
		}
		
		public new Brush Background
        {
            get => base.Background;
            set
            {
                base.Background = value;
                // Every child of spButtons is cast to MibelixTbButton, so only these buttons may
                // be added to it.
                foreach (MibelixTbButton bt in spButtons.Children)
                {
                    bt.Background = value;
                }
            }
        }
		/// <summary>
		/// Returns the first button whose Key matches exactly, comparing case-sensitively, or null
		/// if there is none.
		/// </summary>
		public MibelixTbButton Button(string key)
        {
            foreach (MibelixTbButton bt in spButtons.Children)
            {
                if (bt.Key == key)
                {
                    return bt;
                }
            }
            return null;
        }

		public void Clear()
		{
			spButtons.Children.Clear();
		}

		/// <summary>
		/// Only the first button with the key is changed; an unknown key does nothing.
		/// </summary>
		public void EnableButton(string key, bool enabled)
		{
			foreach (MibelixTbButton bt in spButtons.Children)
			{
				if (bt.Key == key)
				{
					bt.IsEnabled = enabled;
					break;
				}
			}
		}
		public Option.BralaLia.mibelixPages Page
		{
			get { return mPage; }
			set { mPage = value; }
		}
		/// <summary>
		/// ConMenu_Closed sets ContextMenu back to null, so a menu set here lasts only until it
		/// first closes.
		/// </summary>
		public void SetContextMenu(ContextMenu conMenu)
		{
			this.ContextMenu = conMenu;
			conMenu.Closed += ConMenu_Closed;
		}

		public void Text(string key, string text)
		{
			foreach (MibelixTbButton bt in spButtons.Children)
			{
				if (bt.Key == key)
				{
					bt.Text = text;
					break;
				}
			}
		}
		#endregion

		#region Button Event Handlers
		void Button_Click(string Key)
		{
			if (Click != null) Click(Key);
		}
		/// <summary>
		/// Whatever ContextMenu the Popup handler leaves on the control, for example through
		/// SetContextMenu, is opened at once; if there is none, nothing opens.
		/// </summary>
		void Button_Popup(string Key)
		{
			if (Popup != null)
			{
				Popup(Key, new MibelixContextMenu.PopupClickEvent(MibelixToolbar_PopupClick));
				ContextMenu menu = this.ContextMenu;
				if (menu != null)
				{
					menu.Closed += ConMenu_Closed;
					menu.IsOpen = true;
				}
			}
		}

		private void ConMenu_Closed(object sender, RoutedEventArgs e)
		{
			ContextMenu = null;
		}
		#endregion

		#region Events
		private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			ResizeButtons((int)e.NewSize.Width);
		}

		/// <summary>
		/// Add does not resize, so this re-splits the widths after buttons are added.
		/// </summary>
		public void Refresh()
		{
			ResizeButtons((int)this.ActualWidth);

		}
		/// <summary>
		/// For example, page toolbarmitte at width 1000 with 4 buttons gives (1000-240)/4 = 190,
		/// clamped to 160. With page none nothing is subtracted, and any other page subtracts 30.
		/// An empty toolbar is skipped, which also avoids dividing by zero.
		/// </summary>
		void ResizeButtons(int width)
		{
			if (spButtons.Children.Count > 0)
			{
				if (mPage == BralaLia.mibelixPages.toolbarmitte)
					width -= 240;
				else if (mPage != BralaLia.mibelixPages.none)
					width -= 30;
				int butWidth = width / spButtons.Children.Count;
				if (butWidth < 80) butWidth = 80;
				else if (butWidth > 160) butWidth = 160;

				foreach (MibelixTbButton bt in spButtons.Children)
				{
					bt.Width = butWidth;
				}
			}
		}


		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{

			FrameworkElement fe = sender as FrameworkElement;
			// Follows logical parents up to a Window or Page; if the top is neither, no key
			// handler is attached.
			while (!(fe is Window || fe is Page))
			{
				if (fe.Parent != null)
				{
					fe = (FrameworkElement)fe.Parent;
				}
				else
				{ 
					break; 
				}
			}
			if (fe is Window)
			{
				Window win = fe as Window;
				if (win != null)
				{
					win.PreviewKeyDown += new KeyEventHandler(PreviewKeyDown);
					// Kept so that Unloaded detaches the handler from the same window.
					winKeyDown = win;
				}
			}
			else if (fe is Page)
			{
				Page page = fe as Page;
				if (page != null)
				{
					Frame frame = null;
					// Once the logical walk stops at the Page, the Frame is found by walking the
					// visual tree up from this control instead. The loop body is empty, and the
					// update clause does the work.
					for (DependencyObject parent = VisualTreeHelper.GetParent(this);
						parent != null && frame == null;
						frame = parent as Frame, parent = VisualTreeHelper.GetParent(parent))
					{;}

					if(frame != null)
					{
						fe = frame;
						while (!(fe is Window))
						{
							if( fe.Parent != null)
							{
								fe = (FrameworkElement)fe.Parent;
							}
							else
							{ 
								break; 
							}
						}
						if (fe is Window)
						{
							Window win = fe as Window;
							if (win != null)
							{
								win.PreviewKeyDown += new KeyEventHandler(PreviewKeyDown);
								winKeyDown = win;
							}
						}
					}
				}
			}

			// With a page set, the side labels take the page color, the top separator is hidden
			// and the buttons get 12-pixel side margins.
			if (Page != Mibelix.Banco.Option.BralaLia.mibelixPages.none)
			{
				lblLinks.Background = Mibelix.Banco.Option.BralaLia.GetPageColor(Page);
				lblRechts.Background = lblLinks.Background;
				sepTop.Visibility = Visibility.Hidden;
				spButtons.Margin = new Thickness(12, 0, 12, 0);
			}

			ResizeButtons((int)this.ActualWidth);
		}


		private void PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// The key name is compared with the uppercased HotKey, so "_Save" fires on Ctrl+S,
			// while Oem7 is matched as "Ä". Only the first match fires, and the key is marked
			// handled so the window does not process it as well.
			if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
			{
				if (e.Key != Key.LeftCtrl && e.Key != Key.RightCtrl)
				{
					String hotKey;
					if(e.Key == Key.Oem7)
                    {
						hotKey = "Ä";
                    }
					else
                    {
						hotKey = e.Key.ToString();
                    }

					foreach (MibelixTbButton bt in spButtons.Children)
					{
						if (bt.HotKey != null && bt.HotKey.ToUpper() == hotKey)
						{
							if(bt.IsPopup)
							{
								Button_Popup(bt.Key);
								e.Handled = true;
							}
							else
							{
								Button_Click(bt.Key);
								e.Handled = true;
							}
							break;
						}
					}
				}
			}
			else if (e.Key == Key.Escape)
			{
				foreach (MibelixTbButton bt in spButtons.Children)
				{
					if (bt.Text == "Abbrechen")
					{
						Button_Click(bt.Key);
						e.Handled = true;
						break;
					}
				}
			}
			else if ((e.Key == Key.Return) || (e.Key == Key.Return))
			{
				foreach (MibelixTbButton bt in spButtons.Children)
				{
					if (bt.Text == "Ok")
					{
						Button_Click(bt.Key);
						e.Handled = true;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Removing the handler through a new delegate works because delegates compare equal when
		/// their target and method are the same.
		/// </summary>
		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			if (winKeyDown != null)
			{
				winKeyDown.PreviewKeyDown -= new KeyEventHandler(PreviewKeyDown);
				winKeyDown = null;
			}
		}

		#endregion
	}
}
