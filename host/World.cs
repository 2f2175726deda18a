// The host's part for a mission's world: the "methagame" scene that EtherWorldCore.addLoadTask loads,
// and the arena scenes it preloads beside it.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Program
{
    /// <summary>
    /// The world: the core that drives it (tagged for the world, as Hide and Show find what the world
    /// holds), the main camera that looks at the island (EoCamera for the world, and the UI kit's event
    /// camera that the world's input switches), the weather (tagged as well; Hide skips it) and the loot
    /// manager that flies rewards to the panels.
    /// </summary>
    static void WorldScene()
    {
        GameObject core = Inactive("EtherWorldCore");
        core.tag = EtherWorldCore.METAGAME_TAG;
        Script<EtherWorldCore>(core);

        GameObject camera = Inactive("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        EoCamera eoCamera = camera.AddComponent<EoCamera>();
        eoCamera.CameraForScene = EoCamera.Scene.METAGAME;
        Read(eoCamera, typeof(EoCamera), camera);
        camera.AddComponent<UICamera>();

        GameObject weather = Inactive("Weather");
        weather.tag = EtherWorldCore.METAGAME_TAG;
        Script<Weather>(weather);

        GameObject loot = Inactive("LootManager");
        Script<LootManager>(loot);

        foreach (GameObject go in new[] { core, camera, weather, loot })
            go.SetActive(true);
    }

    /// <summary>
    /// An arena scene: the names the game's constants give the arenas. The world preloads one beside
    /// it; nothing of the game looks an object up in it.
    /// </summary>
    static Action ArenaScene(string scene)
    {
        foreach (ArenaName arena in new[] { ArenaName.VITAL, ArenaName.CHAOT, ArenaName.KINET, ArenaName.SYNTHET })
            if (GameConst.GetArena(arena) == scene)
                return () => { };
        return null;
    }
}
