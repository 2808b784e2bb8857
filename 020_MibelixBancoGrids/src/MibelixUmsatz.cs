/*
 * Holds one transaction row for a bound grid, plus two plain sub-row types for split parts and
 * detail lines. Every row property stores its value through the shared Set helper, which raises
 * PropertyChanged only when the value really changes. A row carries its split parts and detail
 * lines as lists. ShallowCopy duplicates a row without its event subscribers, so the copy shares
 * those lists but notifies nobody until something subscribes to it. All Visibility fields start
 * Collapsed, so detail, expand, empty and split elements stay hidden until a caller sets them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Ein Umsatz (eine Zeile) im Umsatz-Grid MibelixUmsGrid_Detail und in den Umsatz-Ausdrucken.
    /// Die Eigenschaften melden jede Änderung über PropertyChanged, damit das gebundene Grid
    /// z.B. nach RefreshRow oder dem Zuweisen einer Kategorie die Zelle neu zeichnet.
    /// </summary>
    public class MibelixUmsatz : INotifyPropertyChanged
    {
        #region Feldelemente
        /// <summary>
        /// Backing fields keep the language defaults: every int starts at 0 and every string starts
        /// as null, not "". This differs from the sub-row classes below, whose strings start as "".
        /// </summary>
        private int _ID, _KontoID, _UmsID, _UmbID, _RowNumber, _Kategorie, _Kostenstelle, _Steuer, _EditStatus, _Flags, _IsRead, _AuszugNummer, _SeitenNummer;
        private double _Betrag, _Soll, _Haben, _Saldo, _SaldoVor, _Gebuehr, _DetailWidth, _ZeilenHoehe;
        private string _BuchungsID, _Buchungsdatum, _Wertstellungsdatum, _Name, _FullName, _Verwendungszweck, _Notiz, _KatName, _KatFullName,
                       _Kontonummer, _BLZ_Konto, _Buchungstext, _Primanota, _EndToEndID, _GVCode, _Datei, _Waehrung, _BetragAsString, _SaldoShow,
                       _BasisUmsText, _FlagToolTip, _VWZToolTip, _VWZToolTipNull, _KeineDaten;
        /// <summary>
        /// All flags start false. Nothing in this class derives one flag from another, so callers
        /// set each flag on its own.
        /// </summary>
        private bool _IsSplit, _IsSelected, _IsExpanded, _WasExpanded, _CanExpand, _ShowDetails, _ShowDetailsExtended, _IsEmpty, _IsNotEmpty,
                     _IsMerged, _IsZusatz, _IsAuswertung, _ShowToolTip;
        /// <summary>
        /// Each bool has a matching Visibility field, such as ShowDetails and VisShowDetails or
        /// IsSplit and VisIsSplit. These are stored separately and never synchronised here, so a
        /// caller that changes one must also change the other.
        /// </summary>
        private Visibility _VisShowDetails = Visibility.Collapsed, _VisShowDetailsExtended = Visibility.Collapsed, _VisCanExpand = Visibility.Collapsed,
                           _VisIsEmpty = Visibility.Collapsed, _VisIsExpanded = Visibility.Collapsed, _VisIsSplit = Visibility.Collapsed;
        /// <summary>
        /// Each row gets its own empty lists, so a freshly built row never returns null for
        /// SplitBuchungen or Details. The setters can still assign null later.
        /// </summary>
        private List<MibelixSplitBuchung> _SplitBuchungen = new List<MibelixSplitBuchung>();
        private List<MibelixUmsatzDetails> _Details = new List<MibelixUmsatzDetails>();
        #endregion

        #region Schlüssel
        /// <summary>
        /// Like every property below, assigning a value equal to the current one is ignored by Set
        /// and raises no PropertyChanged.
        /// </summary>
        public int ID { get { return _ID; } set { Set(ref _ID, value); } }
        public int KontoID { get { return _KontoID; } set { Set(ref _KontoID, value); } }
        /// <summary>ID des Ursprungsumsatzes bei Splitbuchungs-Zeilen.</summary>
        public int UmsID { get { return _UmsID; } set { Set(ref _UmsID, value); } }
        /// <summary>ID der Gegenbuchung einer Umbuchung (0 = keine Umbuchung).</summary>
        public int UmbID { get { return _UmbID; } set { Set(ref _UmbID, value); } }
        /// <summary>
        /// Holds a plain stored number. Nothing in this class renumbers rows when the collection
        /// order changes.
        /// </summary>
        public int RowNumber { get { return _RowNumber; } set { Set(ref _RowNumber, value); } }
        public string BuchungsID { get { return _BuchungsID; } set { Set(ref _BuchungsID, value); } }
        #endregion

        #region Umsatzdaten
        public string Buchungsdatum { get { return _Buchungsdatum; } set { Set(ref _Buchungsdatum, value); } }
        public string Wertstellungsdatum { get { return _Wertstellungsdatum; } set { Set(ref _Wertstellungsdatum, value); } }
        public string Name { get { return _Name; } set { Set(ref _Name, value); } }
        public string FullName { get { return _FullName; } set { Set(ref _FullName, value); } }
        public string Verwendungszweck { get { return _Verwendungszweck; } set { Set(ref _Verwendungszweck, value); } }
        public string Notiz { get { return _Notiz; } set { Set(ref _Notiz, value); } }
        public string Kontonummer { get { return _Kontonummer; } set { Set(ref _Kontonummer, value); } }
        public string BLZ_Konto { get { return _BLZ_Konto; } set { Set(ref _BLZ_Konto, value); } }
        public string Buchungstext { get { return _Buchungstext; } set { Set(ref _Buchungstext, value); } }
        public string Primanota { get { return _Primanota; } set { Set(ref _Primanota, value); } }
        public string EndToEndID { get { return _EndToEndID; } set { Set(ref _EndToEndID, value); } }
        public string GVCode { get { return _GVCode; } set { Set(ref _GVCode, value); } }
        public string Datei { get { return _Datei; } set { Set(ref _Datei, value); } }
        /// <summary>
        /// The public name contains an umlaut while the field does not. Set reports the change
        /// under the property name "Währung", and binding paths must use that spelling too.
        /// </summary>
        public string Währung { get { return _Waehrung; } set { Set(ref _Waehrung, value); } }
        public int AuszugNummer { get { return _AuszugNummer; } set { Set(ref _AuszugNummer, value); } }
        public int SeitenNummer { get { return _SeitenNummer; } set { Set(ref _SeitenNummer, value); } }
        #endregion

        #region Beträge
        /// <summary>
        /// The numeric Betrag and the text BetragAsString are independent fields. Setting one does
        /// not update the other, and neither is parsed or formatted here.
        /// </summary>
        public double Betrag { get { return _Betrag; } set { Set(ref _Betrag, value); } }
        /// <summary>Betrag, wie er in der Datenbank steht (Text).</summary>
        public string BetragAsString { get { return _BetragAsString; } set { Set(ref _BetragAsString, value); } }
        public double Soll { get { return _Soll; } set { Set(ref _Soll, value); } }
        public double Haben { get { return _Haben; } set { Set(ref _Haben, value); } }
        /// <summary>
        /// Saldo, SaldoVor and the display text SaldoShow are stored values and are not computed
        /// from Betrag in this class.
        /// </summary>
        public double Saldo { get { return _Saldo; } set { Set(ref _Saldo, value); } }
        public double SaldoVor { get { return _SaldoVor; } set { Set(ref _SaldoVor, value); } }
        public string SaldoShow { get { return _SaldoShow; } set { Set(ref _SaldoShow, value); } }
        public double Gebuehr { get { return _Gebuehr; } set { Set(ref _Gebuehr, value); } }
        #endregion

        #region Kategorie, Kostenstelle, Steuer
        public int Kategorie { get { return _Kategorie; } set { Set(ref _Kategorie, value); } }
        public string KatName { get { return _KatName; } set { Set(ref _KatName, value); } }
        public string KatFullName { get { return _KatFullName; } set { Set(ref _KatFullName, value); } }
        public int Kostenstelle { get { return _Kostenstelle; } set { Set(ref _Kostenstelle, value); } }
        public int Steuer { get { return _Steuer; } set { Set(ref _Steuer, value); } }
        #endregion

        #region Status
        /// <summary>Bit 0x02: Splitbuchung (siehe IsSplit).</summary>
        public int EditStatus { get { return _EditStatus; } set { Set(ref _EditStatus, value); } }
        /// <summary>Markierungen (Farb-Flags) des Umsatzes.</summary>
        public int Flags { get { return _Flags; } set { Set(ref _Flags, value); } }
        /// <summary>LeseStatus (MibelixEStatic.LeseStatus): 0 = gelesen, 1 = neu, 2 = als ungelesen markiert oder Korrektur.</summary>
        public int IsRead { get { return _IsRead; } set { Set(ref _IsRead, value); } }
        /// <summary>
        /// IsSplit is its own field and is not read from the EditStatus bit described above. Code
        /// that changes one has to keep the other consistent.
        /// </summary>
        public bool IsSplit { get { return _IsSplit; } set { Set(ref _IsSplit, value); } }
        public bool IsSelected { get { return _IsSelected; } set { Set(ref _IsSelected, value); } }
        public bool IsZusatz { get { return _IsZusatz; } set { Set(ref _IsZusatz, value); } }
        public bool IsMerged { get { return _IsMerged; } set { Set(ref _IsMerged, value); } }
        public bool IsAuswertung { get { return _IsAuswertung; } set { Set(ref _IsAuswertung, value); } }
        /// <summary>
        /// IsEmpty and IsNotEmpty are two separate fields, not complements of each other. Setting
        /// one to true leaves the other unchanged.
        /// </summary>
        public bool IsEmpty { get { return _IsEmpty; } set { Set(ref _IsEmpty, value); } }
        public bool IsNotEmpty { get { return _IsNotEmpty; } set { Set(ref _IsNotEmpty, value); } }
        public string KeineDaten { get { return _KeineDaten; } set { Set(ref _KeineDaten, value); } }
        public string BasisUmsText { get { return _BasisUmsText; } set { Set(ref _BasisUmsText, value); } }
        #endregion

        #region Darstellung
        public bool CanExpand { get { return _CanExpand; } set { Set(ref _CanExpand, value); } }
        /// <summary>
        /// IsExpanded and WasExpanded are plain flags. No expand logic runs in these setters beyond
        /// the change notification.
        /// </summary>
        public bool IsExpanded { get { return _IsExpanded; } set { Set(ref _IsExpanded, value); } }
        public bool WasExpanded { get { return _WasExpanded; } set { Set(ref _WasExpanded, value); } }
        public bool ShowDetails { get { return _ShowDetails; } set { Set(ref _ShowDetails, value); } }
        public bool ShowDetailsExtended { get { return _ShowDetailsExtended; } set { Set(ref _ShowDetailsExtended, value); } }
        public bool ShowToolTip { get { return _ShowToolTip; } set { Set(ref _ShowToolTip, value); } }
        public Visibility VisCanExpand { get { return _VisCanExpand; } set { Set(ref _VisCanExpand, value); } }
        public Visibility VisIsExpanded { get { return _VisIsExpanded; } set { Set(ref _VisIsExpanded, value); } }
        public Visibility VisShowDetails { get { return _VisShowDetails; } set { Set(ref _VisShowDetails, value); } }
        public Visibility VisShowDetailsExtended { get { return _VisShowDetailsExtended; } set { Set(ref _VisShowDetailsExtended, value); } }
        public Visibility VisIsEmpty { get { return _VisIsEmpty; } set { Set(ref _VisIsEmpty, value); } }
        public Visibility VisIsSplit { get { return _VisIsSplit; } set { Set(ref _VisIsSplit, value); } }
        public double DetailWidth { get { return _DetailWidth; } set { Set(ref _DetailWidth, value); } }
        public double ZeilenHoehe { get { return _ZeilenHoehe; } set { Set(ref _ZeilenHoehe, value); } }
        public string FlagToolTip { get { return _FlagToolTip; } set { Set(ref _FlagToolTip, value); } }
        public string VWZToolTip { get { return _VWZToolTip; } set { Set(ref _VWZToolTip, value); } }
        public string VWZToolTipNull { get { return _VWZToolTipNull; } set { Set(ref _VWZToolTipNull, value); } }
        #endregion

        #region Unterlisten
        /// <summary>
        /// Assigning a new list raises PropertyChanged because Set compares list references. Adding
        /// or removing items in the existing List raises nothing, because List has no change
        /// notification.
        /// </summary>
        public List<MibelixSplitBuchung> SplitBuchungen { get { return _SplitBuchungen; } set { Set(ref _SplitBuchungen, value); } }
        public List<MibelixUmsatzDetails> Details { get { return _Details; } set { Set(ref _Details, value); } }
        #endregion

        #region Methoden
        /// <summary>
        /// Flache Kopie: die Listen SplitBuchungen und Details werden mit dem Original geteilt.
        /// </summary>
        public MibelixUmsatz ShallowCopy()
        {
            // MemberwiseClone copies every field, including the event's delegate field. Without
            // the next line, the copy would still call the original row's subscribers.
            MibelixUmsatz ums = (MibelixUmsatz)this.MemberwiseClone();
            // Clearing the event on the copy means changes to it do not reach the grid handlers
            // bound to the original, which would otherwise receive the copy as sender. The two
            // rows still share the SplitBuchungen and Details lists.
            ums.PropertyChanged = null;
            return ums;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills prop with the name of the calling property. For example, the
        /// Notiz setter calling Set(ref _Notiz, value) raises the event with "Notiz" and needs no
        /// string literal.
        /// </summary>
        private void Set<T>(ref T feld, T wert, [CallerMemberName] string prop = "")
        {
            // Uses the default comparer for T: strings compare by content, doubles by value, and
            // lists by reference. Setting Betrag from 12.5 to 12.5 returns here without an event,
            // while assigning a different List with the same items still counts as a change.
            if (EqualityComparer<T>.Default.Equals(feld, wert)) return;
            // The field is written before the event is raised, so any handler that reads the
            // property already sees the new value.
            feld = wert;
            // The null-conditional call means a row with no subscribers, such as a fresh
            // ShallowCopy, just stores the value and raises nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
        #endregion
    }

    /// <summary>
    /// Die Umsätze eines Grids (Ressource "umsaetze" von MibelixUmsGrid_Detail) und deren Druckliste.
    /// </summary>
    public class Umsaetze : System.Collections.ObjectModel.ObservableCollection<MibelixUmsatz>
    {
    }

    /// <summary>
    /// Ein Teil einer Splitbuchung (Tabelle UmsZusatz). Betrag, Soll und Haben sind Texte wie in
    /// der Datenbank; BetragAsDouble ist der Zahlenwert.
    /// </summary>
    public class MibelixSplitBuchung
    {
        /// <summary>
        /// The split-part type is a plain data holder with auto-properties and no change
        /// notification. A grid bound to it will not refresh when these values change after
        /// binding.
        /// </summary>
        public int ID { get; set; }
        public int Kategorie { get; set; }
        public string KatName { get; set; } = "";
        public int Kostenstelle { get; set; }
        public string KostenstelleName { get; set; } = "";
        public string Name { get; set; } = "";
        public string VWZ { get; set; } = "";
        public string IBAN { get; set; } = "";
        public string Notiz { get; set; } = "";
        /// <summary>
        /// Betrag, Soll and Haben are kept as text, while BetragAsDouble holds the number
        /// separately. Nothing here parses the text into the number, so both must be filled by the
        /// code that loads the part.
        /// </summary>
        public string Betrag { get; set; } = "";
        public double BetragAsDouble { get; set; }
        public string Soll { get; set; } = "";
        public string Haben { get; set; } = "";
    }

    /// <summary>
    /// Eine Detailzeile unter einem Umsatz (Kategorie, Name, Verwendungszweck-Teil).
    /// </summary>
    public class MibelixUmsatzDetails
    {
        public string KatName { get; set; } = "";
        public string Name { get; set; } = "";
        public string VWZ { get; set; } = "";
        /// <summary>
        /// This column visibility defaults to Visible, unlike MibelixUmsatz, whose Visibility
        /// fields all start Collapsed.
        /// </summary>
        public Visibility KtoColumnVis { get; set; } = Visibility.Visible;
    }
}
