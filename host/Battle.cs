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

public static partial class Program
{
    /// <summary>
    /// What the battle's prefabs (host/Prefabs.cs, at the paths BattleSettings.asset names) need beyond their
    /// scripts: the battle camera is the main camera of the arena's scene, the arena's, which the cells, the swap
    /// arrows and the tooltips project through; the health bar's two strips drawn with a material each, which the bar sets its fill on; each swap
    /// arrow's clips: its own to appear and disappear, its arrow's to activate and deactivate.
    /// </summary>
    static void BattlePrefabParts()
    {
        EoCamera camera = (EoCamera)Resources.Load("prefabs/battle/battle_camera", typeof(EoCamera));
        camera.gameObject.tag = "MainCamera";
        camera.CameraForScene = EoCamera.Scene.ARENA;

        CellHP healthBar = (CellHP)Resources.Load("prefabs/battle/health_bar", typeof(CellHP));
        foreach (string strip in new[] { "m_health", "m_shield" })
            ((Renderer)FieldValue(healthBar, strip)).sharedMaterial = BlankMaterial(strip);

        SwapArrowPanel2 panel = (SwapArrowPanel2)Resources.Load("prefabs/battle/swap_arrow_panel", typeof(SwapArrowPanel2));
        foreach (string arrow in new[] { "m_left", "m_center", "m_right" })
        {
            SwapArrowWidget2 widget = (SwapArrowWidget2)FieldValue(panel, arrow);
            Clips(widget.gameObject.AddComponent<Animation>(), arrow + "_appear", arrow + "_disappear");
            Clips((Animation)FieldValue(widget, "m_arrow"), arrow + "_activate", arrow + "_deactivate");
        }
    }

    /// <summary>Blank clips of the names in an Animation.</summary>
    static void Clips(Animation animation, params string[] names)
    {
        foreach (string name in names)
            animation.AddClip(new AnimationClip(name, 1f), name);
    }
}
