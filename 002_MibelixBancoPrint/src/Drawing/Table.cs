using System;
using System.Collections.Generic;
using System.Drawing;
using Mibelix.Banco.Print.Design;

namespace Mibelix.Banco.Print.Drawing
{
	#region TableCell

	/// <summary>
	/// Eine Zelle. Was nicht gesetzt ist (Schrift, Farben, Ausrichtung), kommt von Zeile, Spalte
	/// bzw. Tabelle.
	/// </summary>
	[Serializable]
	public class TableCell
	{
		private eHorizontalAlignment? m_HorizontalAlignment = null;
		private eVerticalAlignment? m_VerticalAlignment = null;
		[NonSerialized] private Image m_Image = null;

		public string Text { get; set; } = "";
		public eFont Font { get; set; } = eFont.Default;
		public Color FontColor { get; set; } = Color.Empty;
		public Color BackColor { get; set; } = Color.Empty;
		public int Colspan { get; set; } = 1;
		public TableCellType TableCellType { get; set; } = TableCellType.Text;
		public eBorderStyle BorderStyle { get; set; } = eBorderStyle.None;

		public eHorizontalAlignment HorizontalAlignment
		{
			get { return m_HorizontalAlignment ?? eHorizontalAlignment.Left; }
			set { m_HorizontalAlignment = value; }
		}

		public eVerticalAlignment VerticalAlignment
		{
			get { return m_VerticalAlignment ?? eVerticalAlignment.Center; }
			set { m_VerticalAlignment = value; }
		}

		internal eHorizontalAlignment? HorizontalAlignmentSet
		{
			get { return m_HorizontalAlignment; }
		}

		internal eVerticalAlignment? VerticalAlignmentSet
		{
			get { return m_VerticalAlignment; }
		}

		public void SetImage(Image image)
		{
			m_Image = image;
		}

		public Image GetImage()
		{
			return m_Image;
		}
	}

	[Serializable]
	public class TableCellCollection
	{
		private readonly List<TableCell> m_Cells = new List<TableCell>();
		private readonly Table m_Table;

		internal TableCellCollection(Table table)
		{
			m_Table = table;
		}

		/// <summary>
		/// Eine Zeile hat so viele Zellen wie die Tabelle Spalten.
		/// </summary>
		public int Count
		{
			get { return Math.Max(m_Cells.Count, m_Table.Columns.Count); }
		}

		public TableCell this[int index]
		{
			get
			{
				// Spalten, die nach der Zeile angelegt wurden, bekommen ihre Zelle beim ersten Zugriff.
				while (m_Cells.Count <= index)
					m_Cells.Add(new TableCell());
				return m_Cells[index];
			}
		}

		public TableCell this[string columnName]
		{
			get
			{
				int index = m_Table.Columns.IndexOf(columnName);
				if (index < 0)
					throw new ArgumentException("Spalte " + columnName + " gibt es nicht.");
				return this[index];
			}
		}
	}

	#endregion

	#region TableRow

	[Serializable]
	public class TableRow
	{
		private readonly TableCellCollection m_Cells;

		internal TableRow(Table table)
		{
			m_Cells = new TableCellCollection(table);
		}

		public TableCellCollection Cells
		{
			get { return m_Cells; }
		}

		public TableCell this[int index]
		{
			get { return m_Cells[index]; }
		}

		public TableCell this[string columnName]
		{
			get { return m_Cells[columnName]; }
		}

		/// <summary>
		/// Feste Höhe in 1/10 mm; 0 = eine Zeile der Schrift.
		/// </summary>
		public int Height { get; set; }
		public bool AutoRowHeight { get; set; }
		public eFont Font { get; set; } = eFont.Default;
		/// <summary>
		/// 0 = normal, sonst mit der Hervorhebungsfarbe des Stils hinterlegt.
		/// </summary>
		public int Highlight { get; set; }
		/// <summary>
		/// Leerzeile: nimmt nur Platz ein (Height), ohne Rahmen, Hintergrund und Text.
		/// </summary>
		public bool IsSpacer { get; set; }
	}

	[Serializable]
	public class TableRowCollection : List<TableRow>
	{
		private readonly Table m_Table;

		internal TableRowCollection(Table table)
		{
			m_Table = table;
		}

		public TableRow Add()
		{
			TableRow row = new TableRow(m_Table);
			Add(row);
			return row;
		}
	}

	#endregion

	#region TableColumn

	[Serializable]
	public class TableColumn
	{
		public string Name { get; set; }
		public string Caption { get; set; }
		public int Width { get; set; }
		public eHorizontalAlignment HorizontalAlignment { get; set; }
		public eVerticalAlignment VerticalAlignment { get; set; }
		public bool Visible { get; set; } = true;
	}

