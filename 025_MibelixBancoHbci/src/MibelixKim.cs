/*
 * Collects messages taken from segments: Add copies the Betreff and KeyIMText values into a new
 * MibelixKimMeldung and appends it to one list, which Meldungen, Count and Clear all share.
 */
using System.Collections.Generic;

namespace Mibelix.Banco.Hbci
{
	public class MibelixKIM
	{
		/// <summary>
		/// Returns the internal list itself, so callers' changes alter this collection.
		/// </summary>
		public List<MibelixKimMeldung> Meldungen
		{
			get { return m_Meldungen; }
		}
		public int Count
		{
			get { return m_Meldungen.Count; }
		}
		
		public void Clear()
		{
			m_Meldungen.Clear();
		}
		/// <summary>
		/// Each call appends, and duplicates are kept.
		/// </summary>
		public void Add(MibelixSegment seg)
		{
			MibelixKimMeldung meld = new MibelixKimMeldung()
			{
				Betreff = seg.GetValue(Elements.Betreff),
				Text = seg.GetValue(Elements.KeyIMText)
			};
			
			m_Meldungen.Add(meld);
		}
		List<MibelixKimMeldung> m_Meldungen = new List<MibelixKimMeldung>();
		
	}
	public class MibelixKimMeldung
	{
		public string Betreff{get;set;}
		public string Text{get;set;}
	}
}
