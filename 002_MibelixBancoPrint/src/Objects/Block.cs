using System;
using System.Collections.Generic;
using System.Drawing;
using Mibelix.Banco.Print.Drawing;

namespace Mibelix.Banco.Print.Objects
{
	/// <summary>
	/// Ein Abschnitt des Dokuments: eine Folge von Objekten, die PrintDirector.CreatePages auf
	/// die Seiten verteilt. Objekte zwischen StartRegion und EndRegion bleiben auf einer Seite.
	/// </summary>
	[Serializable]
	public class Block
	{
		internal List<BlockObject> blockObjects = new List<BlockObject>();
		private string m_RegionId = null;
		private int m_RegionCount = 0;

		public Block(string name, string id)
		{
			Name = name;
			Id = id;
			Visible = true;
		}

		#region Properties

		public string Name { get; set; }
		public string Id { get; private set; }
		public bool Visible { get; set; }
		/// <summary>
		/// Seite (1-basiert), auf der der Block beginnt; gesetzt von CreatePages.
		/// </summary>
		public int StartPage { get; set; }

		public IList<BlockObject> Objects
		{
			get { return blockObjects.AsReadOnly(); }
		}

		#endregion

		#region Add

		private T Add<T>(T obj) where T : BlockObject
		{
			obj.Id = m_RegionId;
			blockObjects.Add(obj);
			return obj;
		}

		public TextObject AddText(int style, string text)
		{
			return Add(new TextObject(style, text));
		}

		public HeaderObject AddHeader(int style, string text, string text2)
		{
			return Add(new HeaderObject(style, text, text2));
		}

		public SpacerObject AddSpacer(int style)
		{
			return Add(new SpacerObject(style));
		}

		public TableObject AddTable(Table table)
		{
			return Add(new TableObject(table));
		}

		public PageBreakObject AddPageBreak()
		{
			return Add(new PageBreakObject());
		}

		public ImageObject AddImage(int style, Image image, string text)
		{
			ImageObject obj = Add(new ImageObject(style));
			obj.Pictures.Add(image, text);
			return obj;
		}

		#endregion

		#region Region

		/// <summary>
		/// Die folgenden Objekte bilden eine Region, die nicht auf zwei Seiten geteilt wird.
		/// </summary>
		public void StartRegion()
		{
			m_RegionCount++;
			m_RegionId = Id + "#" + m_RegionCount.ToString();
		}

		public void EndRegion()
		{
			m_RegionId = null;
		}

		#endregion
	}
}
