// Teil der Vertragsverwaltungs-Schnittstelle (Mibelix.Vvw), die die Verträge-Assistenten von
// Banco (039, 045 pagevertraege) benutzen. Die Turnus-Werte sind Monate zwischen zwei Buchungen
// (0 einmalig, 1, 3, 4, 6, 12).
namespace Mibelix.Vvw.Classes
{
    /// <summary>
    /// Holds only nested enums and has no members of its own.
    /// </summary>
    public class MyEnums
    {
        #region Vertragsarten
        /// <summary>
        /// Vertrags- und Dokumentarten. Gespeichert wird die Stelle in der Reihenfolge dieser
        /// Aufzählung (ItemType) und der Name (Vertragsart); neue Werte nur hinten anfügen.
        /// </summary>
        public enum EnumItemType
        {
            /// <summary>
            /// Values follow declaration order from eNone = 0: eAbfallentsorgung is 1, eAbmahnung
            /// is 2 and eZeugnis is 136. Inserting or removing an entry anywhere before the end
            /// shifts the number of every later entry, so stored ItemType numbers would then name
            /// different kinds.
            /// </summary>
            eNone = 0,
            eAbfallentsorgung,
            eAbmahnung,
            eAllergiepass,
            eAllgemeineGeschaeftsbedingungen,
            eAltersvorsorgeBetrieblichAG,
            eAltersvorsorgeBetrieblichAN,
            eApostille,
            eApotheke,
            eArbeitsvertragAG,
            eArbeitsvertragAN,
            eArtvollmacht,
            eArzt,
            eAuslaendischesAusweisdokument,
            eAutomobilclub,
            eBehindertenparkausweis,
            eBeratervertrag,
            eBerufsausbildungsvertragAG,
            eBerufsausbildungsvertragAN,
            eBerufsunfaehigkeitsversicherung,
            eBetreuungsverfuegung,
            eBetreuungsvertrag,
            eBonusheftZahnarzt,
            eBrillenpass,
            eBrillenversicherung,
            eBuerogemeinschaftsvertrag,
            eBusinessplan,
            eDienstvertrag,
            eDualesStudium,
            eEbook,
            eEhegattenwiderspruch,
            eEinkommensteuer,
            eEinzelvollmacht,
            eFahrradversicherung,
            eFirmenfahrzeug,
            eFuehrerschein,
            eGebaeudeversicherung,
            eGeburtsurkunde,
            eGemeinschaftspraxisvertrag,
            eGeneralhandlungsvollmacht,
            eGeneralvollmacht,
            eGesamtliste,
            eGewerbesteuer,
            eGewerblichesSchutzrecht,
            eGrundsteuer,
            eHaftpflichtversicherungBeruf,
            eHaftpflichtversicherungBetrieb,
            eHaftpflichtversicherungHausGrund,
            eHaftpflichtversicherungPrivat,
            eHaftpflichtversicherungTierhalter,
            eHandelsregisterauszug,
            eHaushaltshilfe,
            eHausmeistervertrag,
            eHausratversicherung,
            eHeilpraktikerversicherung,
            eHeimvertragBewohner,
            eHeimvertragEinrichtung,
            eHeiratsurkunde,
            eHoerbuch,
            eHundesteuer,
            eImpfbuch,
            eInhaltsversicherung,
            eInternet,
            eKaufvertrag,
            eKaufvertragImmobilie,
            eKfzLeasingvertrag,
            eKfzSteuer,
            eKfzVersicherung,
            eKrankenversicherungAusland,
            eKrankenversicherungGesetzlich,
            eKrankenversicherungPrivat,
            eLeasingvertrag,
            eLieferabo,
            eMietvertrag,
            eMobilitaetsvertrag,
            eMobilvertragInternet,
            eMobilvertragTelefon,
            eMobilvertragTelefonInternet,
            eOrganspendeausweis,
            ePatientenverfuegung,
            ePayTv,
            ePerson,
            ePersonalausweis,
            ePflegevertrag,
            ePflegezusatzversicherung,
            ePhotovoltaik,
            ePhotovoltaikversicherung,
            ePraktikumsvertrag,
            ePraxisgemeinschaftsvertrag,
            eProkura,
            eRechtsschutzversicherung,
            eReinigungsvertrag,
            eReisepass,
            eReiseversicherung,
            eRentenausweis,
            eRentenbescheid,
            eRentenversicherungFondsgebunden,
            eRentenversicherungPrivat,
            eRundfunkbeitrag,
            eSchornsteinfeger,
            eSchulbildungsvertrag,
            eSchulvertrag,
            eSchwerbehindertenausweis,
            eServicevertrag,
            eSoftwareApps,
            eSonstigeAbgabe,
            eSonstigeMitgliedschaft,
            eSonstigeVersicherung,
            eSonstigerBetreuungsvertrag,
            eSonstigerBildungsvertrag,
            eSonstigerFirmenvertrag,
            eSonstigerKommunikationsvertrag,
            eSonstigerVersorgungsvertrag,
            eSonstigesBankgeschaeft,
            eSonstigesDokument,
            eSonstigesMedienAbo,
            eSportstudio,
            eSterbeurkunde,
            eSterbeversicherung,
            eStreaming,
            eStudienvertrag,
            eTelefon,
            eTelefonInternet,
            eTestament,
            eTierkrankenversicherung,
            eUnfallversicherungPrivat,
            eVerein,
            eVorsorgevollmacht,
            eWartungsvertragFahrzeug,
            eWartungsvertragMaschinen,
            eWebdiensteEmail,
            eWeiterbildung,
            eWerkvertrag,
            eZeitschrift,
            eZeitung,
            eZertifizierung,
            /// <summary>
            /// This is the last of the alphabetically sorted kinds. VERTRAG follows as 137 and the
            /// account kinds as 138 to 145, outside alphabetical order.
            /// </summary>
            eZeugnis,
            // allgemeiner Vertrag (neuer Eintrag auf der Verträge-Seite)
            VERTRAG,
            // Kontoarten der Bank (Kreditarten), auf der Verträge-Seite als Konto gezeigt
            DailyMoneyDemandDraft,
            DailyMoneyResidualDebt,
            EmergencyLiquidityLoan,
            InstallmentCredit,
            ShortTermFinancing,
            TermMoneyDemandDraft,
            VariablyInstallmentCredit,
            /// <summary>
            /// Liability is 145, the highest value; a new entry goes after it and gets 146.
            /// </summary>
            Liability
        }
        #endregion

        #region Kategorien
        /// <summary>
        /// There are no explicit values, so eVersorgungAbgaben is 0 and eBetreuung is 1. With no
        /// none member, an unset field of this type, which is 0, reads as eVersorgungAbgaben.
        /// </summary>
        public enum EnumCategoryType
        {
            eVersorgungAbgaben,
            eBetreuung
        }
        #endregion

        #region Turnus
        /// <summary>
        /// Abstand zweier Zahlungen in Monaten, so wie Banco ihn in Vertraege.Turnus speichert.
        /// </summary>
        public enum EnumTurnus
        {
            /// <summary>
            /// Values are set explicitly, so unlike EnumItemType, the member order does not change
            /// the stored numbers.
            /// </summary>
            eNone = 0,
            eMonatlich = 1,
            /// <summary>
            /// Payments per year are 12 divided by the value: 3 gives 4 payments and 6 gives 2.
            /// </summary>
            eVierteljaehrlich = 3,
            eHalbjaehrlich = 6,
            /// <summary>
            /// A stored number without a member, such as 2, still casts to EnumTurnus but matches
            /// no name, so a switch over these members does not handle it.
            /// </summary>
            eJaehrlich = 12
        }
        #endregion
    }
}
