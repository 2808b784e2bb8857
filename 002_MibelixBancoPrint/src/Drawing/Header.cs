/*
 * Page header and footer blocks that fill up to six text slots and lay them out onto a DrawPage.
 * Each object reads its fonts, colours and rule line width from the design style fetched in its
 * constructor. Callers set the texts; Height then reports the space the block needs, which is 0
 * when there is nothing to print. AddTo places the texts, an optional header picture and the rule
 * line. GetText replaces "{page}" for each page, so one instance can serve every page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Mibelix.Banco.Print.Classes;
using Mibelix.Banco.Print.Design;

namespace Mibelix.Banco.Print.Drawing
{
	/// <summary>
	/// Seitenkopf bzw. -fuß mit sechs Textfeldern; "{page}" wird zur Seitennummer. Das Aussehen
	/// kommt beim Anlegen aus dem Design ("pageheader" / "pagefooter").
	/// </summary>
	[Serializable]
	public abstract class HeaderFooterBase : DrawBase
	{
		protected string[] m_Texts = new string[6];
		internal Style _style;

		/// <summary>
		/// Bild (Logo), rechts im Kopf bzw. Fuß; null = keins.
		/// </summary>
		public Picture myPic = null;

		protected HeaderFooterBase(string styleName)
		{
			_style = Designs.DefaultDesign.GetStyle(styleName);
		}

		protected void SetTexts(string[] texts)
		{
			// A fresh six-slot array is built on every call and extra entries are ignored, so a
			// null array clears all slots and a three-entry array leaves slots 3 to 5 empty.
			m_Texts = new string[6];
			for (int i = 0; i < 6 && texts != null && i < texts.Length; i++)
				m_Texts[i] = texts[i];
		}

		public string[] Texts
		{
			// Returns a copy, so callers can only change the slots through SetTexts.
			get { return (string[])m_Texts.Clone(); }
		}

		protected string GetText(int slot, DrawPage page)
		{
			string s = m_Texts[slot];
			// Null and empty both come back as null, which AddTo uses to skip the slot entirely.
			if (string.IsNullOrEmpty(s)) return null;
			return s.Replace("{page}", page.PageNumber.ToString());
		}

		internal abstract int Height { get; }
		internal abstract void AddTo(DrawPage page);
	}

	/// <summary>
	/// Seitenkopf: Feld 0 Titel (groß, fett), 1 bis 3 Zeilen links darunter, 4 und 5 rechts.
	/// </summary>
	[Serializable]
	public class Header : HeaderFooterBase
	{
		public Header()
			: base("pageheader")
		{
		}

		public void DrawHeader(ref string[] texts)
		{
			SetTexts(texts);
		}

		private Font TitleFont
		{
			get { return _style.GetFont(eFont.Normal_Bold); }
		}

		private int Lines
		{
			get
			{
				int left = 0, right = 0;
				// Slots 1 to 3 form the left column and slots 4 and 5 the right column, and the
				// taller column sets the count: slots 1, 2 and 4 filled give max(2, 1) = 2 lines.
				for (int i = 1; i <= 3; i++) if (!string.IsNullOrEmpty(m_Texts[i])) left++;
				for (int i = 4; i <= 5; i++) if (!string.IsNullOrEmpty(m_Texts[i])) right++;
				return Math.Max(left, right);
			}
		}

		internal override int Height
		{
			get
			{
				// The header takes no space only when all six slots are empty and no picture is
				// set; a picture alone still reserves the title band, the rule and the 40-unit
				// margin.
				bool empty = Array.TrueForAll(m_Texts, string.IsNullOrEmpty) && myPic == null;
				if (empty) return 0;
				Font normal = _style.GetFont(eFont.Normal);
				// AddTo draws the rule 20 units above the bottom of this height, which leaves 20
				// units plus the line width between the last text line and the rule.
				return (int)(LineHeight(TitleFont) * 1.3) + Lines * LineHeight(normal) + Math.Max(_style.LineWidth, 0) + 40;
			}
		}

		internal override void AddTo(DrawPage page)
		{
			if (Height == 0) return;
			Rectangle m = page.MarginBounds;
			Font normal = _style.GetFont(eFont.Normal);
			int lh = LineHeight(normal);
			int y = m.Top;
			int titleHeight = (int)(LineHeight(TitleFont) * 1.3);
			page.AddText(GetText(0, page), new Rectangle(m.Left, y, m.Width, titleHeight), TitleFont, _style.Forecolor, eHorizontalAlignment.Left);
			y += titleHeight;
			// The two columns advance separately from just below the title, so empty slots leave
			// no gaps and each column packs to the top.
			int yl = y, yr = y;
			for (int i = 1; i <= 3; i++)
			{
				string s = GetText(i, page);
				if (s == null) continue;
				page.AddText(s, new Rectangle(m.Left, yl, m.Width * 2 / 3, lh), normal, _style.Forecolor, eHorizontalAlignment.Left);
				yl += lh;
			}
			for (int i = 4; i <= 5; i++)
			{
				string s = GetText(i, page);
				if (s == null) continue;
				// The right column starts at one third of the width and spans two thirds,
				// right-aligned, so its text ends flush at the right margin.
				page.AddText(s, new Rectangle(m.Left + m.Width / 3, yr, m.Width * 2 / 3, lh), normal, _style.Forecolor, eHorizontalAlignment.Right);
				yr += lh;
			}
			if (myPic != null && myPic.GetImage() != null)
			{
				Image img = myPic.GetImage();
				int h = titleHeight;
				// The picture takes the title band's height and keeps its aspect ratio, so a
				// 50-unit band and a 200 x 100 image give width 100, placed flush right; a
				// zero-height image gets width 0.
				int w = img.Height == 0 ? 0 : h * img.Width / img.Height;
				page.AddImage(img, new Rectangle(m.Right - w, m.Top, w, h));
			}
			int bottom = m.Top + Height - 20;
			if (_style.LineWidth > 0)
				page.AddLine(m.Left, bottom, m.Right, bottom, _style.Bordercolor, _style.LineWidth);
		}
	}

	/// <summary>
	/// Seitenfuß: Felder 0 links, 2 Mitte, 4 rechts; 1, 3, 5 jeweils eine Zeile darunter.
	/// </summary>
	[Serializable]
	public class Footer : HeaderFooterBase
	{
		public Footer()
			: base("pagefooter")
		{
		}

		public void DrawFooter(ref string[] texts)
		{
			SetTexts(texts);
		}

		private int Lines
		{
			get
			{
				int lines = 0;
				// Slots 0, 2 and 4 form the first row and slots 1, 3 and 5 the second. Any
				// second-row text gives 2 lines even when the first row is empty, and that first
				// row then stays blank.
				if (!string.IsNullOrEmpty(m_Texts[0]) || !string.IsNullOrEmpty(m_Texts[2]) || !string.IsNullOrEmpty(m_Texts[4])) lines = 1;
				if (!string.IsNullOrEmpty(m_Texts[1]) || !string.IsNullOrEmpty(m_Texts[3]) || !string.IsNullOrEmpty(m_Texts[5])) lines = 2;
				return lines;
			}
		}

		internal override int Height
		{
			get
			{
				if (Lines == 0) return 0;
				return Lines * LineHeight(_style.GetFont(eFont.Normal)) + Math.Max(_style.LineWidth, 0) + 30;
			}
		}

		internal override void AddTo(DrawPage page)
		{
			if (Height == 0) return;
			Rectangle m = page.MarginBounds;
			Font normal = _style.GetFont(eFont.Normal);
			int lh = LineHeight(normal);
			int top = m.Bottom - Height;
			if (_style.LineWidth > 0)
				page.AddLine(m.Left, top + 10, m.Right, top + 10, _style.Bordercolor, _style.LineWidth);
			// Text starts 30 units plus the line width below the top, which is Height minus the
			// text lines, so the last row ends on the bottom margin.
			int y = top + 30 + _style.LineWidth;
			eHorizontalAlignment[] align = { eHorizontalAlignment.Left, eHorizontalAlignment.Center, eHorizontalAlignment.Right };
			for (int i = 0; i < 6; i++)
			{
				string s = GetText(i, page);
				if (s == null) continue;
				// i / 2 picks the column (0-1 left, 2-3 centre, 4-5 right) and i % 2 picks the
				// row, so slot 3 is centred in the second row. Every rectangle spans the full
				// width, and only the alignment separates the columns.
				page.AddText(s, new Rectangle(m.Left, y + (i % 2) * lh, m.Width, lh), normal, _style.Forecolor, align[i / 2]);
			}
		}
	}
}
