/*
 * Public API login; SetCredentials in PaypalWrapper maps ApiKey onto the NVP signature.
 */
namespace Mibelix.Banco.Paypal
{
    public class Credentials
    {
        public string ApiUsername { get; set; }
        public string ApiPassword { get; set; }
        public string ApiKey { get; set; }
    }
}
