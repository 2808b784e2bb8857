/*
 * Declares the IDispatch COM interfaces through which late-bound callers fill chart data
 * containers. Every interface except IDataContainerBanco offers the same trio of createYear,
 * addYear and createRandom plus a ChartTitel string, and a few add one or two extra properties.
 * IDataContainerBanco instead creates and adds DataItemBancoSeria objects and spells its title
 * ChartTitle. Each interface is its own COM type, so an object written against one is not accepted
 * where another is expected, even when the members match. Inside this namespace an unqualified
 * name such as IDataContainerBanco resolves to the declaration here, not to the same-named one
 * imported from the Interfaces namespace.
 */
using Mibelix.Banco.Controls.Charts.Enums;
using System;
using Mibelix.Banco.Controls.Charts.Interfaces;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Controls.Charts
{
    #region DataContainerKDBNettoeinkommen

    /// <summary>
    /// Calls arrive through IDispatch, so a late-bound client reaches createYear and the other
    /// members by name. Renaming a member here breaks any script caller that still uses the old
    /// name, and no compiler check catches that on the caller's side.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerNettoeinkommen
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        /// <summary>
        /// int and Int32 are the same type, so the mixed spelling across these signatures changes
        /// nothing in the COM signature.
        /// </summary>
        void createRandom(Int32 startYear, Int32 count);
        /// <summary>
        /// Spelled ChartTitel in every interface of this file except IDataContainerBanco, and a
        /// late-bound caller must use the exact spelling of the interface it holds.
        /// </summary>
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerKDBNettobelastung
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerNettobelastung
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerKDBBruttobelastung
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerBruttobelastung
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerKDBSteuervorteil
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerSteuervorteil
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerKDBAbschreibung
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerAbschreibung
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerKDBGesamtZinsTilgung
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerGesamtZinsTilgung
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerKDBGesamtzinsen
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerGesamtzinsen
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerKDBGesamttilgung
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerGesamttilgung
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerKDBGesamtausgaben
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerGesamtausgaben
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerKDBRestschuld
    /// <summary>
    /// IDataContainerRestschuld and the MBRestschuld interfaces below have identical members. A
    /// class meant to serve more than one of these charts must implement each interface separately.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerRestschuld
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);

        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerKDBObjektwert
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]    
    public interface IDataContainerObjektwert
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerMBRestschuld
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBRestschuld
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerMBRestschuldImmo
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBRestschuldImmo
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerMBRestschuldZibi
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBRestschuldZibi
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        /// <summary>
        /// These two Int32 properties are set independently, and the interface ties no range or
        /// order to them. Any check on their values, or on which one is set first, belongs to the
        /// implementer.
        /// </summary>
        Int32 EndeZibiJahr { get; set; }
        Int32 EndeZibiMonat { get; set; }
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerMBRiesterGesamt
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBRiesterGesamt
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerMBRiesterZinsTilgung
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBRiesterZinsTilgung
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerMBRiesterLaufzeit
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]    
    public interface IDataContainerMBRiesterLaufzeit
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        /// <summary>
        /// Darlehensbezeichnung is the one extra string property here, and no other container in
        /// this file declares it.
        /// </summary>
        string Darlehensbezeichnung { get; set; }
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerMBRiesterZinsTilgungGesamtbelastung
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBRiesterZinsTilgungGesamtbelastung
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerMBAusEin
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBAusEin
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerBruttoNetto
    /// <summary>
    /// IDataContainerNettoBrutto, IDataContainerNettoBruttoNetto and IDataContainerNettoNetto below
    /// repeat this member set exactly. Only the interface type distinguishes them to a COM caller.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerBruttoNetto
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerNettoBrutto
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerNettoBrutto
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerNettoBruttoNetto
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerNettoBruttoNetto
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerNettoNetto
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerNettoNetto
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerFremdmittelRiester
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerFremdmittelRiester
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        /// <summary>
        /// IDataContainerFremdmittel below declares the same five members, including this
        /// Fremdmittel string. The two interfaces therefore differ only as COM types, not in what a
        /// caller can set or call.
        /// </summary>
        string Fremdmittel { get; set; }
        string ChartTitel { get; set; }
    }

    #endregion

   #region DataContainerFremdmittel
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerFremdmittel
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string Fremdmittel { get; set; }
        string ChartTitel { get; set; }
    }

    #endregion

    #region DataContainerBanco
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerBanco
    {
        /// <summary>
        /// The title property here is ChartTitle, not ChartTitel as in the other containers. Code
        /// that sets titles by name across several container kinds has to use the right spelling
        /// for each.
        /// </summary>
        string ChartTitle { get; set; }
        /// <summary>
        /// Both factory calls return a DataItemBancoSeria, one with an int colour and one without.
        /// addDataSeria is a separate call that receives a series. The int has the same type as
        /// IDataItemBancoSeria.ColorAsRgb, but this interface alone does not fix how it is encoded.
        /// </summary>
        DataItemBancoSeria createDataSeria(string name, int color);
        DataItemBancoSeria createDataSeriaWithoutColor(string name);
        void addDataSeria(DataItemBancoSeria seria);
    }

    #endregion
}
