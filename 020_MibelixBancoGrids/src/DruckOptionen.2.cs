namespace Mibelix.Banco.Grids
{
  /// <summary>
  /// Selects which print layout and options apply.
  /// </summary>
  public enum DruckModus
  {
    AusrichtungUndBereich, NurAusrichtung, Sammel, StandardListe, Umsaetze, UmsatzDetails
  } // enum DruckModus

  public enum DruckDarstellung
  {
    Liste, Details, Auszug
  } // enum DruckDarstellung

  public enum DruckBereich
  {
    Alle, Markierung, Bereich, Kontostand
  } // enum DruckBereich

} // namespace
