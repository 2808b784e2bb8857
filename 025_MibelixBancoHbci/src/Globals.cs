using System;
using System.Text;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;

namespace Mibelix.Banco
{
    /// <summary>
    /// Werte und Hilfen des HBCI-Teils, die alle Dialoge brauchen.
    /// </summary>
    public static class Globals
    {
        private static readonly Encoding HbciEncoding = Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// Version des Kundenprodukts (HKVVB), aus der Programmversion.
        /// </summary>
        public static string Produktversion
        {
            get { return BanCoKonstanten.BANCO_VERSION.ToString() + ".0"; }
        }

        /// <summary>
        /// Datenpfad des Programms (BPD, Kundensystem-IDs ...).
        /// </summary>
        public static string PathAppData
        {
            get { return BralaLia.GetSetting(BralaLia.mibelixSettings.PathAppData) ?? ""; }
        }

        /// <summary>
        /// Nimmt Freigabezeichen aus einem Wert, der schon in Nachrichtenform vorliegt ("?:" wird
        /// ":"); ein gewöhnlicher Wert bleibt, wie er ist. Beim Setzen ins Segment wird einmal
        /// maskiert.
        /// </summary>
        public static string EntwerteString(string wert)
        {
            if (string.IsNullOrEmpty(wert))
                return wert ?? "";
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < wert.Length; i++)
            {
                if (wert[i] == ElementBase.FREIGABE && i + 1 < wert.Length)
                    i++;
                sb.Append(wert[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Liest die Antwort einer PIN/TAN-Bank: ggf. Base64 (HTTP-Transport), dann die Segmente;
        /// der Verschlüsselungsrahmen HNVSK/HNVSD wird durch die Segmente aus HNVSD ersetzt (bei
        /// PIN/TAN sind sie nicht verschlüsselt). null, wenn die Daten keine Nachricht sind.
        /// </summary>
        public static MibelixNachrichtBase DecryptPinTan(byte[] message, MibelixZugang zugang)
        {
            if (message == null || message.Length == 0)
                return null;
            string text = HbciEncoding.GetString(message).Trim();
            if (!text.StartsWith("HNHBK"))
            {
                try
                {
                    text = HbciEncoding.GetString(Convert.FromBase64String(text)).Trim();
                }
                catch (FormatException)
                {
                    return null;
                }
                if (!text.StartsWith("HNHBK"))
                    return null;
            }
            MibelixNachrichtBase gelesen = new MibelixNachrichtBase(text);
            MibelixNachrichtBase antwort = new MibelixNachrichtBase();
            foreach (MibelixSegment seg in gelesen.Segmente)
            {
                if (seg.Kennung == "HNVSK")
                    continue;
                if (seg.Kennung == "HNVSD")
                {
                    if (seg.Elemente.Count > 1 && seg.Elemente[1].SubElemente.Count > 0)
                    {
                        MibelixSubElement daten = seg.Elemente[1].SubElemente[0];
                        antwort.Parse(daten.IsBinary ? daten.BinString : daten.Value);
                    }
                    continue;
                }
                antwort.Segmente.Add(seg);
            }
            return antwort;
        }
    }
}
