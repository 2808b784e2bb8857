/*
 * Shared static state and helpers for the QR wizard. The window stores itself in frm, the
 * Synchronisieren page drives dTimer, and CreateQrCode with BitmapToImageSource turns a text
 * payload into an image WPF can show. Result carries the wizard outcome back to
 * MibelixQRApp.Result. The progress helpers run in order: StartProgress creates prg and needs frm
 * already set, SetProgress updates prg, and StopProgress closes and clears it.
 */
using System;
using System.Web.Services;
using System.Windows.Threading;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;

using Mibelix.Banco.Option;

using ZXing;
using ZXing.QrCode;
using System.Drawing;
using System.Security.Cryptography;

namespace Mibelix.Banco.QRWiz
{
    public static class Global
    {
        /// <summary>
        /// These paths are read from the settings once, when the class is first used.
        /// </summary>
        public static string gsPathFixData = BralaLia.GetSetting(BralaLia.mibelixSettings.atPathFixData);
        public static string gsPathAppData = BralaLia.GetSetting(BralaLia.mibelixSettings.atPathAppData);
        public static string gsPathRoot = BralaLia.GetSetting(BralaLia.mibelixSettings.atPathRoot);
        public const string RESULT_OK = "OK";
        public const string RESULT_NOK = "";
        /// <summary>
        /// Stays RESULT_NOK, the empty string, unless the wizard's Finish handler sets RESULT_OK.
        /// </summary>
        public static string Result = RESULT_NOK;
        public static MibelixQRApp frm;
        public static MibelixProgress prg;
        public static DispatcherTimer dTimer;
        public static string gGuid = "";
        public static Bitmap CreateQrCode(string data)
        {
            QrCodeEncodingOptions qrCodeEncodingOptions = new QrCodeEncodingOptions
            {
                CharacterSet = "UTF-8",
                DisableECI = true,
                Width = 250,
                Height = 250
            };
            var barcodeWriter = new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = qrCodeEncodingOptions,
            };
            // Returns a 250 by 250 pixel bitmap whose text is encoded as UTF-8 without an ECI
            // marker.
            return barcodeWriter.Write(data);
        }
        public static BitmapImage BitmapToImageSource(Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, ImageFormat.Bmp);
                // Save leaves the stream at its end, so it is rewound before the decoder reads it.
                memory.Position = 0;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // OnLoad reads the whole stream during EndInit, so the image stays usable after
                // the using block disposes the stream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                return bitmapImage;
            }
        }
        public static void SetProgress(double dPcnt, string sText = "Fortschritt: ")
        {
            prg.Progress = dPcnt;
            prg.Text = sText;
        }

        public static void StartProgress(string sText = "Verträge übernehmen")
        {
            prg = new MibelixProgress(sText, "");
            prg.MinWidth = Global.frm.Width - 200;

            prg.Show();
        }

        public static void StopProgress()
        {
            prg.Close();
            prg = null;
        }
    }
}
