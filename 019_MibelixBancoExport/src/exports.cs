namespace Mibelix.Banco.Export
{
  /// <summary>
  /// Exports
  /// </summary>
  public class Exports
  {
    /// <summary>
    /// ID
    /// </summary>
    public int ID { get; set; }
    /// <summary>
    /// Name
    /// </summary>
    public string Name { get; set; }
    /// <summary>
    /// Type
    /// </summary>
    public string Type { get; set; }
    /// <summary>
    /// Format
    /// </summary>
    public string Format { get; set; }
    /// <summary>
    /// Period
    /// </summary>
    public string Period { get; set; }
    /// <summary>
    /// File
    /// </summary>
    public string File { get; set; }
  } // exports
} // namespace
