using System.Collections.Generic;
using System.Drawing;

namespace Mibelix.Banco.Print.Classes
{
	/// <summary>
	/// Ein Bild mit Unterschrift für ein ImageObject.
	/// </summary>
	public class Picture
	{
		public Picture(Image image, string text)
		{
			Image = image;
			Text = text;
			Enabled = true;
		}

		public Image Image { get; set; }
		public string Text { get; set; }
		public bool Enabled { get; set; }

		public Image GetImage()
		{
			return Image;
		}
	}

	/// <summary>
	/// Bilder eines ImageObjects; gedruckt werden nur die eingeschalteten.
	/// </summary>
	public class Pictures : List<Picture>
	{
		public Picture Add(Image image, string text)
		{
			Picture pic = new Picture(image, text);
			Add(pic);
			return pic;
		}

		public int CountEnabled
		{
			get { return FindAll(p => p.Enabled).Count; }
		}
	}
}
