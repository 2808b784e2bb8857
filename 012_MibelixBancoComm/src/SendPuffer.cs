/*
 * Builds one colon-separated message string: the start marker, the identifier, each added element
 * in order, then the end marker. Example: identifier "K" with elements "a" and 5 gives
 * "ALFMSG:8:K:a:5:MSGEND".
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Mibelix.Banco.Comm
{
    class SendPuffer
    {
        private const string MSG_START = "ALFMSG:8:";
        private const string MSG_END = "MSGEND";
        private string mKennung = "";
        private int mVersion = 2;
        private List<string> mPuffer = null;

        public SendPuffer(string Kennung)
        {
            mKennung = Kennung;
            mPuffer = new List<string>();
        }

        public SendPuffer(string Kennung, int Version)
        {
            mKennung = Kennung;
            mVersion = Version;
            mPuffer = new List<string>();
        }

        public void Add(string element)
        {
            mPuffer.Add(element);
        }

        public void Add(int element)
        {
            mPuffer.Add(element.ToString());
        }

        public void Add(string element, bool binary)
        {
            // Binary elements get their character count in front, for example "abc" becomes
            // "@3@abc"; the text itself is not escaped, so a ':' inside it stays.
            if (binary)
                element = "@" + element.Length.ToString() + "@" + element;
            mPuffer.Add(element);
        }

        public string Puffer
        {
            get
            {
                // Rebuilt on every read; an empty buffer still yields start marker, identifier and
                // end marker.
                StringBuilder ret = new StringBuilder();
                ret.Append(MSG_START);
                ret.Append(mKennung + ":");
                foreach (string item in mPuffer)
                {
                    ret.Append(item + ":");
                }
                ret.Append(MSG_END);

                return ret.ToString();
            }
        }
    }
}
