/*
 * Consent actions: check state, grant, revoke; Status aliases CheckState.
 */
namespace Mibelix.Banco.Comm
{
	public enum mibelixCommDSG
	{
		CheckState = 0,
		Zustimmung = 1,
		Widerruf = 2,
		Status = CheckState
	}
}
