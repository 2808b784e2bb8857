using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using iTextSharp.text.pdf;
using Microsoft.Win32;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.QR
{
    public static class Global
    {
        public static Window Owner = null;
    }

    /// <summary>
    /// Zahlungsdaten eines QR-Codes (GiroCode nach EPC069-12) oder einer E-Rechnung. Betrag wie im
    /// Zahlformular als Text mit Komma ("12,34").
    /// </summary>
    public class MibelixQRDaten
    {
        public string Betrag { get; set; } = "";
        public string BIC { get; set; } = "";
        public string Empfaenger { get; set; } = "";
        public string IBAN { get; set; } = "";
        public string Referenz { get; set; } = "";
        public string VWZ { get; set; } = "";
        public string Waehrung { get; set; } = "EUR";

        /// <summary>
        /// Inhalt des GiroCodes: BCD, Version 002, UTF-8, SCT, BIC, Name, IBAN, Betrag mit Währung,
        /// Zweck (leer), Referenz, Verwendungszweck.
        /// </summary>
        public string ToGiroCode()
        {
            string betrag = "";
            double wert = MibelixProcs.BetragWert(Betrag ?? "");
            if (wert > 0)
                betrag = (string.IsNullOrEmpty(Waehrung) ? "EUR" : Waehrung) + wert.ToString("0.00", CultureInfo.InvariantCulture);
            return string.Join("\n", new[] { "BCD", "002", "1", "SCT", BIC ?? "", Empfaenger ?? "", (IBAN ?? "").Replace(" ", ""),
                betrag, "", Referenz ?? "", VWZ ?? "" });
        }

        /// <summary>
        /// Liest einen GiroCode; null, wenn der Text keiner ist.
        /// </summary>
        public static MibelixQRDaten FromGiroCode(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            string[] z = text.Replace("\r", "").Split('\n');
            if (z.Length < 7 || z[0].Trim() != "BCD" || z[3].Trim() != "SCT") return null;
            MibelixQRDaten d = new MibelixQRDaten();
            d.BIC = z[4].Trim();
            d.Empfaenger = z[5].Trim();
            d.IBAN = z[6].Replace(" ", "").Trim();
            if (z.Length > 7 && z[7].Trim().Length > 3)
            {
                d.Waehrung = z[7].Trim().Substring(0, 3);
                double wert;
                if (double.TryParse(z[7].Trim().Substring(3), NumberStyles.Float, CultureInfo.InvariantCulture, out wert))
                    d.Betrag = MibelixProcs.Betrag2String(wert);
            }
            if (z.Length > 9) d.Referenz = z[9].Trim();
            if (z.Length > 10) d.VWZ = z[10].Trim();
            return d;
        }

        /// <summary>
        /// Liest Zahlungsdaten aus einer ZUGFeRD/Factur-X-Rechnung (CII-XML): Verkäufer, IBAN, BIC,
        /// fälliger Betrag, Währung, Zahlungsreferenz (sonst Rechnungsnummer); null ohne IBAN.
        /// </summary>
        public static MibelixQRDaten FromZugferd(string xml)
        {
            XDocument doc = XDocument.Parse(xml);
            Func<string, XElement> erstes = n => doc.Descendants().FirstOrDefault(e => e.Name.LocalName == n);
            Func<XElement, string, string> unter = (p, n) => p == null ? "" : (p.Descendants().FirstOrDefault(e => e.Name.LocalName == n)?.Value ?? "").Trim();
            MibelixQRDaten d = new MibelixQRDaten();
            d.Empfaenger = unter(erstes("SellerTradeParty"), "Name");
            d.IBAN = unter(erstes("PayeePartyCreditorFinancialAccount"), "IBANID").Replace(" ", "");
            d.BIC = unter(erstes("PayeeSpecifiedCreditorFinancialInstitution"), "BICID");
            string waehrung = (erstes("InvoiceCurrencyCode")?.Value ?? "").Trim();
            if (waehrung != "") d.Waehrung = waehrung;
            double wert;
            if (double.TryParse((erstes("DuePayableAmount")?.Value ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out wert))
                d.Betrag = MibelixProcs.Betrag2String(wert);
            string nummer = unter(erstes("ExchangedDocument"), "ID");
            d.Referenz = (erstes("PaymentReference")?.Value ?? "").Trim();
            if (d.Referenz == "") d.Referenz = nummer;
            d.VWZ = nummer != "" ? "Rechnung " + nummer : "";
            return string.IsNullOrEmpty(d.IBAN) ? null : d;
        }
    }

    /// <summary>
    /// QR-Funktionen des Zahlformulars. Mit Zahlungsdaten zeigt das Fenster den GiroCode zum
    /// Abscannen. Mit einem Modus holt der Konstruktor die Daten gleich ein (ZahlDaten, null wenn
    /// nichts gefunden oder abgebrochen): PdfBild liest den QR-Code aus einem Bild oder den Bildern
    /// eines PDF, Zugferd die Rechnungsdaten aus einer E-Rechnung (PDF oder XML).
    /// </summary>
    public class MibelixQR : Window
    {
        public enum eModus { Scan, PdfBild, Zugferd, Apps }

        public MibelixQRDaten ZahlDaten { get; private set; }

        #region Konstruktor
        public MibelixQR(MibelixQRDaten daten)
        {
            Title = "QR-Code (GiroCode)";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = Global.Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            if (Global.Owner != null && Global.Owner.IsLoaded) Owner = Global.Owner;
            ZahlDaten = daten;

            var writer = new ZXing.BarcodeWriter
            {
                Format = ZXing.BarcodeFormat.QR_CODE,
                Options = new ZXing.QrCode.QrCodeEncodingOptions { Width = 300, Height = 300, Margin = 2, CharacterSet = "UTF-8", ErrorCorrection = ZXing.QrCode.Internal.ErrorCorrectionLevel.M }
            };
            System.Windows.Controls.Image img = new System.Windows.Controls.Image { Width = 300, Height = 300, Margin = new Thickness(8) };
            using (Bitmap bmp = writer.Write(daten.ToGiroCode()))
                img.Source = ToImageSource(bmp);
            Button cmdOk = new Button { Content = "Schließen", Width = 90, Margin = new Thickness(8), IsDefault = true, IsCancel = true };
            cmdOk.Click += (s, e) => Close();
            StackPanel sp = new StackPanel();
            sp.Children.Add(new TextBlock { Text = daten.Empfaenger + "\n" + daten.IBAN + "\n" + daten.Betrag + " " + daten.Waehrung, Margin = new Thickness(8, 8, 8, 0) });
            sp.Children.Add(img);
            sp.Children.Add(cmdOk);
            Content = sp;
        }

        public MibelixQR(eModus modus)
        {
            try
            {
                switch (modus)
                {
                    case eModus.PdfBild:
                        string datei = DateiWaehlen("PDF und Bilder|*.pdf;*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff");
                        if (datei != null) ZahlDaten = LeseQRAusDatei(datei);
                        if (datei != null && ZahlDaten == null)
                            MessageBox.Show("In der Datei wurde kein GiroCode gefunden.", "PDF/Bild");
                        break;
                    case eModus.Zugferd:
                        string rechnung = DateiWaehlen("E-Rechnung (PDF, XML)|*.pdf;*.xml");
                        if (rechnung != null) ZahlDaten = LeseZugferd(rechnung);
                        if (rechnung != null && ZahlDaten == null)
                            MessageBox.Show("In der Datei wurden keine Zahlungsdaten einer E-Rechnung gefunden.", "E-Rechnung");
                        break;
                    case eModus.Apps:
                        // Kopplung der App per QR-Code (031 QRWiz) mit einer neuen Installations-GUID
                        new Mibelix.Banco.QRWiz.MibelixQRApp(Guid.NewGuid().ToString()).ShowDialog();
                        break;
                    default:
                        // Die Kamera ist ein Gerät, das hier nicht da ist.
                        MessageBox.Show("Es wurde keine Kamera gefunden.", "QR-Code");
                        break;
                }
            }
            catch (Exception ex)
            {
                ZahlDaten = null;
                MessageBox.Show(ex.Message, "QR-Code");
            }
        }
        #endregion

        #region Lesen
        private static string DateiWaehlen(string filter)
        {
            OpenFileDialog dlg = new OpenFileDialog { Filter = filter, CheckFileExists = true };
            return dlg.ShowDialog() == true ? dlg.FileName : null;
        }

        /// <summary>
        /// Bilddatei: QR-Code darin lesen. PDF: die JPEG-Bilder aller Seiten der Reihe nach lesen.
        /// </summary>
        public static MibelixQRDaten LeseQRAusDatei(string datei)
        {
            IEnumerable<byte[]> bilder = datei.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)
                ? PdfBilder(datei) : new[] { File.ReadAllBytes(datei) };
            var reader = new ZXing.BarcodeReader { AutoRotate = true, Options = new ZXing.Common.DecodingOptions { TryHarder = true, PossibleFormats = new List<ZXing.BarcodeFormat> { ZXing.BarcodeFormat.QR_CODE } } };
            foreach (byte[] b in bilder)
            {
                try
                {
                    using (MemoryStream ms = new MemoryStream(b))
                    using (Bitmap bmp = new Bitmap(ms))
                    {
                        ZXing.Result r = reader.Decode(bmp);
                        MibelixQRDaten d = r == null ? null : MibelixQRDaten.FromGiroCode(r.Text);
                        if (d != null) return d;
                    }
                }
                catch
                {
                    // kein lesbares Bild: nächstes
                }
            }
            return null;
        }

        private static IEnumerable<byte[]> PdfBilder(string datei)
        {
            List<byte[]> liste = new List<byte[]>();
            PdfReader reader = new PdfReader(datei);
            for (int i = 1; i <= reader.NumberOfPages; i++)
            {
                PdfDictionary xobj = reader.GetPageN(i).GetAsDict(PdfName.Resources)?.GetAsDict(PdfName.Xobject);
                if (xobj == null) continue;
                foreach (PdfName key in xobj.Keys)
                {
                    PrStream s = PdfReader.GetPdfObject(xobj.Get(key)) as PrStream;
                    if (s != null && PdfName.Image.Equals(s.GetAsName(PdfName.Subtype)) && PdfName.Dctdecode.Equals(s.GetAsName(PdfName.Filter)))
                        liste.Add(PdfReader.GetStreamBytesRaw(s));
                }
            }
            reader.Close();
            return liste;
        }

        /// <summary>
        /// XML-Datei direkt, PDF über die eingebettete Rechnungs-XML (Factur-X/ZUGFeRD).
        /// </summary>
        public static MibelixQRDaten LeseZugferd(string datei)
        {
            if (!datei.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                return MibelixQRDaten.FromZugferd(File.ReadAllText(datei));
            PdfReader reader = new PdfReader(datei);
            try
            {
                PdfArray namen = reader.Catalog.GetAsDict(PdfName.Names)?.GetAsDict(PdfName.Embeddedfiles)?.GetAsArray(PdfName.Names);
                if (namen == null) return null;
                for (int i = 1; i < namen.Size; i += 2)
                {
                    PdfDictionary spec = namen.GetAsDict(i);
                    PrStream s = spec == null ? null : PdfReader.GetPdfObject(spec.GetAsDict(new PdfName("EF"))?.Get(PdfName.F)) as PrStream;
                    if (s == null) continue;
                    string xml = Encoding.UTF8.GetString(PdfReader.GetStreamBytes(s)).TrimStart('\uFEFF');
                    if (xml.Contains("CrossIndustryInvoice"))
                        return MibelixQRDaten.FromZugferd(xml);
                }
                return null;
            }
            finally
            {
                reader.Close();
            }
        }

        private static BitmapImage ToImageSource(Bitmap bmp)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.StreamSource = ms;
                bi.EndInit();
                return bi;
            }
        }
        #endregion
    }
}
