/*
 * Declares the autocomplete modes, with None as the default value.
 */
using System.Windows;

using Mibelix.Banco.Option;

namespace Mibelix.Banco.Grids
{
  public enum eAutoCompleteModus { None, Name, BLZ, BIC, Kat, Umbuch, UmbOff, Notiz };

} // Namespace
