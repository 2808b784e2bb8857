/*
 * Converts the pages built by a PrintDirector into an A4 PDF with iTextSharp, drawing straight
 * into the writer's direct content. Write walks the pages in order and sets portrait or landscape
 * A4 before each page starts. It passes every frame item, then every draw item, to WriteItem,
 * which turns tenth-millimetre bounds into points with a flipped y axis. Colours are blended onto
 * white, and fonts map to the four standard Helvetica faces, cached in a static dictionary shared
 * by all calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Mibelix.Banco.Print.Classes;
using Mibelix.Banco.Print.Drawing;

namespace Mibelix.Banco.Print.Helpers
{
	/// <summary>
	/// Schreibt die aufgebauten Seiten als PDF: jeder Eintrag der Seite wird in den
	/// PdfContentByte gezeichnet (Text als Text, Flächen und Linien als Vektoren).
	/// </summary>
	internal static class PdfExport
	{
		// 1/10 mm in PDF-Punkten (1/72 Zoll)
		private const float PT = 72F / 254F;

		/// <summary>
		/// Keyed by Helvetica face name; because it is static, each face is created once and reused
		/// across exports.
		/// </summary>
		private static readonly Dictionary<string, BaseFont> m_Fonts = new Dictionary<string, BaseFont>();

		/// <summary>
		/// Schreibt die Seiten aus range (leer = alle). Ohne IsPdfWithoutEncryption wird das PDF
		/// verschlüsselt: Lesen und Drucken erlaubt, Ändern nicht.
		/// </summary>
		internal static void Write(PrintDirector pd, string filename, PageRange range)
		{
			// FileMode.Create overwrites an existing file of the same name.
			using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
			{
				Document doc = new Document(PageSize.A4, 0, 0, 0, 0);
				PdfWriter writer = PdfWriter.GetInstance(doc, fs);
				if (!pd.IsPdfWithoutEncryption)
					writer.SetEncryption(null, null, PdfWriter.AllowPrinting | PdfWriter.AllowCopy, PdfWriter.STRENGTH128BITS);
				doc.AddCreator("MibelixBancoPrint");
				if (!string.IsNullOrEmpty(pd.DocumentName))
					doc.AddTitle(pd.DocumentName);

				bool open = false;
				for (int n = 1; n <= pd.Pages.Count; n++)
				{
					// A null or empty range keeps every page; otherwise pages not in it are
					// skipped, and page numbers stay 1-based.
					if (range != null && range.Count > 0 && !range.Contains(n)) continue;
					DrawPage page = pd.Pages.Item(n);
					// The size must be set before Open or NewPage, because iText applies it to the
					// page that starts next.
					doc.SetPageSize(page.IsLandscape ? PageSize.A4.Rotate() : PageSize.A4);
					if (!open)
					{
						doc.Open();
						open = true;
					}
					else
						doc.NewPage();
					PdfContentByte cb = writer.DirectContent;
					// The page height in points is the origin for the flipped y axis: 2970
					// tenth-millimetres give 2970 * 72 / 254 ≈ 842 points.
					float height = page.Height * PT;
					// Frame items are written first so that the draw items are painted over them.
					foreach (DrawItem item in page.frameObjects)
						WriteItem(cb, item, height);
					foreach (DrawItem item in page.drawObjects)
						WriteItem(cb, item, height);
				}
				if (!open)
				{
					// Ein PDF braucht mindestens eine Seite.
					doc.Open();
					// Marking the page as not empty makes the writer emit the blank page instead
					// of dropping it.
					writer.PageEmpty = false;
				}
				doc.Close();
			}
		}

		private static BaseColor ToColor(System.Drawing.Color c)
		{
			// Durchscheinende Farben (Demo-Stempel) auf Weiß gemischt, PDF-Füllungen sind deckend.
			int a = c.A;
			// For example, alpha 128 over black gives 255 - 255 * 128 / 255 = 127 per channel, a
			// mid grey; alpha 255 keeps the colour unchanged.
			return new BaseColor(255 - (255 - c.R) * a / 255, 255 - (255 - c.G) * a / 255, 255 - (255 - c.B) * a / 255);
		}

		private static BaseFont GetFont(System.Drawing.Font font)
		{
			string name = BaseFont.HELVETICA;
			if (font.Bold && font.Italic) name = BaseFont.HELVETICA_BOLDOBLIQUE;
			else if (font.Bold) name = BaseFont.HELVETICA_BOLD;
			else if (font.Italic) name = BaseFont.HELVETICA_OBLIQUE;
			BaseFont bf;
			if (!m_Fonts.TryGetValue(name, out bf))
			{
				// Only the bold and italic flags matter; the font family is ignored, and the faces
				// are not embedded and use Windows-1252 encoding.
				bf = BaseFont.CreateFont(name, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
				m_Fonts[name] = bf;
			}
			return bf;
		}

		private static void WriteItem(PdfContentByte cb, DrawItem item, float pageHeight)
		{
			System.Drawing.Rectangle r = item.Bounds;
			float x = r.X * PT, w = r.Width * PT, h = r.Height * PT;
			// y is the item's top edge in PDF coordinates, so rectangles and images are anchored
			// at y - h.
			float y = pageHeight - r.Y * PT;		// PDF zählt von unten
			switch (item.Kind)
			{
				case eDrawItemKind.Fill:
					cb.SetColorFill(ToColor(item.Color));
					cb.Rectangle(x, y - h, w, h);
					cb.Fill();
					break;
				case eDrawItemKind.Border:
					cb.SetColorStroke(ToColor(item.Color));
					cb.SetLineWidth(item.LineWidth * PT);
					cb.Rectangle(x, y - h, w, h);
					cb.Stroke();
					break;
				case eDrawItemKind.Line:
					cb.SetColorStroke(ToColor(item.Color));
					cb.SetLineWidth(item.LineWidth * PT);
					cb.MoveTo(x, y);
					// The bounds act as a vector: the line runs from the top-left point by width
					// and height, so a zero height gives a horizontal line.
					cb.LineTo(x + w, y - h);
					cb.Stroke();
					break;
				case eDrawItemKind.Image:
					if (item.Image != null)
					{
						using (MemoryStream ms = new MemoryStream())
						{
							item.Image.Save(ms, ImageFormat.Png);
							iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(ms.ToArray());
							// The matrix scales the image to w x h and puts its lower-left corner
							// at (x, y - h).
							cb.AddImage(img, w, 0, 0, h, x, y - h);
						}
					}
					break;
				case eDrawItemKind.Text:
					BaseFont bf = GetFont(item.Font);
					// The font size is converted with the same tenth-millimetre factor as the
					// coordinates.
					float size = item.Font.Size * PT;
					cb.BeginText();
					cb.SetColorFill(ToColor(item.Color));
					cb.SetFontAndSize(bf, size);
					if (item.Angle != 0)
					{
						// Rotated text is centred on the middle of its bounds; size / 3 lowers the
						// baseline so the glyphs sit roughly centred vertically.
						cb.ShowTextAligned(PdfContentByte.ALIGN_CENTER, item.Text, x + w / 2, y - h / 2 - size / 3, item.Angle);
					}
					else
					{
						int align = PdfContentByte.ALIGN_LEFT;
						float tx = x;
						if (item.Alignment == eHorizontalAlignment.Right) { align = PdfContentByte.ALIGN_RIGHT; tx = x + w; }
						else if (item.Alignment == eHorizontalAlignment.Center) { align = PdfContentByte.ALIGN_CENTER; tx = x + w / 2; }
						// Grundlinie: Oberkante plus Oberlänge der Schrift
						float baseline = y - bf.GetFontDescriptor(BaseFont.ASCENT, size);
						cb.ShowTextAligned(align, item.Text, tx, baseline, 0);
					}
					cb.EndText();
					break;
			}
		}
	}
}
