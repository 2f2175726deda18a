/*
 * Holds one group of mission map nodes on a `UIPanel` whose widgets are static. Its node objects
 * sit under a child panel named Nodes at depth 100, next to an Island folder; both children are
 * created on first use. New nodes are copies of the enclosing `MissionMap`'s normal node prefab,
 * and nodes are read back from the Nodes panel, including inactive ones.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent (typeof(UIPanel))]
public class MissionMapGroup : UIForm
{
    [HideInInspector]
    [SerializeField] UIPanel _nodeParent;

    [SerializeField, HideInInspector]
    private MissionMapModuleFolder _islandParent;

    /// <summary>
    /// Creates the panel on first use and re-applies its depth and name on every call.
    /// </summary>
    public GameObject getNodeParent()
    {
        if (_nodeParent == null)
        {
            _nodeParent = NGUITools.AddChild<UIPanel>(gameObject);
        }

        _nodeParent.depth = 100;
        _nodeParent.name = "Nodes";

        return _nodeParent.gameObject;
    }

    public GameObject getIslandParent()
    {
        if (_islandParent == null)
        {
            _islandParent = NGUITools.AddChild<MissionMapModuleFolder>(gameObject);
        }

        _islandParent.name = "Island";

        return _islandParent.gameObject;
    }

    public MissionMapNode addNode()
    {
        MissionMapNode node = Instantiate(NGUITools.FindInParents<MissionMap>(gameObject).missionMapNormalNodePrefab) as MissionMapNode;
        node.transform.parent = getNodeParent().transform;
        node.transform.localPosition = Vector3.zero;
        node.transform.localScale = Vector3.one;

        node.name = "Node";

        return node;
    }

    public List<MissionMapNode> getNodes()
    {
        // Passing true includes inactive nodes, so hidden nodes are still returned.
        return new List<MissionMapNode>(getNodeParent().GetComponentsInChildren<MissionMapNode>(true));
    }

    protected override void onAwake()
    {
        UIPanel panel = GetComponent<UIPanel>();
        if (panel == null)
        {
            panel = gameObject.AddComponent<UIPanel>();
        }
        panel.widgetsAreStatic = true;
    }
}
