using System;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

//
// Allgemeine Informationen zu einer Assembly erhalten Sie durch die folgenden 
// Attribute. Ändern Sie diese Attributwerte, um diese Informationen anzupassen.
//
[assembly: AssemblyTitle("MibelixDbConvert")]

[assembly: AssemblyDescription("MIBELIX-BanCo Datenbank Reparatur-Tool")]
[assembly: AssemblyCompany("MIBELIX-Software GmbH")]
[assembly: AssemblyProduct("MibelixDbRepair")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Durch Festlegen von ComVisible auf "false" werden die Typen in dieser Assembly unsichtbar 
// für COM-Komponenten. Wenn Sie auf einen Typ in dieser Assembly von 
// COM aus zugreifen müssen, legen Sie das ComVisible-Attribut für diesen Typ auf "true" fest.
[assembly: ComVisible(false)]

[assembly: AssemblyVersion("10.0.4.0")]
[assembly: AssemblyFileVersionAttribute("10.0.4.0")]
