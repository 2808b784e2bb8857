using System;

namespace Mibelix.Banco.Print.Objects
{
	/// <summary>
	/// A "block" object is a unit that is "printed" on the Document.
	/// Examples of block objects: text strings, images, lines.
	/// </summary>
	[Serializable]
	public class BlockObject
	{
		// Private storage
		private int m_Style = 0;
		/// <summary>
		/// Null means the object is outside any region; see IsInRegion.
		/// </summary>
		private string m_Id = null;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public BlockObject()
		{
		}

		/// <summary>
		/// Constructor with a style.
		/// </summary>
		public BlockObject(int style)
		{
			this.Style = style;	// Let property do work
		}

		#region Properties

		/// <summary>
		/// Used to give this object a name.
		/// For fixed regions, name must match id in setup doc.
		/// </summary>
		public string Id
		{
			get { return m_Id; }
			set { m_Id = value; }
		}

		/// <summary>
		/// Indicates whether this object is part of a designer "region".
		/// </summary>
		public bool IsInRegion
		{
			// Any non-null Id, even one of zero length, counts as a region.
			get { return Id != null; }
		}


		/// <summary>
		/// Style defaults to 0, and no value is checked here.
		/// </summary>
		public int Style
		{
			get { return m_Style; }
			set { m_Style = value; }
		}

		#endregion
	}
}
