// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.

namespace UnityEngine
{
    /// <summary>A font asset: the game only holds one in its settings and hands it on.</summary>
    public class Font : Object
    {
    }
}
