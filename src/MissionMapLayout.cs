/*
 * Represents one episode's mission map. `loadContent` instantiates the episode's layout prefab
 * from Resources, swaps each placeholder node for a side, final or normal node, and hooks up click
 * handlers; `removeContent` destroys the loaded children. `setContent` then shows and colours
 * groups and nodes from the player's progress. Unlocked groups get full colour, groups revealed by
 * a friend or a setting are dimmed, and the rest are hidden. Groups are found under a Groups
 * folder, and node lists are rebuilt from the hierarchy on every access.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using UnityEngine;

public class MissionMapLayout : UIForm
{
    static readonly Logger _log = Logger.get(typeof(MissionMapLayout), false);

    /// <summary>
    /// The resource path joins `CONTENT_PATH` with `CONTENT_PREFAB` formatted by the episode id, so
    /// episode 3 loads UI/EpisodeMap/Layout_3.
    /// </summary>
    public static readonly string CONTENT_PATH = "UI/EpisodeMap/";
    public static readonly string CONTENT_PREFAB = "Layout_{0}";

    [HideInInspector]
    [SerializeField] UITexture _background;
    
    [HideInInspector]
    [SerializeField] MissionMapGroupFolder _groupParent;

    public bool isLoaded { get; private set; }
    
    [SerializeField, HideInInspector]
    public int episodeId;
    
    [SerializeField, HideInInspector]
    public string contentPath;

    /// <summary>
    /// Builds a new list from every group on each read, so each access walks the hierarchy again.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<MissionMapNode> nodes
    {
        get
        {
            List<MissionMapNode> nodeList = new List<MissionMapNode>();
            foreach (MissionMapGroup group in getGroups())
            {
                nodeList.AddRange(group.getNodes());
            }
            return nodeList.AsReadOnly();
        }
    }

    /// <summary>
    /// Returns all nodes ordered by main mission index, with nodes that have no mission placed
    /// last. The cast to uint makes negative indices compare above all non-negative ones, so -1
    /// sorts after 7.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<MissionMapNode> GetSortedNodes()
    {
        List<MissionMapNode> nodeList = new List<MissionMapNode>();
        foreach (MissionMapGroup group in getGroups())
        {
            nodeList.AddRange(group.getNodes());
            nodeList.Sort((node1, node2) => 
            {
                if (node1.mission == null)
                    return node2.mission == null ? 0 : 1;

                if (node2.mission == null)
                    return -1;

                return ((uint)node1.mission.mainMissionIndex).CompareTo((uint)node2.mission.mainMissionIndex);
            });
        }
        return nodeList.AsReadOnly();
    }

    /// <summary>
    /// Looks in the cached field, then among the children, and creates the folder only if neither
    /// finds one; it is renamed Groups on every call.
    /// </summary>
    GameObject _getGroupParent()
    {
        if (_groupParent == null)
        {
            _groupParent = GetComponentInChildren<MissionMapGroupFolder>();
            if (_groupParent == null)
            {
                _groupParent = NGUITools.AddChild<MissionMapGroupFolder>(gameObject);
            }
        }

        _groupParent.name = "Groups";

        return _groupParent.gameObject;
    }

    /// <summary>
    /// New groups get their Island folder created right away.
    /// </summary>
    public MissionMapGroup addGroup()
    {
        MissionMapGroup group = NGUITools.AddChild<MissionMapGroup>(_getGroupParent());
        group.name = "Group";
        group.getIslandParent();
        return group;
    }
    
    public List<MissionMapGroup> getGroups()
    {
        return new List<MissionMapGroup>(_getGroupParent().GetComponentsInChildren<MissionMapGroup>(true));
    }

    /// <summary>
    /// Picks the node state by priority. The current mission is Active; a completed mission is
    /// Completed, or NonReplayable if it can't be replayed; a mission whose previous mission is
    /// done, or that has none, is Available; anything else is Locked. Only Available, Completed and
    /// Active nodes are enabled. Example: a completed, non-replayable mission that isn't current
    /// becomes NonReplayable and is disabled.
    /// </summary>
    void _setMission(MissionMapNode node)
    {
        UIForm.ui_setActiveRec(node, true);

        GameMission mission = node.mission;
        bool isCompleted = UserData.Stats.CompletedMissions.Contains(node.mission.Id);
        bool availableByPrevMission = mission.previousMission == null ||
                                      UserData.Stats.CompletedMissions.Contains(mission.previousMission.Id);
        bool isReplayable = !mission.nonReplayable;

        if (UserData.CurrentMission == mission)
        {
            node.setState(MissionMapNode.State.Active);
        }
        else if (isCompleted)
        {
            if (isReplayable)
            {
                node.setState(MissionMapNode.State.Completed);
            }
            else
            {
                node.setState(MissionMapNode.State.NonReplayable);
            }
        }
        else if (availableByPrevMission)
        {
            node.setState(MissionMapNode.State.Available);
        }
        else
        {
            node.setState(MissionMapNode.State.Locked);
        }

        node.isEnabled = node.state == MissionMapNode.State.Available ||
                         node.state == MissionMapNode.State.Completed ||
                         node.state == MissionMapNode.State.Active;

        // Takes the first friend whose furthest unlocked mission is this one and who has an
        // avatar; once `hasFriend` is set, later matches are skipped, so the list holds at most
        // one friend.
        node.hasFriend = false;

        List<SharedTypes.FriendInfo> friends = new List<SharedTypes.FriendInfo>();

        foreach (SharedTypes.FriendInfo friend in GameCore.Session.SocialManager.friendLists.friendList)
        {
            if (friend.MaxUnlockedMissionId == mission.Id)
            {
                if (!node.hasFriend)
                {
                    if (!String.IsNullOrEmpty(friend.avatar))
                    {
                        node.hasFriend = true;
                        friends.Add(friend);
                    }
                }
            }
        }

        if (node.hasFriend)
        {
            node.setFriendAvatar(true, friends[SharedTypes.RandomStatic.Next(friends.Count)].avatar);
        }
        else
        {
            node.setFriendAvatar(false, String.Empty);
        }
    }

    /// <summary>
    /// For each group, nodes whose mission id doesn't exist are hidden, and the rest are set up by
    /// `_setMission`. A group is lit if any node is not Locked. Otherwise it is dimmed with the
    /// configured saturation and colour if a node has a friend, the always-show setting is on, or
    /// one of its main missions orders before `friendMaxMission`. If none of these holds, it is
    /// hidden.
    /// </summary>
    public void setContent(GameMission friendMaxMission)
    {
        foreach (MissionMapGroup group in getGroups())
        {
            bool hasFriend = false;

            bool isIslandUnlocked = false;

            UIForm.ui_setActiveRec(group, true);

            foreach (MissionMapNode node in group.getNodes())
            {
                if (!GameMission.Exist(node.missionId))
                {
                    UIForm.ui_setActiveRec(node, false);
                    continue;
                }

                GameMission mission = node.mission;
                UIForm.ui_setActiveRec(node, true);
                _setMission(node);

                isIslandUnlocked |= node.state != MissionMapNode.State.Locked;

                hasFriend |= node.hasFriend || GameParamStorage.uiParam.alwayShowMissionMap;

                if (friendMaxMission != null && mission.isMainMission &&
                    GameMission.GetOrder(mission.Id) < GameMission.GetOrder(friendMaxMission.Id))
                {
                    hasFriend = true;
                }
            }

            if (isIslandUnlocked)
            {
                group.saturate = 1.0f;
                group.color = Color.white;
                foreach (MissionMapNode node in group.getNodes())
                {
                    node.saturate = 1.0f;
                    node.color = Color.white;
                }
            }
            else if (hasFriend)
            {
                group.saturate = GameParamStorage.uiParam.missionNodeInactiveSaturation;
                group.color = GameParamStorage.uiParam.missionNodeInactiveColor;
                foreach (MissionMapNode node in group.getNodes())
                {
                    node.saturate = GameParamStorage.uiParam.missionNodeInactiveSaturation;
                    node.color = GameParamStorage.uiParam.missionNodeInactiveColor;
                }
            }
            else
            {
                UIForm.ui_setActiveRec(group, false);
            }
        }
    }
    
    /// <summary>
    /// Runs only when content is loaded; it destroys every child, including the layout prefab
    /// instance, and clears the flag so `loadContent` will load again.
    /// </summary>
    public void removeContent()
    {
        if (isLoaded)
        {
            foreach (Transform t in transform)
            {
                Destroy(t.gameObject);
            } 
            isLoaded = false;
        }
    }
    
    /// <summary>
    /// Loads at most once until `removeContent`. If the prefab is missing, an error is logged and
    /// the method returns with `isLoaded` still false.
    /// </summary>
    public void loadContent(Action<GameObject, GameMission> onClick, MissionMap missionMap)
    {
        if (!isLoaded)
        {
            string resourcePath = string.Format("{0}{1}", CONTENT_PATH, string.Format(CONTENT_PREFAB, episodeId));
            GameObject prefab = Resources.Load(resourcePath, typeof(GameObject)) as GameObject;
            if (prefab == null)
            {
                _log.Error("Couldn't load the prefab at {0}", resourcePath);
                return;
            }

            GameObject prefabInstance = Instantiate(prefab) as GameObject;
            prefabInstance.transform.parent = transform;
            prefabInstance.transform.localPosition = Vector3.zero;
            prefabInstance.transform.localScale = Vector3.one;
            // If this layout is inactive, the new content is deactivated to match.
            if (!ui_isActive(this))
            {
                ui_setActiveRec(prefabInstance, false);
            }
            // The prefab's first child must carry the `MissionMapGroupFolder`; every later group
            // and node lookup goes through it.
            _groupParent = prefabInstance.transform.GetChild(0).GetComponent<MissionMapGroupFolder>();

            // Each placeholder from the prefab is replaced by a prefab chosen from its mission.
            // Side missions use the side prefab, and main missions with no next missions use the
            // final prefab. All others, unknown ids included, use the normal prefab. The copy
            // keeps the placeholder's parent, world position, scale, panel depth, mission id and
            // active state.
            foreach (MissionMapNode placeholderNode in nodes)
            {
                MissionMapNode nodePrefab = missionMap.missionMapNormalNodePrefab;
                GameMission gameMission = GameMission.Get(placeholderNode.missionId);
                if (gameMission != null)
                {
                    if (!gameMission.isMainMission)
                    {
                        nodePrefab = missionMap.missionMapSideNodePrefab;
                    }
                    else if (gameMission._nextMissions.Count == 0)
                    {
                        nodePrefab = missionMap.missionMapFinalNodePrefab;
                    }
                }

                MissionMapNode newNode = Instantiate(nodePrefab) as MissionMapNode;
                newNode.transform.parent = placeholderNode.transform.parent;
                newNode.transform.position = placeholderNode.transform.position;
                newNode.transform.localScale = placeholderNode.transform.localScale;
                UIPanel placeholderNodePanel = placeholderNode.GetComponent<UIPanel>();
                UIPanel newNodePanel = newNode.GetComponent<UIPanel>();
                if (placeholderNodePanel != null && newNodePanel != null)
                {
                    newNodePanel.depth = placeholderNodePanel.depth;
                }

                newNode.missionId = placeholderNode.missionId;

                UIForm.ui_setActiveRec(newNode, UIForm.ui_isActive(placeholderNode));

                // Unity delays Destroy until the end of the frame, so detaching first takes the
                // placeholder out of the hierarchy at once and the later `nodes` lookups no longer
                // find it.
                placeholderNode.transform.parent = null;
                Destroy(placeholderNode.gameObject);
            }

            for (int i = 0; i < nodes.Count; ++i) {
                // Copies the loop index for the closure; on click, the handler rebuilds `nodes`
                // and reads the mission at that index.
                int index = i;
                getEventListener(nodes[i]).onClick += (go) => onClick(go, nodes[index].mission);
            }

            isLoaded = true;
        }
    }

    protected override void onAwake()
    {
        isLoaded = false;
    }
}
