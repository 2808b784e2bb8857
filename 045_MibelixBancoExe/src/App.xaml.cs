using System;
using System.Windows;


namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
		[STAThread]
		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public static void Main()
		{
			// Anzeige einer Begrüssung
			// Der Bildpfad ist relativ zum Debug-Ordner, nicht Startpfad. Und angezeigt wird das Bild, wenn es von dort kommt.
			// Ich habe auch testsweise ein Bild in den Start-Ordner kopiert. Das wurde aber nicht angezeigt.
			// Zu beachten: Das Bild muß im Source-Browser dem Projekt hinzugefügt werden. In der Eigenschaftsliste dann
			// Kopieren in das Ausgabeverzeichnis: Beim Hinzufügen im Projektmappen-Explorer.
			System.Windows.SplashScreen splashScreen = new System.Windows.SplashScreen("images/splashscreen.png");
			splashScreen.Show(true);

			// Hier wird die Applikation gestartet.
			App app = new App();
			app.InitializeComponent();
			app.Run();
		}


	}
}
