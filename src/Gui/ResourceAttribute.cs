/*
 * Indexes the attributes every resource has. begin and id share 0, and end (2) is one past path,
 * so begin up to end covers them all.
 */
namespace Gui
{
    public enum ResourceAttribute
    {
        begin = 0,
        id = 0, // string
        path = 1, // string
        end = 2
    }
}
