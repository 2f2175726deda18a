// The host's windows scene (UI_merged): each window of the game, with what its code finds in it.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class Program
{
    /// <summary>The merged windows scene: a root object for each window class of the game but the loading screen, which is a prefab.</summary>
    static void WindowsScene()
    {
        foreach (Type t in typeof(UIWindow).Assembly.GetTypes())
            if (typeof(UIWindow).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition && t != typeof(LoadingWindow))
                Window(t);
    }

    /// <summary>The scene's window of a class: its root object, with what the window's code finds in it.</summary>
    static UIWindow Window(Type t)
    {
        GameObject go = Inactive(t.Name);
        go.layer = EoUIRoot.UI_LAYER;
        UIWindow window = (UIWindow)go.AddComponent(t);
        Read(window, t, go);
        WindowParts(window);
        // What the window's own parts added is read in turn.
        Read(window, t, go);
        // The player's own rows at the arena's bottom have no season timer, which a list's first row shows (LeaderboardListNode.cs:183).
        if (window is PvPArenaWindow arena)
            foreach (LeaderboardListNode node in Fields<LeaderboardListNode>(arena, "_playerLeaderboardNode", "_playerArmyNode"))
                SetField(node, "_timerLabel", null);
        // The scene holds each window hidden (its widgets and scripts switched off), as the UI root
        // keeps it until it is shown: a window's scripts wake, and run no frame before then.
        Common.GoHelper.ui_setActiveRec(go, false);
        go.SetActive(true);
        return window;
    }

    /// <summary>
    /// What a window's scene holds beyond blank objects: the values its code lays out by, the elements of the
    /// lists it takes one from or counts on, the objects it finds by type, and the tabs that form one group.
    /// </summary>
    static void WindowParts(UIWindow window)
    {
        // A paged window finds its first page under its drag panel by type and copies it (PagedScrollWindow.Generic.cs:231).
        for (Type t = window.GetType(); t != typeof(UIWindow); t = t.BaseType)
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(PagedScrollWindow<>))
            {
                Component page = Child(((UIScrollView)t.GetField("_dragPanel").GetValue(window)).gameObject, "Page").AddComponent(t.GetGenericArguments()[0]);
                Read(page, page.GetType(), page.gameObject);
            }
        switch (window)
        {
            case MissionMap map:
                MissionMapLayouts(map.gameObject);
                break;
            case ShopWindow shop:
                // The package grid's columns are the view's width over an item's (ShopWindow.cs:155).
                SetField(shop, "_packageItemWidth", 240);
                SetField(shop, "_packageItemHeight", 320);
                SetField(shop, "_minSidePadding", 20);
                // A button and a star for each of the three categories, the tabs of one group with the featured
                // package's; the first package item, which the code copies for the rest (ShopWindow.cs:376).
                Elements(shop, "_categoryButtons", 3, shop.transform);
                Elements(shop, "_categoryStars", 3, shop.transform);
                Elements(shop, "_packageItems", 1, ((Component)FieldValue(shop, "_packageGrid")).transform);
                // The grid scrolls in the category view, hidden with it while the featured offer shows (ShopWindow.cs:197).
                ((Component)FieldValue(shop, "_packageGrid")).transform.parent = ((Component)FieldValue(shop, "_scrollView")).transform;
                List<UICheckbox> tabs = new List<UICheckbox>((List<ShopCategoryButton>)FieldValue(shop, "_categoryButtons"));
                tabs.Add((UICheckbox)FieldValue(shop, "_specialPackageButton"));
                RadioGroup(shop.transform, tabs.ToArray());
                break;
            case PvPArenaWindow arena:
                RadioGroup(arena.transform, Fields<UICheckbox>(arena, "_battleButton", "_localLeaderboardButton", "_globalLeaderboardButton", "_friendLeaderboardButton"));
                break;
            case SocialWindow social:
                RadioGroup(social.transform, Fields<UICheckbox>(social, "_friendsButton", "_messagesButton", "_inviteRewardsButton"));
                break;
            case GoodsUnpackWindow unpack:
                // The slots goods are shown in, one each (GoodsUnpackWindow.cs:75).
                Elements(unpack, "m_slots", 3, unpack.transform);
                // Each slot's appearance clips, one for its place among as many goods as are shown (GoodsUnpackSlot.cs:41, :518).
                foreach (GoodsUnpackSlot slot in (GoodsUnpackSlot[])FieldValue(unpack, "m_slots"))
                {
                    Animation appearance = Child(slot.gameObject, "m_appearance").AddComponent<Animation>();
                    SetField(slot, "m_appearance", appearance);
                    for (int count = 1; count <= 3; count++)
                        for (int index = 1; index <= count; index++)
                            Clips(appearance, string.Format("fx_revard0{0}_[{1}]", index, count));
                }
                break;
            case BattleDebriefingWindowBase debriefing:
                // The one-button mode's button is in its panel, the dialog's two in the dialog's, which the window
                // turns on by its mode (BattleDebriefingWindowBase.cs:210).
                ((Component)FieldValue(debriefing, "okButton")).transform.parent = ((GameObject)FieldValue(debriefing, "oneButtonPanel")).transform;
                foreach (string button in new[] { "continueButton", "quitButton" })
                    ((Component)FieldValue(debriefing, button)).transform.parent = ((GameObject)FieldValue(debriefing, "dialogPanel")).transform;
                break;
            case AbilityPanel abilities:
                // A slot for each of the three positions of a side (AbilityPanel.cs:119).
                Elements(abilities, "_slots", 3, abilities.transform);
                break;
            case ArenaUnitTooltipWindow tooltip:
                // The first widget, which the code copies for each unit (ArenaUnitTooltipWindow.cs:70).
                Elements(tooltip, "_tooltipWidgets", 1, tooltip.transform);
                break;
            case QuestProgressWindow quest:
                // The first goal widget, copied for each goal (QuestProgressWindow.cs:80).
                Elements(quest, "_goalWidgets", 1, quest.transform);
                break;
            case MetagamePanel panel:
                Elements(panel, "_questGoalWidgets", 1, panel.transform);
                break;
            case StoryWindow story:
                // A bottom and a top anchor for each place a dialog shows in (StoryWindow.cs:102).
                foreach (FieldInfo f in SerializedFields(typeof(StoryWindow)))
                    if (f.FieldType == typeof(Transform[]))
                        Elements(story, f.Name, 2, story.transform);
                break;
            case UnitTableWindowBase table:
                // The cards' grid: its rows end where the code moves a card to the next (UIGrid.cs:123).
                ((UIGrid)FieldValue(table, "_grid")).maxPerLine = 4;
                break;
            case FusionHUD hud:
                // The first feeder's tooltip, which the code copies for each feeder (FusionHUD.cs:174).
                Elements(hud, "_feederTooltips", 1, hud.transform);
                break;
            case UnitWindowRoot root:
                // The unit windows scroll in a scroll view that the root finds by type (UnitWindowRoot.cs:168); the
                // window it copies for the others is in it.
                UIScrollView scrollView = Child(root.gameObject, "DragPanel").AddComponent<UIScrollView>();
                ((Component)FieldValue(root, "_commonUnitWindow")).transform.parent = scrollView.transform;
                ((UIDragScrollView)FieldValue(root, "_scrollView")).draggablePanel = scrollView;
                // The preview controller, whose default parameters a card's 3D creature takes (UnitPreviewInstance.cs:118).
                Script<UnitPreviewController>(Child(root.gameObject, "UnitPreviewController"));
                // The frame sprite of each rarity, which a card's skin takes (UnitWindowSkin.cs:26).
                SetField(((Component)FieldValue(root, "_commonUnitWindow")).GetComponent<UnitWindowSkin>(), "_frameSpriteNames",
                    new List<string> { "unit_frame_common", "unit_frame_uncommon", "unit_frame_rare" });
                break;
            case FocusWidget focus:
                FocusEffects((FocusEffectController)FieldValue(focus, "m_focusEffectControllerPrefab"));
                break;
            case MissionMapBottomPanel bottomPanel:
                // The panel's clips: its Facebook button shows and hides with the panel's events (MissionMapBottomPanel.cs:126,
                // :131, sampled as the panel shows, :143); the panel has no show clip.
                bottomPanel.animationType = UIWindow.AnimationType.AnimationComponents;
                UIWindowAnimation buttonClips = Script<UIWindowAnimation>(bottomPanel.gameObject);
                foreach (bool on in new[] { true, false })
                {
                    AnimationClip clip = new AnimationClip(on ? "facebook_button_on" : "facebook_button_off", 0.1f);
                    clip.SetCurve("_facebookButton", typeof(GameObject), "m_IsActive", new AnimationCurve(new Keyframe(0f, on ? 1f : 0f), new Keyframe(0.1f, on ? 1f : 0f)));
                    buttonClips.customEventClips.Add(new UIWindowAnimation.AnimEvent(on ? "MM_FACEBOOK_BUTTON_ENABLED" : "MM_FACEBOOK_BUTTON_DISABLED", clip, true, 0, 0));
                }
                break;
            case WowTextEffect wowText:
                // Each mode's object is the text form the code reads (WowTextEffect.cs:139), with its bitmap text.
                foreach (FieldInfo f in SerializedFields(typeof(WowTextEffect)))
                    if (f.FieldType == typeof(GameObject) || f.FieldType == typeof(WowTextQuestCompleted))
                    {
                        GameObject mode = f.FieldType == typeof(GameObject) ? (GameObject)f.GetValue(wowText) : ((Component)f.GetValue(wowText)).gameObject;
                        if (mode.GetComponent<UIForm>() == null)
                            Script<WowText>(mode);
                        if (mode.GetComponentInChildren<BitmapMeshText>() == null)
                            Script<BitmapMeshText>(Child(mode, "Text"));
                    }
                // A text's time on screen is its window's show clip, as the window hides once shown (WowTextEffect.cs:254):
                // the quest's ether is credited 1.5 s into it (WowTextQuestCompleted, its collect and loot delays).
                wowText.animationType = UIWindow.AnimationType.AnimationComponents;
                UIWindowAnimation clips = wowText.gameObject.AddComponent<UIWindowAnimation>();
                clips.onShowClip = new UIWindowAnimation.AnimEvent(new AnimationClip("wow_text_show", 2f), true, 0, 0);
                clips.onHideClip = new UIWindowAnimation.AnimEvent(new AnimationClip("wow_text_hide", 0.5f), true, 0, 0);
                break;
        }
    }

    /// <summary>
    /// The focus hints' controller (a prefab the focus widget copies): an effect for each focus effect type, each
    /// an object with the focus effect that its taps go through.
    /// </summary>
    static void FocusEffects(FocusEffectController controller)
    {
        FieldInfo effects = FindField(typeof(FocusEffectController), "m_effects");
        System.Collections.IList list = (System.Collections.IList)effects.GetValue(controller);
        Type entryType = effects.FieldType.GetGenericArguments()[0];
        foreach (FocusEffectType type in FocusEffectController.EffectTypes)
            if (type != FocusEffectType.Invalid)
            {
                GameObject effect = Child(controller.gameObject, type.ToString());
                Script<FocusEffect>(effect);
                object entry = Activator.CreateInstance(entryType, true);
                SetField(entry, "m_type", type);
                SetField(entry, "m_effect", effect);
                list.Add(entry);
            }
    }

    /// <summary>Check boxes that are one group's tabs: checking one unchecks the others of its group root, here their window.</summary>
    static void RadioGroup(Transform root, params UICheckbox[] tabs)
    {
        foreach (UICheckbox tab in tabs)
            SetField(tab, "_radioGroupRoot", root);
    }

    /// <summary>Fills a list or array field with a number of elements: blank objects under a parent, named as the field.</summary>
    static void Elements(Component owner, string field, int count, Transform parent)
    {
        FieldInfo f = FindField(owner.GetType(), field);
        Type element = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.GetGenericArguments()[0];
        System.Collections.IList items = f.FieldType.IsArray ? Array.CreateInstance(element, count) : (System.Collections.IList)Activator.CreateInstance(f.FieldType);
        for (int i = 0; i < count; i++)
        {
            GameObject go = Child(parent.gameObject, field + i);
            object item = element == typeof(GameObject) ? go : element == typeof(Transform) ? (object)go.transform : go.AddComponent(element);
            if (f.FieldType.IsArray)
                items[i] = item;
            else
                items.Add(item);
        }
        f.SetValue(owner, items);
    }

    static T[] Fields<T>(object target, params string[] fields)
    {
        return Array.ConvertAll(fields, f => (T)FieldValue(target, f));
    }

    static object FieldValue(object target, string field)
    {
        return FindField(target.GetType(), field).GetValue(target);
    }

    /// <summary>
    /// The mission map's pages: a layout for each episode of the game data, whose content is the episode's map
    /// prefab (UI/EpisodeMap/Layout_ID): its group folder first, one group, and a node for each of the
    /// episode's missions.
    /// </summary>
    static void MissionMapLayouts(GameObject missionMap)
    {
        // The pages scroll in the map's scroll view, which centres the page it is moved to.
        UIScrollView scrollView = (UIScrollView)typeof(MissionMap).GetField("_scrollView", BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(missionMap.GetComponent<MissionMap>());
        scrollView.gameObject.AddComponent<UICenterOnChild2>();
        foreach (GameEpisode episode in GameParamStorage.gameEpisodes)
        {
            string name = string.Format(MissionMapLayout.CONTENT_PREFAB, episode.Id);
            Child(missionMap, name).AddComponent<MissionMapLayout>().episodeId = episode.Id;

            GameObject map = Prefab(name);
            GameObject folder = Child(map, "Groups");
            folder.AddComponent<MissionMapGroupFolder>();
            GameObject group = Child(folder, "Group");
            MissionMapGroup mapGroup = group.AddComponent<MissionMapGroup>();
            GameObject nodes = Child(group, "Nodes");
            SetField(mapGroup, "_nodeParent", nodes.AddComponent<UIPanel>());
            List<GameMission> missions = new List<GameMission> { episode.firstMission };
            for (int i = 0; i < missions.Count; i++)
            {
                Child(nodes, "Node").AddComponent<MissionMapNode>().missionId = missions[i].Id;
                foreach (GameMission next in missions[i].nextMissionsInEpisode)
                    if (!missions.Contains(next))
                        missions.Add(next);
            }
            Engine.AddResource(MissionMapLayout.CONTENT_PATH + name, map);
        }
    }
}
