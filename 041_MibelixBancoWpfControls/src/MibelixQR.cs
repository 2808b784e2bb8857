/*
 * Holds the payment form's QR and e-invoice functions. MibelixQRDaten carries the payment fields
 * and converts them to and from GiroCode text or a ZUGFeRD/Factur-X invoice. MibelixQR either
 * draws those fields as a scannable QR image or, when built with a mode, asks for a file, extracts
 * payment data into ZahlDaten and closes itself at once. For a PDF the reader walks each page's
 * resources, including nested form XObjects, and turns embedded images into bytes that
 * System.Drawing can load, rebuilding raw pixels and fax data as grayscale PNG. The static
 * Global.Owner decides how the window is placed and owned.
 */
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
    /// <summary>
    /// Shared owner for every MibelixQR window; while it is null the window opens centred on the
    /// screen and has no owner.
    /// </summary>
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
        /// <summary>
        /// The fields start empty rather than null, but every setter accepts null, so the
        /// conversion methods still guard each field with ??.
        /// </summary>
        public string Betrag { get; set; } = "";
        public string BIC { get; set; } = "";
        public string Empfaenger { get; set; } = "";
        public string IBAN { get; set; } = "";
        public string Referenz { get; set; } = "";
        public string VWZ { get; set; } = "";
        /// <summary>
        /// EUR is the default here, and ToGiroCode also falls back to EUR when Waehrung has been
        /// set empty.
        /// </summary>
        public string Waehrung { get; set; } = "EUR";

        /// <summary>
        /// Inhalt des GiroCodes: BCD, Version 002, UTF-8, SCT, BIC, Name, IBAN, Betrag mit Währung,
        /// Zweck (leer), Referenz, Verwendungszweck.
        /// </summary>
        public string ToGiroCode()
        {
            // The amount line stays empty unless BetragWert yields a positive value, so a zero or
            // negative amount produces a GiroCode without an amount.
            string betrag = "";
            double wert = MibelixProcs.BetragWert(Betrag ?? "");
            // Example: if BetragWert reads "12,34" as 12.34 and Waehrung is EUR, the line becomes
            // "EUR12.34"; the invariant culture gives the decimal point that the code text uses.
            if (wert > 0)
                betrag = (string.IsNullOrEmpty(Waehrung) ? "EUR" : Waehrung) + wert.ToString("0.00", CultureInfo.InvariantCulture);
            // Null fields become empty lines so every field keeps its fixed position, which
            // FromGiroCode relies on; the IBAN loses its spaces.
            return string.Join("\n", new[] { "BCD", "002", "1", "SCT", BIC ?? "", Empfaenger ?? "", (IBAN ?? "").Replace(" ", ""),
                betrag, "", Referenz ?? "", VWZ ?? "" });
        }

        /// <summary>
        /// Liest einen GiroCode; null, wenn der Text keiner ist.
        /// </summary>
        public static MibelixQRDaten FromGiroCode(string text)
        {
            // Null or empty input yields null, just like any text that is not a GiroCode.
            if (string.IsNullOrEmpty(text)) return null;
            // Carriage returns are removed first, so CRLF and LF texts split into the same lines.
            string[] z = text.Replace("\r", "").Split('\n');
            // At least seven lines (up to the IBAN) are required; only the service tag and the SCT
            // identifier are checked, not the version or the character set line.
            if (z.Length < 7 || z[0].Trim() != "BCD" || z[3].Trim() != "SCT") return null;
            MibelixQRDaten d = new MibelixQRDaten();
            d.BIC = z[4].Trim();
            d.Empfaenger = z[5].Trim();
            d.IBAN = z[6].Replace(" ", "").Trim();
            // The amount line is optional and must hold more than three characters. For example,
            // "EUR12.34" gives Waehrung EUR, and the remainder 12.34 is parsed with invariant
            // culture and formatted back by Betrag2String. A bare "EUR" is skipped and the default
            // stays.
            if (z.Length > 7 && z[7].Trim().Length > 3)
            {
                d.Waehrung = z[7].Trim().Substring(0, 3);
                double wert;
                // If the remainder does not parse, Betrag stays empty even though Waehrung has
                // already been taken from the line.
                if (double.TryParse(z[7].Trim().Substring(3), NumberStyles.Float, CultureInfo.InvariantCulture, out wert))
                    d.Betrag = MibelixProcs.Betrag2String(wert);
            }
            if (z.Length > 9) d.Referenz = z[9].Trim();
            if (z.Length > 10) d.VWZ = z[10].Trim();
            return d;
        }

        /// <summary>
        /// Liest Zahlungsdaten aus einer ZUGFeRD-Rechnung mit 028 DalleTro, die Version nach dem
        /// Wurzelelement: CrossIndustryDocument 1.0, CrossIndustryInvoice 2.x/Factur-X. Empfänger,
        /// IBAN, BIC, Betrag, Währung, Zahlungsreferenz, Verwendungszweck; null ohne IBAN.
        /// </summary>
        public static MibelixQRDaten FromZugferd(string xml)
        {
            // XDocument.Parse throws on malformed XML; in the mode constructor that exception ends
            // in the message box.
            string wurzel = XDocument.Parse(xml).Root.Name.LocalName;
            // Any other root element gives version 0, which is passed on to DalleTro unchanged.
            int version = wurzel == "CrossIndustryDocument" ? 1 : wurzel == "CrossIndustryInvoice" ? 2 : 0;
            Mibelix.Banco.Parser.MibelixAuftrag a = new Mibelix.Banco.Parser.DalleTro(xml, version).ZahlDaten;
            // Without payment data or a payee IBAN there is nothing to pay, so the result is null.
            if (a == null || string.IsNullOrEmpty(a.GegenKonto.IBAN)) return null;
            MibelixQRDaten d = new MibelixQRDaten();
            d.Empfaenger = a.Empfaenger.Trim();
            // The IBAN is stored without spaces, as in FromGiroCode, so both sources fill the form
            // alike.
            d.IBAN = a.GegenKonto.IBAN.Replace(" ", "").Trim();
            d.BIC = (a.GegenKonto.BIC ?? "").Trim();
            // The invoice's currency replaces the EUR default only when it names one.
            if (!string.IsNullOrEmpty(a.Betrag.Waehrung)) d.Waehrung = a.Betrag.Waehrung.Trim();
            double wert;
            // The amount is parsed with invariant culture and formatted by Betrag2String; if it
            // does not parse, Betrag stays empty.
            if (double.TryParse((a.Betrag.Wert ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out wert))
                d.Betrag = MibelixProcs.Betrag2String(wert);
            d.Referenz = a.EndToEndID.Trim();
            d.VWZ = a.Verwendungszweck;
            return d;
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
        /// <summary>
        /// Scan has no case of its own in the mode constructor and falls into the default branch.
        /// </summary>
        public enum eModus { Scan, PdfBild, Zugferd, Apps }

        /// <summary>
        /// Set from the display constructor's argument or by the mode constructor. It is null after
        /// a cancelled dialog, a file without data, an exception, or the Apps mode.
        /// </summary>
        public MibelixQRDaten ZahlDaten { get; private set; }

        #region Konstruktor
        public MibelixQR(MibelixQRDaten daten)
        {
            Title = "QR-Code (GiroCode)";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            // With an owner set, the window centres on it even when the owner cannot become Owner
            // below.
            WindowStartupLocation = Global.Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            // WPF throws when Owner is set to a window that has not been shown yet, so an unloaded
            // Global.Owner only affects the start position.
            if (Global.Owner != null && Global.Owner.IsLoaded) Owner = Global.Owner;
            ZahlDaten = daten;

            // The code is 300×300 with a margin of two modules and error correction level M,
            // encoded as UTF-8 to match the character set line "1" that ToGiroCode writes.
            var writer = new ZXing.BarcodeWriter
            {
                Format = ZXing.BarcodeFormat.QR_CODE,
                Options = new ZXing.QrCode.QrCodeEncodingOptions { Width = 300, Height = 300, Margin = 2, CharacterSet = "UTF-8", ErrorCorrection = ZXing.QrCode.Internal.ErrorCorrectionLevel.M }
            };
            System.Windows.Controls.Image img = new System.Windows.Controls.Image { Width = 300, Height = 300, Margin = new Thickness(8) };
            // The GDI bitmap is disposed right after conversion; ToImageSource copies it into a
            // WPF image that no longer needs it.
            using (Bitmap bmp = writer.Write(daten.ToGiroCode()))
                img.Source = ToImageSource(bmp);
            // IsDefault and IsCancel let both Enter and Escape close the window.
            Button cmdOk = new Button { Content = "Schließen", Width = 90, Margin = new Thickness(8), IsDefault = true, IsCancel = true };
            cmdOk.Click += (s, e) => Close();
            StackPanel sp = new StackPanel();
            // Payee, IBAN and amount with currency are shown as text on separate lines above the
            // code.
            sp.Children.Add(new TextBlock { Text = daten.Empfaenger + "\n" + daten.IBAN + "\n" + daten.Betrag + " " + daten.Waehrung, Margin = new Thickness(8, 8, 8, 0) });
            sp.Children.Add(img);
            sp.Children.Add(cmdOk);
            Content = sp;
        }

        /// <summary>
        /// All work happens inside the constructor: it shows the dialogs, fills ZahlDaten and
        /// closes, so the caller reads ZahlDaten right after new without calling Show.
        /// </summary>
        public MibelixQR(eModus modus)
        {
            // Exceptions from file reading or parsing are caught here, so the caller only ever
            // gets data or null.
            try
            {
                switch (modus)
                {
                    case eModus.PdfBild:
                        // A cancelled dialog returns null and leaves ZahlDaten null.
                        string datei = DateiWaehlen("PDF und Bilder|*.pdf;*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff");
                        if (datei != null) ZahlDaten = LeseQRAusDatei(datei);
                        // A message appears only when a file was picked but yielded nothing;
                        // cancelling the dialog stays silent.
                        if (datei != null && ZahlDaten == null)
                            MessageBox.Show("In der Datei wurde kein GiroCode gefunden.", "PDF/Bild");
                        break;
                    case eModus.Zugferd:
                        string rechnung = DateiWaehlen("E-Rechnung (PDF, XML)|*.pdf;*.xml");
                        if (rechnung != null) ZahlDaten = LeseZugferd(rechnung);
                        if (rechnung != null && ZahlDaten == null)
                            MessageBox.Show("In der Datei wurden keine Zahlungsdaten einer E-Rechnung gefunden.", "E-Rechnung");
                        break;
                    // Every call creates a new GUID and shows MibelixQRApp modally; ZahlDaten is
                    // not set in this mode.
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
                // Clears any data set before the exception, so a partial result is never returned.
                ZahlDaten = null;
                MessageBox.Show(ex.Message, "QR-Code");
            }
            // Mit einem Modus wird dieses Fenster nie gezeigt: schließen, sonst zählt es in
            // Application.Windows und das Hauptprogramm endet nicht mit seinem letzten Fenster.
            Close();
        }
        #endregion

        #region Lesen
        /// <summary>
        /// Returns the chosen path, or null on cancel; CheckFileExists makes the dialog refuse
        /// names of files that do not exist.
        /// </summary>
        private static string DateiWaehlen(string filter)
        {
            OpenFileDialog dlg = new OpenFileDialog { Filter = filter, CheckFileExists = true };
            return dlg.ShowDialog() == true ? dlg.FileName : null;
        }

        /// <summary>
        /// Bilddatei: QR-Code darin lesen. PDF: die Bilder aller Seiten der Reihe nach lesen.
        /// </summary>
        public static MibelixQRDaten LeseQRAusDatei(string datei)
        {
            // A PDF is recognised by its extension alone; any other file is read whole as one
            // image. A PDF's images are all collected before decoding starts.
            IEnumerable<byte[]> bilder = datei.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)
                ? PdfBilder(datei) : new[] { File.ReadAllBytes(datei) };
            // One reader serves all images: QR only, with AutoRotate and TryHarder to find codes
            // on rotated or scanned pages.
            var reader = new ZXing.BarcodeReader { AutoRotate = true, Options = new ZXing.Common.DecodingOptions { TryHarder = true, PossibleFormats = new List<ZXing.BarcodeFormat> { ZXing.BarcodeFormat.QR_CODE } } };
            // The first image that decodes to a valid GiroCode wins; QR codes that are not
            // GiroCodes are passed over and the search goes on.
            foreach (byte[] b in bilder)
            {
                try
                {
                    // Bitmap throws on bytes it cannot load; the catch below then moves on to the
                    // next image.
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
            // Null when no image held a GiroCode, including a PDF without images.
            return null;
        }

        private static IEnumerable<byte[]> PdfBilder(string datei)
        {
            List<byte[]> liste = new List<byte[]>();
            PdfReader reader = new PdfReader(datei);
            // iText numbers pages from 1; each page's resource dictionary starts the walk at depth
            // 0.
            for (int i = 1; i <= reader.NumberOfPages; i++)
                PdfBilder(reader.GetPageN(i).GetAsDict(PdfName.Resources), liste, 0);
            // The images have already been copied into the list as byte arrays, so the reader can
            // be closed before decoding.
            reader.Close();
            return liste;
        }

        /// <summary>
        /// Die Bilder der XObjects einer Ressourcen-Liste, auch die in Formularen (Form XObjects).
        /// </summary>
        private static void PdfBilder(PdfDictionary res, List<byte[]> liste, int tiefe)
        {
                // A missing resource or XObject dictionary ends this level. Forms are followed
                // only through depths 0 to 10, which also stops forms that refer to each other.
                PdfDictionary xobj = res?.GetAsDict(PdfName.Xobject);
                if (xobj == null || tiefe > 10) return;
                foreach (PdfName key in xobj.Keys)
                {
                    // Each entry is resolved through indirect references; entries that are not
                    // streams become null and are skipped.
                    PrStream s = PdfReader.GetPdfObject(xobj.Get(key)) as PrStream;
                    // A form is searched with its own resources; the check below then skips it
                    // because it is not an image.
                    if (s != null && PdfName.Form.Equals(s.GetAsName(PdfName.Subtype)))
                        PdfBilder(s.GetAsDict(PdfName.Resources), liste, tiefe + 1);
                    if (s == null || !PdfName.Image.Equals(s.GetAsName(PdfName.Subtype)))
                        continue;
                    // JPEG (DCT) ist selbst eine Bilddatei; Flate/LZW/unkomprimiert und Fax (CCITT)
                    // sind Rohpixel. JPEG 2000 kann System.Drawing nicht lesen.
                    PdfObject filter = PdfReader.GetPdfObject(s.Get(PdfName.Filter));
                    // An image that fails to convert is dropped without stopping the others.
                    try
                    {
                        // Filterliste (z.B. [/ASCII85Decode /FlateDecode]): das Bild bestimmt der letzte
                        if (filter is PdfArray a) filter = a.GetAsName(a.Size - 1);
                        // DCT data is taken undecoded. Flate, LZW or no filter are decoded by
                        // iText and rebuilt as PNG, CCITT goes through PdfFax first, and any other
                        // filter adds nothing.
                        if (PdfName.Dctdecode.Equals(filter))
                            liste.Add(PdfReader.GetStreamBytesRaw(s));
                        else if (filter == null || PdfName.Flatedecode.Equals(filter) || PdfName.Lzwdecode.Equals(filter))
                            liste.Add(PdfRohbild(s, PdfReader.GetStreamBytes(s)));
                        else if (PdfName.Ccittfaxdecode.Equals(filter))
                            liste.Add(PdfRohbild(s, PdfFax(s)));
                    }
                    catch { /* Bild, das das Lesen nicht kennt: nächstes */ }
                }
        }

        /// <summary>
        /// Rohpixel eines PDF-Bildes (Grau, RGB, CMYK, ICC, indiziert; 1 bis 8 Bit, auch Bildmaske)
        /// als PNG in Graustufen, was für den QR-Code genügt.
        /// </summary>
        private static byte[] PdfRohbild(PrStream s, byte[] daten)
        {
            // Width and height are required; a missing entry throws, and PdfBilder's catch skips
            // the image.
            int w = s.GetAsNumber(PdfName.Width).IntValue, h = s.GetAsNumber(PdfName.Height).IntValue;
            // An image mask is always read as one 1-bit component, whatever BitsPerComponent says.
            bool bMaske = s.GetAsBoolean(PdfName.Imagemask)?.BooleanValue == true;
            int bpc = bMaske ? 1 : (s.GetAsNumber(PdfName.Bitspercomponent)?.IntValue ?? 8);
            PdfObject cs = PdfReader.GetPdfObject(s.Get(PdfName.Colorspace));
            byte[] palette = null;
            int n = bMaske ? 1 : Komponenten(cs), nPalette = 0;
            // An indexed space is [/Indexed base hival lookup]: each pixel is one index, and the
            // palette holds one byte per base component for each entry. The lookup table is either
            // a stream or a string.
            if (cs is PdfArray && PdfName.Indexed.Equals(((PdfArray)cs).GetAsName(0)))
            {
                nPalette = Komponenten(PdfReader.GetPdfObject(((PdfArray)cs).GetDirectObject(1)));
                PdfObject lookup = PdfReader.GetPdfObject(((PdfArray)cs).GetDirectObject(3));
                palette = lookup is PrStream ? PdfReader.GetStreamBytes((PrStream)lookup) : ((PdfString)lookup).GetBytes();
                n = 1;
            }
            PdfArray decode = s.GetAsArray(PdfName.Decode);
            // A Decode array starting above 0, such as [1 0], flips every sample, so v becomes max
            // - v.
            bool bInvers = decode != null && decode.GetAsNumber(0)?.FloatValue > 0;
            // Rows are padded to whole bytes: for example, w=10, n=1, bpc=1 gives (10+7)/8 = 2
            // bytes per row. max is the largest sample, 255 at 8 bits and 1 at 1 bit.
            int zeile = (w * n * bpc + 7) / 8, max = (1 << bpc) - 1;
            using (Bitmap bmp = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                var bd = bmp.LockBits(new Rectangle(0, 0, w, h), System.Drawing.Imaging.ImageLockMode.WriteOnly, bmp.PixelFormat);
                // GDI rows are padded to a multiple of 4 bytes, so pixels are addressed through
                // bd.Stride rather than w*3.
                byte[] pixel = new byte[bd.Stride * h];
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        int[] c = new int[n];
                        for (int k = 0; k < n; k++)
                        {
                            // Bit offset within the row, then the byte. For example, with bpc=1
                            // and x=9 the offset is bit 9, the byte is y*zeile+1, and the shift
                            // 8-1-1=6 picks its second-highest bit. Samples beyond the data read
                            // as 0.
                            int bit = (x * n + k) * bpc, b = y * zeile + bit / 8;
                            int v = b < daten.Length ? (daten[b] >> (8 - bpc - bit % 8)) & max : 0;
                            c[k] = bInvers ? max - v : v;
                        }
                        int grau;
                        if (palette != null)
                        {
                            // Palette entry at c[0]*nPalette: three or more bytes are averaged
                            // from the first three, one byte is used as is, and an index past the
                            // table gives white.
                            int p = c[0] * nPalette;
                            grau = p + nPalette <= palette.Length ? (nPalette >= 3 ? (palette[p] + palette[p + 1] + palette[p + 2]) / 3 : palette[p]) : 255;
                            // A CMYK palette darkens the CMY average by K and clamps the result at
                            // 0.
                            if (nPalette == 4) grau = Math.Max(0, 255 - grau - palette[p + 3]);
                        }
                        else
                        {
                            // Scales to 0..255: a 1-bit sample of 1 gives 255 and 0 gives 0; RGB
                            // uses the plain mean of its three channels.
                            grau = (n >= 3 ? (c[0] + c[1] + c[2]) / 3 : c[0]) * 255 / max;
                            // CMYK is converted the same way as CMYK palette entries, with K
                            // scaled to 0..255 first.
                            if (n == 4) grau = Math.Max(0, 255 - grau - c[3] * 255 / max);
                        }
                        // Each pixel takes three bytes; writing the same value to all three makes
                        // it gray.
                        int o = y * bd.Stride + x * 3;
                        pixel[o] = pixel[o + 1] = pixel[o + 2] = (byte)grau;
                    }
                // The whole buffer is copied in one call before UnlockBits; PNG keeps the pixels
                // lossless for the QR decoder.
                System.Runtime.InteropServices.Marshal.Copy(pixel, 0, bd.Scan0, pixel.Length);
                bmp.UnlockBits(bd);
                using (MemoryStream ms = new MemoryStream())
                {
                    bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Fax-Bild (CCITT Gruppe 3/4 nach /K) als 1-Bit-Rohpixel, 0 = schwarz wie ohne /BlackIs1.
        /// </summary>
        private static byte[] PdfFax(PrStream s)
        {
            int w = s.GetAsNumber(PdfName.Width).IntValue, h = s.GetAsNumber(PdfName.Height).IntValue;
            PdfDictionary p = s.GetAsDict(PdfName.Decodeparms);
            // Following the PDF rules, K below 0 is Group 4, K = 0 is Group 3 one-dimensional, and
            // K above 0 is Group 3 two-dimensional; a missing K counts as 0.
            int k = p?.GetAsNumber(PdfName.K)?.IntValue ?? 0;
            // The output holds h rows padded to whole bytes, the same row size that PdfRohbild
            // computes for one 1-bit component.
            byte[] roh = PdfReader.GetStreamBytesRaw(s), daten = new byte[(w + 7) / 8 * h];
            var fax = new iTextSharp.text.pdf.codec.TiffFaxDecoder(1, w, h);
            if (k < 0) fax.DecodeT6(daten, roh, 0, h, 0);
            else if (k == 0) fax.Decode1D(daten, roh, 0, h);
            else fax.Decode2D(daten, roh, 0, h, 0);
            // Der Decoder liefert 1 = schwarz.
            if (p?.GetAsBoolean(PdfName.Blackis1)?.BooleanValue != true)
                for (int i = 0; i < daten.Length; i++) daten[i] = (byte)~daten[i];
            return daten;
        }

        /// <summary>Farbkomponenten je Pixel eines Farbraums (ICC: /N, sonst Grau).</summary>
        private static int Komponenten(PdfObject cs)
        {
            // CalRGB counts as three components both as a bare name and as a [/CalRGB dict] array
            // below.
            if (PdfName.Devicergb.Equals(cs) || PdfName.Calrgb.Equals(cs)) return 3;
            if (PdfName.Devicecmyk.Equals(cs)) return 4;
            PdfArray a = cs as PdfArray;
            // ICCBased is [/ICCBased stream], and the stream's /N gives the count, for example 3
            // for an RGB profile.
            if (a != null && PdfName.Iccbased.Equals(a.GetAsName(0)))
                return ((PrStream)PdfReader.GetPdfObject(a.GetDirectObject(1))).GetAsNumber(PdfName.N).IntValue;
            if (a != null && PdfName.Calrgb.Equals(a.GetAsName(0))) return 3;
            // Any other name or array counts as one component; for Indexed, PdfRohbild sets n = 1
            // itself anyway.
            return 1;
        }

        /// <summary>
        /// XML-Datei direkt, PDF über die eingebettete Rechnungs-XML (Factur-X/ZUGFeRD).
        /// </summary>
        public static MibelixQRDaten LeseZugferd(string datei)
        {
            // A file not ending in .pdf is read as XML text.
            if (!datei.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                return MibelixQRDaten.FromZugferd(File.ReadAllText(datei));
            PdfReader reader = new PdfReader(datei);
            try
            {
                // Embedded files are found in the catalog's name tree under /Names /EmbeddedFiles;
                // its /Names array alternates names and file specifications.
                PdfArray namen = reader.Catalog.GetAsDict(PdfName.Names)?.GetAsDict(PdfName.Embeddedfiles)?.GetAsArray(PdfName.Names);
                if (namen == null) return null;
                // Starting at 1 and stepping by 2 visits only the specifications: 1, 3, 5 and so
                // on.
                for (int i = 1; i < namen.Size; i += 2)
                {
                    PdfDictionary spec = namen.GetAsDict(i);
                    // The embedded file's stream is taken from the specification's /EF /F entry.
                    PrStream s = spec == null ? null : PdfReader.GetPdfObject(spec.GetAsDict(new PdfName("EF"))?.Get(PdfName.F)) as PrStream;
                    if (s == null) continue;
                    // The bytes are decoded as UTF-8 and a leading byte order mark is removed
                    // before the text is parsed.
                    string xml = Encoding.UTF8.GetString(PdfReader.GetStreamBytes(s)).TrimStart('\uFEFF');
                    // The first attachment that names either root element is used, and the other
                    // attachments are passed over.
                    if (xml.Contains("CrossIndustryInvoice") || xml.Contains("CrossIndustryDocument"))
                        return MibelixQRDaten.FromZugferd(xml);
                }
                return null;
            }
            finally
            {
                // Runs on return, on null and on exception, so the PDF file is released in every
                // case.
                reader.Close();
            }
        }

        /// <summary>
        /// Position = 0 rewinds the stream after Save. OnLoad reads the stream fully during
        /// EndInit, so the image stays usable after the MemoryStream is disposed.
        /// </summary>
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
