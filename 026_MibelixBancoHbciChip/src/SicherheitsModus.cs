
/*
 * Pairs a security mode value with its text, and converting an instance to a string yields only
 * that text.
 */
namespace Mibelix.Banco.Hbci.Chip {
	class SicherheitsModus {
		public string Text;
		public Mibelix.Banco.Procs.HbSecModus Modus;
		public SicherheitsModus(Mibelix.Banco.Procs.HbSecModus modus, string text) {
			Modus = modus;
			Text = text;
		}
		public override string ToString() {
			return Text;
		}
	}
}
