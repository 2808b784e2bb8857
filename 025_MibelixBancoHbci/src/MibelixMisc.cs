using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Misc
{
    /// <summary>
    /// Gemeinsames der Sicherheitsmedien: das zuletzt geschriebene Protokoll der Chipkarte und die
    /// Zuordnung Sicherheitsmodus -> Version des Mediums.
    /// </summary>
    public static class MibelixMisc
    {
        /// <summary>
        /// Zuletzt geschriebener Protokolltext der Chipkarten-/Schlüsseldateizugriffe.
        /// </summary>
        public static string Log { get; set; } = "";

        /// <summary>
        /// Version der Schlüsseldatei zum Sicherheitsmodus (wie beim Anlegen einer neuen Datei):
        /// RDH-7 -> v13, RDH-10 -> v32, RDH-3 -> v6, übrige RDH-Verfahren v3; DDV (Chipkarte) HBCI_2.
        /// </summary>
        public static eVersion SecModus2EVersion(HbSecModus modus)
        {
            switch (modus)
            {
                case HbSecModus.DDV:
                    return eVersion.HBCI_2;
                case HbSecModus.RDH_7:
                case HbSecModus.RAH_7:
                    return eVersion.v13;
                case HbSecModus.RDH_10:
                case HbSecModus.RAH_10:
                    return eVersion.v32;
                case HbSecModus.RDH_3:
                    return eVersion.v6;
                default:
                    return eVersion.v3;
            }
        }
    }
}
