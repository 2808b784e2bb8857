/*
 * Int-backed chart style enum where Balken is set to 0 and the later members count up implicitly,
 * so TorteExplodierender3DKreis is 4; inserting or reordering members changes the integer each
 * name maps to.
 */
namespace Mibelix.Gardafen.Controls.Charts.Enums
{
    public enum EnumStyleTypes :int
    {
        Balken = 0,
        TorteKreis,
        Torte3DKreis,
        TorteExplodierenderKreis,
        TorteExplodierender3DKreis
    }
}
