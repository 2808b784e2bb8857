/*
 * Keeps the pages to print in a SortedSet, so Pages enumerates them in ascending order and adding
 * a page twice leaves a single entry.
 */
using System.Collections.Generic;

namespace Mibelix.Banco.Print.Classes
{
	/// <summary>
	/// Die zu druckenden Seiten (1-basiert), z.B. aus "1;3;5-12".
	/// </summary>
	public class PageRange
	{
		private readonly SortedSet<int> m_Pages = new SortedSet<int>();

		public void Add(int page)
		{
			m_Pages.Add(page);
		}

		public void Add(int from, int to)
		{
			// Both ends are inclusive; when from is greater than to, nothing is added.
			for (int i = from; i <= to; i++)
				m_Pages.Add(i);
		}

		public void Clear()
		{
			m_Pages.Clear();
		}

		public bool Contains(int page)
		{
			return m_Pages.Contains(page);
		}

		public int Count
		{
			get { return m_Pages.Count; }
		}

		public IEnumerable<int> Pages
		{
			get { return m_Pages; }
		}
	}
}
