namespace Mibelix.Banco.Print.Classes
{
	/// <summary>
	/// Ergebnis einer Messung (Einheit 1/10 mm). Height ist die ganze Höhe, MinHeight der kleinste
	/// Teil, der nicht auf zwei Seiten geteilt wird (bei Tabellen Kopfzeile und erste Zeile).
	/// </summary>
	public class MeasureArgs
	{
		public MeasureArgs(int height)
			: this(height, height)
		{
		}

		public MeasureArgs(int height, int minHeight)
		{
			Height = height;
			MinHeight = minHeight;
		}

		public int Height { get; set; }
		public int MinHeight { get; set; }
	}
}
