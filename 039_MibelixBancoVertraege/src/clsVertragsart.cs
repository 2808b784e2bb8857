/*
 * Reports which VVW products have a registry entry and decides which MyEnums.EnumItemType values
 * to include. ArtItems turns every enum value into its name for Global.glArt. IncludeItem uses two
 * product flags to send each value to one of three exclusion tables, where anything not excluded
 * is included. The inline VVW3 table and IncludeItemVVW2 exclude the same 33 values, while
 * IncludeItemVVW1 excludes those plus 21 more, so it admits the fewest. Every method is static and
 * keeps no state.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;
using Mibelix.Vvw.Classes;

namespace Mibelix.Banco.Vertraege {
    public static class clsVertragsart {
        /// <summary>
        /// Only the existence of the key decides the result, and no value under it is read. The
        /// base key is opened in the 32-bit registry view, and OpenSubKey returns null when the
        /// subkey is absent, which gives false.
        /// </summary>
        public static bool IsVVW3Installed() {
            RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            using (RegistryKey rkApp = localKey.OpenSubKey(@"SOFTWARE\WOW6432Node\MIBELIX AG\MIBELIX-VVW3\Path\")) {
                if (rkApp == null)
                    return false;
            
                return true;
            }
        }

        /// <summary>
        /// Same check as IsVVW3Installed against the VVW2 subkey. Each method looks at its own key,
        /// so more than one can return true at once.
        /// </summary>
        public static bool IsVVW2Installed() {
            RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            using (RegistryKey rkApp = localKey.OpenSubKey(@"SOFTWARE\WOW6432Node\MIBELIX AG\MIBELIX-VVW2\Path\")) {
                if (rkApp == null)
                    return false;
            
                return true;
            }
        }

        /// <summary>
        /// Same pattern, for the subkey whose name carries no number.
        /// </summary>
        public static bool IsVVW1Installed() {
            RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            using (RegistryKey rkApp = localKey.OpenSubKey(@"SOFTWARE\WOW6432Node\MIBELIX AG\MIBELIX-VVW\Path\")) {
                if (rkApp == null)
                    return false;
            
                return true;
            }
        }

        /// <summary>
        /// Builds one string per enum value, so the list grows with the enum without any change
        /// here.
        /// </summary>
        public static List<string> ArtItems() {
            List<string> list = new List<string>();
            // Enum.GetValues orders the values by their underlying numbers, not by declaration
            // order, so the list follows that numeric order.
            MyEnums.EnumItemType[] gas = (from item in System.Enum.GetValues(typeof(MyEnums.EnumItemType)).Cast<MyEnums.EnumItemType>() select item).ToArray<MyEnums.EnumItemType>();

            for (int i = 0; i < gas.Length; ++i) {
                // ToString gives the member name, not its number.
                list.Add(gas.GetValue(i).ToString());
            }
            return list;
        }

        /// <summary>
        /// The two flags pick the table, and bVVW3 wins over bVVW2, so both (false, true) and
        /// (true, true) use the inline table below.
        /// </summary>
        public static bool IncludeItem(MyEnums.EnumItemType itemType, bool bVVW2, bool bVVW3) {
            // With neither flag set the VVW1 table is used, and with bVVW2 alone the VVW2 table.
            // For example, eLeasingvertrag gives false with (false, false) but true with (true,
            // false), since only the VVW1 table lists it.
            if (!bVVW2 && !bVVW3)
                return IncludeItemVVW1(itemType);
            else if (!bVVW3)
                return IncludeItemVVW2(itemType);
            else {
                // These 33 exclusions match IncludeItemVVW2 entry for entry, so setting bVVW3
                // gives the same results as bVVW2 alone.
                switch (itemType) {
                    // default is written first, but C# still applies it only to values that no
                    // case label matches. Any enum value added later is therefore included.
                    default:
                        return true;
                    case MyEnums.EnumItemType.eGesamtliste:
                    case MyEnums.EnumItemType.ePerson:
                    case MyEnums.EnumItemType.ePersonalausweis:
                    case MyEnums.EnumItemType.eReisepass:
                    case MyEnums.EnumItemType.eAuslaendischesAusweisdokument:
                    case MyEnums.EnumItemType.eFuehrerschein:
                    case MyEnums.EnumItemType.eGeburtsurkunde:
                    case MyEnums.EnumItemType.eOrganspendeausweis:
                    case MyEnums.EnumItemType.eAllergiepass:
                    case MyEnums.EnumItemType.eTestament:
                    case MyEnums.EnumItemType.eSonstigesDokument:
                    case MyEnums.EnumItemType.eRentenausweis:
                    case MyEnums.EnumItemType.eHeiratsurkunde:
                    case MyEnums.EnumItemType.eSterbeurkunde:
                    case MyEnums.EnumItemType.eImpfbuch:
                    case MyEnums.EnumItemType.eBonusheftZahnarzt:
                    case MyEnums.EnumItemType.eAllgemeineGeschaeftsbedingungen:
                    case MyEnums.EnumItemType.eApostille:
                    case MyEnums.EnumItemType.eBusinessplan:
                    case MyEnums.EnumItemType.eGemeinschaftspraxisvertrag:
                    case MyEnums.EnumItemType.eZertifizierung:
                    case MyEnums.EnumItemType.eHandelsregisterauszug:
                    case MyEnums.EnumItemType.eFirmenfahrzeug:
                    case MyEnums.EnumItemType.eProkura:
                    case MyEnums.EnumItemType.eGeneralhandlungsvollmacht:
                    case MyEnums.EnumItemType.eArtvollmacht:
                    case MyEnums.EnumItemType.eEinzelvollmacht:
                    case MyEnums.EnumItemType.eGeneralvollmacht:
                    case MyEnums.EnumItemType.eVorsorgevollmacht:
                    case MyEnums.EnumItemType.ePatientenverfuegung:
                    case MyEnums.EnumItemType.eBetreuungsverfuegung:
                    case MyEnums.EnumItemType.eEhegattenwiderspruch:
                    // eNone is excluded here as in the other two tables, so it never passes.
                    case MyEnums.EnumItemType.eNone:
                        return false;
                }
            }
        }

        /// <summary>
        /// Exclusion table for when neither flag is set. It holds the 33 values the other tables
        /// exclude plus 21 more, such as eBeratervertrag and eArbeitsvertragAN.
        /// </summary>
        public static bool IncludeItemVVW1(MyEnums.EnumItemType itemType) {
            switch (itemType) {
                default:
                    return true;
                case MyEnums.EnumItemType.eGesamtliste:
                case MyEnums.EnumItemType.ePerson:
                case MyEnums.EnumItemType.ePersonalausweis:
                case MyEnums.EnumItemType.eReisepass:
                case MyEnums.EnumItemType.eAuslaendischesAusweisdokument:
                case MyEnums.EnumItemType.eFuehrerschein:
                case MyEnums.EnumItemType.eGeburtsurkunde:
                case MyEnums.EnumItemType.eOrganspendeausweis:
                case MyEnums.EnumItemType.eAllergiepass:
                case MyEnums.EnumItemType.eTestament:
                case MyEnums.EnumItemType.eSonstigesDokument:
                case MyEnums.EnumItemType.eRentenausweis:
                case MyEnums.EnumItemType.eHeiratsurkunde:
                case MyEnums.EnumItemType.eSterbeurkunde:
                case MyEnums.EnumItemType.eImpfbuch:
                case MyEnums.EnumItemType.eBonusheftZahnarzt:
                case MyEnums.EnumItemType.eAllgemeineGeschaeftsbedingungen:
                case MyEnums.EnumItemType.eApostille:
                case MyEnums.EnumItemType.eBusinessplan:
                // Entries from here on that are missing from IncludeItemVVW2, such as this one and
                // eLeasingvertrag, return false here but true there.
                case MyEnums.EnumItemType.eBuerogemeinschaftsvertrag:
                case MyEnums.EnumItemType.ePraxisgemeinschaftsvertrag:
                case MyEnums.EnumItemType.eGemeinschaftspraxisvertrag:
                case MyEnums.EnumItemType.eLeasingvertrag:
                case MyEnums.EnumItemType.eGewerblichesSchutzrecht:
                case MyEnums.EnumItemType.eZertifizierung:
                case MyEnums.EnumItemType.eHandelsregisterauszug:
                case MyEnums.EnumItemType.eBeratervertrag:
                case MyEnums.EnumItemType.eDienstvertrag:
                case MyEnums.EnumItemType.eWerkvertrag:
                case MyEnums.EnumItemType.eWartungsvertragMaschinen:
                case MyEnums.EnumItemType.eWartungsvertragFahrzeug:
                case MyEnums.EnumItemType.eFirmenfahrzeug:
                case MyEnums.EnumItemType.eHausmeistervertrag:
                case MyEnums.EnumItemType.eReinigungsvertrag:
                case MyEnums.EnumItemType.eProkura:
                case MyEnums.EnumItemType.eGeneralhandlungsvollmacht:
                case MyEnums.EnumItemType.eArtvollmacht:
                case MyEnums.EnumItemType.eEinzelvollmacht:
                case MyEnums.EnumItemType.eGeneralvollmacht:
                case MyEnums.EnumItemType.eVorsorgevollmacht:
                case MyEnums.EnumItemType.ePatientenverfuegung:
                case MyEnums.EnumItemType.eBetreuungsverfuegung:
                case MyEnums.EnumItemType.eEhegattenwiderspruch:
                // eKaufvertragImmobilie is excluded, while eKaufvertrag further down is included,
                // so the two types are handled differently.
                case MyEnums.EnumItemType.eKaufvertragImmobilie:
                case MyEnums.EnumItemType.eArbeitsvertragAN:
                case MyEnums.EnumItemType.eArbeitsvertragAG:
                case MyEnums.EnumItemType.eGewerbesteuer:
                case MyEnums.EnumItemType.eAbmahnung:
                case MyEnums.EnumItemType.eHaftpflichtversicherungBeruf:
                case MyEnums.EnumItemType.eHaftpflichtversicherungBetrieb:
                case MyEnums.EnumItemType.eInhaltsversicherung:
                case MyEnums.EnumItemType.eSonstigerBetreuungsvertrag:
                case MyEnums.EnumItemType.eSonstigerFirmenvertrag:
                case MyEnums.EnumItemType.eNone:
                    return false;
                // These values return true, the same as the default. To exclude one, move it into
                // the false group above; deleting it here leaves it included.
                case MyEnums.EnumItemType.eZeitung:
                case MyEnums.EnumItemType.eZeitschrift:
                case MyEnums.EnumItemType.eVerein:
                case MyEnums.EnumItemType.eSportstudio:
                case MyEnums.EnumItemType.eHausratversicherung:
                case MyEnums.EnumItemType.eTelefonInternet:
                case MyEnums.EnumItemType.ePayTv:
                case MyEnums.EnumItemType.eSonstigeMitgliedschaft:
                case MyEnums.EnumItemType.eSonstigesMedienAbo:
                case MyEnums.EnumItemType.eSonstigeVersicherung:
                case MyEnums.EnumItemType.eSonstigesBankgeschaeft:
                case MyEnums.EnumItemType.eSonstigerVersorgungsvertrag:
                case MyEnums.EnumItemType.eStreaming:
                // eKfzLeasingvertrag is included in every table, unlike eLeasingvertrag, which
                // this table excludes.
                case MyEnums.EnumItemType.eKfzLeasingvertrag:
                case MyEnums.EnumItemType.eGrundsteuer:
                case MyEnums.EnumItemType.eKfzSteuer:
                case MyEnums.EnumItemType.eAbfallentsorgung:
                case MyEnums.EnumItemType.eMobilvertragTelefonInternet:
                case MyEnums.EnumItemType.eMobilvertragInternet:
                case MyEnums.EnumItemType.eMobilvertragTelefon:
                case MyEnums.EnumItemType.eInternet:
                case MyEnums.EnumItemType.eTelefon:
                case MyEnums.EnumItemType.eMietvertrag:
                case MyEnums.EnumItemType.eSonstigeAbgabe:
                case MyEnums.EnumItemType.eSonstigerKommunikationsvertrag:
                case MyEnums.EnumItemType.eRechtsschutzversicherung:
                case MyEnums.EnumItemType.eRentenversicherungPrivat:
                case MyEnums.EnumItemType.eRentenversicherungFondsgebunden:
                case MyEnums.EnumItemType.eHundesteuer:
                case MyEnums.EnumItemType.eReiseversicherung:
                case MyEnums.EnumItemType.eWebdiensteEmail:
                case MyEnums.EnumItemType.eMobilitaetsvertrag:
                case MyEnums.EnumItemType.eRundfunkbeitrag:
                case MyEnums.EnumItemType.eSoftwareApps:
                case MyEnums.EnumItemType.eRentenbescheid:
                case MyEnums.EnumItemType.eAutomobilclub:
                case MyEnums.EnumItemType.eKaufvertrag:
                    return true;
            }
        }

        /// <summary>
        /// Exclusion table for when bVVW2 is set without bVVW3. Only the 33 listed values, eNone
        /// among them, return false.
        /// </summary>
        public static bool IncludeItemVVW2(MyEnums.EnumItemType itemType) {
            // There is no explicit true group, so every other value reaches default, and new enum
            // members are included without any change here.
            switch (itemType) {
                default:
                    return true;
                // Adding a value to this list or removing one changes only the result for bVVW2
                // alone; the inline table in IncludeItem is a separate copy and must be edited on
                // its own.
                case MyEnums.EnumItemType.eGesamtliste:
                case MyEnums.EnumItemType.ePerson:   
                case MyEnums.EnumItemType.ePersonalausweis:
                case MyEnums.EnumItemType.eReisepass:
                case MyEnums.EnumItemType.eAuslaendischesAusweisdokument:
                case MyEnums.EnumItemType.eFuehrerschein:
                case MyEnums.EnumItemType.eGeburtsurkunde:
                case MyEnums.EnumItemType.eOrganspendeausweis:
                case MyEnums.EnumItemType.eAllergiepass:
                case MyEnums.EnumItemType.eTestament:
                case MyEnums.EnumItemType.eSonstigesDokument:
                case MyEnums.EnumItemType.eRentenausweis:
                case MyEnums.EnumItemType.eHeiratsurkunde:
                case MyEnums.EnumItemType.eSterbeurkunde:
                case MyEnums.EnumItemType.eImpfbuch:
                case MyEnums.EnumItemType.eBonusheftZahnarzt:
                case MyEnums.EnumItemType.eAllgemeineGeschaeftsbedingungen:
                case MyEnums.EnumItemType.eApostille:
                case MyEnums.EnumItemType.eBusinessplan:
                case MyEnums.EnumItemType.eGemeinschaftspraxisvertrag:
                case MyEnums.EnumItemType.eZertifizierung:
                case MyEnums.EnumItemType.eHandelsregisterauszug:
                case MyEnums.EnumItemType.eFirmenfahrzeug:
                case MyEnums.EnumItemType.eProkura:
                case MyEnums.EnumItemType.eGeneralhandlungsvollmacht:
                case MyEnums.EnumItemType.eArtvollmacht:
                case MyEnums.EnumItemType.eEinzelvollmacht:
                case MyEnums.EnumItemType.eGeneralvollmacht:
                case MyEnums.EnumItemType.eVorsorgevollmacht:
                case MyEnums.EnumItemType.ePatientenverfuegung:
                case MyEnums.EnumItemType.eBetreuungsverfuegung:
                case MyEnums.EnumItemType.eEhegattenwiderspruch:
                case MyEnums.EnumItemType.eNone:
                    return false;
            }
        }
    }
}
