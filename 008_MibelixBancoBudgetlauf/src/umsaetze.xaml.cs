/*
 * Wizard page that lists bookings without a category for the chosen accounts and lets the user
 * assign categories. ShowUnkategorisierteUmsaetze builds two queries with the same account list
 * and filter, one on Umsätze and one on UMSZUSATZ. AddUmsaetze appends the rows of both to one
 * grid and tags each row with the source table. KategorieChanged uses that tag to choose which
 * table to update.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.Wizard;
using AFR = Mibelix.Banco.Globals;

namespace Mibelix.Banco.Budgetlauf
{
  public partial class Umsaetze : MibelixWizardPage
  {
    bool _bAlle = false;

    public Umsaetze()
    {
      InitializeComponent();
    }

    #region Felder

    public System.Windows.Controls.Grid GetGrid()
    {
      return grd;
    }
    #endregion

    public override bool Plausi()
    {
      return true;
    }

    public override bool OnLoad()
    {
      return true;
    }

    /// <summary>
    /// With bAlle, only Kategorie = 0 is matched, with no date limit; otherwise Kategorie 0 or -1
    /// is matched between Global.Von and Global.Bis in HBCI date form. The flag and grid are reset
    /// first, so after an error the flag stays false.
    /// </summary>
    public void ShowUnkategorisierteUmsaetze(bool bAlle)
    {
      try
      {
        Mouse.OverrideCursor = Cursors.Wait;
        Global.bHasUnkategorisierteUmsaetze = false;
        grdUms.Clear();

        _bAlle = bAlle;
        string sqlUms = "SELECT * from Umsätze WHERE KontoID IN (";
        string sqlZus = "SELECT * from UMSZUSATZ WHERE KontoID IN (";
        string sqlW = (bAlle)
          ? ") and Kategorie = 0 "
          : ") and ( Kategorie = 0 or Kategorie = -1) AND [Buchungsdatum] >= '" + MibelixProcs.ConvDate2Hbci(Global.Von) +
            "' AND [Buchungsdatum] <= '" + MibelixProcs.ConvDate2Hbci(Global.Bis) + "'";
        // IDs are joined with a trailing comma, which is then cut off: IDs 3 and 7 give "3,7," and
        // then "3,7", so the query reads "KontoID IN (3,7) and ...".
        string sKontoIDs = "";
        foreach (int id in Global.KontoIDs)
        {
          sKontoIDs += id.ToString() + ",";
        }
        sKontoIDs = sKontoIDs.Substring(0, sKontoIDs.Length-1);
        sqlUms = sqlUms + sKontoIDs + sqlW;
        sqlZus = sqlZus + sKontoIDs + sqlW;

        // Both calls append to the same grid; the second starts below the rows of the first.
        AddUmsaetze(sqlUms, "0"); // normale Umsätze
        AddUmsaetze(sqlZus, "1"); // Umschreibungen etc.

        // The check is Rows > 0, so a single listed booking already counts as found.
        Global.bHasUnkategorisierteUmsaetze = (grdUms.Rows > 0);
        grdUms.SetItemSource(false);

      }
      catch (Exception ex)
      {
        MessageBox.Show("Ein Fehler istaufgetreten!\r\n" + ex.ToString(), "ShowUnkategorisierteUmsaetze", MessageBoxButton.OK, MessageBoxImage.Hand);
      }
      // The cursor is reset after the try block, so it also returns to normal after an error has
      // been shown.
      Mouse.OverrideCursor = null;
    }

    /// <summary>
    /// Starts at the grid's current row count and adds one row per record; column 5 stores the typ
    /// tag and the row data holds the record ID for later updates.
    /// </summary>
    private void AddUmsaetze(string sql, string typ)
    {
      int iRow = grdUms.Rows;
      using (RecordSet r = new RecordSet(sql, Global.Db))
      {
        r.MoveFirst();
        while (!r.EOF)
        {
          grdUms.Rows = iRow + 1;
          grdUms.SetText(iRow, 0, r.GetValue("Buchungsdatum"));
          grdUms.SetText(iRow, 1, r.GetLong("Kategorie").ToString());
          grdUms.SetText(iRow, 2, r.GetValue("Name"));
          grdUms.SetText(iRow, 3, r.GetValue("VWZ"));
          grdUms.SetText(iRow, 4, r.GetValue("Betrag"));
          grdUms.SetText(iRow, 5, typ);
          grdUms.SetRowData(iRow, r.GetLong("ID"));
          iRow++;
          r.MoveNext();
        }
      }
    }

    private void grdUms_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {

    }

    /// <summary>
    /// Acts on grdUms.Row, the grid's current row. Typ "0" updates Umsätze, any other value updates
    /// UmsZusatz, and the category cell is then set so the grid shows the new value.
    /// </summary>
    public void KategorieChanged(int Row, int KatID)
    {

      var id = grdUms.GetRowData(grdUms.Row);
      var typ = grdUms.GetText(grdUms.Row, "Typ");
      string sql = (typ == "0") ? "Update Umsätze " : "Update UmsZusatz";
      sql += " set Kategorie = " + KatID + " where ID = " + id;
      Global.Db.Execute(sql);
      grdUms.SetText(grdUms.Row, "Kategorie", KatID.ToString());

    }
  }
}
