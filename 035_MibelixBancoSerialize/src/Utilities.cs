// Namensraum Mibelix.Banco.Utilities: CurrentUser.cs (wie auch Teile von 020 und 025)
// bindet ihn per using ein; der Serializer braucht nichts daraus und kein Ordner enthält ihn.
// Er wird hier nur deklariert.
namespace Mibelix.Banco.Utilities
{
}
