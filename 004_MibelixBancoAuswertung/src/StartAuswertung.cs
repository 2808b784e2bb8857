/*
 * Chooses, computes and shows the evaluation (Auswertung) that the chart displays at startup, and
 * restores its parameters when the start evaluation is changed. ShowStartAuswertung opens either
 * the row with the given ID or the row flagged Grafik = 1 into the shared record set mRS, and
 * LoadStartAuswertung then reads and closes it. LoadStartAuswertung first tries
 * RenewStartAuswertung, which recomputes only the latest intervals and merges them with the saved
 * cells. If that fails it recalculates the whole range through LoadAuswertung, and after that
 * falls back to LoadStandardStartAuswertung, a twelve-month Kontostand setup. All intermediate
 * state lives in Global.gAusw, and results go back to the Auswertungen table.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Mibelix.Banco.Auswertung
{
  public static class StartAuswertung
  {
    /// <summary>
    /// Shared between the opening methods (ShowStartAuswertung, HasStartAuswertung) and the reading
    /// methods (LoadStartAuswertung, ChangeStartAuswertung), so a reader must only run after an
    /// open has positioned it. HasStartAuswertung closes it itself when no row is found; ID is then
    /// 0 and no reader is reached.
    /// </summary>
    private static Mibelix.Banco.Db.RecordSet mRS;

    /// <summary>       Zeige die Anfangs - Grafik, ShowProgress der Form1 sollte false sein bis hier
    /// </summary>
    /// <returns>       set gAusw
    /// </returns>
    /// <remarks>       if ID &lt; 1 take the Auswertung marked as Grafik, else load Auswertung ID
    /// </remarks>
    public static bool ShowStartAuswertung(int ID, Banco.Controls.MibelixChart mChart)
    {
      Global.WriteProtokoll("ShowStartAuswertung");
      Global.gModus = Global.eModus.Start;
      // The currency is fixed to EUR before any of the load paths run.
      mChart.Currency = "EUR";
      // With ID < 1, HasStartAuswertung opens the flagged row and returns its ID, or 0 when there
      // is none. A positive ID is opened directly, even if no such row exists; LoadStartAuswertung
      // then meets EOF and falls back to the standard evaluation.
      if (ID < 1) ID = HasStartAuswertung();
      else mRS = new Mibelix.Banco.Db.RecordSet("SELECT * FROM Auswertungen WHERE ID = " + ID.ToString(), Global.gDB);

      if (ID > 0) return LoadStartAuswertung(ID, mChart);
      else        return LoadStandardStartAuswertung(mChart);
    }

    //=======================================================================

    public static bool ChangeStartAuswertung()
    {
      // Only restores the stored parameters and start date into gAusw and computes nothing; mRS
      // stays open from HasStartAuswertung until the Close below.
      Global.gModus = Global.eModus.ChangeStart;
      int ID = HasStartAuswertung();
      if (ID > 0)
      {
        mRS.MoveFirst();
        if (!mRS.EOF)
        {
          string sData = mRS.GetValue("Daten");
          string sSQL = mRS.GetValue("SQL");
          string sKey = mRS.GetValue("KEY");
          // Daten holds rows separated by '\r' and fields separated by '\0'. Row 0 carries the
          // parameters, and its field 4 is parsed as the start date using the current culture.
          // There is no try block here, so a first row with fewer than five fields or an
          // unparsable date throws to the caller.
          string[] aRows = sData.Split('\r');
          string[] aKonten = aRows[0].Split('\0');
          Global.gAusw.dVon = Convert.ToDateTime(aKonten[4]);
          Global.FillParameters(aRows[0]);
        }
        mRS.Close();
        Global.bOK = true;
        return true;
      }
      // Without a flagged row the standard parameters are set with bShowChart false, so nothing is
      // computed, shown or saved; false tells the caller that no stored start evaluation exists,
      // while bOK is set in both cases.
      LoadStandardStartAuswertung(Global.gChart, false);
      Global.bOK = true;
      return false;
    }

    //=======================================================================

    /// <summary>       Standard Auswertung für Start der Form1
    /// </summary>
    private static int HasStartAuswertung()
    {
      Global.WriteProtokoll("HasStartAuswertung Start");
      int ID = 0;
      // If several rows carry Grafik = 1, only the first row's ID is used. On success the record
      // set is left open for the caller to read.
      mRS = new Mibelix.Banco.Db.RecordSet("SELECT * FROM Auswertungen WHERE Grafik = 1", Global.gDB);
      mRS.MoveFirst();
      if (!mRS.EOF) ID = mRS.GetLong("ID");
      else mRS.Close();
      Global.WriteProtokoll("HasStartAuswertung End:" + ID.ToString());
      return ID;
    }

    //=======================================================================

    private static bool LoadStartAuswertung(int ID, Mibelix.Banco.Controls.MibelixChart mChart)
    {
      Global.WriteProtokoll("LoadStartAuswertung Start");
      try
      {
        // mRS must already be open and positioned by ShowStartAuswertung; this method only reads
        // its first row.
        mRS.MoveFirst();
        if (!mRS.EOF)
        {
          // load saved values
          string sData = mRS.GetValue("Daten");
          string sSQL = mRS.GetValue("SQL");
          string sKey = mRS.GetValue("KEY");
          string[] aRows = sData.Split('\r');
          string[] aKonten = aRows[0].Split('\0');
          Global.gAusw.dVon = Convert.ToDateTime(aKonten[4]);
          Global.FillParameters(aRows[0]);
          // The record set is closed before any recalculation; later queries open their own record
          // sets.
          mRS.Close();

          // A KategorieVergleich is handed entirely to clsLoad.LoadAuswertung and skips both the
          // partial renewal and the full recalculation below.
          if (Global.gAusw.Variante == Global.eVariante.KategorieVergleich)
          {
            return clsLoad.LoadAuswertung(ID, mChart);
          }

          // if necessary recalc data for bottom row
          bool bRenewSummary = (Global.gAusw.Bereich != "aktuelles Quartal");
          // With no accounts stored, true is returned without computing or showing anything.
          if (Global.gAusw.KontoCount < 1) return true; // exit here
          // A negative KontoID with an account list whose size differs from the saved KontoCount
          // disables the partial renewal, so the full recalculation below runs instead.
          if (Global.gAusw.KontoID < 0)
          {
            int iAnzahl = Global.gKonten.Items.Count;
            if (iAnzahl != Global.gAusw.KontoCount) bRenewSummary = false;
          }
          // "alle" spans from the first turnover to now. Otherwise an empty BisString takes both
          // bounds from MibelixBereich for the named range, while a non-empty BisString only moves
          // dBis to now and keeps dVon as read from row 0.
          if (Global.gAusw.Bereich == "alle")
          {
            Global.gAusw.dVon = Global.GetDateFirstUmsatz();
            Global.gAusw.dBis = DateTime.Now;
          }
          else
          {
            if (Global.gAusw.BisString == "")
            {
              Banco.Controls.MibelixBereich cBereich = new Mibelix.Banco.Controls.MibelixBereich(Global.gAusw.AktMonth);
              cBereich.GetBereich(Global.gAusw.Bereich, Global.gAusw.AktMonth);
              Global.gAusw.dVon = cBereich.DatumVonAsDate;
              Global.gAusw.dBis = cBereich.DatumBisAsDate;
            }
            else
            {
              Global.gAusw.dBis = DateTime.Now;
            }
          }
          // The partial renewal needs at least one saved row after the parameter row; progress
          // display is switched off while it runs.
          if (aRows.Count() > 1 & bRenewSummary)
          {
            Global.ShowProgress = false;
            bool bRenew = RenewStartAuswertung(sData, sSQL, sKey, Global.gAusw.dVon, "", ID); // renew bottom row
            Global.ShowProgress = true;
            if (bRenew)
            {
              Global.SaveAuswertung(true);                    // save bottom row
              return bRenew;
            }
          }
          // Global.Cancel is set by RenewStartAuswertung when there are too many intervals; false
          // is then returned without any fallback.
          if (Global.Cancel)
          {
            Global.WriteProtokoll("Cancel StartAuswertung");
            return false;
          }

          // A fresh AuswData refilled from row 0 discards the dates and cData that a failed
          // renewal left behind. This is why the date calculation is repeated below and why ID
          // must be assigned again after loading.
          Global.gAusw = new Mibelix.Banco.Auswertung.AuswData();
          Global.FillParameters(aRows[0]);

          // neu berechnen
          if (Global.gAusw.Bereich == "alle")
          {
            Global.gAusw.dVon = Global.GetDateFirstUmsatz();
            Global.gAusw.dBis = DateTime.Now;
          }
          else
          {
            if (Global.gAusw.BisString == "")
            {
              Banco.Controls.MibelixBereich cBereich = new Mibelix.Banco.Controls.MibelixBereich(Global.gAusw.AktMonth);
              cBereich.GetBereich(Global.gAusw.Bereich, Global.gAusw.AktMonth);
              Global.gAusw.dVon = cBereich.DatumVonAsDate;
              Global.gAusw.dBis = cBereich.DatumBisAsDate;
            }
            else
            {
              Global.gAusw.dBis = DateTime.Now;
            }
          }

          // hier die Start Auswertung berechnen
          Global.ShowProgress = false;
          // On failure ShowProgress stays false until LoadStandardStartAuswertung sets it back to
          // true.
          bool bLoad = LoadAuswertung(sData, sSQL, sKey, Global.gAusw.dVon, ""); // load Auswertung with new dates
          if (bLoad)
          {
            Global.gAusw.ID = ID;
            Global.SaveAuswertung(true);
            Global.ShowProgress = true;
            return bLoad;
          }
          return LoadStandardStartAuswertung(mChart); 
        }
        else mRS.Close();
        return LoadStandardStartAuswertung(mChart);
      }
      catch (Exception ex)
      {
        // Any exception is shown to the user and ends the load with false, without trying the
        // standard evaluation.
        MessageBox.Show("Ein Fehler ist aufgetreten: " + Environment.NewLine + ex.ToString(), "Lade Startauswertung", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
        return false;
      }
    }

    //=======================================================

    private static bool RenewStartAuswertung(string sData, string sSQL, string sKey, DateTime dVon, string sName, int ID)
    {
      bool bRet = false;
      string sSource = "";
      try
      {
        Global.WriteProtokoll("RenewStartAuswertung Start");
        // SQL and KEY are split on '\t' into arrays parallel to the Daten rows, so index n in each
        // array belongs to the same row.
        string[] aRows = sData.Split('\r');
        string[] aSQL = sSQL.Split('\t');
        string[] aKey = sKey.Split('\t');
        // Rows are saved joined with "\r\n", so after splitting on '\r' every later row starts
        // with '\n'. Replacing it with a space turns that into blank text. Row 1 serves as the
        // label row here, and empty entries are dropped.
        string[] tKonten = aRows[1].Replace('\n', ' ').Split('\0');
        tKonten = tKonten.Where(x => !String.IsNullOrEmpty(x)).ToArray();
        int iCount = tKonten.Count();
        string[] aKonto = new string[iCount];
        string[] aBereich = new string[iCount];
        bool newInt = true;
        int i = 0, j = 0;
        int iKonto = 0;
        i = 0;
        for (int z = 0; z < iCount; z++)
        {
          if (tKonten[z] != " ")
          {
            // iKonto ends as the index of the first non-blank entry after position 0, because a 0
            // still counts as unset and is overwritten. For [" ", "A", "B"] it becomes 1. It is
            // later used as the first Daten row to merge.
            if (iKonto < 1) iKonto = z;
            aKonto[j++] = tKonten[z];
          }
        }
        i = 0;
        if (Global.gAusw.Bereich == "alle")
        {
          Global.WriteProtokoll("RenewStartAuswertung Bereiche alle ");
          Global.gAusw.dVon = Global.GetDateFirstUmsatz();
          Global.gAusw.dBis = DateTime.Now;
        }
        else if (Global.gAusw.Bereich == "Today")
        {
          // dVon bleibt unverändert!
          Global.WriteProtokoll("RenewStartAuswertung Bereiche bis Heute von " + Global.gAusw.dVon.ToString());
          Global.gAusw.dBis = DateTime.Now;
        }
        else
        {
          var dLast = Global.gAusw.dBis;
          var cbereich = new Mibelix.Banco.Controls.MibelixBereich(Global.gAusw.AktMonth);
          cbereich.GetBereich(Global.gAusw.Bereich, Global.gAusw.AktMonth);
          Global.gAusw.dVon = cbereich.DatumVonAsDate;
          Global.gAusw.dBis = cbereich.DatumBisAsDate;
          // The end date never moves earlier than the end already stored in gAusw.
          if (dLast > Global.gAusw.dBis) Global.gAusw.dBis = dLast;
        }
        int iIntervals = Berechnung.GetIntervals(Global.gAusw.dVon, Global.gAusw.dBis, Global.gAusw.Darstellung);
        Global.WriteProtokoll("RenewStartAuswertung: " + iIntervals.ToString() + " Intervale von " + Global.gAusw.dVon.ToString() + " bis " + Global.gAusw.dBis.ToString());
        // More than 3000 intervals aborts with a warning and sets Global.Cancel, which makes
        // LoadStartAuswertung stop instead of recalculating.
        if (iIntervals > 3000)
        {
          var s = "Bitte beachten Sie, Sie haben eine Auswertung mit " + iIntervals.ToString() + " Berechungsintervallen. Diese Auswertung kann nicht angezeigt werden!\r\n\r\n";
          s += "Gehen Sie bitte so vor:\r\n";
          s += "- wechseln Sie auf die Seite \"Umsätze > Auswertung\"\r\n";
          s += "- in der Tabelle \"Gespeicherte Auswertungen\" markieren Sie die Auswertung >" + Global.gAusw.Name + "<\r\n";
          s += "- klicken Sie ganz unten auf \"Ändern\"\r\n";
          s += "- folgen Sie dem Assistenten und wählen Sie z.B. einen kleineren Zeitraum oder eine andere Darstellung\r\n";
          s += "- folgen Sie dem Assistenten weiter\r\n";
          s += "- nach Anzeigen der Auswertung klicken Sie unten auf \"Speichern\" und überschreiben Sie die gespeicherte Auswertung\r\n";
          System.Windows.MessageBox.Show(s, "Auswertung", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
          Global.Cancel = true;
          return false;
        }
        Global.WriteProtokoll("RenewStartAuswertung Bereiche " + iIntervals.ToString());
        Global.WriteProtokoll("RenewStartAuswertung aRows[0] " + aRows[0]);
        i = 0;
        DateTime tVon = Global.gAusw.dVon;
        DateTime tBis = DateTime.Now;
        DateTime dDatum = Global.gAusw.dVon;
        while (newInt)
        {
          if (i > aBereich.Count() - 1)
          {
            break;
          }
          aBereich[i++] = Global.Zeitabschnitt(dDatum, Global.gAusw.Darstellung);
          newInt = Berechnung.GetNextInterval(ref tVon, ref tBis, ref dDatum, Global.gAusw.dBis, Global.gAusw.Darstellung);
          if (dDatum > Global.gAusw.dBis) newInt = false;
          if (dDatum > DateTime.Now) newInt = false;
        }
        newInt = true;
        // Picks the label of the last saved interval column. Normally that is the second-to-last
        // entry, or the fourth-to-last for KategorieVergleich; if it is "Durchschnitt" or "Summe",
        // the entry before it is used. For [" ", "A", "B", "Durchschnitt", "Summe"] that gives
        // "B". Too few entries throw into the catch below.
        string sLast = tKonten[tKonten.Count() - 2].Trim();
        if (Global.gAusw.Variante == Global.eVariante.KategorieVergleich) sLast = tKonten[tKonten.Count() - 4].Trim();
        if ((sLast == "Durchschnitt") || (sLast == "Summe")) sLast = tKonten[tKonten.Count() - 3].Trim();
        int ind = -1;
        // ind becomes the index of the first entry equal to sLast, or the last index when none
        // matches. It is the exclusive upper bound of the saved columns kept in the merge.
        foreach (string s in tKonten)
        {
          ind++;
          if (s == sLast) break;
        }
        tVon = Global.gAusw.dVon;
        dDatum = Global.gAusw.dVon;
        Global.WriteProtokoll("RenewStartAuswertung Preloop: von " + Global.gAusw.dVon.ToString() + " bis " + Global.gAusw.dBis.ToString());
        string sLastInt = "";
        string sBeforeLastInt = "";
        // Walks interval by interval from dVon until the label equals sLast, so dDatum ends at the
        // start of that saved interval. If the walk passes today, the current interval's bounds
        // and label are used instead.
        while (newInt)
        {
          sLastInt = Global.Zeitabschnitt(dDatum, Global.gAusw.Darstellung);
          if (sLast == sLastInt) break;
          newInt = Berechnung.GetNextInterval(ref tVon, ref tBis, ref dDatum, Global.gAusw.dBis, Global.gAusw.Darstellung);
          if (dDatum > DateTime.Now)
          {
            dDatum = tVon;
            Global.gAusw.dBis = tBis;
            sLast = sLastInt;
            newInt = false;
          }
          else sBeforeLastInt = sLastInt;
        }
        Global.WriteProtokoll("RenewStartAuswertung letzte Bereich " + sLast);
        DateTime dFirst = Global.gAusw.dVon;
        // dVon is narrowed to the last saved interval so DoAuswertung recomputes only from there;
        // dFirst keeps the full start, which is restored before the merge and the save.
        Global.gAusw.dVon = dDatum;
        DateTime dNextToBis = default(DateTime);
        Berechnung.GetLastInterval(ref dNextToBis, Global.gAusw.dBis, Global.gAusw.Darstellung);
        string sSqlDatum = SQL.MakeSelectString(Global.gAusw.KontoID, dNextToBis, Global.gAusw.dBis);
        if (!Global.gAusw.Umbuchung) sSqlDatum = SQL.MakeSelectString_Umbuchung(sSqlDatum);
        bool bUse4Selection = false;
        // The query's record count is only written to the log.
        using (var rsDatum = new Mibelix.Banco.Db.RecordSet(sSqlDatum, Global.gDB))
        {
          bUse4Selection = true;
          Global.WriteProtokoll("RenewStartAuswertung Berechnen = " + (rsDatum.RecordCount > 0).ToString());
        }
        if (!bUse4Selection)
        {
          tVon = dDatum;
          Berechnung.GetNextInterval(ref tVon, ref tBis, ref dDatum, Global.gAusw.dBis, Global.gAusw.Darstellung);
          Global.gAusw.dBis = tBis;
          Global.gAusw.dVon = tVon;
        }
        Global.WriteProtokoll("RenewStartAuswertung DoAuswertung von " + Global.gAusw.dVon.ToString() + " bis " + Global.gAusw.dBis.ToString());
        // Its result becomes this method's return value; the merge below runs on the new cData
        // whether it is true or false.
        bRet = Berechnung.DoAuswertung(false);
        Global.WriteProtokoll("RenewStartAuswertung DoAuswertung End ");
        var datenZeile = new Mibelix.Banco.Auswertung.AuswDataTable();
        var ZeileDaten = new Mibelix.Banco.Auswertung.AuswDataRow();
        int iCountAusw = 0;
        string[] bRows = new string[iCount];
        Global.gAusw.dVon = dFirst;
        int iRows = 0;
        int iGridRows = 1;
        // Daten row n corresponds to cData row n-1, because row 0 holds the parameters. Each saved
        // row's first field must match the new row's first cell, compared as integers when it
        // parses as one and as trimmed text otherwise. Any mismatch returns false, so the caller
        // recalculates fully. Saved rows beyond the new row count are not checked.
        for (int zeilen = 1; zeilen < aRows.Count() - 1; zeilen++)
        {
          bRows = aRows[zeilen].Replace('\n', ' ').Split('\0');
          if (Global.gAusw.cData.Rows.Count > (zeilen - 1))
          {
            if (int.TryParse(bRows[0], out iRows))
            {
              int.TryParse(Global.gAusw.cData.Rows[zeilen - 1].Data(0).Data, out iGridRows);
              if (iRows != iGridRows)
              {
                Global.WriteProtokoll("RenewStartAuswertung: KtoNr Exit at " + zeilen.ToString() + ", >" + iRows.ToString() + "<, >" + iGridRows.ToString() + "<");
                return false;
              }
            }
            else
            {
              if (bRows[0].Trim() != Global.gAusw.cData.Rows[zeilen - 1].Data(0).Data.Trim())
              {
                Global.WriteProtokoll("RenewStartAuswertung: Exit at " + zeilen.ToString() + ", >" + bRows[0].Trim() + "<, >" + Global.gAusw.cData.Rows[zeilen - 1].Data(0).Data.Trim() + "<");
                return false;
              }
            }
          }
        }
        string[] tRows = new string[iCount];
        string[] tSQL = new string[iCount];
        string sWert = "";
        // First saved column to keep. With 15 label entries and 12 new intervals it is 15 - 12 - 1
        // = 2, never below 1, and it moves one further when that field of row iKonto is blank.
        int start = iCount - iIntervals - 1;
        if (start < 1) start = 1;
        bRows = aRows[iKonto].Replace('\n', ' ').Split('\0');
        if (bRows[start].Trim() == "") start++;
        double dWert = 0;
        string sSql = "";
        Global.WriteProtokoll("RenewStartAuswertung Data kombinieren: " + iKonto.ToString() + ": " + aRows.Count().ToString() + ": " + start.ToString() + ": " + ind.ToString());
        // Each merged row is built as the label cell of the new data, then the saved cells
        // start..ind-1, then the new cells 1..Columns-2. For example, start 2 and ind 12 keep ten
        // saved cells before the fresh ones.
        for (int zeilen = iKonto; zeilen < aRows.Count() - 1; zeilen++)
        {
          sSource = "Start Copy for row: " + zeilen.ToString();
          ZeileDaten = new Mibelix.Banco.Auswertung.AuswDataRow();
          Mibelix.Banco.Auswertung.AuswDataCell NeueSpalte;
          if (Global.gAusw.cData.Data(zeilen - 1) != null) NeueSpalte = Global.gAusw.cData.Data(zeilen - 1).Data(0);
          else NeueSpalte = new Mibelix.Banco.Auswertung.AuswDataCell();
          ZeileDaten.Add(NeueSpalte);
          bRows = aRows[zeilen].Replace('\n', ' ').Split('\0');
          tRows = (zeilen < aSQL.Count()  ) ? aSQL[zeilen].Replace('\n', ' ').Split('\0') :  new string[iCount];
          tSQL = (zeilen < aKey.Count()  ) ? aKey[zeilen].Replace('\n', ' ').Split('\0') :  new string[iCount];
          iCountAusw = 0;
          for (int spalte = start; spalte < ind; spalte++)
          {
            if (bRows.Count() > start)
            {
              sWert = bRows[spalte];
              sSql = spalte < tRows.Count()  ? tRows[spalte] : "";
              // Numeric saved values become value cells rounded to two decimals, and other text
              // becomes a text cell. Both carry the SQL stored in the same column of the SQL row.
              if (double.TryParse(sWert, out dWert)) NeueSpalte = new Mibelix.Banco.Auswertung.AuswDataCell(iCountAusw++, "", Math.Round(dWert,2), true, false, sSql);
              else NeueSpalte = new Mibelix.Banco.Auswertung.AuswDataCell(iCountAusw++, sWert, 0, false, false, sSql);
            }
            else NeueSpalte = new Mibelix.Banco.Auswertung.AuswDataCell(iCountAusw++, "", 0, false, false,"");
            ZeileDaten.Add(NeueSpalte);
          }
          sSource = "Start Add new Data for row " + zeilen.ToString();
          // The check is true when cData row zeilen-1 exists; its new cells, RowKey and RowData
          // are taken over, and otherwise the row is padded with empty cells.
          if (Global.gAusw.cData.Rows.Count >= zeilen)
          {
            for (int spalte = 1; spalte < Global.gAusw.cData.Columns - 1; spalte++)
            {
              NeueSpalte = Global.gAusw.cData.Data(zeilen - 1).Data(spalte);
              ZeileDaten.Add(NeueSpalte);
            }
            ZeileDaten.RowKey = Global.gAusw.cData.Data(zeilen - 1).RowKey;
            ZeileDaten.RowData = Global.gAusw.cData.Data(zeilen - 1).RowData;
          }
          else
          {
            for (int spalte = 1; spalte < Global.gAusw.cData.Columns - 1; spalte++)
            {
              NeueSpalte = new Mibelix.Banco.Auswertung.AuswDataCell(spalte, "", 0, false, false, "");
              ZeileDaten.Add(NeueSpalte);
            }
          }
          datenZeile.Add(ZeileDaten);
        }
        // Zeile Durch.-Summe berechnen
        Global.WriteProtokoll("RenewStartAuswertung Summe berechnen");
        var diese = false;
        // Variants other than those listed get no horizontal sum.
        switch (Global.gAusw.Variante)
        {
          case Global.eVariante.Kontostand:
          case Global.eVariante.EinAusGrafisch:
          case Global.eVariante.Prognose:
            datenZeile.SummeHorizontal();
            break;
          case Global.eVariante.KategorieVergleich:
            datenZeile.SummeHorizontal();
            break;
        }
        // Outline levels are copied by row index from the freshly computed data before that data
        // is replaced.
        for (int i2 = 0; i2 < Global.gAusw.cData.Count; i2++)
        {
          datenZeile.Rows[i2].Outlinelevel = Global.gAusw.cData.Rows[i2].Outlinelevel;
        }
        // From here on the chart and the save below work on the merged table.
        Global.gAusw.cData = datenZeile;
        Global.WriteProtokoll("RenewStartAuswertung Data kombinieren End");
        Chart.ZeigeChart(true, true, 1, 0, diese, null, Global.gChart);
        if (diese)
        {
          Mibelix.Banco.Auswertung.clsChartIntervals ci = new Mibelix.Banco.Auswertung.clsChartIntervals();
          ci.Index = Global.gAusw.cData.Columns - 1;
          ci.Interval = Global.gAusw.Data(0, ci.Index);
          Chart.ZeigeChartVergleich(ci, Global.gChart);
        }
        if (Global.gAusw.YZoomed)
        {
          // A zoomed Y axis is restored to the saved minimum and maximum.
          Global.gChart.ScaleChart(Global.gAusw.GrafikMin, Global.gAusw.GrafikMax, true);
        }
        Global.SetChartLookAndFeel();
        Global.WriteProtokoll("RenewStartAuswertung Data Chart zeigen");
        // Auswertung aktuelle Daten speichern
        iCount = Global.gAusw.cData.Rows.Count;
        int iSpalten = Global.gAusw.cData.Columns;
        int iZale = 1;
        string sRows = "";
        string sSQL2 = "";
        string sKey2 = "";
        // Each row is serialized as cells joined with '\0' plus a trailing '\0', with its SQL in
        // the same layout and its key as "RowKey;0;RowData". The results are written from index 1
        // on, so the parameters in row 0 stay untouched. SQL and key entries are only overwritten
        // where that index already exists.
        for (int iZeile = 0; iZeile < iCount; iZeile++)
        {
          sKey2 = Global.gAusw.cData.Rows[iZeile].RowKey.ToString() + ";0;" + Global.gAusw.cData.Rows[iZeile].RowData.ToString();
          sRows = "";
          sSQL2 = "";
          iCountAusw = 0;
          for (; iCountAusw < iSpalten; iCountAusw++)
          {
            sRows = sRows + Global.gAusw.cData.Data(iZeile).Data(iCountAusw).Data + "\0";
            sSQL2 = sSQL2 + Global.gAusw.cData.Rows[iZeile].Data(iCountAusw).SQL + "\0";
          }
          aRows[iZale] = sRows;
          if (iZale < aSQL.Count()) aSQL[iZale] = sSQL2;
          if (iZale < aKey.Count()) aKey[iZale] = sKey2;
          iZale++;
        }
        // The row is reopened by ID, and Daten is rejoined with "\r\n", which produces the leading
        // '\n' handled when these rows are read again. If the ID no longer exists, nothing is
        // written.
        var rs = new Mibelix.Banco.Db.RecordSet("SELECT * FROM Auswertungen WHERE ID = " + ID.ToString(), Global.gDB);
        rs.MoveFirst();
        if (!rs.EOF)
        {
          string sShstSQL = rs.GetValue("SQL");
          rs.SetValue("Daten", string.Join("\r\n", aRows));
          rs.SetValue("SQL", string.Join("\t", aSQL));
          rs.SetValue("Key", string.Join("\t", aKey));
          rs.Update();
        }
        rs.Close();
        Global.WriteProtokoll("RenewStartAuswertung aktuelle Daten gespeichert");
      }
      catch (Exception ex)
      {
        // sSource names the last merge stage reached, so the log shows where the failure happened;
        // the caller then falls back to a full recalculation.
        Global.WriteProtokoll("RenewStartAuswertung Catch: Pos = " + sSource);
        Global.WriteProtokoll("RenewStartAuswertung Catch: Dates = " + Global.gAusw.dVon.ToString() + " bis " + Global.gAusw.dBis.ToString());
        Global.WriteProtokoll("RenewStartAuswertung Catch: " + ex.ToString());
        return false;
      }
      Global.WriteProtokoll("RenewStartAuswertung End");
      return bRet;
    }

    // =======================================================================

    private static bool LoadAuswertung(string sData, string sSQL, string sKey, DateTime dVon, string sName)
    {
      bool bRet = false;
      // The notes setting is taken from the current user's option flag before the calculation.
      Global.gAusw.Notizen = Mibelix.Banco.Option.BralaLia.Serializer.CurUser.Option.Flag.AuswBuchDetailNotiz;
      // The range comes from gAusw, which the caller sets beforehand; nothing is computed or shown
      // when the turnover record set cannot be opened, and false is returned.
      if (Global.OpenUmsatzRecordset(Global.gAusw.KontoID,Global.gAusw.dVon,Global.gAusw.dBis, false))
      {
        Global.WriteProtokoll("LoadAuswertung Start");
        bRet = Berechnung.DoAuswertung(false);
        Global.WriteProtokoll("LoadAuswertung End");
        if (bRet)
        {
          Global.WriteProtokoll("ZeigeChart Start");
          Chart.ZeigeChart(true, true, 1, 0, Global.gAusw.Vergleich, null, Global.gChart);
          // In comparison mode the last column is shown as the comparison interval, with its label
          // taken from row 0.
          if (Global.gAusw.Vergleich)
          {
            Mibelix.Banco.Auswertung.clsChartIntervals ci = new Mibelix.Banco.Auswertung.clsChartIntervals();
            ci.Index = Global.gAusw.cData.Columns - 1;
            ci.Interval = Global.gAusw.Data(0, ci.Index);
            Chart.ZeigeChartVergleich(ci, Global.gChart);
          }
          if (Global.gAusw.YZoomed)
          {
            Global.gChart.ScaleChart(Global.gAusw.GrafikMin, Global.gAusw.GrafikMax, true);
          }
          Global.WriteProtokoll("ZeigeChart End");
          Global.SetChartLookAndFeel();
        }
      }
      return bRet;
    }

    //=======================================================

    private static bool LoadStandardStartAuswertung(Banco.Controls.MibelixChart mChart, bool bShowChart = true)
    {
      // Auswertung Start mit last 12 months
      try
      {
        // Without the Auswertung right, false is returned before any setup, and ShowProgress is
        // not reset.
        if (!Mibelix.Banco.Option.BralaLia.Rechte.HasRight(Mibelix.Banco.Option.BralaLia.mibelixRights.Auswertung, -1))
          return false;
        Global.WriteProtokoll("LoadStandardStartAuswertung Start");
        int iMonth = 12;
        DateTime dToday = DateTime.Today;
        Global.gAusw.Variante = Global.eVariante.Kontostand;
        // On the 17th of a month, AddDays(-16) gives the 1st of the current month and
        // AddMonths(-11) the 1st of the month eleven months earlier, so the range spans twelve
        // calendar months including the current partial one.
        Global.gAusw.dVon = dToday.AddDays(-dToday.Day + 1).AddMonths(-(iMonth - 1));
        Global.gAusw.dBis = dToday;
        Global.gAusw.Bereich = "letzte 12 Monate";
        Global.gAusw.KontoID = -1;
        Global.gAusw.Darstellung = 1;
        Global.gAusw.AktMonth = true;
        // A unique title is needed because the result is saved as a new Auswertung.
        Global.gAusw.Name = GetName("Start Auswertung ");
        Global.FillKonten();
        Global.gAusw.Waehrung = "EUR";
        Global.gAusw.NurSumme = true;
        mChart.BlackAndWhite = false;
        mChart.ShowLegend = false;
        mChart.ShowLabels = true;
        mChart.ShowPercent = false;
        mChart.ChartTypeAsInt = 0;
        Global.SetChartLookAndFeel();
        // jetzt die Werte berechnen
        if (bShowChart)
        {
          Global.WriteProtokoll("DoAuswertung Start");
          if (Berechnung.DoAuswertung(false))
          {
            Global.WriteProtokoll("DoAuswertung End");
            Chart.ZeigeChart(true, true, 1, 0, false, null, mChart);
            Global.SaveAuswertung(true);
          }
        }
        Global.ShowProgress = true;
        Global.WriteProtokoll("LoadStandardStartAuswertung End");
      }
      catch (Exception ex)
      {
        // Progress display is re-enabled before the error dialog, so it is not left off after an
        // exception.
        Global.ShowProgress = true;
        MessageBox.Show("Ein Fehler ist aufgetreten: " + Environment.NewLine + ex.ToString(), "Lade Standard Startauswertung", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
        return false;
      }
      return true;
    }

    //=======================================================

    private static string GetName(string sName)
    {
      int i = 1;
      string sAuswertung = sName;
      // Tries the name as given, then with 2, 3 and so on appended, because i is pre-incremented
      // from 1. "Start Auswertung " becomes "Start Auswertung 2" when the first name is taken. The
      // loop relies on existing rows having IDs greater than 0.
      while (AuswertungExists(sAuswertung) > 0)
      {
        sAuswertung = sName + (++i).ToString();
      }
      return sAuswertung;
    }

    //*****************************************
    private static int AuswertungExists(string sName)
    {
      // Single quotes are doubled so the name stays inside the SQL string literal. The name is
      // trimmed for the lookup, although GetName returns it with its trailing space.
      string sSQL = "Select * from Auswertungen where Titel = '" + sName.Trim().Replace("'", "''") + "'";
      int ID = 0;
      using (var rs = new Mibelix.Banco.Db.RecordSet(sSQL.ToString(), Global.gDB))
      {
        rs.MoveFirst();
        // Returns the ID of the first row with that title, or 0 when none exists.
        if (!rs.EOF) ID = rs.GetLong("ID");
      }
      return ID;
    }
    //-----------------------------------------
  }
}
