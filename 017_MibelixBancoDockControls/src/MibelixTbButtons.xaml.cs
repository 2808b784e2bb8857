/*
 * A toolbar button that shows a caption with an optional underlined access letter and an icon
 * looked up by name, and reports each press by its Key string. When IsPopup is set, a press raises
 * Popup instead of Click. Enabling or disabling swaps the text brush, switches hit testing on the
 * inner button and reloads the icon, using the icon name with "_dis" appended for the disabled
 * image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using Mibelix.Banco.Procs;

using Mibelix.Banco.Controls;

namespace Mibelix.Banco.DockControls
{
	/// <summary>
	/// Interaction logic for MibelixTbButton.xaml
	/// </summary>
	public partial class MibelixTbButton : UserControl
	{
		#region Event Declarations
		public delegate void ClickDel(string Key);
		public event ClickDel Click;

		public delegate void PopupDel(string key);
		public event PopupDel Popup;
		#endregion
		#region Membervariable

		private Brush brush_Disabled = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 176, 176, 176));
		private Brush  brush_Text = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0 ,0, 0));

		public string HotKey;
        public string Key;
		private string mIcon = "";
		private bool mIsEnabled = true;

		public bool IsPopup = false;

		#endregion
		#region Ctor

		public MibelixTbButton()
		{
			InitializeComponent();
        }

		#endregion


		public string Text
		{
			get { return tbText.Text; }
			set
			{
				// The first underscore marks the access letter: "_Save" yields an underlined "S"
				// followed by "ave", and HotKey becomes "S". Text before the underscore stays
				// plain, and only the single character after it becomes HotKey.
				int hotkey = value.IndexOf('_');
				if (hotkey >= 0)
				{
					// Clearing Text removes any earlier inlines so the new runs do not get
					// appended to an old caption.
					tbText.Text = "";
					if (hotkey > 0) tbText.Inlines.Add(new Run(value.Substring(0, hotkey)));

					HotKey = value.Substring(hotkey + 1, 1);
					tbText.Inlines.Add(new Underline(new Run(HotKey)));

					if (hotkey < value.Length) tbText.Inlines.Add(new Run(value.Substring(hotkey + 2)));
				}
				else tbText.Text = value;

			}
		}

		public bool IsEnabled
		{
			get { return mIsEnabled; }
			set
			{
				mIsEnabled = value;

				// The inherited enabled state is left untouched; only hit testing on the inner
				// button is switched, so a disabled button ignores the mouse.
				if (value)
				{
					button.IsHitTestVisible = true;
					tbText.Foreground = brush_Text;

				}
				else
				{
					button.IsHitTestVisible = false;
					tbText.Foreground = brush_Disabled;
				}
				SetImage();
			}
		}

		public Brush Foreground
		{
			get { return tbText.Foreground; }
			set
			{
				// Stored so that re-enabling restores this brush instead of the initial black.
				brush_Text = value;
				tbText.Foreground = value;
			}
		}

		public string Icon
		{
			get { return mIcon; }
			set
			{
				mIcon = value;
				SetImage();
			}
		}
		private System.Windows.Media.ImageSource Image
		{
			get { return img.Source; }
			set
			{
				img.Source = value;
			}
		}

		#region Events

		private void button_Click(object sender, RoutedEventArgs e)
		{
			if (IsPopup)
			{
				if (Popup != null) Popup(Key);
			}
			else
			{
				if (Click != null) Click(Key);
			}
		}

		private void button_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
		}

		private void SetImage()
		{
			// With no icon name, whatever image is currently shown is left as it is.
			if (!String.IsNullOrEmpty(mIcon))
			{
				ImageItem image;
				if (mIsEnabled)
				{
					image = Global.Images.ToolbarByName(mIcon);
				}
				else
				{
					// For example, icon "save" looks up "save_dis" while disabled; if the lookup
					// returns null, the image is cleared.
					string iconName = mIcon + "_dis";
					image = Global.Images.ToolbarByName(iconName);
				}
				if (image != null) Image = image.Image;
				else Image = null;
			}
		}


		private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Keeps a 5-pixel gap, so a width of 85 gives a button of 80; at 20 or less the button
			// width is not changed.
			if(e.NewSize.Width > 20)
			{ 
				button.Width = e.NewSize.Width - 5;
			}
		}
		#endregion
	}
}
