/*
 * Holds the budget wizard's shared state in static fields: the database connection, the window,
 * account and category objects, the chosen account IDs, the date range and the result string.
 * Pages read and write these fields directly, so the window's constructor must fill them before
 * any page runs. It also has helpers for a progress window and for reading a table's highest key.
 */
using System.Windows;
using System;
using System.Collections.Generic;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.Budgetlauf
{
  static public class Global
  {
    static public string Result = "";
    static public bool bKonten = false;
    static public bool mbUnkatUmsaetze = false;
    static public bool bAllKonten = false; 
    static public List<int> KontoIDs = new List<int>();

    /// <summary>
    /// Von starts on January 1 of the current year and Bis at the moment the class is first used;
    /// Zeitraum.Plausi overwrites both.
    /// </summary>
    static public DateTime Von = new DateTime(DateTime.Now.Year, 1, 1);
    static public DateTime Bis = DateTime.Now;
    static public string Bereich = "";
    static public int Bereiche = 0;
    static public bool bHasUnkategorisierteUmsaetze = false;

    public const string RESULT_OK = "OK";
    public const string RESULT_NOK = "";

    static public Connection Db;
    static public MibelixBudgetlauf frm;
    static public MibelixKonten Konten;
    static public MibelixKategorien Kats;
    static public MibelixProgress Progress;
    static public CBItem[] CBItems;

    #region Funktionen
    /// <summary>
    /// Writes into the window that StartProgress creates, so StartProgress must run first; after
    /// StopProgress, Progress is null again.
    /// </summary>
    static public void SetProgress(double dPcnt, string sText = "Fortschritt: ")
    {
      Progress.Progress = dPcnt;
      Progress.Text = sText;
    }

    static public void StartProgress(string sText = "Budgetlauf")
    {
      Progress = new MibelixProgress(sText, "");
      Progress.MinWidth = frm.Width - 200;
      Progress.Show();
    }

    static public void StopProgress()
    {
      Progress.Close();
      Progress = null;
    }

    /// <summary>
    /// Reads the highest value of sKey in sTabelle through Db; with bPlus a maximum of 41 returns
    /// 42.
    /// </summary>
    static public int GetMax(string sKey, string sTabelle, bool bPlus)
    {
      var rs = new RecordSet();
      int iMax = rs.GetMax(sKey, sTabelle, Db);
      if (bPlus)
        iMax++;
      return iMax;
    }

    #endregion
  }
}
