/*
 * Holds display strings for one building-savings contract and writes them into a data grid as
 * label and value rows.
 */
using Mibelix.Banco.Grids;

namespace Mibelix.Banco.Exe
{
  public class clsBausparDaten
  {
    public enum eArt : int { Spar = 1, Kredit = 2, Darlehen = 3 }
    public eArt Art;
    public string Vertragsinhaber;
    public string Tarifname;
    public string Bausparsumme;
    public string Kontosumme;
    public string Kontostand;
    public bool HasDetails;
    public bool HasUmsaetze;

    /// <summary>
    /// The grid is switched to Bauspar mode and cleared first, so repeated calls replace rows
    /// instead of adding them; SetItemSource comes after all rows are added.
    /// </summary>
    public void zeigeDetails(MibelixDataGrid grdDaten)
     {
      grdDaten.Init(MibelixGridBase.eModus.Bauspar);
      grdDaten.Clear();

      clsGrid.AddGridRow(grdDaten, "Vertragsinhaber", Vertragsinhaber);
      clsGrid.AddGridRow(grdDaten, "Tarifname", Tarifname);
      clsGrid.AddGridRow(grdDaten, "Bausparsumme", Bausparsumme);
      clsGrid.AddGridRow(grdDaten, "Kontosumme", Kontosumme);
      clsGrid.AddGridRow(grdDaten, "Kontostand", Kontostand);
      if (HasUmsaetze) clsGrid.AddGridRow(grdDaten, "Umsätze vorhanden", "ja");
      else clsGrid.AddGridRow(grdDaten, "Umsätze vorhanden", "nein");
      grdDaten.SetItemSource(false);
     }
   }
}
