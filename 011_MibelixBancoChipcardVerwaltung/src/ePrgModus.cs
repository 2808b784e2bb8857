using System.Windows;

namespace Mibelix.Banco.ChipcardVerwaltung
{
   /// <summary>
   /// Values are not contiguous; code comparing or storing these must use the explicit numbers.
   /// </summary>
   public enum ePrgModus
   {
      Normal = 0,
      InitChip = 2,
      Chip = 4, 
      ChangePIN = 6,
      EntsperrenPIN = 7,
      AskPIN = 8,
      // Kurznamen der Aufrufer (Einrichtung 022): T = Transport-PIN ändern, E = leere Karte einrichten
      T = ChangePIN,
      E = InitChip
   }
}
