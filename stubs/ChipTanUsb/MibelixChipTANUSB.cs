// Stand-in for the chipTAN-USB reader driver (TAN generator attached by USB, reached over PC/SC),
// which is a device and not rebuilt here. It looks for PC/SC readers through winscard: without a
// reader (or without a PC/SC layer, as on Linux) the result is NoReader; with a reader it answers
// Error, because the secoder dialogue with the TAN generator is not part of this stand-in.
// Called by 034 frmTAN.ShowChipTanUsb.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Mibelix.Banco.Chipcard
{
    /// <summary>Ergebnis einer chipTAN-USB-Anzeige.</summary>
    public enum eResult
    {
        OK,
        Error,
        NoReader,
        NoChipcard,
        Busy,
        Cancel
    }

    /// <summary>
    /// Zeigt eine chipTAN-Challenge auf einem per USB angeschlossenen TAN-Generator an und liest
    /// die TAN zurück. Der Vorgang läuft im Konstruktor; danach stehen Result, TAN und Error fest.
    /// </summary>
    public class MibelixChipTANUSB
    {
        public eResult Result { get; private set; }
        public string TAN { get; private set; }
        public string Error { get; private set; }

        /// <summary>Challenge im HHD-Format (Flickercode-Daten).</summary>
        public MibelixChipTANUSB(string challengeHHD, string kartenleser)
        {
            Ausfuehren(challengeHHD, kartenleser);
        }

        /// <summary>Manuelle Challenge mit den Auftragsdaten (Kennung, IBAN, Betrag) für die Anzeige.</summary>
        public MibelixChipTANUSB(string challenge, string kartenleser, string kennung, string iban, string betrag)
        {
            Ausfuehren(challenge, kartenleser);
        }

        private void Ausfuehren(string challenge, string kartenleser)
        {
            TAN = "";
            Error = "";
            if (String.IsNullOrEmpty(challenge))
            {
                Result = eResult.Error;
                Error = "Keine Challenge übergeben";
                return;
            }
            string[] leser = Kartenleser();
            if (leser.Length == 0 || (!String.IsNullOrEmpty(kartenleser) && Array.IndexOf(leser, kartenleser) < 0))
            {
                Result = eResult.NoReader;
                return;
            }
            Result = eResult.Error;
            Error = "chipTAN USB wird mit dem Kartenleser \"" + (String.IsNullOrEmpty(kartenleser) ? leser[0] : kartenleser) + "\" nicht unterstützt";
        }

        #region PC/SC
        [DllImport("winscard.dll")]
        private static extern int SCardEstablishContext(uint dwScope, IntPtr pvReserved1, IntPtr pvReserved2, out IntPtr phContext);
        [DllImport("winscard.dll", CharSet = CharSet.Ansi, EntryPoint = "SCardListReadersA")]
        private static extern int SCardListReaders(IntPtr hContext, string mszGroups, byte[] mszReaders, ref int pcchReaders);
        [DllImport("winscard.dll")]
        private static extern int SCardReleaseContext(IntPtr hContext);

        /// <summary>Namen der angeschlossenen PC/SC-Leser; leer, wenn keiner da ist oder PC/SC fehlt.</summary>
        private static string[] Kartenleser()
        {
            try
            {
                IntPtr ctx;
                if (SCardEstablishContext(2, IntPtr.Zero, IntPtr.Zero, out ctx) != 0) return new string[0];
                try
                {
                    int len = 0;
                    if (SCardListReaders(ctx, null, null, ref len) != 0 || len <= 0) return new string[0];
                    byte[] buf = new byte[len];
                    if (SCardListReaders(ctx, null, buf, ref len) != 0) return new string[0];
                    return Encoding.ASCII.GetString(buf, 0, len).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                }
                finally
                {
                    SCardReleaseContext(ctx);
                }
            }
            catch (DllNotFoundException) { return new string[0]; }
            catch (EntryPointNotFoundException) { return new string[0]; }
        }
        #endregion
    }
}
