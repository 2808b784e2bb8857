/*
 * Declares IConfig, a set of read/write chart flags and a currency string, together with a second
 * set of IDispatch data-container interfaces for the same chart kinds as the Charts namespace. All
 * are late-bound COM types, so callers reach every member by name rather than by vtable slot. A
 * class chooses which COM type it exposes by implementing the interface from this namespace or the
 * one from the parent namespace.
 */
using System;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Controls.Charts.Interfaces
{
    #region Config
    /// <summary>
    /// Nine read/write properties: eight bool flags and one string. The interface sets no defaults
    /// and no rule tying one flag to another, and adding a flag adds a new name to the dispatch
    /// surface that late-bound callers see.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IConfig
    {
        bool IsEigennutzung { get; set; }
        bool OnlyBlackAndWhite { get; set; }
        bool ShowValuesInGraph { get; set; }
        bool WithoutFirstYear { get; set; }
        bool HasModulB { get; set; }
        bool IsDemo { get; set; }
        bool HasModulV { get; set; }
        bool HasModulZ { get; set; }
        /// <summary>
        /// A free string with no format fixed here. Nothing in this interface checks or normalises
        /// the value a caller assigns.
        /// </summary>
        string Currency { get; set; }
    }
    #endregion

    #region DataContainers
    /// <summary>
    /// Same name and members as the interface in Mibelix.Banco.Controls.Charts, but a separate COM
    /// type; the two are not interchangeable.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerAbschreibung
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        /// <summary>
        /// createRandom takes a start year and a count. The interface leaves their valid ranges,
        /// and what a count of zero or less does, to the implementing class.
        /// </summary>
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    /// <summary>
    /// The title is ChartTitle here, while every other container in this file uses ChartTitel, so
    /// code that sets titles by name must pick the spelling per interface.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerBanco
    {
        string ChartTitle { get; set; }
        DataItemBancoSeria createDataSeria(string name, int color);
        DataItemBancoSeria createDataSeriaWithoutColor(string name);
        void addDataSeria(DataItemBancoSeria seria);
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerBruttoNetto
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerBruttobelastung
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    /// <summary>
    /// IDataContainerFremdmittel and IDataContainerFremdmittelRiester have identical members, so
    /// only the COM type tells a caller which one it holds.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerFremdmittel
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string Fremdmittel { get; set; }
        string ChartTitel { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerFremdmittelRiester
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string Fremdmittel { get; set; }
        string ChartTitel { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerGesamtZinsTilgung
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerGesamtausgaben
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerGesamttilgung
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerGesamtzinsen
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBAusEin
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBRestschuld
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBRestschuldImmo
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBRestschuldZibi
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        /// <summary>
        /// EndeZibiJahr and EndeZibiMonat are separate setters. Nothing here keeps them consistent,
        /// so they can arrive in either order or only one of them may be set.
        /// </summary>
        Int32 EndeZibiJahr { get; set; }
        Int32 EndeZibiMonat { get; set; }
        string ChartTitel { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBRiesterGesamt
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBRiesterLaufzeit
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        /// <summary>
        /// Darlehensbezeichnung is the only member beyond the common container set.
        /// </summary>
        string Darlehensbezeichnung { get; set; }
        string ChartTitel { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBRiesterZinsTilgung
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBRiesterZinsTilgungGesamtbelastung
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(Int32 startYear, Int32 count);
        string ChartTitel { get; set; }
    }
    #endregion
}
