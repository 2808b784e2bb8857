/*
 * Converts item-type and category enum values to the German labels shown for them, and converts
 * those labels back. The forward methods start from the enum member's name with its first
 * character dropped. They then override that text for members whose label needs spaces, umlauts,
 * hyphens or other wording. The reverse methods compare an incoming label against what the forward
 * methods produce, or against the fixed override texts. If nothing matches, they parse the text as
 * a member name after putting an "e" in front. A label round-trips only if the reverse method has
 * a branch for its member, or if the label with "e" in front is itself a member name, so changing
 * a label in one direction means checking the other.
 */
using System;
using static Mibelix.Vvw.Classes.MyEnums;

namespace Mibelix.Banco.Vertraege
{
    /// <summary>
    /// Holds no state, so each method's result depends only on its argument, and the methods can be
    /// called in any order.
    /// </summary>
    public static class Mapping
    {
        /// <summary>
        /// Builds the label in two stages: a default taken from the member name, then a chain of
        /// equality tests of which at most one applies. A matching branch either replaces the
        /// default outright or edits it. For example, eKfzVersicherung's default "KfzVersicherung"
        /// is replaced by "Kfz Versicherung", while a member with no branch keeps its default.
        /// mapStringToItemType calls this once for each member it tests, so these labels are what
        /// the reverse lookup matches against.
        /// </summary>
        public static string mapItemTypeToString(EnumItemType itemType)
        {
            // Drops the first character of the member name, so eMietvertrag yields "Mietvertrag".
            // Every member without its own branch below returns this text, and the Replace
            // branches edit it. The reverse fallback restores exactly this character by putting
            // "e" back in front.
            string result = itemType.ToString().Substring(1);

            // Each branch tests a different member, so at most one branch runs, and reordering
            // them does not change any result.
            if (itemType == EnumItemType.eKfzVersicherung)
            {
                result = "Kfz Versicherung";
            }
            else if (itemType == EnumItemType.eHaftpflichtversicherungPrivat)
            {
                result = "Haftpflichtversicherung Privat";
            }
            else if (itemType == EnumItemType.eKrankenversicherungGesetzlich)
            {
                result = "Krankenversicherung Gesetzlich";
            }
            else if (itemType == EnumItemType.eKrankenversicherungAusland)
            {
                result = "Krankenversicherung Ausland";
            }
            else if (itemType == EnumItemType.eKrankenversicherungPrivat)
            {
                result = "Krankenversicherung Privat";
            }
            else if (itemType == EnumItemType.eAuslaendischesAusweisdokument)
            {
                // The member name spells the umlaut as "ae", so the label is written out in full
                // rather than derived.
                result = "Ausländisches Ausweisdokument";
            }
            else if (itemType == EnumItemType.eTelefonInternet)
            {
                // Separators such as " - " cannot be derived from the camel-case name, so the
                // label is spelled out. The reverse lookup needs exactly this spacing to match.
                result = "Telefon - Internet";
            }
            else if (itemType == EnumItemType.ePayTv)
            {
                // The label also changes case, from "PayTv" to "Pay-TV", so a caller must pass the
                // capitalised form to get ePay back through the label match.
                result = "Pay-TV";
            }
            else if (itemType == EnumItemType.eSonstigesDokument)
            {
                result = "Sonstiges Dokument";
            }
            else if (itemType == EnumItemType.eSonstigeMitgliedschaft)
            {
                result = "Sonstige Mitgliedschaft";
            }
            else if (itemType == EnumItemType.eSonstigesMedienAbo)
            {
                result = "Sonstiges Medien-Abo";
            }
            else if (itemType == EnumItemType.eSonstigeVersicherung)
            {
                result = "Sonstige Versicherung";
            }
            else if (itemType == EnumItemType.eKfzSteuer)
            {
                // Without this branch the default would be "KfzSteuer", with no space.
                result = "Kfz Steuer";
            }
            else if (itemType == EnumItemType.eSonstigesBankgeschaeft)
            {
                result = "Sonstiges Bankgeschäft";
            }
            else if (itemType == EnumItemType.eSonstigerVersorgungsvertrag)
            {
                result = "Sonstiger Versorgungsvertrag";
            }
            else if (itemType == EnumItemType.eSonstigeAbgabe)
            {
                result = "Sonstige Abgabe";
            }
            else if (itemType == EnumItemType.eSonstigerKommunikationsvertrag)
            {
                result = "Sonstiger Kommunikationsvertrag";
            }
            else if (itemType == EnumItemType.eGebaeudeversicherung ||
                itemType == EnumItemType.eBerufsunfaehigkeitsversicherung)
            {
                // Only these two members reach this branch, so Replace works on their default
                // text. "Gebaeudeversicherung" becomes "Gebäudeversicherung", and
                // "Berufsunfaehigkeitsversicherung" becomes "Berufsunfähigkeitsversicherung".
                // Replace changes every "ae" in the text, so a name with an "ae" that is not an
                // umlaut needs a literal label instead.
                result = result.Replace("ae", "ä");
            }
            else if (itemType == EnumItemType.eFuehrerschein)
            {
                // Same approach for "ue": "Fuehrerschein" becomes "Führerschein".
                result = result.Replace("ue", "ü");
            }
            else if (itemType == EnumItemType.ePerson)
            {
                // The label shares no text with the member name. "Vertragsnehmer" is turned back
                // into ePerson by the explicit ePerson branch in the reverse lookup.
                result = "Vertragsnehmer";
            }
            else if (itemType == EnumItemType.eKfzLeasingvertrag)
            {
                result = "Kfz Leasingvertrag";
            }
            else if (itemType == EnumItemType.eMobilvertragTelefonInternet)
            {
                // A three-part label. The two shorter Mobilvertrag labels below differ from it,
                // and the reverse lookup compares whole strings, so the three never match each
                // other.
                result = "Mobilvertrag - Telefon - Internet";
            }
            else if (itemType == EnumItemType.eMobilvertragInternet)
            {
                result = "Mobilvertrag - Internet";
            }
            else if (itemType == EnumItemType.eMobilvertragTelefon)
            {
                result = "Mobilvertrag - Telefon";
            }
            else if (itemType == EnumItemType.eUnfallversicherungPrivat)
            {
                result = "Unfallversicherung Privat";
            }
            else if (itemType == EnumItemType.eRentenversicherungPrivat)
            {
                result = "Rentenversicherung Privat";
            }
            else if (itemType == EnumItemType.eRentenversicherungFondsgebunden)
            {
                result = "Rentenversicherung Fondsgebunden";
            }
            else if (itemType == EnumItemType.eWebdiensteEmail)
            {
                // The default would be "WebdiensteEmail"; the label adds a separator and a hyphen.
                result = "Webdienste - E-Mail";
            }
            else if (itemType == EnumItemType.eMobilitaetsvertrag)
            {
                result = "Mobilitätsvertrag";
            }
            else if (itemType == EnumItemType.eBonusheftZahnarzt)
            {
                result = "Bonusheft Zahnarzt";
            }
            else if (itemType == EnumItemType.eSoftwareApps)
            {
                // Adds the word "und", which the member name does not contain.
                result = "Software und Apps";
            }
            else if (itemType == EnumItemType.eKaufvertragImmobilie)
            {
                result = "Kaufvertrag Immobilie";
            }
            else if (itemType == EnumItemType.eArbeitsvertragAN)
            {
                // The parenthesised roles tell the AN and AG variants apart. Their defaults would
                // otherwise be "ArbeitsvertragAN" and "ArbeitsvertragAG".
                result = "Arbeitsvertrag (Arbeitnehmer)";
            }
            else if (itemType == EnumItemType.eArbeitsvertragAG)
            {
                result = "Arbeitsvertrag (Arbeitgeber)";
            }
            else if (itemType == EnumItemType.eAllgemeineGeschaeftsbedingungen)
            {
                result = "Allgemeine Geschäftsbedingungen";
            }
            else if (itemType == EnumItemType.eBuerogemeinschaftsvertrag)
            {
                result = "Bürogemeinschaftsvertrag";
            }
            else if (itemType == EnumItemType.eGewerblichesSchutzrecht)
            {
                result = "Gewerbliches Schutzrecht";
            }
            else if (itemType == EnumItemType.eWartungsvertragMaschinen)
            {
                result = "Wartungsvertrag Maschinen";
            }
            else if (itemType == EnumItemType.eWartungsvertragFahrzeug)
            {
                result = "Wartungsvertrag Fahrzeug";
            }
            else if (itemType == EnumItemType.ePatientenverfuegung)
            {
                // Written as a literal because the member name spells the umlaut as "ue".
                result = "Patientenverfügung";
            }
            else if (itemType == EnumItemType.eBetreuungsverfuegung)
            {
                result = "Betreuungsverfügung";
            }
            else if (itemType == EnumItemType.eHaftpflichtversicherungBeruf)
            {
                result = "Haftpflichtversicherung Beruf";
            }
            else if (itemType == EnumItemType.eHaftpflichtversicherungBetrieb)
            {
                result = "Haftpflichtversicherung Betrieb";
            }
            else if (itemType == EnumItemType.eSonstigerBetreuungsvertrag)
            {
                result = "Sonstiger Betreuungsvertrag";
            }
            else if (itemType == EnumItemType.eSonstigerFirmenvertrag)
            {
                result = "Sonstiger Firmenvertrag";
            }
            else if (itemType == EnumItemType.eHaftpflichtversicherungHausGrund)
            {
                // The label adds "Haus- und Grundbesitzer", which the member name only
                // abbreviates.
                result = "Haftpflichtversicherung Haus- und Grundbesitzer";
            }
            else if (itemType == EnumItemType.eHaftpflichtversicherungTierhalter)
            {
                result = "Haftpflichtversicherung Tierhalter";
            }
            else if (itemType == EnumItemType.eTierkrankenversicherung)
            {
                result = "Tierkrankenversicherung";
            }
            else if (itemType == EnumItemType.eServicevertrag)
            {
                result = "Servicevertrag";
            }
            else if (itemType == EnumItemType.eBetreuungsvertrag)
            {
                result = "Betreuungsvertrag";
            }
            else if (itemType == EnumItemType.ePflegevertrag)
            {
                result = "Pflegevertrag";
            }
            else if (itemType == EnumItemType.eHeimvertragBewohner)
            {
                // Bewohner and Einrichtung get parenthesised roles, in the same pattern as the AN
                // and AG contract labels.
                result = "Heimvertrag (Bewohner)";
            }
            else if (itemType == EnumItemType.eHeimvertragEinrichtung)
            {
                result = "Heimvertrag (Einrichtung)";
            }
            else if (itemType == EnumItemType.eBerufsausbildungsvertragAN)
            {
                // This AN variant reads "(Auszubildender)", not the "(Arbeitnehmer)" used for the
                // other AN members.
                result = "Berufsausbildungsvertrag (Auszubildender)";
            }
            else if (itemType == EnumItemType.eDualesStudium)
            {
                result = "Duales Studium";
            }
            else if (itemType == EnumItemType.eBerufsausbildungsvertragAG)
            {
                result = "Berufsausbildungsvertrag (Arbeitgeber)";
            }
            else if (itemType == EnumItemType.eSonstigerBildungsvertrag)
            {
                result = "Sonstiger Bildungsvertrag";
            }
            else if (itemType == EnumItemType.eHoerbuch)
            {
                // Literal label to get the umlaut for the "oe" in the member name.
                result = "Hörbuch";
            }
            else if (itemType == EnumItemType.eAltersvorsorgeBetrieblichAN)
            {
                // The label puts "Betriebliche Altersvorsorge" first, reversing the word order of
                // the member name, so the default "AltersvorsorgeBetrieblichAN" would not serve.
                result = "Betriebliche Altersvorsorge (Arbeitnehmer)";
            }
            else if (itemType == EnumItemType.eAltersvorsorgeBetrieblichAG)
            {
                result = "Betriebliche Altersvorsorge (Arbeitgeber)";
            }
            else if (itemType == EnumItemType.eEbook)
            {
                // The label needs a hyphen and a capital B, which the default "Ebook" lacks.
                result = "E-Book";
            }

            // For any member not tested above, this is still the default from the first step.
            return result;
        }

