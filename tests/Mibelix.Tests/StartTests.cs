using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using Xunit;

namespace Mibelix.Tests
{
    /// <summary>
    /// Der Start des Hauptprogramms: App.Main zeigt images/splashscreen.png und öffnet über StartupUri
    /// das MainWindow. WPF läuft unter Mono nicht, daher werden die kompilierten Ressourcen geprüft.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void HauptprogrammEnthaeltSplashUndMainWindow()
        {
            Assembly exe = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MIBELIXBanCo10.exe"));
            var namen = new List<string>();
            using (Stream s = exe.GetManifestResourceStream("MIBELIXBanCo10.g.resources"))
            using (var reader = new ResourceReader(s))
                foreach (DictionaryEntry e in reader)
                    namen.Add((string)e.Key);
            Assert.Contains("images/splashscreen.png", namen);
            Assert.Contains("app.baml", namen);
            Assert.Contains("mainwindow.baml", namen);
            // Ressourcen, die der Code über /MIBELIXBanCo10;component/... lädt (früher AldaTra, GalbeTra, MibelixParser10)
            Assert.Contains("resources/mibelixbancostyles.baml", namen);
            Assert.Contains("forms/frmebicszusatz.baml", namen);
            Assert.Contains("images/plus.gif", namen);
            Assert.Contains("resources/left.png", namen);
        }
    }
}
