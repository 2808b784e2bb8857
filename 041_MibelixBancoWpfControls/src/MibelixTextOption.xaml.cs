/*
 * A user control that pairs a title label with a text box: most properties pass straight through
 * to txtBox, and the box's TextChanged is re-raised as this control's own event. The Modus setter
 * switches between single-line entry, multi-line purpose text and amount entry. In amount mode,
 * PreviewKeyDown admits only digits, one comma, at most two decimals and editing keys.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.WpfControls
{
  /// <summary>
  /// Interaction logic for MibelixTextOption.xaml
  /// </summary>
  public partial class MibelixTextOption : System.Windows.Controls.UserControl
  {
    public delegate void EntrySelectedEventHandler(object sender, Entry e);
    public enum eModus
    {
      mibelixTxtNormal = 0,
      mibelixTxtVwz = 1,
      mibelixTxtBetrag = 2
    }

    private eModus mModus = eModus.mibelixTxtNormal;

    /// <summary>
    /// Guards txtBox_TextChanged against re-entry: a subscriber that changes Text while handling
    /// TextChanged causes a nested call that is not forwarded. The flag is cleared at the end of
    /// every call, nested ones included.
    /// </summary>
    private bool mNoChangeEvent = false;

    public MibelixTextOption()
    {
      InitializeComponent();
      if (mModus == eModus.mibelixTxtBetrag && txtBox.MaxLength == 0)
        MaxLength = 16;
    }
    public event TextChangedEventHandler TextChanged;

    public CharacterCasing CharacterCasing
    {
      get
      {
        return this.txtBox.CharacterCasing;
      }
      set
      {
        this.txtBox.CharacterCasing = value;
      }
    }

    public new System.Windows.Media.Brush Foreground
    {
      get
      {
        return txtBox.Foreground;
      }
      set
      {
        txtBox.Foreground = value;
      }

    }

    public bool IsReadOnly
    {
      get
      {
        return this.txtBox.IsReadOnly;
      }
      set
      {
        this.txtBox.IsReadOnly = value;
      }
    }

    public int MaxLength
    {
      get
      {
        return this.txtBox.MaxLength;
      }
      set
      {
        this.txtBox.MaxLength = value;
      }
    }

    public eModus Modus
    {
      get
      {
        return mModus;
      }
      // Setting the mode applies it to the text box at once through SetModus.
      set
      {
        mModus = value;
        SetModus();
      }
    }

    public int SelectionLength
    {
      get
      {
        return txtBox.SelectionLength;
      }
      set
      {
        txtBox.SelectionLength = value;
      }
    }

    public int SelectionStart
    {
      get
      {
        return txtBox.SelectionStart;
      }
      set
      {
        txtBox.SelectionStart = value;
      }
    }

    public string Text
    {
      get
      {
        return txtBox.Text;
      }
      set
      {
        txtBox.Text = value;
      }
    }

    public System.Windows.Controls.ContextMenu TextBoxContextMenu
    {
      get
      {
        return txtBox.ContextMenu;
      }
      set
      {
        txtBox.ContextMenu = value;
      }
    }

    /// <summary>
    /// Reading requires lblTitel.Content to be non-null, because the getter calls ToString on it.
    /// </summary>
    public string Titel
    {
      get
      {
        return lblTitel.Content.ToString();
      }
      set
      {
        lblTitel.Content = value;
      }
    }

    public System.Windows.Media.Brush TitelForeground
    {
      get
      {
        return lblTitel.Foreground;
      }
      set
      {
        lblTitel.Foreground = value;
      }
    }

    public void SetFocus()
    {
      this.txtBox.Focus();
    }

    /// <summary>
    /// Normal and amount mode keep the box single-line, while purpose mode wraps, stretches,
    /// accepts Enter and overwrites the title. Switching back from purpose mode resets wrapping and
    /// Enter but leaves the alignment and title as they were.
    /// </summary>
    private void SetModus()
    {
      if (mModus == eModus.mibelixTxtNormal || mModus == eModus.mibelixTxtBetrag)
      {
        txtBox.TextWrapping = TextWrapping.NoWrap;
        txtBox.AcceptsReturn = false;
      }
      else if (mModus == eModus.mibelixTxtVwz)
      {
        txtBox.TextWrapping = TextWrapping.Wrap;
        txtBox.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
        lblTitel.Content = "Verwendungszweck";
        txtBox.AcceptsReturn = true;
      }
      if (mModus == eModus.mibelixTxtBetrag)
      {
      }
    }

    private void txtBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      if (!mNoChangeEvent)
      {
        mNoChangeEvent = true;
        if (TextChanged != null)
          TextChanged(sender, e);
      }
      mNoChangeEvent = false;
    }

    /// <summary>
    /// Only amount mode filters keys; in the other modes every key reaches the text box.
    /// </summary>
    private void txtBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
      if (mModus == eModus.mibelixTxtBetrag)
      {
        if (e.Key == System.Windows.Input.Key.Tab || e.Key == System.Windows.Input.Key.Delete || e.Key == System.Windows.Input.Key.Left || e.Key == System.Windows.Input.Key.Right || e.Key == Key.Back)
        {
          //Key-Parameter übernehmen
        }
        else
          if (e.Key == System.Windows.Input.Key.OemComma || e.Key == Key.Decimal)
        {
          //Komma
          if (this.txtBox.Text.Contains(","))
            e.Handled = true;
        }
        else
            if (e.Key == System.Windows.Input.Key.OemPlus || e.Key == Key.Add || e.Key == System.Windows.Input.Key.OemMinus || e.Key == Key.Subtract || e.Key == Key.Multiply || e.Key == Key.Divide || e.Key == Key.Return)
        {
          //Enter, -, +
          e.Handled = true;
          // Arithmetic keys and Enter are swallowed, and focus stays in the box.
          txtBox.Focus();
        }
        else
              if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
        {
          //Zahlen
          if (this.txtBox.Text.Contains(","))
          {
            // Digits after the comma are limited to two. For example, "12,34" has the comma at 2
            // and length 5; since 2 < 3, a caret at 5 is blocked, while a caret at 1 still adds an
            // integer digit. With "12,3", 2 < 2 is false, so a digit is allowed.
            int x = this.txtBox.Text.IndexOf(',');
            if (x < this.txtBox.Text.Length - 2)
            {
              if (this.txtBox.SelectionStart > x)
              {
                //die Eingabe würde die 2. Nachkomma-Stelle überschreiten
                e.Handled = true;
              }
            }
          }
        }
        else
        {
          // Any other key, letters included, is dropped.
          e.Handled = true;
        }

      }
    }

  }
}