        /// <summary>
        /// Resolves a label by asking mapItemTypeToString for each listed member's label in turn.
        /// It returns the first member whose label equals value exactly, using an ordinal,
        /// case-sensitive comparison. Every test recomputes a label, so a match far down the chain
        /// costs many conversions. If no listed label matches, the text is treated as a member
        /// name. A null value throws NullReferenceException at the first Equals call, and text that
        /// matches neither a label nor a member name makes Enum.Parse throw.
        /// </summary>
        public static EnumItemType mapStringToItemType(string value)
        {
            // The comparison goes through mapItemTypeToString rather than a literal. Changing a
            // label there therefore changes what this method accepts, which keeps the two in step
            // for every member listed here.
            if (value.Equals(mapItemTypeToString(EnumItemType.eKfzVersicherung)))
            {
                return EnumItemType.eKfzVersicherung;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eKrankenversicherungGesetzlich)))
            {
                return EnumItemType.eKrankenversicherungGesetzlich;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eKrankenversicherungPrivat)))
            {
                return EnumItemType.eKrankenversicherungPrivat;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eAuslaendischesAusweisdokument)))
            {
                return EnumItemType.eAuslaendischesAusweisdokument;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eGebaeudeversicherung)))
            {
                // This member's label comes from the Replace branch of mapItemTypeToString. The
                // text matched here is therefore "Gebäudeversicherung", not the member name
                // without its prefix.
                return EnumItemType.eGebaeudeversicherung;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eBerufsunfaehigkeitsversicherung)))
            {
                return EnumItemType.eBerufsunfaehigkeitsversicherung;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eFuehrerschein)))
            {
                // Matches "Führerschein". The unaccented "Fuehrerschein" does not equal it, but it
                // can still reach eFuehrerschein through the parse fallback at the end.
                return EnumItemType.eFuehrerschein;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eTelefonInternet)))
            {
                return EnumItemType.eTelefonInternet;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.ePayTv)))
            {
                return EnumItemType.ePayTv;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eSonstigeMitgliedschaft)))
            {
                return EnumItemType.eSonstigeMitgliedschaft;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eSonstigeVersicherung)))
            {
                return EnumItemType.eSonstigeVersicherung;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eSonstigerVersorgungsvertrag)))
            {
                return EnumItemType.eSonstigerVersorgungsvertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eSonstigesBankgeschaeft)))
            {
                return EnumItemType.eSonstigesBankgeschaeft;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eSonstigesMedienAbo)))
            {
                return EnumItemType.eSonstigesMedienAbo;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eStreaming)))
            {
                // This member has no override in mapItemTypeToString, so the label matched here is
                // the member name without its prefix, "Streaming".
                return EnumItemType.eStreaming;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eKfzLeasingvertrag)))
            {
                return EnumItemType.eKfzLeasingvertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eRentenausweis)))
            {
                return EnumItemType.eRentenausweis;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eHeiratsurkunde)))
            {
                return EnumItemType.eHeiratsurkunde;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eSterbeurkunde)))
            {
                return EnumItemType.eSterbeurkunde;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eGrundsteuer)))
            {
                return EnumItemType.eGrundsteuer;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eKfzSteuer)))
            {
                return EnumItemType.eKfzSteuer;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eAbfallentsorgung)))
            {
                return EnumItemType.eAbfallentsorgung;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eMobilvertragTelefonInternet)))
            {
                return EnumItemType.eMobilvertragTelefonInternet;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eMobilvertragInternet)))
            {
                return EnumItemType.eMobilvertragInternet;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eMobilvertragTelefon)))
            {
                return EnumItemType.eMobilvertragTelefon;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eInternet)))
            {
                return EnumItemType.eInternet;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eTelefon)))
            {
                return EnumItemType.eTelefon;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eMietvertrag)))
            {
                return EnumItemType.eMietvertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eHaftpflichtversicherungPrivat)))
            {
                return EnumItemType.eHaftpflichtversicherungPrivat;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eKrankenversicherungAusland)))
            {
                return EnumItemType.eKrankenversicherungAusland;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eSonstigesDokument)))
            {
                return EnumItemType.eSonstigesDokument;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eUnfallversicherungPrivat)))
            {
                return EnumItemType.eUnfallversicherungPrivat;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eSonstigeAbgabe)))
            {
                return EnumItemType.eSonstigeAbgabe;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eSonstigerKommunikationsvertrag)))
            {
                return EnumItemType.eSonstigerKommunikationsvertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eRechtsschutzversicherung)))
            {
                return EnumItemType.eRechtsschutzversicherung;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eRentenversicherungPrivat)))
            {
                return EnumItemType.eRentenversicherungPrivat;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eRentenversicherungFondsgebunden)))
            {
                return EnumItemType.eRentenversicherungFondsgebunden;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eHundesteuer)))
            {
                return EnumItemType.eHundesteuer;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eImpfbuch)))
            {
                return EnumItemType.eImpfbuch;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eReiseversicherung)))
            {
                return EnumItemType.eReiseversicherung;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eWebdiensteEmail)))
            {
                return EnumItemType.eWebdiensteEmail;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eMobilitaetsvertrag)))
            {
                return EnumItemType.eMobilitaetsvertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eBonusheftZahnarzt)))
            {
                return EnumItemType.eBonusheftZahnarzt;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eSoftwareApps)))
            {
                return EnumItemType.eSoftwareApps;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eRentenbescheid)))
            {
                return EnumItemType.eRentenbescheid;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eAutomobilclub)))
            {
                return EnumItemType.eAutomobilclub;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eKaufvertrag)))
            {
                // eKaufvertrag is tested before eKaufvertragImmobilie. Their labels "Kaufvertrag"
                // and "Kaufvertrag Immobilie" differ and Equals compares whole strings, so the
                // earlier test does not capture the later member's label.
                return EnumItemType.eKaufvertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eKaufvertragImmobilie)))
            {
                return EnumItemType.eKaufvertragImmobilie;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eArbeitsvertragAN)))
            {
                return EnumItemType.eArbeitsvertragAN;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eArbeitsvertragAG)))
            {
                return EnumItemType.eArbeitsvertragAG;
            }

            else if (value.Equals(mapItemTypeToString(EnumItemType.eGewerbesteuer)))
            {
                return EnumItemType.eGewerbesteuer;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eAbmahnung)))
            {
                return EnumItemType.eAbmahnung;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eAllgemeineGeschaeftsbedingungen)))
            {
                return EnumItemType.eAllgemeineGeschaeftsbedingungen;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eApostille)))
            {
                return EnumItemType.eApostille;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eBusinessplan)))
            {
                return EnumItemType.eBusinessplan;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eBuerogemeinschaftsvertrag)))
            {
                return EnumItemType.eBuerogemeinschaftsvertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.ePraxisgemeinschaftsvertrag)))
            {
                return EnumItemType.ePraxisgemeinschaftsvertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eGemeinschaftspraxisvertrag)))
            {
                return EnumItemType.eGemeinschaftspraxisvertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eLeasingvertrag)))
            {
                return EnumItemType.eLeasingvertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eGewerblichesSchutzrecht)))
            {
                return EnumItemType.eGewerblichesSchutzrecht;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eZertifizierung)))
            {
                return EnumItemType.eZertifizierung;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eHandelsregisterauszug)))
            {
                return EnumItemType.eHandelsregisterauszug;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eBeratervertrag)))
            {
                return EnumItemType.eBeratervertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eDienstvertrag)))
            {
                return EnumItemType.eDienstvertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eWerkvertrag)))
            {
                return EnumItemType.eWerkvertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eWartungsvertragMaschinen)))
            {
                return EnumItemType.eWartungsvertragMaschinen;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eFirmenfahrzeug)))
            {
                return EnumItemType.eFirmenfahrzeug;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eWartungsvertragFahrzeug)))
            {
                return EnumItemType.eWartungsvertragFahrzeug;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eHausmeistervertrag)))
            {
                return EnumItemType.eHausmeistervertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eReinigungsvertrag)))
            {
                return EnumItemType.eReinigungsvertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eProkura)))
            {
                return EnumItemType.eProkura;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eGeneralhandlungsvollmacht)))
            {
                return EnumItemType.eGeneralhandlungsvollmacht;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eArtvollmacht)))
            {
                return EnumItemType.eArtvollmacht;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eEinzelvollmacht)))
            {
                return EnumItemType.eEinzelvollmacht;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eGeneralvollmacht)))
            {
                return EnumItemType.eGeneralvollmacht;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eVorsorgevollmacht)))
            {
                return EnumItemType.eVorsorgevollmacht;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.ePatientenverfuegung)))
            {
                return EnumItemType.ePatientenverfuegung;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eBetreuungsverfuegung)))
            {
                return EnumItemType.eBetreuungsverfuegung;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eEhegattenwiderspruch)))
            {
                return EnumItemType.eEhegattenwiderspruch;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eHaftpflichtversicherungBeruf)))
            {
                return EnumItemType.eHaftpflichtversicherungBeruf;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eHaftpflichtversicherungBetrieb)))
            {
                return EnumItemType.eHaftpflichtversicherungBetrieb;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eInhaltsversicherung)))
            {
                return EnumItemType.eInhaltsversicherung;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eSonstigerBetreuungsvertrag)))
            {
                return EnumItemType.eSonstigerBetreuungsvertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eSonstigerFirmenvertrag)))
            {
                return EnumItemType.eSonstigerFirmenvertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eSchwerbehindertenausweis)))
            {
                return EnumItemType.eSchwerbehindertenausweis;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eBehindertenparkausweis)))
            {
                return EnumItemType.eBehindertenparkausweis;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eHaftpflichtversicherungHausGrund)))
            {
                return EnumItemType.eHaftpflichtversicherungHausGrund;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eHaftpflichtversicherungTierhalter)))
            {
                return EnumItemType.eHaftpflichtversicherungTierhalter;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eTierkrankenversicherung)))
            {
                return EnumItemType.eTierkrankenversicherung;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eServicevertrag)))
            {
                return EnumItemType.eServicevertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eBetreuungsvertrag)))
            {
                return EnumItemType.eBetreuungsvertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.ePflegevertrag)))
            {
                return EnumItemType.ePflegevertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eHeimvertragBewohner)))
            {
                return EnumItemType.eHeimvertragBewohner;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eHeimvertragEinrichtung)))
            {
                return EnumItemType.eHeimvertragEinrichtung;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eBerufsausbildungsvertragAN)))
            {
                return EnumItemType.eBerufsausbildungsvertragAN;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eDualesStudium)))
            {
                return EnumItemType.eDualesStudium;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eBerufsausbildungsvertragAG)))
            {
                return EnumItemType.eBerufsausbildungsvertragAG;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eSchulvertrag)))
            {
                return EnumItemType.eSchulvertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eStudienvertrag)))
            {
                return EnumItemType.eStudienvertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eSchulbildungsvertrag)))
            {
                return EnumItemType.eSchulbildungsvertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eWeiterbildung)))
            {
                return EnumItemType.eWeiterbildung;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.ePraktikumsvertrag)))
            {
                return EnumItemType.ePraktikumsvertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eZeugnis)))
            {
                return EnumItemType.eZeugnis;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eSonstigerBildungsvertrag)))
            {
                return EnumItemType.eSonstigerBildungsvertrag;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eLieferabo)))
            {
                return EnumItemType.eLieferabo;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eEbook)))
            {
                return EnumItemType.eEbook;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eHoerbuch)))
            {
                return EnumItemType.eHoerbuch;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.ePflegezusatzversicherung)))
            {
                return EnumItemType.ePflegezusatzversicherung;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eSterbeversicherung)))
            {
                return EnumItemType.eSterbeversicherung;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eAltersvorsorgeBetrieblichAN)))
            {
                return EnumItemType.eAltersvorsorgeBetrieblichAN;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eAltersvorsorgeBetrieblichAG)))
            {
                return EnumItemType.eAltersvorsorgeBetrieblichAG;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eApotheke)))
            {
                return EnumItemType.eApotheke;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eArzt)))
            {
                return EnumItemType.eArzt;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eEinkommensteuer)))
            {
                return EnumItemType.eEinkommensteuer;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eHaushaltshilfe)))
            {
                return EnumItemType.eHaushaltshilfe;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eSchornsteinfeger)))
            {
                return EnumItemType.eSchornsteinfeger;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.ePhotovoltaik)))
            {
                return EnumItemType.ePhotovoltaik;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.ePhotovoltaikversicherung)))
            {
                return EnumItemType.ePhotovoltaikversicherung;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eHeilpraktikerversicherung)))
            {
                return EnumItemType.eHeilpraktikerversicherung;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eBrillenversicherung)))
            {
                return EnumItemType.eBrillenversicherung;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eFahrradversicherung)))
            {
                return EnumItemType.eFahrradversicherung;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.eBrillenpass)))
            {
                return EnumItemType.eBrillenpass;
            }
            else if (value.Equals(mapItemTypeToString(EnumItemType.ePerson)))
            {
                // Matches "Vertragsnehmer", the label mapItemTypeToString gives ePerson, not the
                // member name.
                return EnumItemType.ePerson;
            }
            else
            {
                // Reached when the text equals none of the labels above, for example a raw member
                // name such as "eKfzVersicherung" or a bare name such as "Mietvertrag".
                string toParse = "";
                // Adds the "e" only when it is missing, so "Mietvertrag" and "eMietvertrag" both
                // become "eMietvertrag". The check is case-sensitive: "Ebook" gets the prefix and
                // becomes "eEbook", while text that starts with a lowercase "e" is passed on
                // unchanged.
                if (!value.StartsWith("e"))
                {
                    toParse += "e";
                }
                toParse += value;
                // Enum.Parse called without an ignoreCase argument is case-sensitive and throws
                // ArgumentException when the text names no member. Numeric text such as "5" has
                // become "e5" by this point, so it is not read as a number.
                EnumItemType itemType = (EnumItemType)Enum.Parse(
                    typeof(EnumItemType), toParse);
                return itemType;
            }
        }

        /// <summary>
        /// Two categories get spelled-out labels, and every other category returns its member name
        /// without the first character. eVersorgungAbgaben's default would be "VersorgungAbgaben",
        /// which is why it gets a literal containing "und".
        /// </summary>
        public static string mapCategoryToString(EnumCategoryType category)
        {
            if (category == EnumCategoryType.eVersorgungAbgaben)
            {
                return "Versorgung und Abgaben";
            }
            else if (category == EnumCategoryType.eBetreuung)
            {
                // The label adds "Bildung und", which the member name eBetreuung does not contain,
                // so mapStringToCategory has to handle this label as a special case.
                return "Bildung und Betreuung";
            }
            else return category.ToString().Substring(1);
        }

        /// <summary>
        /// Reverses mapCategoryToString. The two literal labels are first rewritten to their member
        /// names, then any remaining text gets an "e" in front if needed and is parsed. For
        /// example, "Bildung und Betreuung" becomes "eBetreuung" and parses to eBetreuung, and the
        /// bare "Betreuung" reaches the same member through the prefix step. A null argument throws
        /// at the first Equals, and unknown text makes Enum.Parse throw ArgumentException.
        /// </summary>
        public static EnumCategoryType mapStringToCategory(string category)
        {
            // Rewriting the label to the full member name means the prefix check below sees a
            // leading "e" and leaves the text alone.
            if (category.Equals("Versorgung und Abgaben"))
            {
                category = "eVersorgungAbgaben";
            }
            else if (category.Equals("Bildung und Betreuung"))
            {
                category = "eBetreuung";
            }

            // Same prefix rule as in mapStringToItemType, and also case-sensitive: "Betreuung"
            // becomes "eBetreuung", while "eBetreuung" stays as it is.
            if (!category.StartsWith("e"))
            {
                category = "e" + category;
            }

            // Case-sensitive parse. Labels from mapCategoryToString for the other categories
            // round-trip when the member name starts with "e" followed by a capital letter, as
            // both members tested above do, because the prefix step puts back exactly the
            // character that was removed.
            return (EnumCategoryType)Enum.Parse(typeof(EnumCategoryType), category);
        }
    }
}
