/*
 * Works out the folder holding the running assembly, records it under the current user's registry
 * key and in Setup.ini in the shared application-data folder, then derives the data, skin and
 * layout folders and checks for a USB.ini marker. ReadPaths must be called first, because Root,
 * FixData, Skin and Layouts stay null and IsUSBVersion stays false until it succeeds.
 */
using System;

namespace Mibelix.Banco.Option
{
  public class MibelixPaths
  {
    //--- public fields and properties
    public string Root;
    public string CurUser;
    public string AllUser;

    public string FixData;
    public string Skin;
    public string Layouts;

    public bool IsUSBVersion { get; set; } = false;

    //--- private consts
    const string REG_KEY = @"HKEY_CURRENT_USER\SOFTWARE\MIBELIX AG\MIBELIX-BanCo10";
    const string FIX_DATA = @"FixData\";
    const string SKIN_PATH = @"Skins\";
    const string LAYOUT_PATH = @"Layouts\";

    //------ public methods
    //---------------------------------------------------------------------------
    // Read & Write Paths
    //---------------------------------------------------------------------------
    public void ReadPaths()
    {
      // Location is the full path of the assembly file and GetDirectoryName drops the file name,
      // so C:\Prog\app.exe gives C:\Prog with no trailing backslash.
      string CurPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
      Microsoft.Win32.Registry.SetValue(REG_KEY, "Path", CurPath);

      string SetupFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\MibelixBanCo10";
      if (!System.IO.Directory.Exists(SetupFile))
      {
        System.IO.Directory.CreateDirectory(SetupFile);
      }

      clsINIFile.WriteIniValue(SetupFile + @"\Setup.ini", "Setup", "Path", CurPath);

      // read path
      if (System.IO.Directory.Exists(CurPath))
      {
        Root = CurPath;
        // The trailing backslash lets the folder constants be appended directly: C:\Prog becomes
        // C:\Prog\, so FixData is C:\Prog\FixData\.
        if (!Root.EndsWith(@"\")) Root += @"\";

        FixData = Root + FIX_DATA;
        Skin = Root + SKIN_PATH;
        // Built from Skin rather than Root, so layouts sit inside the skins folder, e.g.
        // C:\Prog\Skins\Layouts\.
        Layouts = Skin + LAYOUT_PATH;

        if (System.IO.File.Exists(Root + "USB.ini"))
        {
          // we are running local version
          IsUSBVersion = true;
        }
        else
        {
          IsUSBVersion = false;
          // "Local" is written only when USB.ini is absent, while "Path" is written on every call.
          Microsoft.Win32.Registry.SetValue(REG_KEY, "Local", CurPath);
        }
      }
      else
      {
        // When the folder is missing, only the message is shown and the path fields keep their
        // previous values.
        System.Windows.MessageBox.Show("Verzeichnis existiert nicht:" + Environment.NewLine + CurPath, "BralaLia.Paths.ReadPaths");
      }

    }
  }
}
