using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Zeigt die Informationen der Bank zu einer Wertpapierorder, die erneut gesendet werden muss
    /// (HIWPO mit Nachbearbeitungspflicht), und fragt, ob sie gesendet werden soll; Result ist
    /// true, wenn der Benutzer bestätigt.
    /// </summary>
    public class frmInfos : Window
    {
        public bool Result { get; private set; }

        public frmInfos(MibelixSegment seg, MibelixHbciAuftrag auftr)
        {
            Title = "Wertpapierorder - Informationen des Instituts";
            Width = 520;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.NoResize;

            string text = "";
            foreach (Elements el in new Elements[] { Elements.WichtigeInformationen, Elements.Orderanzeigeinformation, Elements.Freitextmeldung, Elements.WeitereInformationen })
            {
                string wert = seg.GetValue(el);
                if (!string.IsNullOrEmpty(wert))
                    text += wert + System.Environment.NewLine;
            }
            if (text.Length == 0)
                text = "Das Institut verlangt, dass die Order erneut gesendet wird.";

            StackPanel panel = new StackPanel() { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock()
            {
                Text = (auftr != null && !string.IsNullOrEmpty(auftr.Text) ? auftr.Text + System.Environment.NewLine + System.Environment.NewLine : "") + text,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 12)
            });
            panel.Children.Add(new TextBlock() { Text = "Soll die Order erneut gesendet werden?", Margin = new Thickness(0, 0, 0, 12) });
            StackPanel knoepfe = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            Button ok = new Button() { Content = "Senden", Width = 90, Margin = new Thickness(0, 0, 8, 0), IsDefault = true };
            Button abbruch = new Button() { Content = "Abbrechen", Width = 90, IsCancel = true };
            ok.Click += delegate { Result = true; Close(); };
            abbruch.Click += delegate { Result = false; Close(); };
            knoepfe.Children.Add(ok);
            knoepfe.Children.Add(abbruch);
            panel.Children.Add(knoepfe);
            Content = panel;
        }
    }
}
