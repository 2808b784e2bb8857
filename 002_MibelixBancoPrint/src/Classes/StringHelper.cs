using System;
using System.Collections.Generic;
using System.Drawing;
using Mibelix.Banco.Print.Drawing;

namespace Mibelix.Banco.Print.Classes
{
	/// <summary>
	/// Zeilenumbruch und Teilen von Texten, die nicht auf eine Seite passen.
	/// </summary>
	public class StringHelper
	{
		public class StringResults
		{
			public string content;
			public string remaining;
		}

		/// <summary>
		/// Teilt den Text des Objekts in den Teil, der in maxHeight passt (content), und den Rest
		/// (remaining). Mindestens eine Zeile kommt in content, damit es vorangeht.
		/// </summary>
		public StringResults makeFittingString(DrawPage page, Objects.TextObject textObject, int maxHeight)
		{
			Font font = page.GetTextFont(textObject);
			List<string> lines = WrapLines(textObject.Text, font, page.DrawBounds.Width);
			int count = Math.Max(1, maxHeight / DrawBase.LineHeight(font));
			if (count > lines.Count) count = lines.Count;

			StringResults res = new StringResults();
			res.content = string.Join("\n", lines.GetRange(0, count));
			res.remaining = string.Join("\n", lines.GetRange(count, lines.Count - count));
			return res;
		}

		/// <summary>
		/// Bricht den Text in Zeilen, die höchstens width breit sind: an Zeilenenden ("\n"),
		/// sonst an Leerzeichen, ein zu langes Wort zeichenweise. Ein leerer Text ist eine Zeile.
		/// </summary>
		public static List<string> WrapLines(string text, Font font, int width)
		{
			List<string> result = new List<string>();
			if (text == null) text = "";
			foreach (string para in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
			{
				string line = "";
				foreach (string word in para.Split(' '))
				{
					string test = line.Length == 0 ? word : line + " " + word;
					if (DrawBase.TextWidth(test, font) <= width || test.Length == 0)
					{
						line = test;
						continue;
					}
					if (line.Length > 0)
						result.Add(line);
					// Ein Wort, das allein nicht passt, wird zeichenweise geteilt.
					line = word;
					while (line.Length > 1 && DrawBase.TextWidth(line, font) > width)
					{
						int n = line.Length - 1;
						while (n > 1 && DrawBase.TextWidth(line.Substring(0, n), font) > width)
							n--;
						result.Add(line.Substring(0, n));
						line = line.Substring(n);
					}
				}
				result.Add(line);
			}
			return result;
		}
	}
}
