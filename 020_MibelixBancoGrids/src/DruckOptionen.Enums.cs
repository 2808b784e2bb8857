namespace Mibelix.Banco.Grids
{
  /// <summary>
  /// Selects which print layout and options apply.
  /// </summary>
  public enum DruckModus
  {
    AusrichtungUndBereich, NurAusrichtung, Sammel, StandardListe, Umsaetze, UmsatzDetails,
    // andere Namen derselben Auswahl: Listen und Tabellen (Ausrichtung und Bereich)
    Liste = AusrichtungUndBereich, List = AusrichtungUndBereich, Grid = AusrichtungUndBereich, grid = AusrichtungUndBereich,
    ebGrid = AusrichtungUndBereich, DruckGrid = AusrichtungUndBereich, Tabelle = AusrichtungUndBereich,
    Normal = AusrichtungUndBereich, Quer = AusrichtungUndBereich, ePortraitHoch = AusrichtungUndBereich,
    Zeilen = AusrichtungUndBereich, Count = AusrichtungUndBereich, Auftragsliste = AusrichtungUndBereich,
    Bestand = AusrichtungUndBereich, Depotorderbuch = AusrichtungUndBereich, Umsatzuebersicht = AusrichtungUndBereich,
    Vorschau = AusrichtungUndBereich,
    // Sammelaufträge (Auswahl Sammel- / Einzelaufträge)
    SammelListe = Sammel, Einzel = Sammel,
    // ohne Tabelle: nur die Ausrichtung
    KontoDaten = NurAusrichtung, mibelixDruckDetails = NurAusrichtung
  } // enum DruckModus

  public enum DruckDarstellung
  {
    Liste, Details, Auszug,
    ebGrid = Liste, Tabelle = Details, KontoAuszug = Auszug
  } // enum DruckDarstellung

  public enum DruckBereich
  {
    Alle, Markierung, Bereich, Kontostand,
    // Markierung = markierte Zeilen, Bereich = Zeitraum
    MarkierterBereich = Markierung, Selected = Markierung, Selection = Markierung, ebSelektion = Markierung,
    Page = Bereich, ZeitraumNeu = Bereich
  } // enum DruckBereich

} // namespace
