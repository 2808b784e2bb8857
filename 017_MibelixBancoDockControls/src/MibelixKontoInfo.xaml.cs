/*
 * Shows one account as a tile with its name, an optional balance and an optional icon, coloured
 * from application palettes by selection, enabled state and sign of the balance. Callers set
 * KontoName, Saldo, Icon and the colour properties. IsEnabled has to be set before Foreground or
 * ForegroundSaldo, because those setters read it when they run and changing it later recolours
 * nothing. Context-menu commands go out through MenuClick as a string key plus KontoId, except
 * copying the IBAN, which is handled in place.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Procs;
using System.Windows.Media;

namespace Mibelix.Banco.DockControls
{
  /// <summary>
  /// Interaction logic for MibelixKontoInfo.xaml
  /// </summary>
  public partial class MibelixKontoInfo : UserControl
  {
    #region Dependency Property Is Active

    public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(Boolean), typeof(MibelixKontoInfo), new FrameworkPropertyMetadata(false));

    public bool IsActive
    {
      get { return (bool)GetValue(IsActiveProperty); }
      set { SetValue(IsActiveProperty, value); }
    }

    #endregion

    /// <summary>
    /// Read only by the copy-IBAN menu command; when it is null or empty, that command does
    /// nothing.
    /// </summary>
    public string IBAN;
    /// <summary>
    /// Sent with every MenuClick. A value of zero or below hides the account-specific menu entries
    /// when the context menu opens.
    /// </summary>
    public int KontoId;
    private bool mIsSelected = false;
    private string mSaldo = "";
    private string mStand = "";
    private bool mIsEnabled = true;

    public MibelixKontoInfo()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Hides the inherited Foreground, so only assignments through an MibelixKontoInfo reference
    /// reach the text blocks. A disabled tile always gets light grey.
    /// </summary>
    public new Brush Foreground
    { 
      get
      {
        return base.Foreground;
      }
      set 
      {
        base.Foreground = value;

        // The text blocks get the brush only while the tile is enabled, but base.Foreground always
        // stores it, so the getter returns the last assigned brush even for a disabled tile.
        if (mIsEnabled)
        { 
          tbName.Foreground = value;
          tbSaldo.Foreground = value;
        }
        else
        { 
          tbName.Foreground = System.Windows.Media.Brushes.LightGray;
          tbSaldo.Foreground = System.Windows.Media.Brushes.LightGray;
        }
      } 
    }

    public Brush ForegroundSaldo
    {
      get
      {
        return tbSaldo.Foreground;
      }
      set
      {
        if (mIsEnabled)
        {
          // Only a negative balance, whose text starts with "-", takes the passed brush: "-12,50"
          // gets value, while "12,50" gets the table colour DelData1.
          if (tbSaldo.Text.StartsWith("-"))
          {
            tbSaldo.Foreground = value;
          }
          else
          {
            tbSaldo.Foreground = BralaLia.Serializer.Colors.Tabellen.GetColor(GridColors.eGridColors.DelData1);
          }
        }
        else
        {
          tbSaldo.Foreground = System.Windows.Media.Brushes.LightGray;
        }
      }
    }

    public bool IsBold
    {
      get { return tbName.FontWeight == FontWeights.Bold; }
      set 
      {
        if (value)
          tbName.FontWeight = FontWeights.Bold;
        else
          tbName.FontWeight = FontWeights.Normal;
      }
    }

    public bool IsEnabled
    {
      get { return mIsEnabled; }
      // A plain field: it affects only later Foreground and ForegroundSaldo assignments, not
      // colours already applied.
      set { mIsEnabled = value; }
    }
    
    public ImageSource Icon
    { 
      get 
      { 
        return imgIcon.Source; 
      }
      set 
      { 
        imgIcon.Source = value;
        // A null icon collapses the image so it takes no layout space.
        if (value == null)
        {
          imgIcon.Visibility = Visibility.Collapsed;
        }
        else
        {
          imgIcon.Visibility = Visibility.Visible;
        }
      }
    } 
    
    public string KontoName
    {
      get { return tbName.Text; }
      set { tbName.Text = value; }
    }

    public string Saldo
    {
      get { return mSaldo; }
      set 
      { 
        // The getter returns this stored string, not the text block's content.
        mSaldo = value;
        tbSaldo.Text = value;

        // A null or empty balance sets the balance width to 0, leaving the whole width to the
        // name; otherwise Auto sizes it to the text.
        if (string.IsNullOrEmpty(value))
        {
          rowSaldo.Width = new GridLength(0);
        }
        else
        {
          rowSaldo.Width = new GridLength(1, GridUnitType.Auto);
        }
      }
    }

    public string Stand
    {
      get { return mStand; }
      set { mStand = value; }
    }

    public bool Selected
    {
      get { return mIsSelected; }
      set 
      {
        // Selection switches the background between MenuBack and ControlLightLight and the name
        // colour between SelDel and DelData1; a negative balance keeps its current foreground in
        // both states.
        if (value)
        {
            bdMain.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.MenuBack);
          if (!tbSaldo.Text.StartsWith("-"))
          {
            tbSaldo.Foreground = BralaLia.Serializer.Colors.Tabellen.GetColor(GridColors.eGridColors.SelDel);
          }
          tbName.Foreground = BralaLia.Serializer.Colors.Tabellen.GetColor(GridColors.eGridColors.SelDel);
        }
        else
        { 
          bdMain.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.ControlLightLight);
          if (!tbSaldo.Text.StartsWith("-"))
          {
            tbSaldo.Foreground = BralaLia.Serializer.Colors.Tabellen.GetColor(GridColors.eGridColors.DelData1);
          }
          tbName.Foreground = BralaLia.Serializer.Colors.Tabellen.GetColor(GridColors.eGridColors.DelData1);
        }
        // The field is stored after recolouring, so assigning the same value again repaints
        // anyway.
        mIsSelected = value; 
      }
    }

    /// <summary>
    /// The keys sent are "Kontenverwaltung", "ReadKonto", "ReadAll", "AuszugReadKonto",
    /// "AuszugReadAll" and "Abruf"; with no subscriber, the click is dropped.
    /// </summary>
    public delegate void DelMenuClick(string key, int kontoId);
    public event DelMenuClick MenuClick;
    
    #region Event Handler Kontextmenü

    private void mnuIban_Click(object sender, RoutedEventArgs e)
    {
      if (!string.IsNullOrEmpty(IBAN))
      {
        MibelixProcs.SetClipboardText(IBAN);
      }
    }

    private void mnuVerwaltung_Click(object sender, RoutedEventArgs e)
    {
      if (MenuClick != null)
      {
        MenuClick("Kontenverwaltung", KontoId);
      }
    }

    #endregion

    private void grdMain_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      // For an id of zero or below, four entries are collapsed; management, read-all and
      // statement-read-all stay visible.
      if (KontoId <= 0)
      {
        mnuAbruf.Visibility = Visibility.Collapsed;
        mnuIban.Visibility = Visibility.Collapsed;
        mnuAuszugReadKonto.Visibility = Visibility.Collapsed;
        mnuReadKonto.Visibility = Visibility.Collapsed;
      }
    }

    private void mnuReadKonto_Click(object sender, RoutedEventArgs e)
    {
      if (MenuClick != null)
      {
        MenuClick("ReadKonto", KontoId);
      }
    }

    private void mnuReadAll_Click(object sender, RoutedEventArgs e)
    {
      if (MenuClick != null)
      {
        MenuClick("ReadAll", KontoId);
      }
    }

    private void mnuAuszugReadKonto_Click(object sender, RoutedEventArgs e)
    {
      if (MenuClick != null)
      {
        MenuClick("AuszugReadKonto", KontoId);
      }
    }

    private void mnuAuszugReadAll_Click(object sender, RoutedEventArgs e)
    {
      if (MenuClick != null)
      {
        MenuClick("AuszugReadAll", KontoId);
      }
    }

    private void mnuAbruf_Click(object sender, RoutedEventArgs e)
    {
      if (MenuClick != null)
      {
        MenuClick("Abruf", KontoId);
      }
    }


  }
}
