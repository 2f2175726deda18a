/*
 * Lists GUI resource kinds, and the default value is Unknown (0).
 */
namespace Gui
{
    public enum ResourceType
    {
        Unknown,
        Image,
        Font,
        Cursor,
        Sound,
    }
}
