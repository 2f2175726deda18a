/*
 * Adds up reward amounts per resource type, plus a separate arena-points value, and shows them on
 * label slots set up in the Inspector. Callers call clearData, feed amounts through the chainable
 * add methods, then call setContent. setContent turns each slot on or off and records whether
 * anything was shown. Totals keep growing across add calls, so clearData has to run before a new
 * reward is built.
 */
using System.Collections.Generic;
using Veltelix.Battle;
using UnityEngine;

public class BattleRewardPanel : UIForm {
    #region Types

    [System.Serializable]
    private class ItemAndLabel {
        [SerializeField]
        private GameObject _gameObject;

        [SerializeField]
        private UILabel _label;

        public GameObject gameObject {
            get {
                return _gameObject;
            }
        }

        public UILabel label {
            get {
                if(_label == null && gameObject != null) {
                    // Passing true also searches inactive children, so a label under a hidden slot
                    // is still found; the first match is cached in _label.
                    var labels = gameObject.GetComponentsInChildren<UILabel>(true);
                    if(labels.Length > 0) {
                        _label = labels[0];
                    }
                }
                return _label;
            }
        }
    }

    [System.Serializable]
    private class ResourceItem {
        public ItemAndLabel obj;

        public SharedTypes.UserResource resource;
    }

    #endregion

    #region Fields

    [SerializeField]
    private List<ResourceItem> _resourceItems;

    [SerializeField]
    private ItemAndLabel _arenaPointsItem;

    private Dictionary<SharedTypes.UserResource, int> _resourceToQuantity = new Dictionary<SharedTypes.UserResource, int>();
    private int _arenaPointsQuantity;

    #endregion

    #region Properties

    public bool isContentEmpty { get; private set; }

    #endregion

    #region Methods

    public void clearData() {
        _resourceToQuantity.Clear();
        _arenaPointsQuantity = 0;
    }

    /// <summary>
    /// Zero and negative quantities are ignored; repeated calls for one resource add up, e.g. GOLD
    /// 50 then GOLD 30 stores 80.
    /// </summary>
    public BattleRewardPanel addResource(SharedTypes.UserResource resource, int quantity) {
        if(quantity < 1) {
            return this;
        }

        if(_resourceToQuantity.ContainsKey(resource)) {
            _resourceToQuantity[resource] += quantity;
        } else {
            _resourceToQuantity[resource] = quantity;
        }

        return this;
    }

    public BattleRewardPanel addBattleReward(BattleReward reward) {
        addResource(SharedTypes.UserResource.GOLD, reward.Gold);
        addResource(SharedTypes.UserResource.ETHER, reward.Ether);
        addResource(SharedTypes.UserResource.FRIENDS_POINTS, reward.FriendPoints);
        addResource(SharedTypes.UserResource.JOKER, reward.Jokers);
        addResource(SharedTypes.UserResource.CRYSTALS, reward.Crystals);
        addResource(SharedTypes.UserResource.ETHER_WIND, reward.Runes);
        // Arena points are assigned, not added, so a second battle reward replaces the earlier
        // value.
        _arenaPointsQuantity = reward.PvPPoints;
        return this;
    }

    public BattleRewardPanel addDungeonReward(IEnumerable<ChestData.RewardResource.Instance> reward) {
        foreach(var rewardResourceInstance in reward) {
            addResource(rewardResourceInstance.Resource, rewardResourceInstance.Value);
        }
        return this;
    }

    /// <summary>
    /// Only a quantity of exactly zero hides the slot; a slot with no label is also hidden rather
    /// than left showing stale text.
    /// </summary>
    private void _setItem(ItemAndLabel item, int quantity) {
        if(item == null) {
            return;
        }
        if(item.gameObject == null) {
            return;
        }
        if(quantity == 0) {
            item.gameObject.SetActive(false);
            return;
        }
        if(item.label == null) {
            item.gameObject.SetActive(false);
            return;
        }

        item.gameObject.SetActive(true);
        item.label.text = quantity.ToString();
        isContentEmpty = false;
    }

    public void setContent() {
        // Starts as true and is cleared by _setItem only when at least one slot actually shows a
        // number.
        isContentEmpty = true;

        foreach(var resourceItem in _resourceItems) {
            if(resourceItem.obj.gameObject == null) {
                continue;
            }
            int quantity;
            if(_resourceToQuantity.TryGetValue(resourceItem.resource, out quantity)) {
                _setItem(resourceItem.obj, quantity);
            } else {
                resourceItem.obj.gameObject.SetActive(false);
            }
        }
        _setItem(_arenaPointsItem, _arenaPointsQuantity);
    }

    #endregion
}
