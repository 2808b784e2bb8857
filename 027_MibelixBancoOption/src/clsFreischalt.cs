/*
 * Decides whether a program function is enabled for the current registration tier. The tier is
 * fetched once through MibelixComm and cached in static fields shared by all callers.
 * IsFunctionAllowed then checks the function against a series of tier blocks in turn and returns
 * true at the first block that lists it. Passing DoRefresh reloads the cache and returns false.
 * With ShowMsg set and no match, a not-available notice is shown, and if that notice returns true
 * the check runs once more without it.
 */
using System;
using Mibelix.Banco.Comm;

namespace Mibelix.Banco.Option
{
  static class clsFreischalt
  {
    /// <summary>
    /// Set true by ReadRegState and never reset here, so only the first check loads the state
    /// unless DoRefresh is passed.
    /// </summary>
    public static bool RegStateLoaded = false;
    /// <summary>
    /// Most blocks use &gt;= on this value and so rely on the numeric order of mibelixCommState.
    /// Several blocks also accept Test by equality, so Test passes those blocks wherever it sits in
    /// that order.
    /// </summary>
    public static mibelixCommState RegState = mibelixCommState.LiveVer0;
    /// <summary>
    /// Licensed EBICS module; it grants EBICS at any tier.
    /// </summary>
    public static bool RegModulEbics = false;
    /// <summary>
    /// Set by ReadRegState when a test registration is mapped to a real tier; read only for the
    /// UserFull notice.
    /// </summary>
    public static bool RegTest = false;

