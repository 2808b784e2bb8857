/*
 * Pairs an HbSecModus value with caption text given to the constructor.
 */
using System.Windows.Controls;
using System.Windows;
using Mibelix.Banco.Procs;


namespace Mibelix.Banco.Hbci.Einr
{
	/// <summary>
	/// Auswahl Sicherheitsmodus
	/// </summary>
	class SicherheitsModus
	{
		public string Text;
		public HbSecModus Modus;

		public SicherheitsModus(HbSecModus modus, string text)
		{
			Modus = modus;
			Text = text;
		}

		/// <summary>
		/// String conversion yields only the caption, never the mode.
		/// </summary>
		public override string ToString()
		{
			return Text;
		}
	}
}
