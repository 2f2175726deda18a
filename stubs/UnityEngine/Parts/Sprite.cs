// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.

namespace UnityEngine
{
    /// <summary>A picture loaded as a sprite (Resources.Load(path, typeof(Sprite))): the game only holds it and hands it to a SpriteRenderer.</summary>
    public sealed class Sprite : Object
    {
    }
}
