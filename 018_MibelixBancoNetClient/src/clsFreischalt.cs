namespace Mibelix.Banco.NetClient
{
    /// <summary>
    /// State of a send run for the activation (MibelixNet.SendFreischalt): IsFreischalt is set for
    /// the length of that run, Success by clsResult.SetAuftragStatus when an order of it succeeded.
    /// </summary>
    static class clsFreischalt
    {
        public static bool IsFreischalt = false;

        public static bool Success = false;
    }
}
