using Mibelix.Banco.Option;
using System.Windows.Media;

namespace Mibelix.Banco.DockControls
{
  /// <summary>
  /// Plain state for one sub-page. ShowPopup copies it into a fresh MibelixSubMenuItem on every
  /// open.
  /// </summary>
  public class MibelixSubItem
  {
    public MibelixSubItem() { }

    #region Asco-Information

    public string Text { set; get; }

    public Brush Background { set; get; }

    public BralaLia.mibelixPages Page { set; get; }

    public bool Bold { set; get; }

    public bool IsSelected { set; get; }

    #endregion
  }
}
