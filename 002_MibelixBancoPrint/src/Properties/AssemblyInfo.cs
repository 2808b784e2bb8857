using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("MibelixBancoPrint")]
[assembly: AssemblyVersion("10.0.0.0")]
// Die Tests prüfen Seitenaufbau und Vorschau direkt.
[assembly: InternalsVisibleTo("Mibelix.Tests")]
