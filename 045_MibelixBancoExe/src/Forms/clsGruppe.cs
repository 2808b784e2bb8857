/*
 * Holds a group's ID, parent ID and display text; the constructor never sets Level, so it stays 0
 * until assigned.
 */
namespace Mibelix.Banco.Exe.Forms
{
    public class clsGruppe
    {
        public string Text = "";

        public clsGruppe(int id, int parent, string name)
        {
            ID = id;
            Parent = parent;
            Text = name;
        }

        public int ID { get; set; }

        public int Parent { get; set; }

        public int Level { get; set; }
    }
}
