namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Eine Spalte der GridDef (Titel aus dem Spaltennamen der DataTable).
    /// </summary>
    public class ColumnDef
    {
        public string Title { get; set; }
    }
}
