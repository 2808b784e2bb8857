/*
 * Row model for the account grid. Only isChecked raises PropertyChanged, so a bound checkbox
 * follows changes made in code by select-all or a row click. The other properties are plain values
 * set once when FillKontoGrid builds the row.
 */
using System.ComponentModel;

namespace Mibelix.Banco.Budgetlauf
{

  #region DataGrid-Is Checked Class
  public class clsKonto : INotifyPropertyChanged
  {
    public bool isChecked
    {
      set
      {
        _isChecked = value;
        OnChanged("isChecked");
      }
      get
      {
        return _isChecked;
      }
    }
    public string Kontonummer { set; get; }
    public string Kontoname { set; get; }
    public int KontoID { set; get; }
    public int BankID { set; get; }
    public event PropertyChangedEventHandler PropertyChanged;
    private bool _isChecked;

    private void OnChanged(string prop)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(prop));
    }
  }
  #endregion
}
