// The host's part of a battle: the arena scenes the world loads before a battle, one per element, by the names in
// GameConst's MetagameConstants. Nothing in the game looks an object up in them, so each holds only its blank
// ground, the root that the world shows and hides around a battle.
using UnityEngine;

public static partial class Program
{
    /// <summary>The arena scenes by the names MetagameConstants gives them, each its blank ground.</summary>
    static void AddArenaScenes()
    {
        foreach (string arena in new[] { "arena_vital", "arena_chaot", "arena_kinet", "arena_synthet" })
            s_scenes[arena] = () => new GameObject(arena);
    }
}
