using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using Mibelix.Banco.Option;
using Xunit;

namespace Mibelix.Tests
{
    /// <summary>
    /// Die anderen Programme liegen neben MIBELIXBanCo10.exe (MibelixPaths nimmt dessen Ordner), unter dem Namen,
    /// mit dem das Hauptprogramm sie startet, und enthalten das Fenster, das ihr Start öffnet. Ihre Logik hängt an
    /// BralaLia, MibelixComm und 015 DBRepair, die unter Mono nicht laden (Felder mit WPF-Typen).
    /// </summary>
    public class ProgrammeTests
    {
        static readonly string Ausgabe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..",
            "045_MibelixBancoExe", "bin", Path.GetFileName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)));

        [Theory]
        [InlineData(BanCoKonstanten.PRG_FERNWARTUNG, "mainwindow.baml")]   // App: StartupUri="MainWindow.xaml"
        [InlineData(BanCoKonstanten.PRG_CHIPADMIN, "mainwindow.baml")]
        [InlineData("ConvertTo7.exe", "src/convertto/mainwindow.baml")]
        [InlineData("MibelixDbRepair.exe", "src/dbrepair/mainwindow.baml")]
        [InlineData("MibelixBancoFirstInit.exe", null)]                     // Konsole
        public void ProgrammLiegtNebenDemHauptprogramm(string exe, string fenster)
        {
            Assert.True(File.Exists(Path.Combine(Ausgabe, BanCoKonstanten.PROGRAM_FILE)));
            Assembly prg = Assembly.LoadFrom(Path.Combine(Ausgabe, exe));
            Assert.Contains(prg.GetReferencedAssemblies(), a => a.Name == "MIBELIXBanCo10");
            if (fenster == null) return;
            var namen = new List<string>();
            using (Stream s = prg.GetManifestResourceStream(prg.GetName().Name + ".g.resources"))
            using (var reader = new ResourceReader(s))
                foreach (DictionaryEntry e in reader)
                    namen.Add((string)e.Key);
            Assert.Contains(fenster, namen);
        }
    }
}
