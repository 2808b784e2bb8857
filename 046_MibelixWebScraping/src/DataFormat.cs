/*
 * Enumerations for the output format, version, execution mode and target program used by Settings.
 */
namespace Mibelix.WebScraping
{
    public enum DataFormat
    {
        Html,
        Export,
    }

    public enum BanCoVersion
    {
        NotSet = 0,
        /// <summary>
        /// Values equal their version numbers, with 0 meaning not set.
        /// </summary>
        BanCo9 = 9,
        BanCo10 = 10,
    }

    public enum ExecutionMode
    {
        Standard,
        Debug,
    }

    public enum MibelixProgram
    {
        NotSet,
        BanCo,
        Bas,
    }
}
