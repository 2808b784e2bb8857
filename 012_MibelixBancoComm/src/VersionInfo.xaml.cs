/*
 * Displays one selectable version option: a radio button with the title, a description, a price,
 * and either a purchase link or a basis marker. The properties write straight into the named
 * controls. IsBasis, Preis and Url each toggle the visibility of overlapping parts, so the setter
 * called last decides what shows. Clicking the link opens the address outside the program, while
 * the basis link raises UseBasis for the hosting page.
 */
using Mibelix.Banco.Controls;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Mibelix.Banco.Comm
{
	/// <summary>
	/// UserControl for displaying information about one version in tabPageVersion.xaml.cs
	/// </summary>
	public partial class VersionInfo : UserControl
	{
		/// <summary>
		/// Parameterless callback raised from LnkBasis_RequestNavigate. With no subscriber, that
		/// click does nothing.
		/// </summary>
		public delegate void DelUseBasis();
		public event DelUseBasis UseBasis;

		/// <summary>
		/// Stored only for the host; nothing in this control reads it.
		/// </summary>
		private mibelixCommState mVersion = mibelixCommState.NotStarted;
		private bool mIsBasis = false;
		
		public VersionInfo()
		{
			this.InitializeComponent();
		}

		public bool IsBasis
		{
			get { return mIsBasis; }
			set
			{
				mIsBasis = value;
				if ( mIsBasis )
				{
					// Basis mode collapses the price panel so it takes no space, but only hides
					// the link, so the link's space stays reserved.
					spPreis.Visibility = System.Windows.Visibility.Collapsed;
					tbBasis.Visibility = System.Windows.Visibility.Visible;
					tbUrl.Visibility = System.Windows.Visibility.Hidden;
				}
				else
				{
					spPreis.Visibility = System.Windows.Visibility.Visible;
					tbBasis.Visibility = System.Windows.Visibility.Hidden;
					tbUrl.Visibility = System.Windows.Visibility.Visible;
				}
			}
		}

		public bool IsChecked
		{
			// RadioButton.IsChecked is nullable, and .Value throws InvalidOperationException if it
			// is null.
			get { return rbName.IsChecked.Value; }
			set { rbName.IsChecked = value; }
		}

		public string Preis
		{
			get { return tbPreis.Text; }
			set
			{
				// Null, empty or whitespace hides the price. A non-empty value makes spPreis
				// visible again, even if IsBasis collapsed it earlier.
				if ( string.IsNullOrWhiteSpace( value ) )
				{
					spPreis.Visibility = Visibility.Hidden;
					tbPreis.Visibility = Visibility.Hidden;
				}
				else
				{
					spPreis.Visibility = Visibility.Visible;
					tbPreis.Text = value;
					tbPreis.Visibility = Visibility.Visible;
				}
			}
		}

		public string Titel
		{
			// ToString is called on Content, so this throws if Content is null.
			get { return rbName.Content.ToString(); }
			set { rbName.Content = value; }
		}

		public string Text
		{
			get { return tbText.Text; }
			set { tbText.Text = value; }
		}

		public mibelixCommState Version
		{
			get { return mVersion; }
			set { mVersion = value; }
		}

		public string Url
		{
			get { return lnkUrl.NavigateUri.AbsoluteUri; }
			set
			{
				// wenn kein Wert angegeben, wird kein Link angezeigt
				if ( value == "" )
				{
					tbUrl.Visibility = System.Windows.Visibility.Hidden;
				}
				else
				{
					if ( !value.StartsWith( "http" ) ) value = "https://" + value;
					lnkUrl.NavigateUri = new Uri( value );
					lnkUrl.ToolTip = value;
					tbUrl.Visibility = System.Windows.Visibility.Visible;
				}
			}
		}

		private void lnkUrl_RequestNavigate( object sender, RequestNavigateEventArgs e )
		{
			// Handled is set so the Hyperlink does not also try to navigate inside the WPF host.
			Process.Start( new ProcessStartInfo( e.Uri.AbsoluteUri ) );
			e.Handled = true;
		}

		private void LnkBasis_RequestNavigate( object sender, RequestNavigateEventArgs e )
		{
			if ( UseBasis != null )
			{
				UseBasis();
			}
		}
	}
}
