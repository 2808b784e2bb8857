/*
 * Static helpers shared by the chipcard management windows. GetPIN and GetPUK show modal entry
 * dialogs owned by the given window and return the entered PIN, or an empty string when the dialog
 * is cancelled or throws. GetPUK also leaves the PUK and new PIN in gPUK and gPIN. WriteLog builds
 * its file path from gsPathAppData, so it relies on GetPIN or frmPIN's text constructor having
 * loaded that setting first.
 */
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Option;
using System;
using MsgBox = System.Windows.MessageBox;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Misc;

namespace Mibelix.Banco.ChipcardVerwaltung
{
   public static class Global
   {
      public static ePrgModus gPrgModus;
      public static string gPIN = "" ;
      public static string gPUK = "" ;
      public static string gsPathAppData;

      #region "Funktionen"
      public static string GetPIN(String Text, Window owner)
      {
         try
         {
            // Loads the log folder before the WriteLog calls below so their lines reach the
            // configured file.
            gsPathAppData = BralaLia.GetSetting(BralaLia.mibelixSettings.DataSigByPath);
            frmPIN ff = new frmPIN(Text);
            ff.Owner = owner;
            ff.ShowDialog();
            if (ff.DialogResult.Value)
            {
               WriteLog("GetPIN", "Eingabe", "Return PIN");
               return ff.PIN;
            }
            else
               WriteLog("GetPIN", "Eingabe", "Return No PIN");
         }
         catch { }

         // Reached on cancel and on any exception, which the empty catch swallows.
         return "";
      }

      public static string GetPUK(String Text, Window owner)
      {
         try
         {
            WriteLog("Verwaltung: PUK", "Get PUK", "Return");
            frmPUK ff = new frmPUK();
            ff.Owner = owner;
            ff.ShowDialog();
            // Both fields are cleared before the result is checked, so a cancelled dialog leaves
            // no PIN or PUK from an earlier call.
            gPIN = "" ;
            gPUK = "" ;
            if (ff.DialogResult.Value) 
            {
               gPUK = ff.PUK ;
               gPIN = ff.PIN ;
               return ff.PIN;
            }
         }
         catch { }

         return "";
      }

      public static void WriteLog(string sSection, string sOperation, string sText,bool Log=true)
      {
         try
         {
            // Time to milliseconds, two spaces, "cVerw", then section, operation and text joined
            // by " : ".
            string sLog = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff  ") + "cVerw " + sSection + " : " + sOperation + " : " + sText;
            if(Log){
               // Opened in append mode; a missing folder or locked file is dropped silently by the
               // catch.
               StreamWriter sw = new StreamWriter(gsPathAppData + "Chipcard.log", true);
               sw.WriteLine(sLog);
               sw.Close();
            }
         }
         catch { }
      }
      #endregion
   }
}
