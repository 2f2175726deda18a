/*
 * Lists three resource icon skins, numbered 0 to 2.
 */
namespace SharedTypes
{
    public enum ResourceSkin
    {
        EtherIcon1,
        CrystalIcon1,
        EtherWindIcon1
    }
}
