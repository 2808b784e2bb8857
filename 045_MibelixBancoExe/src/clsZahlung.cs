/*
 * Turns the data of the payment form into database rows, and turns stored orders back into form
 * data. ZahlOfflineBuchung writes a turnover into Umsätze, plus a linked counter-turnover when
 * money is moved to another offline account. ZahlManuellAuftrag stores a dated or recurring order
 * in Bestand, and ZahlNeuOnlineAuftrag adds a row to Aufträge. ZahlNeuOfflineBuchung chooses
 * between the first two and then recalculates balances, while ZahlZeigeAuftrag uses
 * ZahlModusByKennung and ZahlZeigeTerminDaten to load an Aufträge row into the form. All methods
 * work on the active account and database held in User, and new rows get the highest existing ID
 * plus one.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;

using Microsoft.Win32;

using Mibelix.Banco.DockControls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.WpfControls;

using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;


namespace Mibelix.Banco.Exe
{
  internal static class clsZahlung
  {
    /// <summary>
    /// Keys for the extra tab beside the payment form; the chosen key is kept in the ZahlTabZusatz
    /// setting and is also used as the tab key in ZahlFillZusatzTab.
    /// </summary>
    public const string Z_FAV = "favs";
    public const string Z_EMP = "empf";
    public const string Z_UGE = "zahl";
    public const string Z_LAG = "last";
    public const string Z_UMS = "ums";
    /// <summary>
    /// Table name handed to FindLastID when a new Bestand row gets its ID.
    /// </summary>
    public const string Z_BEST = "Bestand";
    
    /// <summary>
    /// Buchung auf dem Konto anlegen
    /// </summary>
    /// <param name="Zahl">Zahlungsdaten in Zahlungsformular</param>
    /// <param name="KontoID">Aktuelle KontoID</param>
    public static void ZahlNeuOfflineBuchung(MibelixZahlform Zahl, int KontoID, bool bSplit)
    {
      // Offline booking needs the IDC_ONLY_OFFLINE right, and splitting also needs IDC_MENU_SPLIT;
      // without them the method returns without any message.
      if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.IDC_ONLY_OFFLINE)) return;
      if (bSplit)
      {
        if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.IDC_MENU_SPLIT)) return;
      }

      // A non-zero Turnus marks a recurring payment: it is first stored as a Bestand row, and due
      // dates are then booked from that row instead of writing a single turnover.
      if (Zahl.Turnus != 0) // z.B. monatlich
      {
        if (bSplit)
        {
          BralaLia.MsgBox("Ein splitten der Buchung ist bei vorhandenem Turnus (z.B. monatlich) nicht möglich.");
          return;
        }

        string sDatum;

        // Edit is false, so a new Bestand row is created and its ID returned; 0 means saving
        // failed, and then no past dates are booked.
        int BestID = ZahlManuellAuftrag(Zahl, false, 0);  // Bestand ist immer Kontoauszug

        if (BestID > 0)
        {
          // Dates are compared as strings, so AusfDatum must be in the same fixed-width form as
          // TodayHbci for the comparison to follow the calendar.
          if (string.Compare(Zahl.AusfDatum, Procs.MibelixProcs.TodayHbci()) < 0)
          {
            if (BralaLia.MsgBox("Das Start-Datum liegt in der Vergangenheit. Möchten Sie die Buchungen ab diesem Datum erzeugen?",
            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
              bool bEndeReached;
              Db.RecordSet rs = new RecordSet();
              if (clsDb.sucheBestand(BestID, rs))
              {
                // Books each stored date up to and including today: DoOfflineBuchung writes the
                // turnover for the current row, and DANextTermin moves the row on to its next date
                // and reports when the end date has been passed.
                do
                {
                  sDatum = rs.GetValue("AusfDatum");
                  if (string.Compare(sDatum, Procs.MibelixProcs.TodayHbci()) <= 0)
                  {
                    clsManuell.DoOfflineBuchung(rs);
                    clsManuell.DANextTermin(rs, out bEndeReached);
                  }
                  else
                  {
                    // A date after today ends the loop even before the end date is reached, so the
                    // remaining dates stay in the Bestand row.
                    break;
                  }
                }
                // Buchen beenden wenn das Datum des Termins > Letztmals ist
                while (!bEndeReached);
              }
            }
          }
        }
      }
      else // keine regelmäßige Überweisung
      {
        // A single payment is booked directly; if that fails, the method returns before balances
        // are recalculated.
        if (!ZahlOfflineBuchung(Zahl, bSplit))
          return;
      }

      // Runs after a recurring order as well as after a single booking, including when the user
      // declined to book past dates. It recomputes the balances of the active account and
      // refreshes the account list.
      Mibelix.Banco.Procs.MibelixProcs.UmsBerechneSaldoAb(User.AktivKontoId, User.Db);
      User.FillKonten();
    }

    /// <summary>
    /// Zahlungsauftrag in Aufträge-Tabelle einfügen
    /// </summary>
    /// <param name="zahlNeu">Zahlform</param>
    /// <param name="bSendNow">true -> Auftrag ist noch nicht gesendet</param>
    public static void ZahlNeuOnlineAuftrag(MibelixZahlform zahlNeu, bool bSendNow)
    {
      try
      {
        // The query on ID 0 only opens the table for AddNew; the new row gets its real ID further
        // down.
        RecordSet auftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
        auftr.AddNew();

        // Sammel forms are stored with the code HKIPZ and every other mode with HKCCS.
        if (zahlNeu.Modus == MibelixZahlform.MibelixZahlModus.Sammel)
          clsGVs.SetAuftrBaseData(auftr, "HKIPZ", User.AktivKontoId);
        else
          clsGVs.SetAuftrBaseData(auftr, "HKCCS", User.AktivKontoId);

        // The new ID is the highest existing ID plus one.
        auftr.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);

        // Status is set only when bSendNow is false: the SEND_NOW_DEFAULT flag then chooses 1,
        // otherwise 0. When bSendNow is true, this method leaves Status untouched.
        if (!bSendNow)
        {
          if (BralaLia.GetFlag(BralaLia.mibelixFlags.SEND_NOW_DEFAULT))
            auftr.SetLong("Status", 1);
          else
            auftr.SetLong("Status", 0);
        }

        auftr.SetValue("EmpfKonto", zahlNeu.EmpfKontoNr);
        auftr.SetValue("EmpfBLZ", zahlNeu.EmpfBLZ);
        auftr.SetValue("Name", zahlNeu.EmpfName);
        auftr.SetValue("Betrag", zahlNeu.Betrag);
        auftr.SetValue("Währung", zahlNeu.Währung);
        auftr.SetValue("Vwz", zahlNeu.Vwz);
        auftr.SetLong("KategorieID", zahlNeu.Kategorie);
        auftr.SetValue("TextSchl", zahlNeu.TextSchl);
        auftr.SetValue("EndToEndId", zahlNeu.EndToEndId);
        auftr.SetValue("Notiz", zahlNeu.Notiz);
        if (User.SaveBuch)
        {
          // Only the booking user is written, in the tab-separated form that AuftrGetSavedUser
          // reads back, because the send user is passed empty and dropped. Example: user "mm"
          // gives "UserBuch~mm\t".
          auftr.SetValue("Signatur", clsUserSave.AuftrSetSavedUser(User.UserName, "", User.SaveBuch, User.SaveSend));
        }
        auftr.Update();
        auftr.Close();
      }
      catch (Exception ex)
      {
        // Errors are shown and not passed on, so the caller cannot tell whether the order was
        // stored.
        MessageBox.Show(ex.Message, "ZahlNeuOnlineAuftrag");
      }
    }

    //-------------------------------------------------------------------------------
    public static string ZahlFillZusatzTab(MibelixDataGrid grdZusatz, MibelixTabs tabZusatz, bool bFavRechts)
    {
      // Fills grdZusatz with the list chosen by the ZahlTabZusatz setting and returns the heading
      // text for that list.
      string sText = "";
      string t = BralaLia.Setting.ZahlTabZusatz;

      if (string.IsNullOrEmpty(t))
      {
        // An empty setting falls back to favourites and writes that choice back into the setting.
        BralaLia.Setting.ZahlTabZusatz = Z_FAV;
        t = Z_FAV;
      }

      switch (t)
      {
        case Z_FAV:
          clsGrid.GridFillEmpfFav(grdZusatz);
          sText = "Favoriten: häufig verwendete Empfänger";
          break;
        case Z_EMP:
          clsGrid.GridFillEmpfZahl(grdZusatz);
          sText = "Alle Empfänger";
          break;
        case Z_UGE:
          Exe.Classes.clsGridAuftrag.GridFillAuftrZahlZusatz(grdZusatz, true);
          sText = "Gesendete Überweisungen";
          break;
        case Z_LAG:
          Exe.Classes.clsGridAuftrag.GridFillAuftrZahlZusatz(grdZusatz, false);
          sText = "Gesendete Lastschriften";
          break;
        case Z_UMS:
          clsGrid.GridFillUmsAktZahl(grdZusatz, User.AktivKontoId);
          sText = "Aktuellste Umsätze dieses Kontos";
          break;
        // For an unknown key the grid is not refilled and an empty heading is returned.
        default:
          break;
      }
      if (bFavRechts)
      {
        // The tab is selected with the same key as the list, so the tab keys have to match the Z_
        // constants.
        tabZusatz.SelectByKey(t);
      }
      return sText;
    }

    //-------------------------------------------------------------------------------
    public static void ZahlFavoritAdd(int ID)
    {
      // Favourite state lives in the Anzahl column of the Empfänger row: 10000 marks a favourite
      // and 0 removes it. If no row is found, nothing changes.
      RecordSet rs = new RecordSet();

      if (clsDb.SucheEmpfById(ID, rs))
      {
        // überall in den Empfängern den Wert setzen!   (dann auch dort gleich sichtbar)
        rs.SetLong("Anzahl", 10000);
        rs.Update();
        rs.Close();
      }
    }

    //-------------------------------------------------------------------------------
    public static void ZahlFavoritDel(List<int> IdList)
    {
      if (IdList != null && IdList.Count > 0)
      {
        RecordSet rs = new RecordSet();
        // One record set is reused for every ID; each row that is found is updated and closed
        // before the next search, and IDs without a row are skipped.
        for (int i = 0; i < IdList.Count; i++)
        {
          if (clsDb.SucheEmpfById(IdList[i], rs))
          {
            rs.SetLong("Anzahl", 0);
            rs.Update();
            rs.Close();
          }
        }
      }
    }

    //-------------------------------------------------------------------------------
    public static void ZahlFavoritDel(int ID)
    {
      // Zero and negative IDs are ignored.
      if (ID > 0)
      {
        RecordSet rs = new RecordSet();

        if (clsDb.SucheEmpfById(ID, rs))
        {
          // überall in den Empfängern den Wert setzen!   (dann auch dort gleich sichtbar)
          rs.SetLong("Anzahl", 0);
          rs.Update();
          rs.Close();
        }
      }
    }

    public static void ZahlEmpfDel(int ID)
    {
      // The row is deleted only after the user answers Yes.
      if (BralaLia.MsgBox("Möchten Sie diesen Empfänger löschen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        User.Db.Execute("DELETE FROM Empfänger WHERE ID = " + ID.ToString());
    }

    /// <summary>
    /// Loads a stored order into the form and returns its KontoID. It returns 0 when ID is 0 or no
    /// row exists, and KennungAuftrag and AuftrStatus change only when a row is found.
    /// </summary>
    public static int ZahlZeigeAuftrag(int ID, MibelixZahlform MibelixZahlFormular1, ref string KennungAuftrag, ref int AuftrStatus)
    {
      int KontoID = 0;

      if (ID != 0)
      {
        var rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = " + ID.ToString(), User.Db);

        if (!rs.EOF)
        {
          KontoID = rs.GetLong("KontoID");
          KennungAuftrag = rs.GetValue("Kennung");
          // The mode is set from the code first; the form is then cleared and filled field by
          // field.
          ZahlModusByKennung(MibelixZahlFormular1, KennungAuftrag);

          MibelixZahlFormular1.Clear(true);

          AuftrStatus = rs.GetLong("Status");

          MibelixZahlFormular1.EmpfName = rs.GetValue("Name");
          MibelixZahlFormular1.EmpfKontoNr = rs.GetValue("EmpfKonto");
          MibelixZahlFormular1.EmpfBLZ = rs.GetValue("EmpfBLZ");
          MibelixZahlFormular1.Währung = rs.GetValue("Währung");
          // An empty stored currency is shown as EUR.
          if (MibelixZahlFormular1.Währung == "") MibelixZahlFormular1.Währung = "EUR";
          MibelixZahlFormular1.Betrag = rs.GetValue("Betrag");
          MibelixZahlFormular1.Vwz = rs.GetValue("Vwz");
          MibelixZahlFormular1.TextSchl = rs.GetValue("TextSchl");
          MibelixZahlFormular1.Kategorie = rs.GetLong("KategorieID");
          MibelixZahlFormular1.MandatsRef = rs.GetValue("MandatsRef");
          MibelixZahlFormular1.GlaeubigerId = rs.GetValue("GläubigerID");
          MibelixZahlFormular1.EndToEndId = rs.GetValue("EndToEndId");
          MibelixZahlFormular1.Notiz = rs.GetValue("Notiz");

          // Today is the default execution date, and dated or recurring codes overwrite it below.
          MibelixZahlFormular1.AusfDatum = Procs.MibelixProcs.TodayHbci();

          // Recurring codes take start, end and interval from DatumVon, DatumBis, ZeitEinheit and
          // Turnus. Dated codes take AusfDatum, foreign codes put Memo into the DTAZV field, and
          // all other codes keep today.
          switch (KennungAuftrag)
          {
            case "HKCDE":
            case "HKDAE":
            case "HKDAN":
            case "HKCDN":
              ZahlZeigeTerminDaten(MibelixZahlFormular1, rs.GetValue("DatumVon"), rs.GetValue("DatumBis"), rs.GetValue("ZeitEinheit"), rs.GetLong("Turnus"), true);
              break;
            case "HKTUE":
            case "HKTUA":
            case "HKCSE":
              MibelixZahlFormular1.AusfDatum = rs.GetValue("AusfDatum");
              break;
            case "HKDSE":
            case "HKBSE":
            case "HKDSC":
              MibelixZahlFormular1.AusfDatum = rs.GetValue("AusfDatum");
              break;
            case "HKDDE":
            case "HKDDN":
              ZahlZeigeTerminDaten(MibelixZahlFormular1, rs.GetValue("DatumVon"), rs.GetValue("DatumBis"), rs.GetValue("ZeitEinheit"), rs.GetLong("Turnus"), true);
              break;
            case "HKAUB":
            case "HKAOM":
            case "HKSTP":
            case "HKAUP":
              MibelixZahlFormular1.DTAZV = rs.GetValue("Memo");

              if (KennungAuftrag == "HKAUP")
              {
                MibelixZahlFormular1.AuslandAUP = true;
              }
              else
              {
                MibelixZahlFormular1.AuslandAUP = false;
              }
              break;
            default:
              break;
          }

        }
        rs.Close();
      }
      return KontoID;
    }

    /// <summary>
    /// Unknown codes leave Modus and Typ unchanged; direct-debit codes also set Typ, and foreign
    /// codes set AuslandAUP only for HKAUP.
    /// </summary>
    public static void ZahlModusByKennung(MibelixZahlform MibelixZahlFormular1, string Kennung)
    {
      switch (Kennung)
      {
        case "HKCDE": // Überweisung terminiert
        case "HKCDN":
          MibelixZahlFormular1.Modus = MibelixZahlform.MibelixZahlModus.Normal;
          break;
        case "HKCSE": // Umbuchung terminiert
        case "HKCSA":
          MibelixZahlFormular1.Modus = MibelixZahlform.MibelixZahlModus.Umb;
          break;
        case "HKUEB":
        case "HKCCS":
          MibelixZahlFormular1.Modus = MibelixZahlform.MibelixZahlModus.Einzel;
          break;
        case "HKIPZ":
          MibelixZahlFormular1.Modus = MibelixZahlform.MibelixZahlModus.Sammel;
          break;
        case "HKUMB":  // Umbuchung allgemein
        case "HKCUM":
          MibelixZahlFormular1.Modus = MibelixZahlform.MibelixZahlModus.Umbucher;
          break;
        case "HKLAS":  // Lastschrift einzeln
        case "HKDSE":  // Lastschrift terminiert
        case "HKDDE":  // Lastschrift regelmäßig
          MibelixZahlFormular1.Modus = MibelixZahlform.MibelixZahlModus.DTA;
          MibelixZahlFormular1.Typ = MibelixZahlform.MibelixZahlTyp.Abbuchung;
          break;
        case "HKBSE":  // Bankeinzug terminiert
          MibelixZahlFormular1.Modus = MibelixZahlform.MibelixZahlModus.DTA;
          MibelixZahlFormular1.Typ = MibelixZahlform.MibelixZahlTyp.FirmenLend;
          break;
        case "HKDSC":  // G+V terminiert
          MibelixZahlFormular1.Modus = MibelixZahlform.MibelixZahlModus.DTA;
          MibelixZahlFormular1.Typ = MibelixZahlform.MibelixZahlTyp.G_V;
          break;
        case "HKAUB":
        case "HKAOM":
        case "HKSTP":
        case "HKAUP":
          MibelixZahlFormular1.Modus = MibelixZahlform.MibelixZahlModus.Ausland;
          MibelixZahlFormular1.AuslandAUP = Kennung == "HKAUP";
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Reverses the encoding written by ZahlManuellAuftrag: a weekly unit "W" becomes a negative
    /// Turnus, and any other unit stays positive. Example: ZeitEinheit "W" with Turnus 2 puts -2
    /// into the form.
    /// </summary>
    public static void ZahlZeigeTerminDaten(MibelixZahlform MibelixZahlFormular1, string Erstmals, string Letztmals, string ZeitEinheit, int Turnus, bool EditAuftrag = false, string KennungAuftrag = "")
    {
      MibelixZahlFormular1.AusfDatum = Erstmals;
      MibelixZahlFormular1.EndDatum = Letztmals;

      if (ZeitEinheit == "W")
        MibelixZahlFormular1.Turnus = -Turnus;
      else
        MibelixZahlFormular1.Turnus = Turnus;
    }

    public static void ZahlformSetIBANorKonto(MibelixZahlform MibelixZahlFormular1, string IBAN, string BIC)
    {
      // The IBAN goes into the account number field and the BIC into the bank code field.
      MibelixZahlFormular1.EmpfKontoNr = IBAN;
      MibelixZahlFormular1.EmpfBLZ = BIC;
    }

    /// <summary>
    /// Einen terminierten Auftrag aus der Zahlform anlegen
    /// </summary>
    /// <param name="BestandID"> Nur wenn Edit true: sonst wird ein neuer Datensatz angelegt</param>
    /// <returns>ID des neu angelegten Bestandsatzes, bei Edit 0</returns>
    public static int ZahlManuellAuftrag(MibelixZahlform Zahl, bool Edit, int BestandID)
    {
      string sDatum;
      int iID = 0;

      try
      {
        RecordSet rs = new RecordSet();
        // With Edit the existing row BestandID is overwritten and iID stays 0, so 0 comes back for
        // edits as well as for failures.
        if (Edit)
          rs.Open("SELECT * FROM Bestand WHERE ID = " + BestandID.ToString(), User.Db);
        else
        {
          rs.Open("SELECT * FROM Bestand WHERE ID = 0", User.Db);
          // The new ID is the highest Bestand ID plus one and is the value returned.
          iID = clsDb.FindLastID(Z_BEST) + 1;
          rs.AddNew();
          rs.SetLong("ID", iID);
        }
        // Every save sets Status 8, for new and edited rows alike.
        rs.SetLong("Status", 8);
        rs.SetLong("KontoID", User.AktivKontoId);
        rs.SetValue("EmpfKonto", Zahl.EmpfKontoNr);
        rs.SetValue("EmpfBLZ", Zahl.EmpfBLZ);
        rs.SetValue("Name", Zahl.EmpfName.Trim());

        // An incoming transfer of type Einzahlung is stored as negative by putting a minus in
        // front of the amount text. Example: "25,00" becomes "-25,00".
        if (Zahl.Modus == MibelixZahlform.MibelixZahlModus.UmbIn && Zahl.Typ == MibelixZahlform.MibelixZahlTyp.Einzahlung)
          // Umbuchung von Konto A auf KontoID soll negativ im KontoA angezeigt werden (im KontoID dann positiv)
          rs.SetValue("Betrag", "-" + Zahl.Betrag);
        else
          rs.SetValue("Betrag", Zahl.Betrag);

        rs.SetValue("Währung", Zahl.Währung);
        rs.SetValue("Vwz", Zahl.Vwz.Trim());
        rs.SetLong("Kategorie", Zahl.Kategorie);
        rs.SetValue("TextSchl", Zahl.TextSchl);
        rs.SetValue("EndToEndId", Zahl.EndToEndId);
        rs.SetValue("Notiz", Zahl.Notiz);

        // Only the Normal, UmbIn, Umb and DTA modes set Typ and dates; any other mode saves only
        // the shared fields above.
        switch (Zahl.Modus)
        {
          case MibelixZahlform.MibelixZahlModus.Normal:
          case MibelixZahlform.MibelixZahlModus.UmbIn:
            rs.SetLong("Typ", (int)Procs.MibelixProcs.BestandTyp.HKCDE);
            sDatum = Zahl.AusfDatum;
            rs.SetValue("Erstmals", sDatum);
            rs.SetValue("AusfDatum", sDatum);
            rs.SetValue("Letztmals", Zahl.EndDatum);

            // The sign of Turnus encodes the unit: 0 means no interval, a positive value means
            // months ("M"), and a negative value means weeks ("W") stored as its absolute value.
            // Example: -2 is stored as "W" and 2.
            if (Zahl.Turnus == 0)
            {
              rs.SetLong("Turnus", 0);
              rs.SetValue("ZeitEinheit", "");
            }
            else if (Zahl.Turnus > 0)
            {
              rs.SetValue("ZeitEinheit", "M");
              rs.SetLong("Turnus", Zahl.Turnus);
            }
            else
            {
              rs.SetValue("ZeitEinheit", "W");
              rs.SetLong("Turnus", Math.Abs(Zahl.Turnus));
            }
            break;
          // A dated transfer between own accounts gets only an execution date and no interval.
          case MibelixZahlform.MibelixZahlModus.Umb:
            rs.SetLong("Typ", (int)Procs.MibelixProcs.BestandTyp.HKCSE);
            sDatum = Zahl.AusfDatum;
            rs.SetValue("AusfDatum", sDatum);
            break;
          case MibelixZahlform.MibelixZahlModus.DTA:
            // Creditor ID and mandate reference are stored together in Memo, separated by a tab.
            rs.SetValue("Memo", Zahl.GlaeubigerId + "\t" + Zahl.MandatsRef);

            // Turnus 0 makes a single dated debit HKDSE with empty start, end and unit; any other
            // value makes a recurring debit HKDDE with the same interval encoding as above.
            if (Zahl.Turnus == 0)
            {
              rs.SetLong("Typ", (int)Procs.MibelixProcs.BestandTyp.HKDSE);
              sDatum = Zahl.AusfDatum;
              rs.SetValue("AusfDatum", sDatum);
              rs.SetValue("Erstmals", "");
              rs.SetValue("Letztmals", "");
              rs.SetValue("ZeitEinheit", "");
            }
            else
            {
              rs.SetLong("Typ", (int)Procs.MibelixProcs.BestandTyp.HKDDE);
              sDatum = Zahl.AusfDatum;
              rs.SetValue("Erstmals", sDatum);
              rs.SetValue("AusfDatum", sDatum);
              rs.SetValue("Letztmals", Zahl.EndDatum);

              if (Zahl.Turnus == 0)
              {
                rs.SetLong("Turnus", 0);
                rs.SetValue("ZeitEinheit", "");
              }
              else if (Zahl.Turnus > 0)
              {
                rs.SetValue("ZeitEinheit", "M");
                rs.SetLong("Turnus", Zahl.Turnus);
              }
              else
              {
                rs.SetValue("ZeitEinheit", "W");
                rs.SetLong("Turnus", Math.Abs(Zahl.Turnus));
              }
            }

            // The creditor ID is registered for the active account.
            User.GID.Add(Zahl.GlaeubigerId, User.AktivKontoId, User.Db);

            // Kennung follows Typ: FirmenLend gives HKBSE, G_V gives HKDSC, and any other type
            // gives HKDSE.
            if (Zahl.Typ == MibelixZahlform.MibelixZahlTyp.FirmenLend)
              rs.SetValue("Kennung", "HKBSE");
            else if (Zahl.Typ == MibelixZahlform.MibelixZahlTyp.G_V)
              rs.SetValue("Kennung", "HKDSC");
            else
              rs.SetValue("Kennung", "HKDSE");
            break;
        }

        rs.Update();

        // After saving, the reminder file is rewritten and DataChanged is set.
        clsManuell.WriteRemindDatei();

        User.DataChanged = true;

        return iID;
      }
      catch (Exception ex)
      {
        // On error the message is shown and 0 returned, so ZahlNeuOfflineBuchung books nothing.
        MessageBox.Show(ex.Message, "Zahlung: ManuellAuftrag");
        return 0;
      }
    }
    
    /// <summary>
    /// Offline-Buchung
    /// </summary>
    /// <param name="Zahl">Zahlungsformular</param>
    /// <param name="bSplit">true: erst Split öffnen (bei Retoure sinnvoll)</param>
    /// <returns>true für alles Ok.</returns>
    public static bool ZahlOfflineBuchung(MibelixZahlform Zahl, bool bSplit)
    {
      string sLastDate;
      int UmsatzID, i;
      string sSaldoAkt = "";

      int umbID;

      try
      {
        // prüfen, ob für den Kontoauszug schon Saldovortrag, Saldovortrag upd ... vorhanden ist

        sLastDate = Procs.MibelixProcs.GetLastUmsDatum(User.AktivKontoId, User.Db, User.IsSqlServer);

        // For an account with no turnovers yet, UmsOfflineSaldo is called first to set the opening
        // balance, which goes into SaldoVor of this first turnover. If that fails, false is
        // returned and nothing is written; later bookings leave SaldoVor empty.
        if (sLastDate == "")  // noch keine Umsätze auf dem Konto
        {
          if (clsUms.UmsOfflineSaldo(User.AktivKontoId, true))
            sSaldoAkt = User.AktivKonto.Saldo;
          else
            return false;
        }

        // From here sLastDate holds the form's execution date, used as booking, value and
        // evaluation date.
        sLastDate = Zahl.AusfDatum;

        // Umsatz auf dem Konto selber
        RecordSet ums = new RecordSet("SELECT * FROM Umsätze WHERE ID = 0", User.Db);
        ums.AddNew();
        // The new ID is kept in UmsatzID so the counter-turnover can be linked to it.
        UmsatzID = clsDb.FindLastID("Umsätze") + 1;
        ums.SetLong("ID", UmsatzID);
        ums.SetLong("KontoID", User.AktivKontoId);
        ums.SetValue("BLZ_Konto", Zahl.EmpfBLZ);
        ums.SetValue("KontoNummer", Zahl.EmpfKontoNr);
        // The account's own currency is always stored here, while Währung keeps the currency
        // entered in the form.
        ums.SetValue("KontoWährung", User.AktivKonto.KontoWährung); // immer die Währung des Kontos
        ums.SetValue("Name", Zahl.EmpfName);
        ums.SetValue("Währung", Zahl.Währung);

        ums.SetValue("Vwz", Zahl.Vwz);
        ums.SetValue("Buchungsdatum", sLastDate);
        ums.SetValue("WertstellungsDatum", sLastDate);
        ums.SetValue("AuswDatum", sLastDate);

        ums.SetValue("Buchungstext", "Offline-Buchung");
        ums.SetValue("BuchungsID", clsDb.GetNextBuchungsID(User.AktivKontoId, sLastDate));
        ums.SetLong("Status", 4); // Auftrag
        ums.SetLong("Kategorie", Zahl.Kategorie);

        // Umbuchung and Einzahlung store the amount with a leading minus; for Umbuchung the name
        // is replaced by the holder of the target account. All other types keep the amount as
        // entered.
        if (Zahl.Typ == MibelixZahlform.MibelixZahlTyp.Umbuchung)
        {
          ums.SetValue("Name", User.Konten.ItemByID(Zahl.UmbID).Inhaber);
          ums.SetValue("Betrag", "-" + Zahl.Betrag);
        }
        else if (Zahl.Typ == MibelixZahlform.MibelixZahlTyp.Einzahlung)
          ums.SetValue("Betrag", "-" + Zahl.Betrag);
        else
          ums.SetValue("Betrag", Zahl.Betrag);

        ums.SetValue("SaldoVor", sSaldoAkt);
        ums.SetValue("Notiz", Zahl.Notiz);

        ums.Update();
        ums.Close();
        // den neuen Umsatz wieder öffnen
        ums.Open("SELECT * FROM Umsätze WHERE ID = " + UmsatzID.ToString(), User.Db);
        User.DataChanged = true;

        if (bSplit)
        {
          clsUms.UmsSplitEdit(ums);
        }

        // evt. bei Umbuchung auf ein anderes Onlinekonto muss da auch noch eine Buchung vorgenommen werden
        if (Zahl.Typ == MibelixZahlform.MibelixZahlTyp.Umbuchung)
        {
          // im Zahlform ist umb_KontoID gesetzt
          // prüfen, ob es ein Offline-Konto ist: nur auf offline Konten darf umgebucht werden
          umbID = Zahl.UmbID;
          // A counter-turnover is written only when the target account exists and is an offline
          // account. For an online target a message is shown, and for a missing one nothing
          // happens; true is returned in both cases.
          KontoDaten kto = User.Konten.ItemByID(umbID);
          if (kto != null)
          {
            if (kto.KontoTyp == mibelixKontoTyp.OfflineKonto)
            {
              // Umbuchung im Zielkonto
              sSaldoAkt = "";

              // The same opening-balance rule applies to the target account; if it fails, true is
              // returned and the source turnover stays in place.
              if (Procs.MibelixProcs.GetLastUmsDatum(umbID, User.Db, User.IsSqlServer) == "")  // noch keine Umsätze auf dem Konto
              {
                if (clsUms.UmsOfflineSaldo(umbID, true))
                  sSaldoAkt = kto.Saldo;
                else
                  return true;
              }

              // Umsatz auf dem Umbuchungskonto
              ums.AddNew();
              i = clsDb.FindLastID("Umsätze") + 1;
              ums.SetLong("ID", i);
              ums.SetLong("KontoID", umbID);
              ums.SetValue("BLZ_Konto", User.AktivKonto.BLZ_Konto);
              ums.SetValue("KontoNummer", User.AktivKonto.KontoNummer);
              ums.SetValue("Name", User.AktivKonto.Inhaber);
              // The target gets the amount without a minus, the opposite sign to the source.
              // Example: form amount "50,00" gives "-50,00" on the source and "50,00" on the
              // target.
              ums.SetValue("Betrag", Zahl.Betrag);
              ums.SetValue("Währung", Zahl.Währung);
              ums.SetValue("Vwz", Zahl.Vwz);
              ums.SetValue("Buchungsdatum", sLastDate);
              ums.SetValue("WertstellungsDatum", sLastDate);
              ums.SetValue("AuswDatum", sLastDate);
              ums.SetValue("Buchungstext", "Offline-Buchung");
              ums.SetValue("BuchungsID", clsDb.GetNextBuchungsID(umbID, sLastDate));
              ums.SetLong("Status", 4); // Auftrag
              ums.SetLong("Kategorie", Zahl.Kategorie);
              ums.SetValue("Notiz", Zahl.Notiz);

              // The two turnovers point to each other through UmbID: the target gets UmsatzID
              // here, and the source gets i after it is reopened below. Example: source 100 and
              // target 101 give source UmbID 101 and target UmbID 100.
              ums.SetLong("UmbID", UmsatzID);
              ums.SetValue("SaldoVor", sSaldoAkt);
              ums.Update();

              // Target balances are recomputed from the booking date; the active account's
              // balances are recomputed later by ZahlNeuOfflineBuchung.
              Procs.MibelixProcs.UmsBerechneSaldoAb(umbID, User.Db, sLastDate);
              ums.Close();
              ums.Open("SELECT * FROM Umsätze WHERE ID = " + UmsatzID.ToString(), User.Db);

              if (!ums.EOF)
              {
                ums.SetLong("UmbID", i);
                ums.Update();
                ums.Close();
              }
              
              // The success message appears only while the UMBOFFL_TEXT flag is set.
              if (BralaLia.GetFlag(BralaLia.mibelixFlags.UMBOFFL_TEXT))
                BralaLia.MsgBox("Die Umbuchung wurde erfolgreich angelegt.", "Umbuchung", MessageBoxButton.OK, BralaLia.mibelixFlags.UMBOFFL_TEXT);
            }
            else
              BralaLia.MsgBox("Gegenkonto ist kein Offline-Konto", "OfflineBuchung");
          }
        }
        return true;  // alles Ok.
      }
      catch (Exception ex)
      {
        // The full exception text, including the stack trace, is shown, and false is returned.
        MessageBox.Show(ex.ToString(), "Zahlung: OfflineBuchung");
        return false;
      }
    }

  }
}
