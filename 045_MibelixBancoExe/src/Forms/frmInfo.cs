using System;
using System.Windows;
using System.Reflection;

using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Forms
{
 public partial class frmInfo: Mibelix.Banco.Exe.Forms.MibelixFormBase
 {
  public frmInfo ()
  {
   InitializeComponent ();

   tbBanco.Text     = Exe.Global.ProgrammName;
   tbVersion.Text   = "Version " + BralaLia.GetSetting (BralaLia.mibelixSettings.MibelixVersion);
   tbReg.Text       = Exe.Global.Comm.StatusText;
   tbCopyright.Text = "Copyright 2002-" + DateTime.Today.Year.ToString () + " | MIBELIX AG";
   tbExe.Text       = "Version der Exe: " + Assembly.GetExecutingAssembly ().GetName ().Version.ToString ();

   if (User.IsSqlServer)
   {
    tbSqlServer.Text = "SQL-Server-Datenbank" + Environment.NewLine + User.DbPath;
   }

   tbUnten.Add ("Ok",  "ok");
  }


  /// <summary>
  /// Every button key closes the window.
  /// </summary>
  private void tbUnten_Click (string key)
  {
   Close ();
  }
 }
}
