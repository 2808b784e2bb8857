using System;
using System.Drawing;

namespace Mibelix.Banco.Print.Drawing
{
	public enum eDrawItemKind
	{
		Text,
		Fill,
		Border,
		Line,
		Image
	}

	/// <summary>
	/// Ein Eintrag der fertig aufgebauten Seite: eine Textzeile, eine Fläche, ein Rahmen, eine
	/// Linie oder ein Bild, in 1/10 mm ab der linken oberen Papierecke. Vorschau, Drucker und PDF
	/// zeichnen dieselben Einträge.
	/// </summary>
	[Serializable]
	public class DrawItem
	{
		public eDrawItemKind Kind { get; set; }
		public Rectangle Bounds { get; set; }
		public string Text { get; set; }
		[NonSerialized] private Font m_Font;
		public Font Font { get { return m_Font; } set { m_Font = value; } }
		public Color Color { get; set; } = Color.Black;
		public eHorizontalAlignment Alignment { get; set; }
		public int LineWidth { get; set; } = 1;
		/// <summary>
		/// Drehung für Text in Grad (gegen den Uhrzeigersinn), um die Mitte von Bounds.
		/// </summary>
		public float Angle { get; set; }
		[NonSerialized] private Image m_Image;
		public Image Image { get { return m_Image; } set { m_Image = value; } }

		/// <summary>
		/// Zeichnet den Eintrag; g ist bereits auf 1/10 mm eingestellt (DrawBase.BeginPaint).
		/// </summary>
		internal void Paint(Graphics g)
		{
			switch (Kind)
			{
				case eDrawItemKind.Fill:
					using (Brush b = new SolidBrush(Color))
						g.FillRectangle(b, Bounds);
					break;
				case eDrawItemKind.Border:
					using (Pen p = new Pen(Color, LineWidth))
						g.DrawRectangle(p, Bounds);
					break;
				case eDrawItemKind.Line:
					using (Pen p = new Pen(Color, LineWidth))
						g.DrawLine(p, Bounds.Left, Bounds.Top, Bounds.Right, Bounds.Bottom);
					break;
				case eDrawItemKind.Image:
					if (Image != null)
						g.DrawImage(Image, Bounds);
					break;
				case eDrawItemKind.Text:
					using (Brush b = new SolidBrush(Color))
					using (StringFormat sf = new StringFormat(StringFormat.GenericTypographic))
					{
						sf.FormatFlags |= StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;
						sf.Alignment = Alignment == eHorizontalAlignment.Right ? StringAlignment.Far :
							Alignment == eHorizontalAlignment.Center ? StringAlignment.Center : StringAlignment.Near;
						if (Angle != 0)
						{
							System.Drawing.Drawing2D.GraphicsState st = g.Save();
							g.TranslateTransform(Bounds.Left + Bounds.Width / 2F, Bounds.Top + Bounds.Height / 2F);
							g.RotateTransform(-Angle);
							sf.Alignment = StringAlignment.Center;
							sf.LineAlignment = StringAlignment.Center;
							g.DrawString(Text, Font, b, PointF.Empty, sf);
							g.Restore(st);
						}
						else
						{
							// Breiter als Platz: nicht umbrechen, sondern am Rand abschneiden.
							g.DrawString(Text, Font, b, new RectangleF(Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height + 2), sf);
						}
					}
					break;
			}
		}
	}
}
