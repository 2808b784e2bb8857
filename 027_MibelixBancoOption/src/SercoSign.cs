// Namensraum Wizard.Struc.SercoSign: MibelixConfig.cs bindet ihn per using ein, benutzt aber
// nichts daraus; kein Ordner enthält ihn. Er wird hier nur deklariert.
namespace Wizard.Struc.SercoSign
{
}
