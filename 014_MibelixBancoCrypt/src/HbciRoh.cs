using System;
using System.Collections.Generic;
using System.Text;

namespace Mibelix.Banco.Crypt
{
	/// <summary>
	/// Zerlegt HBCI/FinTS-Text ohne Syntaxbeschreibung: Segmente enden mit ', Datenelemente mit +,
	/// Gruppenelemente mit :, ? maskiert das folgende Zeichen, @n@ leitet n binäre Bytes ein.
	/// Die Krypto-Routinen brauchen nur Kennungen und binäre Werte (Schlüssel, Chiffrat).
	/// </summary>
	internal static class HbciRoh
	{
		internal static readonly Encoding Iso = Encoding.GetEncoding("iso-8859-1");

		internal class Wert
		{
			public string Text = "";
			public byte[] Binaer;
		}

		/// <summary>Segmente -> Datenelemente -> Gruppenelemente.</summary>
		internal static List<List<List<Wert>>> Segmente(string text)
		{
			List<List<List<Wert>>> segmente = new List<List<List<Wert>>>();
			List<List<Wert>> seg = new List<List<Wert>>();
			List<Wert> deg = new List<Wert>();
			StringBuilder sb = new StringBuilder();
			Wert wert = new Wert();
			int i = 0;
			while (i < text.Length)
			{
				char c = text[i];
				if (c == '?' && i + 1 < text.Length)
				{
					sb.Append(text[i + 1]);
					i += 2;
					continue;
				}
				if (c == '@' && sb.Length == 0)
				{
					int ende = text.IndexOf('@', i + 1);
					int len;
					if (ende > i && int.TryParse(text.Substring(i + 1, ende - i - 1), out len) && ende + 1 + len <= text.Length)
					{
						wert.Binaer = Iso.GetBytes(text.Substring(ende + 1, len));
						i = ende + 1 + len;
						continue;
					}
				}
				if (c == ':' || c == '+' || c == '\'')
				{
					wert.Text = sb.ToString();
					deg.Add(wert);
					wert = new Wert();
					sb.Length = 0;
					if (c != ':')
					{
						seg.Add(deg);
						deg = new List<Wert>();
					}
					if (c == '\'')
					{
						segmente.Add(seg);
						seg = new List<List<Wert>>();
					}
					i++;
					continue;
				}
				sb.Append(c);
				i++;
			}
			return segmente;
		}

		/// <summary>
		/// Die Segmente des Textes als Rohtext (mit abschließendem '), ohne sie zu zerlegen.
		/// </summary>
		internal static List<string> SegmentTexte(string text)
		{
			List<string> liste = new List<string>();
			int start = 0, i = 0;
			while (i < text.Length)
			{
				char c = text[i];
				if (c == '?') { i += 2; continue; }
				if (c == '@')
				{
					int ende = text.IndexOf('@', i + 1);
					int len;
					if (ende > i && int.TryParse(text.Substring(i + 1, ende - i - 1), out len))
					{
						i = ende + 1 + len;
						continue;
					}
				}
				if (c == '\'')
				{
					liste.Add(text.Substring(start, i - start + 1).TrimStart('\r', '\n'));
					start = i + 1;
				}
				i++;
			}
			return liste;
		}
	}
}
