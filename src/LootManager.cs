/*
 * Shows floating reward labels, resource pickup effects and unit drop bubbles in a Unity scene,
 * with a single LootManager instance set in Awake serving the static members. Label prefabs are
 * pooled per FlyingLootType: InitializePool builds the pools, a LootInstance borrows objects with
 * GetLootObject, and start lays them out in a row, animates them through _startMove and
 * _fadeFlyingText, then returns them with FreeLootObject after the delay plus flyingTextTime. The
 * static add* methods spawn a collect effect, raise a "not collected" counter and pass a callback
 * that lowers it again, so each counter holds the amount still in flight. Unit drops go through
 * addDropToQueue into _unitQueue with staggered delays, Update spawns them, and _activeUnits
 * tracks live bubbles and their render order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ether;
using Data;
using Audio;
using Common;
using Common.Logger;
using UnityEngine;
using Veltelix.Common;
using WorldGridMono;
using SharedTypes;
using Object = UnityEngine.Object;

public class LootManager : MonoBehaviour
{
    private static readonly Logger _log = Logger.get(typeof(LootManager));
    
    /// <summary>
    /// Copies made per FlyingLootType at startup; a LootInstance that asks for more copies of one
    /// type than are left while others are still flying gets null for the extras, and those values
    /// are skipped.
    /// </summary>
    private static readonly int POOL_SIZE = 16;

    public static readonly int SECOND_LAYER = 14;

    public enum FlyingLootType
    {
        Blocks = 0,
        Gold,
        Exp,
        Ether,
        ZoneSizeHint
    }
    
    /// <summary>
    /// One group of flying labels built with a fluent chain such as
    /// getLootInstance().setWorldPosition(p).add(type, n).start(false). Once start runs, the group
    /// is frozen and later calls do nothing; it returns its pooled objects after the animation.
    /// </summary>
    public sealed class LootInstance : IDisposable
    {
        private LootManager _lootManager;
        private GameObject _parent;
        private List<GameObject> _childs;
        private List<FlyingLootType> _types;
        
        private Vector3 _position = Vector3.zero;

        private bool _started;
        
        public LootInstance(LootManager lootManager)
        {
            // Holder for the group's labels so they can be reparented together, for example under
            // the camera in start, and destroyed in one step in Dispose.
            _parent = new GameObject();
            _parent.transform.localScale = (0.01f) * Vector3.one;
            // _childs and _types are parallel lists: entry i of _types is the pool a child must be
            // returned to in Dispose.
            _childs = new List<GameObject>();
            _types = new List<FlyingLootType>();
            _lootManager = lootManager;
        }

        /// <summary>
        /// Can be called before or after add: it stores the position for labels added later and
        /// moves labels already added, turning each to face the main camera.
        /// </summary>
        public LootInstance setWorldPosition(Vector3 worldPos)
        {
            if (_started)
            {
                return this;
            }
            _position = worldPos;
            foreach (var child in _childs)
            {
                child.transform.position = _position;
                child.transform.rotation = Camera.main.transform.rotation;
            }
            return this;
        }
        
        public LootInstance setScreenPosition(Vector2 screenPos)
        {
            return setWorldPosition(GridManagerMono.GetPosUnderScreenPoint(screenPos));
        }

        /// <summary>
        /// Only BLOCKS, ETHER and GOLD entries produce labels; other keys are skipped. Each value
        /// is negated and truncated to int, so a receipt value of -50 gold shows as "+50" and a
        /// value of 30 shows as "-30".
        /// </summary>
        public LootInstance add(EtherWorldEconomicsManager.Receipt receipt)
        {
            foreach (var it in receipt.readOnlyList)
            {
                switch (it.Key)
                {
                    case UserResource.BLOCKS:
                        add(FlyingLootType.Blocks, -1 * (int)it.Value);
                        break;
                    case UserResource.ETHER:
                        add(FlyingLootType.Ether, -1 * (int)it.Value);
                        break;
                    case UserResource.GOLD:
                        add(FlyingLootType.Gold, -1 * (int)it.Value);
                        break;
                }
            }
            return this;
        }

        public LootInstance add(FlyingLootType type, int delta)
        {
            // A zero delta adds no label, and nothing is added once the group has started.
            if (_started || delta == 0)
            {
                return this;
            }
            
            if (_lootManager == null)
            {
                return this;
            }
            
            GameObject flyingText = null;
            
            // Non-hint types get a "+" before positive numbers; negative numbers keep the "-" from
            // ToString. For delta 5, Gold shows "+5" while ZoneSizeHint shows "5".
            string text = ((type != FlyingLootType.ZoneSizeHint) ? (delta > 0 ? "+" : string.Empty) : string.Empty) + (delta).ToString();
            flyingText = _lootManager.GetLootObject(type);
            // Null when that type's pool is empty or its top entry was destroyed; the value is
            // then dropped without a label.
            if (flyingText == null)
            {
                return this;
            }
            flyingText.transform.parent = _parent.transform;
            flyingText.transform.position = _position;
            flyingText.transform.rotation = Camera.main.transform.rotation;

            // A prefab can carry either a UILabel or a BitmapMeshText; the UILabel is preferred
            // when both exist.
            var uiLabel = flyingText.GetComponentInChildren<UILabel>();
            if (uiLabel)
            {
                uiLabel.text = text;
            }
            else
            {
                var bitmapText = flyingText.GetComponentInChildren<BitmapMeshText>();
                if (bitmapText)
                {
                    bitmapText.Text = text;
                }
            }
            _childs.Add(flyingText);
            _types.Add(type);

            return this;
        }
        /// <summary>
        /// Pass delay to override flyingTextDelay for this group. Without a LootManager the group
        /// is neither animated nor returned to the pool.
        /// </summary>
        public void start(bool attachToCamera, float? delay = null)
        {
            if (_started)
            {
                return;
            }
            if (!_lootManager)
            {
                _log.Error("Loot Manager is null");
                return;
            }
            
            // Centers the row on the group position. With itemsOffset 0.5 and three labels, offset
            // is -(0.5 * 2) / 2 = -0.5, so the labels shift by -0.5, 0 and +0.5.
            float offset = - (_lootManager.itemsOffset * (_childs.Count - 1)) / 2;
                    
            float deltaOffset = offset;
            
            if (delay == null)
            {
                delay = _lootManager.flyingTextDelay;
            }
            
            for (int i = 0; i < _childs.Count; ++i)
            {
                _childs[i].transform.Translate(Vector3.right * deltaOffset);
                _lootManager._startMove(_childs[i], _types[i], delay.Value);
                deltaOffset += _lootManager.itemsOffset;
            }
            
            if (attachToCamera)
            {
                _parent.transform.parent = Camera.main.transform;
            }
            // Returns the objects only after the longest animation can finish; with the default
            // values that is 0.2 + 0.8 = 1.0 seconds. The coroutine runs on the LootManager, so it
            // belongs to that component, not to this plain object.
            _lootManager.StartCoroutine(_delayedDispose(delay.Value + _lootManager.flyingTextTime));
            // Set last so that the early returns above leave the group able to start again.
            _started = true;
        }
        
        /// <summary>
        /// Each child is handed back to its pool before _parent is destroyed. FreeLootObject
        /// reparents it to the pool folder, which keeps it from being destroyed together with
        /// _parent.
        /// </summary>
        public void Dispose()
        {
            _log.Assert(_childs.Count == _types.Count, "Assert!");
            for (int i = 0; i < _childs.Count; ++i)
            {
                _lootManager.FreeLootObject(_types[i], _childs[i]);
            }
            GameObject.Destroy(_parent);
        }

        private System.Collections.IEnumerator _delayedDispose(float delay)
        {
            yield return new WaitForSeconds(delay);
            Dispose();
        }
    };

    private GameObject flyingTextParent;
    [SerializeField]
    private float flyingTextTime = 0.8f;
    [SerializeField]
    private float flyingTextUp = 1f;
    [SerializeField]
    private float flyingTextDelay = 0.2f;
    [SerializeField]
    private Vector3 flyingTextScaleFrom = Vector3.zero;
    [SerializeField]
    private GameObject lootGold;
    [SerializeField]
    private GameObject lootExp;
    [SerializeField]
    private GameObject lootEther;
    [SerializeField]
    private GameObject lootStamina;
    [SerializeField]
    private GameObject zoneSizeHint;
    [SerializeField]
    private float itemsOffset;
    [SerializeField]
    private iTween.EaseType flyingTextEaseType;
    [SerializeField]
    private iTween.EaseType flyingTextFadeOut;
    
    /// <summary>
    /// Free objects for each loot type, used as a stack: GetLootObject takes from the end and
    /// FreeLootObject appends.
    /// </summary>
    private Dictionary<FlyingLootType, List<GameObject>> m_flyingLootPool = new Dictionary<FlyingLootType, List<GameObject>>();
    private GameObject m_flyingLootPoolParent = null;

    /// <summary>
    /// Every FlyingLootType value gets a list in InitializePool, so the dictionary lookup succeeds
    /// once Awake has run.
    /// </summary>
    private GameObject GetLootObject(FlyingLootType lootType)
    {
        var pool = m_flyingLootPool[lootType];
        if (pool.Count > 0)
        {
            var instance = pool[pool.Count - 1];
            // A destroyed object at the top yields null, and that entry stays in the list.
            if (instance == null)
            {
                return null;
            }
            else
            {
                pool.RemoveAt(pool.Count - 1);
            }
            // Pooled objects are stored inactive; this turns the object and all its children back
            // on.
            instance.SetActiveRecursively(true);
            return instance;
        }
        _log.Error("Run out of objects in pool for lootType = {0}", lootType);
        return null;
    }

    private void FreeLootObject(FlyingLootType lootType, GameObject go)
    {
        if (go)
        {
            var pool = m_flyingLootPool[lootType];
            pool.Add(go);
            // Stops tweens still running on the object, so a reused label does not keep moving,
            // scaling or fading from its earlier use.
            iTween.Stop(go);
            go.SetActive(false);
            go.transform.parent = m_flyingLootPoolParent.transform;
        }
    }

    /// <summary>
    /// Calling this again destroys every existing pooled object and rebuilds each pool at POOL_SIZE
    /// entries.
    /// </summary>
    void InitializePool()
    {
        EnsureLootPoolParentExists();
        foreach (var list in m_flyingLootPool)
        {
            foreach (var go in list.Value)
            {
                if (go != null)
                {
                    Destroy(go);
                }
                
            }
        }
        m_flyingLootPool.Clear();
        foreach (FlyingLootType lootType in Enum.GetValues(typeof(FlyingLootType)))
        {
            var list = new List<GameObject>();
            for (var i = 0; i < POOL_SIZE; ++i)
            {
                GameObject instance = null;
                switch (lootType)
                {
                    case FlyingLootType.Blocks:
                        instance = Instantiate(lootStamina) as GameObject;
                        break;

                    case FlyingLootType.Exp:
                        instance = Instantiate(lootExp) as GameObject;
                        break;
                        
                    case FlyingLootType.Gold:
                        instance = Instantiate(lootGold) as GameObject;
                        break;

                    case FlyingLootType.Ether:
                        instance = Instantiate(lootEther) as GameObject;
                        break;

                    case FlyingLootType.ZoneSizeHint:
                        instance = Instantiate(zoneSizeHint) as GameObject;
                        break;

                }
                // A failed copy is logged and left out, so that type's pool ends up with fewer
                // than POOL_SIZE entries.
                if (instance != null)
                {
                    instance.SetActiveRecursively(false);
                    instance.transform.parent = m_flyingLootPoolParent.transform;
                    // Pooled objects are meant to outlive scene loads.
                    DontDestroyOnLoad(instance);
                    list.Add(instance);
                }
                else
                {
                    _log.Error("Couldn't instantiate loot type {0}", lootType);
                }
            }
            m_flyingLootPool.Add(lootType, list);
        }
    }

    private void EnsureLootPoolParentExists()
    {
        if (m_flyingLootPoolParent == null)
        {
            m_flyingLootPoolParent = new GameObject("Loot Pool Folder");
            m_flyingLootPoolParent.AddComponent<Unloadable>();
        }
    }

    private void EnsureFlyTextParentExist()
    {
        // The second check catches a holder that Unity has already destroyed.
        if (flyingTextParent == null || flyingTextParent.gameObject == null)
        {
            flyingTextParent = new GameObject("Flying Text Folder");
            flyingTextParent.AddComponent<UIPanel>();
        }
    }

    static private LootManager m_instance = null;

    public static LootManager Singleton
    {
        get
        {
            return m_instance;
        }
    }

    /// <summary>
    /// When a second LootManager wakes, it disables itself and the first one stays in m_instance.
    /// </summary>
    private void Awake()
    {
        if (m_instance != null)
        {
            _log.Error("Duplicate instance of LootManager exists!");
            this.enabled = false;
            return;
        }
        m_instance = this;
        InitializePool();
    }

    /// <summary>
    /// The getters return 0 while no LootManager exists; the setter needs the instance to exist.
    /// </summary>
    public static int EtherNotCollected
    {
        set
        {
            Singleton._etherNotCollected = value;
        }

        get
        {
            return Singleton != null ? Singleton._etherNotCollected : 0;
        }
    }

    /// <summary>
    /// Counts unit drops queued or on screen that have not been collected yet; raised in
    /// addDropToQueue and lowered by each task's onUnitCollected.
    /// </summary>
    public static int UnitsNotCollected
    {
        get
        {
            return Singleton != null ? Singleton._unitsNotCollected : 0;
        }
    }

    public static int GoldNotCollected
    {
        get
        {
            return Singleton != null ? Singleton._goldNotCollected : 0;
        }
    }

    public static int LivesNotCollected
    {
        get
        {
            return Singleton != null? Singleton._livesNotCollected : 0;
        }
    }

    public static int FriendPointsNotCollected
    {
        set
        {
            Singleton._friendPointsNotCollected = value;
        }

        get
        {
            return Singleton != null ? Singleton._friendPointsNotCollected : 0;
        }
    }

    public static int JokersNotCollected
    {
        get
        {
            return Singleton != null ? Singleton._jokersNotCollected : 0;
        }
    }

    public static int CrystalsNotCollected
    {
        get
        {
            return Singleton != null ? Singleton._crystalsNotCollected : 0;
        }
    }

    private int _unitsNotCollected;
    private int _etherNotCollected;
    private int _goldNotCollected;
    private int _livesNotCollected;
    private int _friendPointsNotCollected;
    private int _jokersNotCollected;
    private int _crystalsNotCollected;

    /// <summary>
    /// Returns false when no bubbles are active, otherwise marks every live bubble as Destroyed and
    /// returns true. Needs the singleton to exist.
    /// </summary>
    public static bool collectAllUnits(bool canTriggerOffer)
    {
        if (Singleton._activeUnits.Count == 0)
        {
        return false;
        }

        // The loop runs over a copy, so it is unaffected if _activeUnits changes while bubble
        // states are set.
        var controllers = new List<UnitBubbleController>(Singleton._activeUnits);
        foreach (var controller in controllers)
        {
            if (controller != null)
            {
                // The &= can only clear a bubble's canTriggerOffer; passing true leaves each
                // bubble's flag as it was.
                controller.canTriggerOffer &= canTriggerOffer;
                controller.state = UnitBubbleController.State.Destroyed;
            }
        }
        return true;
    }

    public LootInstance getLootInstance()
    {
        return new LootInstance(this);
    }

    /// <summary>
    /// Hides the label's children and keeps only the root active, so nothing shows until the
    /// onstart callback runs _fadeFlyingText after the delay. The scale is reset to one because
    /// ScaleFrom animates from flyingTextScaleFrom back to the current scale.
    /// </summary>
    private void _startMove(GameObject flyingText, FlyingLootType lootType, float delay)
    {
        flyingText.SetActiveRecursively(false);
        flyingText.active = true;
        flyingText.transform.localScale = Vector3.one;
        // iTween calls _fadeFlyingText by name on this LootManager, with the label as its
        // argument. The onupdate handler turns the label to face MetagameGui.MainCamera on every
        // step of the rise.
        iTween.MoveAdd(flyingText, iTween.Hash("y", flyingTextUp, "time", flyingTextTime, "delay", delay, "easetype", flyingTextEaseType,
            "onstart", "_fadeFlyingText", "onstarttarget", gameObject, "onstartparams", flyingText,
            "onupdate", (Action<object>)((x) =>
            {
                if (MetagameGui.MainCamera != null)
                {
                    flyingText.transform.rotation = MetagameGui.MainCamera.transform.rotation;
                }
            })));
        iTween.ScaleFrom(flyingText, iTween.Hash("scale", flyingTextScaleFrom, "time", flyingTextTime, "delay", delay, "easetype", flyingTextEaseType));
    }

    /// <summary>
    /// Turns the children back on and fades each UILabel, BitmapMeshText and UISprite found from
    /// alpha 1 to 0 over flyingTextTime, keeping their RGB values. Only the first component of each
    /// kind in the hierarchy is faded.
    /// </summary>
    private void _fadeFlyingText(GameObject flyingText)
    {
        flyingText.SetActiveRecursively(true);

        UILabel label = flyingText.GetComponentInChildren<UILabel>();
        BitmapMeshText bitmapMeshText = flyingText.GetComponentInChildren<BitmapMeshText>();
        UISprite sprite = flyingText.GetComponentInChildren<UISprite>();

        if (label)
        {
            iTween.ValueTo(label.gameObject, iTween.Hash("from", new Color(label.color.r, label.color.g, label.color.b, 1),
                "to", new Color(label.color.r, label.color.g, label.color.b, 0), "time", flyingTextTime, "easetype", flyingTextFadeOut,
                "onupdate", (Action<object>)((newVal) => { label.color = (Color)newVal; })));
        }
        if (bitmapMeshText)
        {
            iTween.ValueTo(bitmapMeshText.gameObject, iTween.Hash("from", new Color(bitmapMeshText.Color.r, bitmapMeshText.Color.g, bitmapMeshText.Color.b, 1),
               "to", new Color(bitmapMeshText.Color.r, bitmapMeshText.Color.g, bitmapMeshText.Color.b, 0), "time", flyingTextTime, "easetype", flyingTextFadeOut,
               "onupdate", (Action<object>)((newVal) => { bitmapMeshText.Color = (Color)newVal; })));
        }
        if (sprite)
        {
            iTween.ValueTo(sprite.gameObject, iTween.Hash("from", new Color(sprite.color.r, sprite.color.g, sprite.color.b, 1),
                "to", new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0), "time", flyingTextTime, "easetype", flyingTextFadeOut,
                "onupdate", (Action<object>)((newVal) => { sprite.color = (Color)newVal; })));
       }
    }

    /// <summary>
    /// During a battle with an arena, effects are parented to the arena's bubble camera; otherwise
    /// they use the metagame camera's.
    /// </summary>
    private static Transform GetBubbleCameraTransform()
    {
        if (Battle.State != Battle.StateType.Idle && Battle.arenaMain != null)
        {
            return Battle.arenaMain.EoCamera.UnitBubbleCamera.transform;
        }
        else
        {
            return MetagameGui.MainCamera.UnitBubbleCamera.transform;
        }
    }

    /// <summary>
    /// Raises the ether counter now and lowers it by the same amount when the effect's callback
    /// runs. For example, two calls of 10 and 5 in a row give 15, and 5 is left after the first
    /// callback. Unlike the other add* methods, it returns early with no effect and no counter
    /// change when no bubble camera transform is found.
    /// </summary>
    public static void addEther(int ether, Vector3 worldPosition, bool playSound = true)
    {
        var bubbleUITransform = GetBubbleCameraTransform();
        if (bubbleUITransform == null)
        {
            return;
        }

        var lootEffect = CommonResources.instance.etherLootEffect.instantiate<LootEffectController>(worldPosition);

        Singleton._etherNotCollected += ether;
        lootEffect.transform.parent = bubbleUITransform;
        lootEffect.play(
            () => { Singleton._etherNotCollected -= ether; },
            EoUIRoot.get<ResourcesPanel>().etherScreenPath,
            new Plane(Vector3.up, Vector3.zero),
            true
        );
        if (playSound)
        {
            SoundManager.Singleton.PlaySoundOneShot(MgSound.COLLECT_REWARD_ETHER);
        }
    }

    /// <summary>
    /// Same pattern as addEther for gold: the counter is raised here and lowered by the callback.
    /// </summary>
    public static void addGold(int gold, Vector3 worldPosition, bool playSound = true)
    {
        var lootEffect = CommonResources.instance.goldLootEffect.instantiate<LootEffectController>(worldPosition);

        Singleton._goldNotCollected += gold;
        lootEffect.transform.parent = GetBubbleCameraTransform ();
        lootEffect.play(
            () => { Singleton._goldNotCollected -= gold; },
            EoUIRoot.get<ResourcesPanel>().goldScreenPath,
            new Plane(Vector3.up, Vector3.zero),
            true
        );
        if (playSound)
        {
            SoundManager.Singleton.PlaySoundOneShot(MgSound.COLLECT_REWARD_GOLD);
        }
    }

    /// <summary>
    /// Keeps no counter and passes no callback; the runes argument is not used in the body.
    /// </summary>
    public static void addRunes(int runes, Vector3 worldPosition, bool playSound = true)
    {
        var lootEffect = CommonResources.instance.runeLootEffect.instantiate<LootEffectController>(worldPosition);
        lootEffect.transform.parent = GetBubbleCameraTransform ();
        lootEffect.play(null,
            EoUIRoot.get<MetagameBottomPanel>().runeLootScreenPath,
            new Plane(Vector3.up, Vector3.zero),
            true
        );
        if (playSound)
        {
            SoundManager.Singleton.PlaySoundOneShot(MgSound.COLLECT_REWARD_ETHERWIND);
        }
    }

    public static void addLives(int lives, Vector3 worldPosition, bool playSound = true)
    {
        var lootEffect = CommonResources.instance.livesLootEffect.instantiate<LootEffectController>(worldPosition);

        Singleton._livesNotCollected += lives;
        lootEffect.transform.parent = GetBubbleCameraTransform ();
        lootEffect.play(
            () => { Singleton._livesNotCollected -= lives; },
            EoUIRoot.get<ResourcesPanel>().livesScreenPath,
            new Plane(Vector3.up, Vector3.zero),
            true
        );
        if (playSound)
        {
            SoundManager.Singleton.PlaySoundOneShot(MgSound.COLLECT_REWARD_HEARTS);
        }
    }

    /// <summary>
    /// Raises the crystal counter, but the effect flies to the friend-points screen path on the
    /// resources panel.
    /// </summary>
    public static void addCrystals(int crystals, Vector3 worldPosition, bool playSound = true)
    {
        var lootEffect = CommonResources.instance.crystalLootEffect.instantiate<LootEffectController>(worldPosition);

        Singleton._crystalsNotCollected += crystals;
        lootEffect.transform.parent = GetBubbleCameraTransform ();
        lootEffect.play(
            () => { Singleton._crystalsNotCollected -= crystals; },
            EoUIRoot.get<ResourcesPanel>().friendPointsScreenPath,
            new Plane(Vector3.up, Vector3.zero),
            true
        );
        if (playSound)
        {
            SoundManager.Singleton.PlaySoundOneShot(MgSound.COLLECT_REWARD_CRYSTALS);
        }
    }

    public static void addFriendPoints(int friendPoints, Vector3 worldPosition, bool playSound = true)
    {
        var lootEffect = CommonResources.instance.honorLootEffect.instantiate<LootEffectController>(worldPosition);

        Singleton._friendPointsNotCollected += friendPoints;
        lootEffect.transform.parent = GetBubbleCameraTransform ();
        lootEffect.play(
            () => { Singleton._friendPointsNotCollected -= friendPoints; },
            EoUIRoot.get<ResourcesPanel>().friendPointsScreenPath,
            new Plane(Vector3.up, Vector3.zero),
            true
        );
        if (playSound)
        {
            SoundManager.Singleton.PlaySoundOneShot(MgSound.COLLECT_REWARD_HONOR);
        }
    }

    public static void addJokers(int jokers, Vector3 worldPosition, bool playSound = true)
    {
        var lootEffect = CommonResources.instance.jokerLootEffect.instantiate<LootEffectController>(worldPosition);

        Singleton._jokersNotCollected += jokers;
        lootEffect.transform.parent = GetBubbleCameraTransform ();
        lootEffect.play(
            () => { Singleton._jokersNotCollected -= jokers; },
            EoUIRoot.get<MetagamePanel>().jokerScreenPath,
            new Plane(Vector3.up, Vector3.zero),
            true
            );
        if (playSound)
        {
            SoundManager.Singleton.PlaySoundOneShot(MgSound.COLLECT_REWARD_JOKER);
        }
    }

    /// <summary>
    /// Queued unit drop waiting to spawn. delay is counted down in Update, and autoLootDelay can be
    /// changed by setAutoLootDelay until the bubble exists.
    /// </summary>
    private class UnitTask
    {
        public UnitTask(UnitInstance unitInstance, TerrainType terrain, Vector3 worldPosition, float delay, float autoLootDelay, UnitDrop.Pool.PoolType poolType)
        {
            this.unitInstance = unitInstance;
            this.terrain = terrain;
            this.worldPosition = worldPosition;
            this.delay = delay;
            this.autoLootDelay = autoLootDelay;
            this.poolType = poolType;
        }

        public UnitInstance unitInstance { get; private set; }
        public TerrainType terrain { get; private set; }
        public Vector3 worldPosition { get; private set; }
        public UnitDrop.Pool.PoolType poolType { get; private set; }

        public Action onUnitCollected { get; set; }
        public Action onEtherCollected { get; set; }

        public float autoLootDelay { set; get; }
        public float delay { set; get; }
    }
    /// <summary>
    /// Frame of the latest addDropToQueue call and the number of drops queued during that frame,
    /// used to stagger spawns.
    /// </summary>
    static int _spawnQueueLastFrame = 0;
    static int _spawnQueueValue = 0;

    /// <summary>
    /// Needs the singleton to exist. The first call in each new frame resets the stagger counter
    /// and collects every active bubble, so only drops queued within one frame share the screen.
    /// </summary>
    public static void addDropToQueue(UnitInstance unitInstance, int ether, TerrainType terrain, Vector3 worldPosition, UnitDrop.Pool.PoolType poolType, bool autoBuild)
    {
        if (_spawnQueueLastFrame != Time.frameCount)
        {
            _spawnQueueLastFrame = Time.frameCount;
            _spawnQueueValue = 0;
        
            collectAllUnits(true);
        }
        // Drops from one frame spawn one after another: with unitSpawnDelay 0.1, three drops get
        // delays 0, 0.1 and 0.2. autoLootDelay is 0 unless autoBuild is true.
        var task = new UnitTask(unitInstance, terrain, worldPosition, GameParamStorage.mgEffectsParam.unitSpawnDelay * (_spawnQueueValue ++), !autoBuild ? 0 : GameParamStorage.mgEffectsParam.autoBuildAutoLootDelay, 
                                poolType);
        task.onUnitCollected = () =>
        {
            Singleton._unitsNotCollected--;
            EoUIRoot.fireUpdateEvent();
        };
        task.onEtherCollected = () =>
        {
            Singleton._etherNotCollected -= ether;
            EoUIRoot.fireUpdateEvent();
        };

        // Counters go up when the drop is queued and come down through the two callbacks above as
        // the unit and its ether are collected.
        Singleton._etherNotCollected += ether;
        Singleton._unitsNotCollected++;
        Singleton._unitQueue.Add(task);
    }

    /// <summary>
    /// Changes the auto-loot delay for drops still queued and for live bubbles that are not already
    /// Destroyed.
    /// </summary>
    public static void setAutoLootDelay(float delay)
    {
        foreach (var task in m_instance._unitQueue)
        {
            task.autoLootDelay = delay;
        }
        foreach (var controller in m_instance._activeUnits)
        {
            if (controller.state != UnitBubbleController.State.Destroyed)
            {
                controller.setAutoLootDelay(delay);
            }
        }
    }

    /// <summary>
    /// Chooses the bubble prefab, spawn effect and sound by pool type: the Rare types share one
    /// set, Promo has its own, EtherWind falls back to the common prefab or effect when its own is
    /// missing, and all other types use the common set. The sound plays even when no bubble prefab
    /// is found.
    /// </summary>
    private void _spawnUnit(UnitTask unitTask)
    {
        UnitBubbleController unitBubblePrefab = null;
        GameObject unitSpawnEffectPrefab = null;
        MgSound crystalSound = MgSound.COMMON_CRYSTAL_SPAWN;
        switch (unitTask.poolType)
        {
            case UnitDrop.Pool.PoolType.Rare:
            case UnitDrop.Pool.PoolType.Rare_Predefined:
                unitBubblePrefab = MetagameData.data.getRareUnitBubble();
                unitSpawnEffectPrefab = MetagameData.data.getRareUnitBubbleSpawnEffect(unitTask.terrain);
                EoUIRoot.get<WowTextEffect>().show(WowTextEffect.Mode.RareDrop, TextStorage.GetText("rare_drop_key"), Color.white, 0, 0);
                crystalSound = MgSound.RARE_CRYSTAL_SPAWN;
                break;
            case UnitDrop.Pool.PoolType.Promo:
                unitBubblePrefab = MetagameData.data.getPromoUnitBubble();
                unitSpawnEffectPrefab = MetagameData.data.getRareUnitBubbleSpawnEffect(unitTask.terrain);
                EoUIRoot.get<WowTextEffect>().show(WowTextEffect.Mode.PromoDrop, TextStorage.GetText("promo_drop_key"), Color.white, 0, 0);
                crystalSound = MgSound.PROMO_CRYSTAL_SPAWN;
                break;
            case UnitDrop.Pool.PoolType.EtherWind:
                unitBubblePrefab = MetagameData.data.getEtherWindUnitBubble();
                if (unitBubblePrefab == null)
                {
                    unitBubblePrefab = MetagameData.data.getUnitBubble();
                }
                unitSpawnEffectPrefab = MetagameData.data.getEtherWindUnitBubbleSpawnEffect(unitTask.terrain);
                
                if(unitSpawnEffectPrefab == null)
                {
                    unitSpawnEffectPrefab = MetagameData.data.getUnitBubbleSpawnEffect(unitTask.terrain);
                }
                EoUIRoot.get<WowTextEffect>().show(WowTextEffect.Mode.EtherWindDrop, TextStorage.GetText("ether_wind_drop_key"), Color.white, 0, 0);
                break;
            default:
                unitBubblePrefab = MetagameData.data.getUnitBubble();
                unitSpawnEffectPrefab = MetagameData.data.getUnitBubbleSpawnEffect(unitTask.terrain);
                break;
        }

        SoundManager.Singleton.PlaySoundOneShot(crystalSound);

        if (unitBubblePrefab != null)
        {
            GameObject unitBubbleObject = GameObjectPooler.instance.getInstance(unitBubblePrefab.gameObject, unitTask.worldPosition);
            UnitBubbleController unitBubbleController = unitBubbleObject.GetComponent<UnitBubbleController>();
            if (unitBubbleController)
            {
                // A positive autoLootDelay uses the timed init overload; zero or a negative value
                // uses the plain one.
                if (unitTask.autoLootDelay > 0)
                {
                    unitBubbleController.init(unitTask.unitInstance, unitTask.autoLootDelay);
                }
                else
                {
                    unitBubbleController.init(unitTask.unitInstance);
                }
                // _removeUnit drops the bubble from _activeUnits when it goes away; the two
                // collect callbacks lower this manager's counters.
                unitBubbleController.onRemove = _removeUnit;
                unitBubbleController.onUnitCollected = unitTask.onUnitCollected;
                unitBubbleController.onEtherCollected = unitTask.onEtherCollected;
                unitBubbleController.poolType = unitTask.poolType;
            }
            else
            {
                _log.Error("Unit bubble controller is not assigned");
            }
            if (unitSpawnEffectPrefab)
            {
                GameObject unitBubbleSpawnEffect = GameObjectPooler.instance.getInstance(unitSpawnEffectPrefab, unitTask.worldPosition);
                // The component is added only when the pooled effect lacks one, so a reused
                // instance does not get a second copy.
                if (unitBubbleSpawnEffect.GetComponent<EffectPlayOnce>() == null)
                {
                    unitBubbleSpawnEffect.AddComponent<EffectPlayOnce>();
                }
            }
            else
            {
                _log.Error("Unit bubble spawn effect is not assigned for terrain type '{0}'", unitTask.terrain);
            }
            // The render order is recomputed every time a bubble is added.
            _activeUnits.Add(unitBubbleController);
            _updateUnitRQ();
        }
        else
        {
            _log.Error("Unit bubble controller prefab is not assigned");
        }
    }

    /// <summary>
    /// Sorts bubbles by a depth key measured from a plane through the origin facing along the
    /// camera's forward axis, then gives them render queues 3001, 3101, 3201 and so on. The
    /// comparer returns the sign of key2 minus key1, so larger keys come first: keys 5 and 2 give
    /// delta -3, so the bubble with key 5 takes 3001 and the other 3101, which Unity draws later.
    /// </summary>
    private void _updateUnitRQ()
    {
        var mainCameraT = MetagameGui.MainCamera.transform;
        var plane = new Plane(mainCameraT.forward, Vector3.zero);
        _activeUnits.Sort((u1, u2) =>
        {
            var p1Pos = u1.transform.position;
            var p2Pos = u2.transform.position;
            var delta = (
                plane.GetDistanceToPoint(p2Pos) * (plane.GetSide(p2Pos) ? 1 : -1)
                - plane.GetDistanceToPoint(p1Pos) * (plane.GetSide(p1Pos) ? 1 : -1)
            );
            return (int)Mathf.Sign(delta);
        });
        var rq = 3001;
        foreach (var controller in _activeUnits)
        {
            controller.renderQueueSetter.RQ = rq;
            rq += 100;
        }
    }

    /// <summary>
    /// Also fires a UI update, so panels reflecting active bubbles refresh.
    /// </summary>
    private void _removeUnit(UnitBubbleController obj)
    {
        _activeUnits.Remove(obj);
        EoUIRoot.fireUpdateEvent();
    }

    private void Update()
    {
        // Spawns each task whose delay has reached zero and counts the rest down by the frame
        // time. A task becomes ready in the frame its delay drops to zero or below and spawns in
        // the next Update.
        for (int i = 0; i < _unitQueue.Count; ++i)
        {
            if (_unitQueue[i].delay <= 0)
            {
                _spawnUnit(_unitQueue[i]);
                // Removing at i and stepping i back keeps the loop on the item that moved into
                // this slot.
                _unitQueue.RemoveAt(i--);
            }
            else
            {
                _unitQueue[i].delay -= Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Bubbles spawned and not yet removed, kept in the order set by _updateUnitRQ.
    /// </summary>
    private List<UnitBubbleController> _activeUnits = new List<UnitBubbleController>();
    private List<UnitTask> _unitQueue = new List<UnitTask>();

    /// <summary>
    /// Converts the screen points in list to world positions in place, or to transform's local
    /// space when transform is given. During a battle with an arena camera, it casts against a
    /// plane through the origin facing that camera, ignores plane, and turns a miss into
    /// Vector3.zero. Otherwise it casts from Camera.main against plane, or the ground plane y = 0
    /// when plane is null.
    /// </summary>
    public static void screenPointsToWorldPos(Transform transform, List<Vector3> list, Plane? plane = null)
    {
        if (Battle.State != Battle.StateType.Idle && Battle.arenaMain != null && Battle.arenaMain.EoCamera != null)
        {
            var eoCamera = Battle.arenaMain.EoCamera.camera;
            var bubblePlane = new Plane(-eoCamera.transform.forward, Vector3.zero);
            for (int i = 0; i < list.Count; i++)
            {
                Ray	ray = eoCamera.ScreenPointToRay(list[i]);
				float d;
				list[i] = bubblePlane.Raycast(ray, out d) ? ray.GetPoint(d) : Vector3.zero;
			    if (transform)
			    {
				    list[i] = transform.InverseTransformPoint(list[i]);
			    }
	        }
        }
        else
        {
            if (plane == null)
            {
                plane = new Plane(Vector3.up, Vector3.zero);
            }
            for (int i = 0; i < list.Count; i++)
            {
                list[i] = raycastWorldPos(transform, list[i], plane.Value);
            }
        }
    }

    /// <summary>
    /// Casts a ray from Camera.main through screenPos onto plane. A hit returns the world point, or
    /// that point in tr's local space when tr is given. A miss returns Vector3.zero, or
    /// tr.localPosition when tr is given. Without a main camera it always returns Vector3.zero.
    /// </summary>
    public static Vector3 raycastWorldPos(Transform tr, Vector3 screenPos, Plane plane)
    {
        if (Camera.main == null)
        {
            return Vector3.zero;
        }
        Ray ray = Camera.main.ScreenPointToRay(screenPos);

        float d;
        if (plane.Raycast(ray, out d))
        {
            return (!tr) ? ray.GetPoint(d) : tr.InverseTransformPoint(ray.GetPoint(d));
        }
        else
        {
            return (!tr) ? Vector3.zero : tr.localPosition;
        }
    }
}