    /// <summary>
    /// ShowMsg affects only the UserFull trial notice and the final not-available notice; all other
    /// results are the same either way.
    /// </summary>
    public static bool IsFunctionAllowed(BralaLia.mibelixFunctions Funct, bool ShowMsg = false)
    {
      if (!RegStateLoaded)
      {
        ReadRegState();
      }

      // DoRefresh forces a reload even directly after the lazy load above, so a first call with
      // DoRefresh reads the state twice. It then skips every check and ends at the false return.
      if (Funct == BralaLia.mibelixFunctions.DoRefresh)
      {
        ReadRegState();
      }
      else
      {
        // KontenEasy is granted at every tier except UserBasic.
        if ((Funct == BralaLia.mibelixFunctions.KontenEasy) && (RegState != mibelixCommState.UserBasic))
        {
          return true;
        }

        //--------------- ab Semester
        if ((RegState >= mibelixCommState.Semester) || (RegState == mibelixCommState.Test))
        {
          // Online and DBPath are granted from Semester up and to Test.
          if ((Funct == BralaLia.mibelixFunctions.Online) ||
              (Funct == BralaLia.mibelixFunctions.DBPath)) return true;
        }

        //--------------- ab Einzelplatz
        if ((RegState >= mibelixCommState.SingleUser) || (RegState == mibelixCommState.Test))
        {
          // Ausland and KontenFull also appear in the Standard list, so the result does not depend
          // on which of the two blocks matches first.
          switch (Funct)
          {
            case BralaLia.mibelixFunctions.Ausland:
            case BralaLia.mibelixFunctions.KontenFull:
            case BralaLia.mibelixFunctions.UserFull:
              return true;
          }
        }

        //--------------- ab Standard
        if ((RegState >= mibelixCommState.Standard) || (RegState == mibelixCommState.Test))
        {
          // Handy is also listed in the SingleUserPlus block; for tiers that pass both
          // comparisons, the first match returns.
          switch (Funct)
          {
            case BralaLia.mibelixFunctions.ExportAll:
            case BralaLia.mibelixFunctions.KatEdit:
            case BralaLia.mibelixFunctions.Ausland:
            case BralaLia.mibelixFunctions.Auswertung:
            case BralaLia.mibelixFunctions.AutoAbruf:
            case BralaLia.mibelixFunctions.DepotShow:
            case BralaLia.mibelixFunctions.Handy:
            case BralaLia.mibelixFunctions.KontenFull:
            case BralaLia.mibelixFunctions.Kontoauszug:
            case BralaLia.mibelixFunctions.Kundenmeldung:
            case BralaLia.mibelixFunctions.LastCheck:
            case BralaLia.mibelixFunctions.Layout:
            case BralaLia.mibelixFunctions.Planung:
            case BralaLia.mibelixFunctions.RegelEdit:
            case BralaLia.mibelixFunctions.TerminManuel:
            case BralaLia.mibelixFunctions.Umbuchung:
            case BralaLia.mibelixFunctions.UmsVorschau:
            case BralaLia.mibelixFunctions.UmsEdit:
            case BralaLia.mibelixFunctions.ZahlPlatzhalter:
            case BralaLia.mibelixFunctions.ZahlVorlagen:
            case BralaLia.mibelixFunctions.LBSBauspar:
            case BralaLia.mibelixFunctions.ZahlEchtzeit:
            case BralaLia.mibelixFunctions.ZahlQRExport:
            case BralaLia.mibelixFunctions.EPay:
            case BralaLia.mibelixFunctions.KontenOffl:
            case BralaLia.mibelixFunctions.OnlTermin:
            case BralaLia.mibelixFunctions.LastTermin:
            case BralaLia.mibelixFunctions.Suchfunktion:
            case BralaLia.mibelixFunctions.UmsDruckAbsteigend:
              return true;
          }
        }

        //--------------- ab Premium
        if (RegState >= mibelixCommState.Premium)
        {
          // This block has no Test clause. A registration left as Test, because its test version
          // is below Semester and not Removed, is denied these functions.
          switch (Funct)
          {
            case BralaLia.mibelixFunctions.Vertraege:
            case BralaLia.mibelixFunctions.Archiv:
            case BralaLia.mibelixFunctions.Baufi:
            case BralaLia.mibelixFunctions.Budget:
            case BralaLia.mibelixFunctions.DepotFull:
            case BralaLia.mibelixFunctions.DruckAuszug:
            case BralaLia.mibelixFunctions.EmpfSkonto:
            case BralaLia.mibelixFunctions.ExpAuswCSV:
            case BralaLia.mibelixFunctions.ExpSpezial:   // ExportAdvanced: ab Profi (Global.FunctionText)
            case BralaLia.mibelixFunctions.ExpAZV:
            case BralaLia.mibelixFunctions.ExpTANListe:
            case BralaLia.mibelixFunctions.ExpQIF_OFX:
            case BralaLia.mibelixFunctions.Farben:
            case BralaLia.mibelixFunctions.Festgeld:
            case BralaLia.mibelixFunctions.Freistell:
            case BralaLia.mibelixFunctions.KontoMedien:
            case BralaLia.mibelixFunctions.Lastschrift:
            case BralaLia.mibelixFunctions.PayPal:
            case BralaLia.mibelixFunctions.PicIt:
            case BralaLia.mibelixFunctions.PlanZahl:
            case BralaLia.mibelixFunctions.Sammel:
            case BralaLia.mibelixFunctions.ShowMT942:
            case BralaLia.mibelixFunctions.Ssc:
            case BralaLia.mibelixFunctions.Ssc_DKB:
            case BralaLia.mibelixFunctions.Tagesgeld:
            case BralaLia.mibelixFunctions.Textbausteine:
            case BralaLia.mibelixFunctions.UmsDateiZuor:
            case BralaLia.mibelixFunctions.ZahlOffSplit:
            case BralaLia.mibelixFunctions.ZahlQRCode:
            case BralaLia.mibelixFunctions.ZahlSkontoText:
              return true;
          }
        }

        //--------------- ab Einzelplatz Premium oder Test
        if ((RegState == mibelixCommState.SingleUserPremium) ||
            (RegState == mibelixCommState.Test) ||
            (RegState == mibelixCommState.SingleUserPlus))
        {
          // USBVersion is matched by equality to these three states only. A tier higher in the
          // enum order, or Premium alone, does not get it here.
          switch (Funct)
          {
            case BralaLia.mibelixFunctions.USBVersion:
              return true;
          }
        }

        //--------------- ab USB
        if ((RegState >= mibelixCommState.SingleUserPlus))
        {
          // Everything from SQLServer down follows the existing Business note but sits in the same
          // case group, so it shares the SingleUserPlus threshold.
          switch (Funct)
          {
            case BralaLia.mibelixFunctions.ExpAutoADO:
            case BralaLia.mibelixFunctions.ExpFlexADO:
            case BralaLia.mibelixFunctions.FunctionKeys:
            case BralaLia.mibelixFunctions.Handy:
            case BralaLia.mibelixFunctions.KontoKarten:
            case BralaLia.mibelixFunctions.KontoListe:
            case BralaLia.mibelixFunctions.KontoLogos:
            case BralaLia.mibelixFunctions.KontoPopup:
            case BralaLia.mibelixFunctions.KontoQueue:
            case BralaLia.mibelixFunctions.KontoSplit:
            case BralaLia.mibelixFunctions.KonvDiba:
            case BralaLia.mibelixFunctions.KonvVoba:
            case BralaLia.mibelixFunctions.KonvWeb:
            case BralaLia.mibelixFunctions.Mobile:
            case BralaLia.mibelixFunctions.ProcessFile:
            case BralaLia.mibelixFunctions.RemoteOnline:
            case BralaLia.mibelixFunctions.RemoteUSB:
            case BralaLia.mibelixFunctions.RemoteWeb:
            case BralaLia.mibelixFunctions.UsbSync:
            case BralaLia.mibelixFunctions.AdoSync:
            case BralaLia.mibelixFunctions.OCRPDF:
            case BralaLia.mibelixFunctions.Dafue:
            case BralaLia.mibelixFunctions.GPZImport:
            // ab Business (Global.FunctionText; ohne eigenen Eintrag dort: dessen Vorgabe Business)
            case BralaLia.mibelixFunctions.SQLServer:
            case BralaLia.mibelixFunctions.ZahlZUGFeRD:
            case BralaLia.mibelixFunctions.Rechte:
            case BralaLia.mibelixFunctions.Kostenstellen:
            case BralaLia.mibelixFunctions.PlanEingang:
            case BralaLia.mibelixFunctions.Rechnungen:
            case BralaLia.mibelixFunctions.Wiederkehrend:
            case BralaLia.mibelixFunctions.GlaeubigerID:
            case BralaLia.mibelixFunctions.KontenGruppen:
            case BralaLia.mibelixFunctions.SammelEchtzeit:
            case BralaLia.mibelixFunctions.ZahlRechnungen:
            case BralaLia.mibelixFunctions.PrintAll:
            case BralaLia.mibelixFunctions.ExportCamt:
            case BralaLia.mibelixFunctions.ExportDatev:
            case BralaLia.mibelixFunctions.ImportAutoOrdner:
            case BralaLia.mibelixFunctions.ImportOpos:
            case BralaLia.mibelixFunctions.UmsShowFull:
            case BralaLia.mibelixFunctions.Zahlungsverkehr:
            case BralaLia.mibelixFunctions.SammelRueck:
            case BralaLia.mibelixFunctions.SammelSuche:
            case BralaLia.mibelixFunctions.ZahlDateiFreigabe:
            case BralaLia.mibelixFunctions.ActiveX:
            case BralaLia.mibelixFunctions.Kreditkartenabrechnungen:
            case BralaLia.mibelixFunctions.GetKryptoUmsatz:
              return true;

          }
        }

        // EBICS depends only on the module flag, not on RegState.
        if (RegModulEbics)
        {
          switch (Funct)
          {
            case BralaLia.mibelixFunctions.EBICS:
              return true;
          }
        }

        // For UserFull at Standard or above, the result is true whether or not the trial notice is
        // shown.
        if (Funct == BralaLia.mibelixFunctions.UserFull)
        {
          if (RegState >= mibelixCommState.Standard)
          {
            // The nested ifs have no braces: the notice needs both RegTest and ShowMsg, and the
            // return below runs in either case.
            if (RegTest)
              if (ShowMsg)
                BralaLia.MsgBox("Bitte beachten Sie: Wenn Sie sich nach der Testphase für die Basis-Version entscheiden, können Sie nur den ersten Benutzer nutzen.", "Neuer Benutzer");

            return true;
          }
        }

        //--------------- Update
        if (RegState == mibelixCommState.UpdateVersion)
        {
          // UpdateVersion gets KontenFull and UserFull through this block even if it fails the
          // earlier >= comparisons.
          switch (Funct)
          {
            case BralaLia.mibelixFunctions.KontenFull:
            case BralaLia.mibelixFunctions.UserFull:
              return true;
          }
        }

        // The recheck passes false, so it cannot show the notice again and recurses at most one
        // level. It uses the cached fields, which are not reloaded because RegStateLoaded is
        // already true.
        if (ShowMsg)
        {
          if (zeigeRegHinweis(Funct))
            return IsFunctionAllowed(Funct, false);
        }
      }

      // Reached for DoRefresh and whenever no block matched and no notice changed the outcome.
      return false;
    }