	[Serializable]
	public class TableColumnCollection : List<TableColumn>
	{
		public TableColumn Add(string name, string caption, int width, eHorizontalAlignment horizontalAlignment, eVerticalAlignment verticalAlignment)
		{
			TableColumn col = new TableColumn();
			col.Name = name;
			col.Caption = caption;
			col.Width = width;
			col.HorizontalAlignment = horizontalAlignment;
			col.VerticalAlignment = verticalAlignment;
			Add(col);
			return col;
		}

		public int IndexOf(string name)
		{
			return FindIndex(c => c.Name == name);
		}

		public TableColumn this[string name]
		{
			get { return Find(c => c.Name == name); }
		}
	}

	#endregion

	#region Table

	/// <summary>
	/// Eine Tabelle. Als TableCell trägt sie Schrift und Farben, die für alle Zellen gelten.
	/// </summary>
	[Serializable]
	public class Table : TableCell
	{
		internal Style _style = new Style("table1");
		internal Color m_BackColor = Color.White;
		internal Color m_BorderColor = Color.Gray;

		private readonly TableColumnCollection m_Columns = new TableColumnCollection();
		private readonly TableRowCollection m_Rows;

		public Table()
		{
			m_Rows = new TableRowCollection(this);
		}

		#region Properties

		public TableColumnCollection Columns
		{
			get { return m_Columns; }
		}

		public TableRowCollection Rows
		{
			get { return m_Rows; }
		}

		/// <summary>
		/// Kopfzeile mit den Spaltenüberschriften drucken.
		/// </summary>
		public bool Header { get; set; } = true;
		/// <summary>
		/// Bei einem Seitenumbruch die Kopfzeile auf der neuen Seite wiederholen.
		/// </summary>
		public bool HeaderOnAllPages { get; set; } = true;
		/// <summary>
		/// Zeilen, die nicht mehr auf die Seite passen, auf die nächste Seite setzen.
		/// </summary>
		public bool AutoPageBreak { get; set; } = true;
		/// <summary>
		/// Zeilenhöhe aus dem umbrochenen Inhalt statt einer Zeile.
		/// </summary>
		public bool AutoRowHeight { get; set; }
		public int CellPadding { get; set; } = 8;
		public int CellSpacing { get; set; }
		public int BorderWidth { get; set; } = 1;
		public Color AlternateColor { get; set; } = Color.White;
		public int MaxImageHeight { get; set; } = 600;

		public Color BorderColor
		{
			get { return m_BorderColor; }
			set { m_BorderColor = value; }
		}

		#endregion

		public void SetRowHighlight(int row, int highlight)
		{
			m_Rows[row].Highlight = highlight;
		}

		public void SetRowFont(int row, eFont font)
		{
			m_Rows[row].Font = font;
		}

		#region Layout

		internal Font GetCellFont(TableRow row, TableCell cell)
		{
			eFont f = cell.Font;
			if (f == eFont.Default && row != null) f = row.Font;
			if (f == eFont.Default) f = Font;
			// Die Kopfzeile (row == null) ist fett.
			if (f == eFont.Default) f = row == null ? eFont.Normal_Bold : eFont.Normal;
			return _style.GetFont(f);
		}

		/// <summary>
		/// Breite der Zelle in Spalte index samt der Spalten, über die sie reicht.
		/// </summary>
		internal int CellWidth(int index, int colspan)
		{
			int w = 0;
			for (int i = index; i < index + Math.Max(1, colspan) && i < m_Columns.Count; i++)
				w += m_Columns[i].Width;
			return w;
		}

		/// <summary>
		/// Höhe einer Zeile; row == null ist die Kopfzeile, die sich immer nach dem Inhalt richtet.
		/// </summary>
		internal int RowHeight(TableRow row)
		{
			if (row != null && row.Height > 0 && !(row.AutoRowHeight || AutoRowHeight))
				return row.Height;
			bool auto = row == null || row.AutoRowHeight || AutoRowHeight;
			int height = 0;
			for (int i = 0; i < m_Columns.Count; i++)
			{
				TableCell cell = row == null ? null : row.Cells[i];
				int colspan = cell == null ? 1 : cell.Colspan;
				string text = cell == null ? m_Columns[i].Caption : cell.Text;
				Font font = GetCellFont(row, cell ?? new TableCell());
				int h;
				if (cell != null && cell.TableCellType == TableCellType.Image)
					h = row.Height;
				else if (auto)
					h = DrawBase.TextHeight(text, font, CellWidth(i, colspan) - 2 * CellPadding) + 2 * CellPadding;
				else
					h = DrawBase.LineHeight(font) + 2 * CellPadding;
				if (h > height) height = h;
				i += Math.Max(1, colspan) - 1;
			}
			if (row != null && row.Height > height) height = row.Height;
			return height + CellSpacing;
		}

		#endregion
	}

	#endregion
}
