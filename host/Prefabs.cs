// The host's prefabs: the game's assets that are object trees (a root object with scripts, children and their
// components), which the engine stand-in's asset files don't make. The host builds each one here as a blank
// prefab with the scripts the game's code gets from it, their serialized fields set as a scene file sets them
// (Read), and puts it where the game loads it: a resource path (Engine.AddResource), which the .asset files in
// data/Resources refer to as well, or an asset bundle the host makes (Engine.AddBundle). Art is blank.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class Program
{
    /// <summary>The prefabs the game loads from its resources by path, and the bundles it loads them from; kept across scene loads, as assets are.</summary>
    static void AddPrefabs()
    {
        Script<LoadingWindow>(Resource(EoUIRoot.UI_LOADING_SCREEN_PATH, "LoadingScreen"));
        MetagameConstants();
        MetagameSounds();
        Engine.AddResource(BlankPath + "texture", BlankTexture("blank"));
        Engine.AddResource(BlankPath + "material", BlankMaterial("blank"));
        Engine.AddResource(BlankPath + "clip", BlankClip("blank"));
        Engine.AddResource(BlankPath + "animation", new AnimationClip("blank", 1f));
        foreach (KeyValuePair<string, Type[]> prefab in s_scriptPrefabs)
        {
            GameObject go = Resource(prefab.Key);
            foreach (Type script in prefab.Value)
                Fill(go.AddComponent(script));
            // A mesh draws with a material, blank as its art: the boss intro fades its globe's and background's (WorldAutoCompletionTask.cs:424).
            foreach (MeshRenderer mesh in go.GetComponentsInChildren<MeshRenderer>(true))
                mesh.sharedMaterial = BlankMaterial(mesh.name);
        }
        // The boss intro plays its background's clip and swaps the boss's layer after it (EtherWorldCore.cs:1143).
        Clip((GameObject)Resources.Load("prefabs/metagame/boss_background"), "boss_background");
        Booster();
        WorldBlockPrefabs();
        Atlases();
        ArenaCell();
        Engine.AddBundle(CreaturesBundle, Creatures);
        Engine.AddBundle(BuildingsBundle, Buildings);
        foreach (string arena in ArenaScenes)
            Engine.AddBundle(arena, () => new Dictionary<string, UnityEngine.Object>());
    }

    /// <summary>Where the blank art is that asset files name: blank/texture, blank/material, blank/clip (a sound), blank/animation.</summary>
    const string BlankPath = "blank/";

    /// <summary>
    /// The prefabs the game's asset files name (the common pack, the metagame packs, the battle settings), by
    /// resource path, each with the scripts the game gets from it; a prefab without scripts is an effect or a model.
    /// </summary>
    static readonly Dictionary<string, Type[]> s_scriptPrefabs = new Dictionary<string, Type[]>
    {
        // packs/common_pack
        { "prefabs/common/building_effect", new[] { typeof(BuildingEffectController) } },
        { "prefabs/common/loot_effect", new[] { typeof(LootEffectController) } },
        { "prefabs/common/booster", new[] { typeof(BoosterSkin), typeof(BoosterBehaviour) } },
        { "prefabs/common/booster_background", new[] { typeof(GameCore).Assembly.GetType("BoosterBackgroundBehaviour") } },
        { "prefabs/common/unpack_particles", new Type[0] },
        { "prefabs/common/unpack_collect", new[] { typeof(EffectPlayOnce) } },
        { "prefabs/common/fusion_selection", new[] { typeof(FusionSlotSelectionEffect) } },
        { "prefabs/common/fusion_race_bonus", new Type[0] },
        // bundled_resources/packs/mg_<element>_pack
        { "prefabs/metagame/object_pool", new[] { typeof(ObjectPool) } },
        { "prefabs/metagame/unit_bubble", new[] { typeof(UnitBubbleController) } },
        { "prefabs/metagame/available_block", new[] { typeof(BoxCollider) } },
        { "prefabs/metagame/block_phantom", new[] { typeof(WorldBlockPhantomController) } },
        { "prefabs/metagame/honor_points_portal", new[] { typeof(HonorPointsPortalController) } },
        { "prefabs/metagame/portal", new Type[0] },
        { "prefabs/metagame/effect", new Type[0] },
        { "prefabs/metagame/ground", new Type[0] },
        { "prefabs/metagame/outline", new Type[0] },
        // Serialized/IntroBossTable: the boss intro's globe, background, text, abilities and ground effect
        { "prefabs/metagame/boss_globe", new[] { typeof(MgSphereController) } },
        { "prefabs/metagame/boss_background", new[] { typeof(MeshRenderer) } },
        { "prefabs/metagame/boss_text", new Type[0] },
        { "prefabs/metagame/boss_abilities", new Type[0] },
        { "prefabs/metagame/boss_ground_fx", new Type[0] },
        // Serialized/BattleSettings, and the model viewer's camera in GameParamStorage's UI parameters
        { "prefabs/battle/battle_camera", new[] { typeof(Camera), typeof(EoCamera) } },
        { "prefabs/battle/camera_controller", new[] { typeof(TweenCam.CameraController) } },
        { "prefabs/battle/swap_arrow_panel", new[] { typeof(SwapArrowPanel2) } },
        { "prefabs/battle/health_bar", new[] { typeof(CellHP) } },
        { "prefabs/battle/combat_text", new[] { typeof(CombatText) } },
        { "prefabs/battle/buff", new[] { typeof(Veltelix.Battle.BuffBehaviour) } },
        { "prefabs/battle/debuff", new[] { typeof(Veltelix.Battle.DebuffBehaviour) } },
        { "prefabs/battle/glyph", new[] { typeof(Veltelix.Battle.GlyphBehaviour) } },
        { "prefabs/battle/glyph_transition", new[] { typeof(GlyphTransitionUpEffect) } },
        { "prefabs/battle/condition_trigger", new[] { typeof(Veltelix.Effects.UnitConditionTrigger) } },
        { "prefabs/battle/effect", new Type[0] },
        { "prefabs/cameras/model_viewer_camera", new[] { typeof(Camera), typeof(EoCamera) } },
    };

    /// <summary>The layer of the booster, which the booster camera draws (the chest puts its booster on it, ChestBehaviour.cs:774).</summary>
    const int BoosterLayer = 15;

    /// <summary>
    /// The booster (CommonResources.boosterPrefab) on the booster camera's layer, with the settings of each skin the
    /// content names (BoosterSkin.SetSkin): the first of each art kind and colour, the common background.
    /// </summary>
    static void Booster()
    {
        GameObject booster = (GameObject)Resources.Load("prefabs/common/booster");
        Type settings = typeof(BoosterSkin).GetNestedType("Settings", BindingFlags.NonPublic);
        Array skins = Enum.GetValues(typeof(SharedTypes.BoosterSkinType)), all = Array.CreateInstance(settings, skins.Length);
        for (int i = 0; i < skins.Length; i++)
        {
            all.SetValue(Activator.CreateInstance(settings, true), i);
            settings.GetField("SkinType").SetValue(all.GetValue(i), skins.GetValue(i));
        }
        SetField(booster.GetComponent<BoosterSkin>(), "_settings", all);
        Common.GoHelper.setLayerRecursively(booster, BoosterLayer);
    }

    /// <summary>A prefab: an object outside the scene that Instantiate copies into it.</summary>
    static GameObject Prefab(string name)
    {
        GameObject prefab = new GameObject(name);
        Engine.MakePrefab(prefab);
        return prefab;
    }

    /// <summary>Sets the script's serialized fields that are still empty as a scene file sets them (Read).</summary>
    static void Fill(Component script)
    {
        Read(script, script.GetType(), script.gameObject);
    }

    /// <summary>A prefab the game loads by its resource path; it is named as the path's last part unless given a name.</summary>
    static GameObject Resource(string path, string name = null)
    {
        GameObject prefab = Prefab(name ?? path.Substring(path.LastIndexOf('/') + 1));
        Engine.AddResource(path, prefab);
        return prefab;
    }

    /// <summary>Blank art: a texture, a material, a sound clip.</summary>
    static Texture2D BlankTexture(string name)
    {
        return new Texture2D(1, 1, TextureFormat.ARGB32, false) { name = name };
    }

    static Material BlankMaterial(string name)
    {
        return new Material((Shader)null) { name = name };
    }

    static AudioClip BlankClip(string name)
    {
        return new AudioClip(name, 1f);
    }

    /// <summary>The arena scene of each element (vital, chaot, kinet, synthet), which the host builds by these names.</summary>
    static readonly string[] ArenaScenes = { "arena_vital", "arena_chaot", "arena_kinet", "arena_synthet" };

    /// <summary>GameConst's constants (prefabs/metagame/MetagameConstants): the arena scenes, and the fusion pedestal (prefabs/unit_card_pedestal).</summary>
    static void MetagameConstants()
    {
        MetagameConstants constants = Script<MetagameConstants>(Resource("prefabs/metagame/MetagameConstants"));
        constants.arenaVital = ArenaScenes[0];
        constants.arenaChaot = ArenaScenes[1];
        constants.arenaKinet = ArenaScenes[2];
        constants.arenaSynthet = ArenaScenes[3];
        constants.pedestals.Add(new MetagameObject { prefab = Resource("prefabs/unit_card_pedestal"), spawnChance = 1 });
    }

    /// <summary>GameConst's sounds (prefabs/metagame/MetagameSounds): each of its sound references plays a blank clip of its name.</summary>
    static void MetagameSounds()
    {
        MetagameSounds sounds = Script<MetagameSounds>(Resource("prefabs/metagame/MetagameSounds"));
        foreach (FieldInfo f in typeof(MetagameSounds).GetFields(BindingFlags.Instance | BindingFlags.Public))
            if (f.FieldType == typeof(SoundReference))
                ((SoundReference)f.GetValue(sounds)).AudioClip = BlankClip(f.Name);
    }

    /// <summary>
    /// The metagame packs' prefabs that have parts: the block models of each terrain (a mesh with the material
    /// the zones' shared material starts from) and the HUD over the block in hand, whose recycle button the
    /// metagame panel takes (a UIButton2 with its collider).
    /// </summary>
    static void WorldBlockPrefabs()
    {
        foreach (SharedTypes.TerrainType terrain in Enum.GetValues(typeof(SharedTypes.TerrainType)))
        {
            GameObject model = Child(Resource("prefabs/metagame/blocks/" + terrain.ToString().ToLowerInvariant()), "model");
            model.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = terrain.ToString() };
            model.AddComponent<MeshRenderer>().sharedMaterial = BlankMaterial(terrain.ToString());
        }
        GameObject hud = Resource("prefabs/metagame/hud_block");
        GameObject recycle = Child(hud, "recycleButton");
        recycle.AddComponent<BoxCollider>();
        Script<UIButton2>(recycle);
        Script<MetagameHUDBlockController>(hud);
    }

    /// <summary>
    /// The UI atlases that textures/interface/uiResources names: the reference atlas the windows' sprites show and
    /// the atlas of the SD screens that stands in for it, with a blank material.
    /// </summary>
    static void Atlases()
    {
        foreach (string atlas in new[] { "main_atlas", "main_atlas2", "lobby_atlas" })
        {
            Resource("textures/interface/atlases/" + atlas).AddComponent<UIAtlas>();
            Resource("textures/interface/sd/" + atlas).AddComponent<UIAtlas>().spriteMaterial = BlankMaterial(atlas);
        }
    }

    /// <summary>The battle's arena cell (BattleSettings.ArenaCellPrefab): the collider the cell raycasts for the finger over it.</summary>
    static void ArenaCell()
    {
        GameObject cell = Resource("prefabs/battle/arena_cell");
        GameObject collider = Child(cell, "collider");
        ArenaCell script = cell.AddComponent<ArenaCell>();
        SetField(script, "m_collider", collider.AddComponent<BoxCollider>());
        Fill(script);
    }

    const string CreaturesBundle = "creatures";
    const string BuildingsBundle = "buildings";

    /// <summary>
    /// The asset bundles the startup scene's BundleLoader lists, which come with the game: the creatures, the
    /// buildings, and each arena scene's (a mission's battle takes its element's arena once its bundle is loaded,
    /// EtherWorldCore.cs:311); the host builds the scene itself, so the scene's bundle holds no assets.
    /// </summary>
    static List<BundleLoader.BundleInfo> Bundles()
    {
        List<BundleLoader.BundleInfo> bundles = new List<BundleLoader.BundleInfo>();
        foreach (string name in new List<string>(ArenaScenes) { CreaturesBundle, BuildingsBundle })
            bundles.Add(new BundleLoader.BundleInfo { mName = name, mPath = "", mLevel = "startup" });
        return bundles;
    }

    /// <summary>
    /// The "creatures" bundle, made when the game opens it, from the game data then loaded: a blank model and a
    /// blank render of each skin for each unit (bosses are units too), and the chest a won battle shows.
    /// </summary>
    static IDictionary<string, UnityEngine.Object> Creatures()
    {
        Dictionary<string, UnityEngine.Object> assets = new Dictionary<string, UnityEngine.Object>();
        foreach (UnitData unit in StorageBase<UnitData>.Instance.Items)
        {
            assets[DataLoader.UNITS_PATH + unit.Prefab] = CreatureModel(unit.Prefab);
            foreach (string rarity in new[] { "Common", "Uncommon", "Rare" })
            {
                string render = DataLoader.GetUnitRenderTextureName(unit.Prefab, rarity);
                assets[DataLoader.UNITS_RENDERS_PATH + render] = BlankTexture(render);
            }
        }
        assets[DataLoader.UNITS_PATH + "eo_army_chest_bind"] = Chest();
        return assets;
    }

    /// <summary>A blank clip on the object's Animation (made if it has none), its default clip if it is the first.</summary>
    static Animation Clip(GameObject go, string name)
    {
        Animation animation = go.GetComponent<Animation>() ?? go.AddComponent<Animation>();
        AnimationClip clip = new AnimationClip(name, 1f);
        animation.AddClip(clip, name);
        if (animation.clip == null)
            animation.clip = clip;
        return animation;
    }

    /// <summary>
    /// The chest a battle's win streak shows (BattleSettings.ChestPrefab): a clip of each of its animations
    /// (fall, open, a lock's opening; the opening turns the boxes on), the skinned mesh it hides, the lock bones and the key, a chain with its
    /// clip at each side lock, and its reward boxes.
    /// </summary>
    static GameObject Chest()
    {
        GameObject chest = Prefab("eo_army_chest_bind");
        ChestBehaviour behaviour = chest.AddComponent<ChestBehaviour>();
        // The fields that name the chest's clips, each clip named as its field.
        foreach (string clip in new[] { "m_fallAnimName", "m_openAnimName", "m_openCenterLock", "m_openLeftLock", "m_openRightLock", "m_openLeftTopLock", "m_openRightTopLock" })
        {
            Clip(chest, clip);
            SetField(behaviour, clip, clip);
        }
        SetField(behaviour, "m_animComponent", chest.GetComponent<Animation>());
        SetField(behaviour, "m_skinnedMeshRenderer", Child(chest, "mesh").AddComponent<SkinnedMeshRenderer>());
        foreach (string chain in new[] { "m_chainLeft", "m_chainLeftTop", "m_chainRight", "m_chainRightTop" })
            SetField(behaviour, chain, Clip(Child(chest, chain), "break"));
        SetField(behaviour, "m_boxesPrefab", ChestBoxes());
        // The opening turns the reward boxes' root on, which the chest hides when it wakes (ChestBehaviour.cs:256).
        chest.GetComponent<Animation>()["m_openAnimName"].clip.SetCurve("boxes(Clone)", typeof(GameObject), "m_IsActive", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f)));
        chest.AddComponent<SoundPlayer>();
        chest.AddComponent<AnimPlayer>();
        Fill(behaviour);
        return chest;
    }

    /// <summary>The chest's reward boxes, as many as a chest gives: each with its appearance clip as box k of n, its mesh (drawn with a material, whose render queue and icon the box sets), glows and labels.</summary>
    static GameObject ChestBoxes()
    {
        const int Boxes = 3;
        BitmapFont font = ScriptableObject.CreateInstance<BitmapFont>();
        font.PageMaterials = new[] { BlankMaterial("font") };
        GameObject boxes = Prefab("boxes");
        for (int i = 0; i < Boxes; i++)
        {
            GameObject box = Child(boxes, "box" + i);
            for (int n = 1; n <= Boxes; n++)
                for (int k = 1; k <= n; k++)
                    Clip(box, string.Format("fx_revard0{0}_[{1}]", k, n));
            GameObject mesh = Child(box, "mesh");
            ChestRewardBehaviour reward = box.AddComponent<ChestRewardBehaviour>();
            MeshRenderer renderer = mesh.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = BlankMaterial("box");
            SetField(reward, "m_meshRenderer", renderer);
            SetField(reward, "m_appearance", box.GetComponent<Animation>());
            SetField(reward, "m_levitation", Clip(mesh, "levitation"));
            foreach (string resource in new[] { "gold", "ether", "heart", "friendPoints", "crystals", "etherWind" })
            {
                BitmapMeshText label = Child(box, resource + "Label").AddComponent<BitmapMeshText>();
                label.Font = font;
                SetField(reward, "m_" + resource + "Label", label);
            }
            Fill(reward);
        }
        return boxes;
    }

    /// <summary>
    /// A creature's blank model: the scripts the battle and the previews get from it, its first child the model
    /// with an Animation of a blank clip for each animation name (the AnimPlayer plays each by its own name) and a
    /// skinned mesh with a bone and a material.
    /// </summary>
    static GameObject CreatureModel(string name)
    {
        GameObject creature = Prefab(name);
        GameObject model = Child(creature, "model");
        GameObject bone = Child(model, "root");
        SkinnedMeshRenderer mesh = Child(model, "mesh").AddComponent<SkinnedMeshRenderer>();
        mesh.sharedMesh = new Mesh { name = name };
        mesh.bones = new[] { bone.transform };
        mesh.sharedMaterial = BlankMaterial(name);

        Script<SoundPlayer>(creature);
        AnimPlayer player = Script<AnimPlayer>(creature);
        object variations = typeof(AnimPlayer).GetField("m_variations", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(player);
        foreach (AnimName clip in Enum.GetValues(typeof(AnimName)))
        {
            Clip(model, clip.ToString());
            AnimVariation(variations, clip);
        }
        Script<UnitDeathEffect>(creature);
        Script<CombatTextSpawner>(creature);
        Script<UnitEffectAnchor>(creature);
        Script<SwapEffect>(creature);
        Script<UnitSkin>(creature);
        Script<UnitBehaviour>(creature);
        Script<Veltelix.Effects.UnitConditionTrigger>(creature);
        Script<OccludeShadow>(creature);
        return creature;
    }

    /// <summary>The animation's one variation in an AnimPlayer's list for it (m_idle for Idle, m_idle_fusion for Idle_fusion): the clip of its name.</summary>
    static void AnimVariation(object variations, AnimName clip)
    {
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        object list = variations.GetType().GetField("m_" + clip.ToString().ToLowerInvariant(), Private).GetValue(variations);
        Veltelix.Battle.AnimVariations.Variation variation = new Veltelix.Battle.AnimVariations.Variation();
        SetField(variation, "m_name", clip.ToString());
        ((List<Veltelix.Battle.AnimVariations.Variation>)list.GetType().GetProperty("Items").GetValue(list)).Add(variation);
    }

    /// <summary>The "buildings" bundle (DataLoader.LoadHouse): a blank model for each prefab the game data's buildings name.</summary>
    static IDictionary<string, UnityEngine.Object> Buildings()
    {
        Dictionary<string, UnityEngine.Object> assets = new Dictionary<string, UnityEngine.Object>();
        foreach (BuildingData building in StorageBase<BuildingData>.Instance.Items)
            foreach (string prefab in building.GetAllUsedPrefabs())
                assets[DataLoader.HOUSES_PATH + prefab] = Prefab(prefab);
        return assets;
    }
}
