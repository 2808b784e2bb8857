/*
 * Username and password shared by the NVP credential type that derives from it.
 */
namespace Mibelix.Banco.Paypal.NVP.Base
{
	internal class Credentials
	{
		public string Username { get; set; }
		public string Password { get; set; }
	}
}
