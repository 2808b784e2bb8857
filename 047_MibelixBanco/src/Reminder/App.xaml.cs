using System.Windows;

namespace Mibelix.Banco.Reminder
{
  /// <summary>
  /// Start des Reminders: öffnet das MainWindow (ein nicht leeres erstes Argument heißt automatischer Start).
  /// </summary>
  public partial class App : Application
  {
  }
}
