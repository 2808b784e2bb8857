using System;
using Mibelix.Banco.Print.Classes;
using Mibelix.Banco.Print.Drawing;

namespace Mibelix.Banco.Print.Objects
{
	/// <summary>
	/// Fließtext im Stil "textN", umbrochen auf die Seitenbreite.
	/// </summary>
	[Serializable]
	public class TextObject : BlockObject
	{
		public TextObject(int style, string text)
			: base(style)
		{
			Text = text;
		}

		public string Text { get; set; }
	}

	/// <summary>
	/// Überschrift im Stil "headerN"; Text2 steht rechtsbündig in derselben Zeile.
	/// </summary>
	[Serializable]
	public class HeaderObject : BlockObject
	{
		public HeaderObject(int style, string text, string text2)
			: base(style)
		{
			Text = text;
			Text2 = text2;
		}

		public string Text { get; set; }
		public string Text2 { get; set; }
	}

	/// <summary>
	/// Leerraum mit der Höhe des Stils "spacerN".
	/// </summary>
	[Serializable]
	public class SpacerObject : BlockObject
	{
		public SpacerObject(int style)
			: base(style)
		{
		}
	}

	/// <summary>
	/// Seitenumbruch; auf einer leeren Seite ohne Wirkung.
	/// </summary>
	[Serializable]
	public class PageBreakObject : BlockObject
	{
	}

	[Serializable]
	public class TableObject : BlockObject
	{
		internal Table _table;

		public TableObject(Table table)
		{
			_table = table;
		}

		public Table Table
		{
			get { return _table; }
		}
	}

	/// <summary>
	/// Bilder mit Unterschrift, je zwei nebeneinander (Stil "imagetableN").
	/// </summary>
	[Serializable]
	public class ImageObject : BlockObject
	{
		private readonly Pictures m_Pictures = new Pictures();

		public ImageObject(int style)
			: base(style)
		{
		}

		public Pictures Pictures
		{
			get { return m_Pictures; }
		}

		public Pictures EnabledPictures
		{
			get
			{
				Pictures pics = new Pictures();
				pics.AddRange(m_Pictures.FindAll(p => p.Enabled));
				return pics;
			}
		}
	}
}
