#region Using-Direktiven

using System.Windows;

#endregion Using-Direktiven

namespace TorreDor
{
    /// <summary>
    /// Interaktionslogik für "App.xaml"
    /// </summary>
    public partial class App : Application
    {
    }

}
