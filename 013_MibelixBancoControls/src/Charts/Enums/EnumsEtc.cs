/*
 * Declares the enums the chart code uses for axis and value formats, chart styles, data-value
 * keys, diagram kinds and image formats. No member has an explicit value, so each member's number
 * is its position counting from zero. Inserting or reordering members changes what any stored or
 * COM-passed number means.
 */
using Mibelix.Banco.Controls.Charts.Enums;

namespace Mibelix.Banco.Controls.Charts.Enums
{
    /// <summary>
    /// Currency is 0 and Percent is 1 here, the reverse of EnumDataType. Casting
    /// EnumAxisYFormat.Currency to EnumDataType through int therefore gives EnumDataType.Percent.
    /// </summary>
    public enum EnumAxisYFormat
    {
        Currency,
        Percent
    }

    public enum EnumChartStyles
    {
        Saeule2D,
        Saeule2DGestapelt,
        Saeule3D,
        Saeule3DGestapelt,
        Saeule2DZylinder,
        Saeule2DZylinderGestapelt,
        Saeule3DZylinder,
        Saeule3DZylinderGestapelt,
        Balken2D,
        Balken2DGestapelt,
        Balken3D,
        Balken3DGestapelt,
        Balken2DZylinder,
        Balken2DZylinderGestapelt,
        Balken3DZylinder,
        Balken3DZylinderGestapelt,
        Linie2D,
        Linie2DWelle,
        Linie2DTreppe,
        Linie3D,
        Linie3DWelle,
        Linie3DTreppe,
        Flaeche2D,
        Flaeche2DGestapelt,
        Flaeche2DWelle,
        Flaeche3D,
        Flaeche3DGestapelt,
        Flaeche3DWelle,
        TorteExplodierenderKreis,
        /// <summary>
        /// Nothing is the last member, with value 29, so appending a new style after it leaves
        /// every existing number unchanged.
        /// </summary>
        Nothing
    }

    public enum EnumDataContainerValues
    {
        Bruttobelastung,
        Nettobelastung,
        Nettoeinkommen,
        Steuervorteil,
        Abschreibung,
        Zinsen,
        Tilgung,
        Gesamtausgaben,
        Restschuld,
        Objektwert,
        Gesamtbelastung,
        Objektanteil,
        Nettoaufwand,
        Riester,
        Nettobarwert,
        Eigenkapital,
        Ausgaben,
        Einnahmen,
        Entlastungen,
        Bruttoausgaben,
        Nettoausgaben,
        /// <summary>
        /// Empty sits mid-list with value 21, not at zero. A default-initialised
        /// EnumDataContainerValues field is therefore Bruttobelastung, not Empty.
        /// </summary>
        Empty,
        Steuernachzahlung,
        Mieteinnahmen,
        Immobilienwert,
        Kapitaleinsatz,
        Kapitalvermoegen,
        Immobilienanteil,
        ZuwachsInsgesamtEigentuemer,
        ZuwachsInsgesamtMieterAnleger,
        ZuwachsJaehrlichEigentuemer,
        ZuwachsJaehrlichMieterAnleger,
        RestschuldMitRiester,
        RestschuldOhneRiester
    }

    public enum EnumDataType
    {
        Percent,
        Currency
    }

    public enum EnumDiagrammType
    {
        BruttoBelastung,
        Nettobelastung,
        Nettoeinkommen,
        Steuervorteil,
        Abschreibung,
        Gesamtzinsen,
        Gesamttilgung,
        Gesamtausgaben,
        Restschuld,
        Objektwert,
        BruttoBelastung2Nettobelastung,
        Nettoeinkommen2Bruttobelastung,
        Nettoeinkommen2Nettobelastung,
        Nettoeinkommen2BruttoBelastung2Nettobelastung,
        Gesamtbelastung2Zins2Tilgung,
        Fremdmittel,
        ModulBRiester2Zins2Tilgung,
        ModulBRiester2Gesamtbelastung,
        ModulBRiester2GesamtaufwandAltogether,
        ModulBRestschuld,
        ModulBAusgaben2Einnahmen,
        ModulBRestschuld2Immowert,
        ModulBVVObjektwerte2Nettoaufwand,
        ModulBVVObjektwert2Ausgaben2Einnahmen,
        ModulBVVBarwerte,
        ModulBKMImmobilienwert2Kapitalvermoegen,
        ModulBKMZuwachs,
        ModulBIGImmobilienwert2Kapitalvermoegen,
        ModulBIGZuwachs,
        ModulBFinanzierungsbausteine,
        Extern_ExtraData,
        Intern_Test,
        ModulBRiester2Zins2Tilgung2Gesamtbelastung,
        FremdmittelRiester,
        Banco,
        ModulBRestschuldZibi,
        ModulBVVNettobelastung,
        ModulBRiesterLaufzeit
    }

    public enum EnumImageFormats
    {
        /// <summary>
        /// Bmp is 0, so an EnumImageFormats field that was never assigned means Bmp.
        /// </summary>
        Bmp,
        Jpeg,
        Png,
        Gif
    }
}
