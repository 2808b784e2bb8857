using System;
using System.Text;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Basis eines HBCI-Datenelements (HBCI - PS Kap. 3.1): ein Wert, der im Nachrichtentext an
    /// einem Trennzeichen (':' Gruppendatenelement, '+' Datenelement, '\'' Segmentende) endet.
    /// '?' maskiert das folgende Zeichen, "@Laenge@" leitet binaere Daten der angegebenen Laenge ein.
    /// </summary>
    public class ElementBase
    {
        #region Konstanten

        public const char TRENNER_GD = ':';
        public const char TRENNER_DE = '+';
        public const char TRENNER_SEGMENT = '\'';
        public const char FREIGABE = '?';
        public const char BINAER = '@';

        /// <summary>
        /// HBCI-Zeichensatz; bildet Bytes eins zu eins auf Zeichen ab.
        /// </summary>
        private static readonly Encoding HbciEncoding = Encoding.GetEncoding("iso-8859-1");

        #endregion

        #region Felder

        private string mValue = "";
        private byte[] mBinBytes = null;

        #endregion

        #region Konstruktoren

        public ElementBase()
        {
        }

        /// <summary>
        /// Liest den Wert ab Position bis zum naechsten nicht maskierten Trennzeichen.
        /// </summary>
        public ElementBase(string msg, int Position)
        {
            Parse(msg, Position);
        }

        /// <summary>
        /// Wie ElementBase(string, int); die Bytes werden als ISO-8859-1 gelesen, Binaerdaten
        /// bleiben dadurch unveraendert.
        /// </summary>
        public ElementBase(byte[] msg, int Position)
        {
            Parse(HbciEncoding.GetString(msg), Position);
        }

        #endregion

        #region Eigenschaften

        /// <summary>
        /// Wert ohne Maskierung; bei binaeren Daten deren Text (BinString).
        /// </summary>
        public string Value
        {
            get { return mValue; }
            set
            {
                mValue = value;
                mBinBytes = null;
            }
        }

        /// <summary>
        /// Wert als Zahl; nicht numerische oder leere Werte ergeben 0.
        /// </summary>
        public int IntValue
        {
            get
            {
                int result;
                if (Int32.TryParse(mValue, out result))
                    return result;
                return 0;
            }
        }

        /// <summary>
        /// Binaere Daten ("@Laenge@..."), null wenn der Wert nicht binaer ist.
        /// </summary>
        public byte[] BinBytes
        {
            get { return mBinBytes; }
            set
            {
                mBinBytes = value;
                mValue = value == null ? "" : HbciEncoding.GetString(value);
            }
        }

        /// <summary>
        /// Binaere Daten als Text (ISO-8859-1), null wenn der Wert nicht binaer ist.
        /// </summary>
        public string BinString
        {
            get
            {
                if (mBinBytes == null)
                    return null;
                return HbciEncoding.GetString(mBinBytes);
            }
        }

        public bool IsBinary
        {
            get { return mBinBytes != null; }
        }

        /// <summary>
        /// Position des Trennzeichens, das den Wert beendet (bzw. Laenge der Nachricht).
        /// </summary>
        public int EndePosition { get; private set; }

        /// <summary>
        /// Trennzeichen, das den Wert beendet; '\0' am Ende der Nachricht.
        /// </summary>
        public char Trennzeichen { get; private set; }

        #endregion

        #region Parsen

        private void Parse(string msg, int Position)
        {
            StringBuilder wert = new StringBuilder();
            int i = Position;
            Trennzeichen = '\0';
            while (i < msg.Length)
            {
                char c = msg[i];
                if (c == FREIGABE && i + 1 < msg.Length)
                {
                    wert.Append(msg[i + 1]);
                    i += 2;
                    continue;
                }
                if (c == BINAER && wert.Length == 0 && mBinBytes == null)
                {
                    int ende = msg.IndexOf(BINAER, i + 1);
                    int laenge;
                    if (ende > i + 1 && Int32.TryParse(msg.Substring(i + 1, ende - i - 1), out laenge))
                    {
                        laenge = Math.Min(laenge, msg.Length - ende - 1);
                        mBinBytes = HbciEncoding.GetBytes(msg.Substring(ende + 1, laenge));
                        i = ende + 1 + laenge;
                        continue;
                    }
                }
                if (c == TRENNER_GD || c == TRENNER_DE || c == TRENNER_SEGMENT)
                {
                    Trennzeichen = c;
                    break;
                }
                wert.Append(c);
                i++;
            }
            EndePosition = i;
            mValue = mBinBytes != null ? HbciEncoding.GetString(mBinBytes) : wert.ToString();
        }

        #endregion
    }
}
