/*
 * Builds one page as a list of DrawItems in 1/10 mm and paints it later. The constructor takes its
 * margins, orientation, header and footer from the current design and director, and places header
 * and footer in frameObjects. The Measure methods compute heights with the same wrapping that the
 * Draw methods use, so a caller can check whether a block fits before placing it. DrawTable may
 * ask the director for further pages and continue on them. Paint replays the frame items and then
 * the content items onto any Graphics. DrawPageCollection holds the pages with 1-based access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Mibelix.Banco.Print.Classes;
using Mibelix.Banco.Print.Design;
using Mibelix.Banco.Print.Objects;

namespace Mibelix.Banco.Print.Drawing
{
	/// <summary>
	/// Eine aufgebaute Seite. Die Draw-Methoden setzen Objekte ab einem Versatz (offset, 1/10 mm
	/// ab der Oberkante von DrawBounds) und geben die verbrauchte Höhe zurück; die Measure-Methoden
	/// rechnen dieselbe Höhe, ohne etwas abzulegen.
	/// </summary>
	[Serializable]
	public class DrawPage : DrawBase
	{
		internal const string DEMO_TEXT = "DEMOVERSION";

		/// <summary>
		/// This field is not serialized; only DrawTable uses it, to request the pages that follow.
		/// </summary>
		[NonSerialized] private readonly PrintDirector m_Director;
		private readonly PrintDesign m_Design;
		private readonly Header m_Header;
		private readonly Footer m_Footer;
		private readonly bool m_Landscape;
		private readonly Rectangle m_MarginBounds;
		private readonly Rectangle m_DrawBounds;

		/// <summary>
		/// Inhalt der Seite (ohne Kopf und Fuß).
		/// </summary>
		public List<DrawItem> drawObjects = new List<DrawItem>();
		/// <summary>
		/// Seitenkopf und -fuß.
		/// </summary>
		public List<DrawItem> frameObjects = new List<DrawItem>();

		public DrawPage(PrintDirector director, int number, int pagenumber)
		{
			m_Director = director;
			Number = number;
			PageNumber = pagenumber;
			// Design and orientation are captured here, so later changes to Designs or
			// DrawBase.Landscape leave pages that are already built unchanged.
			m_Design = Designs.DefaultDesign;
			m_Landscape = Landscape;
			m_Header = director.DefaultHeader;
			m_Footer = director.DefaultFooter;
			// With the default margins on portrait A4: left 150, top 100, width 2100 − 150 − 150 =
			// 1800, height 2970 − 100 − 100 = 2770.
			m_MarginBounds = new Rectangle(m_Design.MarginLeft, m_Design.MarginTop, PaperWidth - m_Design.MarginLeft - m_Design.MarginRight,
				PaperHeight - m_Design.MarginTop - m_Design.MarginBottom);
			int headerHeight = m_Header.Height;
			// DrawBounds lies between header and footer; for example, a header of 150 and a footer
			// of 100 leave 2770 − 150 − 100 = 2520 for content.
			m_DrawBounds = new Rectangle(m_MarginBounds.Left, m_MarginBounds.Top + headerHeight, m_MarginBounds.Width,
				m_MarginBounds.Height - headerHeight - m_Footer.Height);

			// Kopf und Fuß kommen sofort auf die Seite, die Seitennummer ist bekannt.
			List<DrawItem> target = drawObjects;
			// While drawObjects points at frameObjects, anything the header and footer add through
			// the Add methods lands among the frame items; restoring the list afterwards keeps the
			// content separate.
			drawObjects = frameObjects;
			m_Header.AddTo(this);
			m_Footer.AddTo(this);
			drawObjects = target;
		}

		#region Properties

		/// <summary>
		/// Position der Seite im Dokument (1-basiert).
		/// </summary>
		public int Number { get; private set; }
		/// <summary>
		/// Gedruckte Seitennummer (mit Deckblatt eins kleiner als Number).
		/// </summary>
		public int PageNumber { get; private set; }

		public PrintDesign Design
		{
			get { return m_Design; }
		}

		public Header Header
		{
			get { return m_Header; }
		}

		public Footer Footer
		{
			get { return m_Footer; }
		}

		public bool IsLandscape
		{
			get { return m_Landscape; }
		}

		public int Width
		{
			// This uses the orientation captured at construction, not the current static
			// PaperWidth.
			get { return m_Landscape ? A4_HEIGHT : A4_WIDTH; }
		}

		public int Height
		{
			get { return m_Landscape ? A4_WIDTH : A4_HEIGHT; }
		}

		/// <summary>
		/// Fläche innerhalb der Ränder.
		/// </summary>
		public Rectangle MarginBounds
		{
			get { return m_MarginBounds; }
		}

		/// <summary>
		/// Fläche für den Inhalt zwischen Kopf und Fuß.
		/// </summary>
		public Rectangle DrawBounds
		{
			get { return m_DrawBounds; }
		}

		#endregion

		#region Ablegen

		internal void AddText(string text, Rectangle bounds, Font font, Color color, eHorizontalAlignment alignment)
		{
			// Empty lines add no item, but AddLines still advances y for them, so blank lines keep
			// their height.
			if (string.IsNullOrEmpty(text)) return;
			drawObjects.Add(new DrawItem { Kind = eDrawItemKind.Text, Text = text, Bounds = bounds, Font = font, Color = color, Alignment = alignment });
		}

		internal void AddFill(Rectangle bounds, Color color)
		{
			drawObjects.Add(new DrawItem { Kind = eDrawItemKind.Fill, Bounds = bounds, Color = color });
		}

		internal void AddBorder(Rectangle bounds, Color color, int width)
		{
			drawObjects.Add(new DrawItem { Kind = eDrawItemKind.Border, Bounds = bounds, Color = color, LineWidth = width });
		}

		internal void AddLine(int x1, int y1, int x2, int y2, Color color, int width)
		{
			// The line is stored as a rectangle that may have zero or negative size; Paint draws
			// it from the top-left corner to the bottom-right corner, so a horizontal line has
			// height 0.
			drawObjects.Add(new DrawItem { Kind = eDrawItemKind.Line, Bounds = new Rectangle(x1, y1, x2 - x1, y2 - y1), Color = color, LineWidth = width });
		}

		internal void AddImage(Image image, Rectangle bounds)
		{
			drawObjects.Add(new DrawItem { Kind = eDrawItemKind.Image, Bounds = bounds, Image = image });
		}

		/// <summary>
		/// Legt umbrochene Zeilen untereinander ab und gibt die Höhe zurück.
		/// </summary>
		private int AddLines(List<string> lines, int x, int y, int width, Font font, Color color, eHorizontalAlignment alignment)
		{
			int lh = LineHeight(font);
			foreach (string line in lines)
			{
				AddText(line, new Rectangle(x, y, width, lh), font, color, alignment);
				y += lh;
			}
			// The result is count times line height, e.g. three lines of 32 units give 96; an
			// empty list gives 0.
			return lines.Count * lh;
		}

		#endregion

		#region Text und Überschrift

		internal Font GetTextFont(TextObject textobj)
		{
			// The style name is "text" plus the object's Style value; GetStyle falls back to the
			// first style of that kind, or to default values.
			return m_Design.GetStyle("text" + textobj.Style.ToString()).GetFont(eFont.Default);
		}

		public int MeasureText(TextObject textobj)
		{
			// This wraps at the full DrawBounds width exactly as DrawText does, so both return the
			// same height for the same object.
			return TextHeight(textobj.Text, GetTextFont(textobj), DrawBounds.Width);
		}

		public int DrawText(int offset, TextObject textobj)
		{
			Style style = m_Design.GetStyle("text" + textobj.Style.ToString());
			Font font = style.GetFont(eFont.Default);
			List<string> lines = StringHelper.WrapLines(textobj.Text, font, DrawBounds.Width);
			return AddLines(lines, DrawBounds.Left, DrawBounds.Top + offset, DrawBounds.Width, font, style.Forecolor, eHorizontalAlignment.Left);
		}

		public int MeasureHeader(HeaderObject headerobj)
		{
			Style style = m_Design.GetStyle("header" + headerobj.Style.ToString());
			Font font = style.GetFont(eFont.Default);
			// This must stay equal to DrawHeader's result: text height plus line width plus 20
			// units of spacing, e.g. two 40-unit lines with LineWidth 5 give 105.
			return TextHeight(headerobj.Text, font, DrawBounds.Width) + style.LineWidth + 20;
		}

		/// <summary>
		/// Überschrift links, Text2 rechtsbündig in derselben Zeile, darunter ggf. eine Linie.
		/// </summary>
		public int DrawHeader(int offset, HeaderObject headerobj)
		{
			Style style = m_Design.GetStyle("header" + headerobj.Style.ToString());
			Font font = style.GetFont(eFont.Default);
			int y = DrawBounds.Top + offset;
			// Text2 sits only on the first line, right-aligned; it can overlap a long Text and
			// adds nothing to the height.
			if (!string.IsNullOrEmpty(headerobj.Text2))
				AddText(headerobj.Text2, new Rectangle(DrawBounds.Left, y, DrawBounds.Width, LineHeight(font)), font, style.Forecolor, eHorizontalAlignment.Right);
			int h = AddLines(StringHelper.WrapLines(headerobj.Text, font, DrawBounds.Width), DrawBounds.Left, y, DrawBounds.Width, font, style.Forecolor, eHorizontalAlignment.Left);
			// The rule line sits 10 units below the text, inside the 20 units of spacing counted
			// in the height.
			if (style.LineWidth > 0)
				AddLine(DrawBounds.Left, y + h + 10, DrawBounds.Right, y + h + 10, style.Bordercolor, style.LineWidth);
			return h + style.LineWidth + 20;
		}

		#endregion

		#region Tabelle

		/// <summary>
		/// Setzt die Tabelle ab (x, y) bzw. misst sie nur (draw = false). Mit AutoPageBreak kommen
		/// Zeilen, die nicht mehr passen, auf neue Seiten (mit Kopfzeile, wenn HeaderOnAllPages);
		/// Height ist dann der Versatz hinter der Tabelle auf der letzten Seite. MinHeight ist
		/// Kopfzeile plus erste Zeile.
		/// </summary>
		public MeasureArgs DrawTable(int x, int y, Table table, bool draw = true)
		{
			int headerHeight = table.Header ? table.RowHeight(null) : 0;
			int firstHeight = table.Rows.Count > 0 ? table.RowHeight(table.Rows[0]) : 0;
			// Measuring adds up the header and all rows without page breaks, so with AutoPageBreak
			// the total can be taller than a page.
			if (!draw)
			{
				int total = headerHeight;
				foreach (TableRow r in table.Rows)
					total += table.RowHeight(r);
				return new MeasureArgs(total, headerHeight + firstHeight);
			}

			DrawPage page = this;
			int top = y;
			if (table.Header)
			{
				page.AddTableRow(table, null, -1, x, top, headerHeight);
				top += headerHeight;
			}
			int onPage = 0;
			for (int i = 0; i < table.Rows.Count; i++)
			{
				TableRow row = table.Rows[i];
				int h = table.RowHeight(row);
				// A break happens only once at least one row is on the current page, so a row
				// taller than the page is still placed instead of causing an endless run of new
				// pages.
				if (table.AutoPageBreak && onPage > 0 && top + h > page.DrawBounds.Height)
				{
					Logger.getInstance().Log("Tabelle: Seitenumbruch vor Zeile " + i.ToString());
					// The rows that follow go onto the new page, starting at offset 0, because the
					// original y belonged to the first page only.
					page = m_Director.NewPage();
					top = 0;
					onPage = 0;
					if (table.Header && table.HeaderOnAllPages)
					{
						page.AddTableRow(table, null, -1, x, top, headerHeight);
						top += headerHeight;
					}
				}
				page.AddTableRow(table, row, i, x, top, h);
				top += h;
				onPage++;
			}
			// After breaks, top is the offset on the last page, not the total height: starting at
			// y 100 with a 40-unit header and three 50-unit rows on one page, the result is 290,
			// and MinHeight is 90.
			return new MeasureArgs(top, headerHeight + firstHeight);
		}

		/// <summary>
		/// Legt eine Zeile ab; row == null ist die Kopfzeile mit den Spaltenüberschriften.
		/// </summary>
		private void AddTableRow(Table table, TableRow row, int index, int x, int top, int height)
		{
			// Spacer rows keep their height in DrawTable but place nothing.
			if (row != null && row.IsSpacer) return;
			Style style = table._style;
			int cx = DrawBounds.Left + x;
			int cy = DrawBounds.Top + top;
			int pad = table.CellPadding;
			// The header row and auto-height rows show every wrapped line; fixed-height rows are
			// cut to the lines that fit.
			bool auto = row == null || row.AutoRowHeight || table.AutoRowHeight;
			for (int i = 0; i < table.Columns.Count; i++)
			{
				TableColumn col = table.Columns[i];
				TableCell cell = row == null ? null : row.Cells[i];
				// A spanning cell takes the combined width from CellWidth, and the loop then skips
				// the covered columns, whose cells are ignored.
				int colspan = cell == null ? 1 : Math.Max(1, cell.Colspan);
				int w = table.CellWidth(i, colspan);
				// CellSpacing is taken only from the height, which leaves a gap below each row.
				Rectangle rect = new Rectangle(cx, cy, w, height - table.CellSpacing);

				Color back;
				// The background is chosen in order: header color, the cell's own color,
				// highlight, alternate color on odd indexes (the second and fourth rows, and so
				// on), and finally the table's back color.
				if (row == null) back = style.Headercolor;
				else if (cell.BackColor != Color.Empty) back = cell.BackColor;
				else if (row.Highlight > 0) back = style.Highlightcolor;
				else if (index % 2 == 1) back = table.AlternateColor;
				else back = table.m_BackColor;
				// White and fully transparent backgrounds add no fill item.
				if (back.ToArgb() != Color.White.ToArgb() && back.A > 0)
					AddFill(rect, back);
				if (table.BorderWidth > 0)
					AddBorder(rect, table.m_BorderColor, table.BorderWidth);
				if (cell != null && (cell.BorderStyle == eBorderStyle.Bottom || cell.BorderStyle == eBorderStyle.All))
					AddLine(rect.Left, rect.Bottom, rect.Right, rect.Bottom, table.m_BorderColor, Math.Max(2, table.BorderWidth));
				if (cell != null && (cell.BorderStyle == eBorderStyle.Top || cell.BorderStyle == eBorderStyle.All))
					AddLine(rect.Left, rect.Top, rect.Right, rect.Top, table.m_BorderColor, Math.Max(2, table.BorderWidth));

				Rectangle inner = Rectangle.Inflate(rect, -pad, -pad);
				eHorizontalAlignment ha = (cell == null ? null : cell.HorizontalAlignmentSet) ?? col.HorizontalAlignment;
				eVerticalAlignment va = (cell == null ? null : cell.VerticalAlignmentSet) ?? col.VerticalAlignment;
				if (cell != null && cell.TableCellType == TableCellType.Image)
				{
					Image img = cell.GetImage();
					if (img != null && img.Width > 0 && img.Height > 0 && inner.Width > 0 && inner.Height > 0)
					{
						// Seitenverhältnis behalten, in der Zelle mittig.
						float f = Math.Min((float)inner.Width / img.Width, (float)inner.Height / img.Height);
						int iw = (int)(img.Width * f), ih = (int)(img.Height * f);
						AddImage(img, new Rectangle(inner.Left + (inner.Width - iw) / 2, inner.Top + (inner.Height - ih) / 2, iw, ih));
					}
				}
				else
				{
					string text = cell == null ? col.Caption : cell.Text;
					// The header row passes an empty TableCell so that the font lookup still gets
					// a cell.
					Font font = table.GetCellFont(row, cell ?? new TableCell());
					int lh = LineHeight(font);
					List<string> lines = StringHelper.WrapLines(text, font, inner.Width);
					if (!auto)
					{
						// At least one line is kept even when the inner height is smaller than one
						// line.
						int max = Math.Max(1, inner.Height / lh);
						if (lines.Count > max) lines = lines.GetRange(0, max);
					}
					int blockHeight = lines.Count * lh;
					int ty = inner.Top;
					// Centering uses the block height, e.g. inner height 100 with two 30-unit
					// lines starts 20 units down.
					if (va == eVerticalAlignment.Center) ty = inner.Top + (inner.Height - blockHeight) / 2;
					else if (va == eVerticalAlignment.Bottom) ty = inner.Bottom - blockHeight;
					Color color = cell != null && cell.FontColor != Color.Empty ? cell.FontColor : style.Forecolor;
					AddLines(lines, inner.Left, ty, inner.Width, font, color, ha);
				}
				cx += w;
				i += colspan - 1;
			}
		}

		#endregion

		/// <summary>
		/// Stempelt "DEMOVERSION" schräg über die Seite.
		/// </summary>
		internal void DrawDemoText(DemoTextObject demo)
		{
			Style style = m_Design.GetStyle("demo");
			// This font is created on every call at a fixed 60 pt instead of coming from the
			// style's cache.
			Font font = new Font(style.FontName, 60F * Style.UNITS_PER_POINT, FontStyle.Bold, GraphicsUnit.Pixel);
			// Durchscheinend, damit der Inhalt lesbar bleibt.
			Color color = Color.FromArgb(90, style.Forecolor);
			// The bounds cover the whole sheet, so the rotated text is centered on the paper
			// rather than on DrawBounds.
			drawObjects.Add(new DrawItem { Kind = eDrawItemKind.Text, Text = DEMO_TEXT, Font = font, Color = color, Angle = 45,
				Bounds = new Rectangle(0, 0, Width, Height), Alignment = eHorizontalAlignment.Center });
		}

		/// <summary>
		/// Zeichnet die Seite; scale = Gerätepunkte je 1/10 mm, (offsetX, offsetY) in Gerätepunkten.
		/// </summary>
		public void Paint(Graphics g, float scale, float offsetX, float offsetY)
		{
			// The state saved by BeginPaint is restored at the end, leaving the caller's
			// transforms and settings unchanged.
			GraphicsState state = BeginPaint(g, scale, offsetX, offsetY);
			// Frame items are painted first, so content items are drawn over them.
			foreach (DrawItem item in frameObjects)
				item.Paint(g);
			foreach (DrawItem item in drawObjects)
				item.Paint(g);
			g.Restore(state);
		}

		/// <summary>
		/// Die Seite als Bild mit dpi Punkten je Zoll, weiß hinterlegt.
		/// </summary>
		public Bitmap ToBitmap(float dpi)
		{
			// There are 254 tenths of a millimetre per inch; at 300 dpi the scale is about 1.18
			// and portrait A4 becomes 2480 × 3507 pixels.
			float scale = dpi / 254F;
			Bitmap bmp = new Bitmap((int)(Width * scale), (int)(Height * scale));
			bmp.SetResolution(dpi, dpi);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.Clear(Color.White);
				Paint(g, scale, 0, 0);
			}
			return bmp;
		}
	}

	/// <summary>
	/// Die Seiten des Dokuments; Item ist 1-basiert.
	/// </summary>
	[Serializable]
	public class DrawPageCollection : IEnumerable<DrawPage>
	{
		private readonly List<DrawPage> m_Pages = new List<DrawPage>();

		public int Count
		{
			get { return m_Pages.Count; }
		}

		public void Add(DrawPage page)
		{
			m_Pages.Add(page);
		}

		public void Clear()
		{
			m_Pages.Clear();
		}

		public DrawPage Item(int number)
		{
			// Number is 1-based; 0 or a value above Count throws from the list indexer.
			return m_Pages[number - 1];
		}

		public DrawPage LastPage
		{
			// This returns null while no page has been added.
			get { return m_Pages.Count == 0 ? null : m_Pages[m_Pages.Count - 1]; }
		}

		public IEnumerator<DrawPage> GetEnumerator()
		{
			return m_Pages.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_Pages.GetEnumerator();
		}
	}
}