    //------------- private methods
    //---------------------------------------------------------------------------
    // Zeige RegHinweis
    //---------------------------------------------------------------------------
    private static bool zeigeRegHinweis(BralaLia.mibelixFunctions Funct)
    {
      // A fresh MibelixComm is created for each notice, and the ShowNotAvail result is returned
      // unchanged.
      MibelixComm c = new MibelixComm();
      return c.ShowNotAvail(Funct);
    }

    //---------------------------------------------------------------------------
    // Reg-Functions / Registrierungsstatus einlesen
    //---------------------------------------------------------------------------
    private static void ReadRegState()
    {
      // The registration state and module flags come from the comm object's User; any server error
      // is read from its Error.
      MibelixComm comm = new MibelixComm();

      RegState = mibelixCommState.LiveVer0;

      // The tier and EBICS flag are copied before the error check. On a fatal server error they
      // still hold what comm.User reported, and only the message is added.
      RegState = comm.User.State;
      RegModulEbics = comm.User.ModulAllowed(CommModule.ModulEbics);

      // A fatal server error shows its text and skips the test-version mapping, so RegState keeps
      // the raw value.
      if (comm.Error.Code == ApirErr.ServerErrorFatal)
        BralaLia.MsgBox(comm.Error.Text, "MsgBox.ReadRegState");
      else
      {
        // A test registration is mapped to its test version when that is Semester or above; for
        // example, testVer Standard sets RegState to Standard and RegTest to true. Removed maps to
        // Premium, and any other test version leaves RegState as Test.
        if (RegState == mibelixCommState.Test)
        {
          mibelixCommState testVer = comm.User.TestVer;
          if (testVer >= mibelixCommState.Semester)
          {
            RegState = testVer;
            RegTest = true;
          }
          else
            if (testVer == mibelixCommState.Removed)
          {
            RegState = mibelixCommState.Premium;
            RegTest = true;
          }
        }
      }

      // Set even after a fatal error, so a failed load is not retried until a DoRefresh call.
      RegStateLoaded = true;
    }
  }
}
