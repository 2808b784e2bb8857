using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using Mibelix.Banco.Print.Classes;
using Mibelix.Banco.Print.Design;

namespace Mibelix.Banco.Print.Drawing
{
	/// <summary>
	/// Gemeinsame Seitengeometrie. Alle Längen in 1/10 mm (DIN A4 hoch: 2100 x 2970); gezeichnet
	/// wird mit 1 Pixel = 1/10 mm und einer Skalierung auf das Zielgerät.
	/// </summary>
	[Serializable]
	public class DrawBase
	{
		public const int A4_WIDTH = 2100;
		public const int A4_HEIGHT = 2970;

		private static Graphics m_MeasureGraphics = null;

		/// <summary>
		/// Querformat für alle folgenden Seiten (PrintDirector.Landscape setzt es).
		/// </summary>
		public static bool Landscape { get; set; }

		public static int PaperWidth
		{
			get { return Landscape ? A4_HEIGHT : A4_WIDTH; }
		}

		public static int PaperHeight
		{
			get { return Landscape ? A4_WIDTH : A4_HEIGHT; }
		}

		/// <summary>
		/// Nutzbare Breite zwischen den Rändern des Designs.
		/// </summary>
		public static int PageWidth
		{
			get { return PaperWidth - Designs.DefaultDesign.MarginLeft - Designs.DefaultDesign.MarginRight; }
		}

		/// <summary>
		/// Ein Graphics zum Messen in denselben Einheiten, in denen gezeichnet wird.
		/// </summary>
		internal static Graphics MeasureGraphics
		{
			get
			{
				if (m_MeasureGraphics == null)
				{
					m_MeasureGraphics = Graphics.FromImage(new Bitmap(1, 1));
					m_MeasureGraphics.PageUnit = GraphicsUnit.Pixel;
					m_MeasureGraphics.TextRenderingHint = TextRenderingHint.AntiAlias;
				}
				return m_MeasureGraphics;
			}
		}

		internal static int LineHeight(Font font)
		{
			return (int)Math.Ceiling(font.GetHeight(MeasureGraphics));
		}

		internal static int TextWidth(string text, Font font)
		{
			if (string.IsNullOrEmpty(text)) return 0;
			return (int)Math.Ceiling(MeasureGraphics.MeasureString(text, font, PointF.Empty, StringFormat.GenericTypographic).Width);
		}

		/// <summary>
		/// Höhe eines umbrochenen Textes in der Breite width.
		/// </summary>
		internal static int TextHeight(string text, Font font, int width)
		{
			return StringHelper.WrapLines(text, font, width).Count * LineHeight(font);
		}

		/// <summary>
		/// Setzt das Zeichnen in 1/10 mm auf: scale = Gerätepunkte je 1/10 mm.
		/// </summary>
		internal static GraphicsState BeginPaint(Graphics g, float scale, float offsetX, float offsetY)
		{
			GraphicsState state = g.Save();
			g.PageUnit = GraphicsUnit.Pixel;
			g.TranslateTransform(offsetX, offsetY);
			g.ScaleTransform(scale, scale);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.TextRenderingHint = TextRenderingHint.AntiAlias;
			return state;
		}
	}
}
