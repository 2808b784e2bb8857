/*
 * Declares the communication module choice, where ModulEbics aliases Ebics, and the wizard's
 * modes.
 */
namespace Mibelix.Banco.Comm
{
	public enum CommModule
	{
		Ebics = 0,
		ModulEbics = Ebics
	}   

	internal enum WizMode
	{
		PrgStart,
		Standard,
		NotAvail,
		Upgrade,
		BetaTest,
		BuyEBICS,
		PruefeDaten,
		Lizenzen,
		Gesperrt
	}
}
