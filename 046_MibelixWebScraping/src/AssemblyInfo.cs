using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// Allgemeine Informationen über eine Assembly werden über die folgenden 
// Attribute gesteuert. Ändern Sie diese Attributwerte, um die Informationen zu modifizieren,
// die mit einer Assembly verknüpft sind.
[assembly: AssemblyTitle("Mibelix.WebScraping")]
[assembly: AssemblyDescription("WinForm and UserControl (MibelixWebView) using WebView2")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyProduct("Mibelix.WebScraping")]
[assembly: AssemblyCopyright("Copyright © Max Mustermann 2020")]
#if DEBUG 
//DebugVersion===============================================================================================
[assembly: AssemblyCompany("Debug-Version Beispiel-Verlag")]
#else
//ReleaseVersion===============================================================================================
[assembly: AssemblyCompany("Beispiel-Verlag")]
#endif
// Durch Festlegen von ComVisible auf FALSE werden die Typen in dieser Assembly
// für COM-Komponenten unsichtbar.  Wenn Sie auf einen Typ in dieser Assembly von 
// COM aus zugreifen müssen, legen Sie das ComVisible-Attribut für diesen Typ auf "true" fest.
[assembly: ComVisible(false)]

// Die folgende GUID bestimmt die ID der Typbibliothek, wenn dieses Projekt für COM verfügbar gemacht wird.
[assembly: Guid("89b51368-b5f9-4048-829a-9ad746440e11")]

// Versionsinformationen für eine Assembly bestehen aus folgenden vier Werten:
//
//      Hauptversion
//      Nebenversion 
//      Buildnummer
//      Revision
//
[assembly: AssemblyVersion("1.0.2.0")]
[assembly: AssemblyFileVersion("1.0.2.0")]
