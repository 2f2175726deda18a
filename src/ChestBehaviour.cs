/*
 * Drives a reward chest: it drops the chest, can open its locks one by one, opens the lid and lays
 * out reward boxes that the player taps, or that are collected automatically, to claim each item
 * from the ChestState. createChest hands the new instance its chest state, arena and start mode
 * before Start runs. Awake spawns the box slots hidden; Start pairs each reward with a collect
 * action, shuffles both together, dresses the slots and runs the opening sequence. Clips are
 * chained through one stored callback that Update fires when the last played Animation stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Veltelix.BattleLogic;
using UnityEngine;
using Random = SharedTypes.RandomStatic;

public class ChestBehaviour : MonoBehaviour
{
    /// <summary>
    /// Clip kinds PlayAnimation accepts; the Chain_* values go to the separate chain Animation
    /// components through PlayChainAnimation, all others to the chest's own Animation through
    /// GetAnimName.
    /// </summary>
    public enum AnimType
    {
        Fall,
        Open,
        OpenLock_Center,
        OpenLock_Left,
        OpenLock_LeftTop,
        OpenLock_Right,
        OpenLock_RightTop,
        Chain_Center,
        Chain_Left,
        Chain_LeftTop,
        Chain_Right,
        Chain_RightTop,
    }

    /// <summary>
    /// Lock slots on the chest; Center has a lock bone but no chain, while the other four have
    /// both.
    /// </summary>
    public enum LockPos
    {
        Center,
        Left,
        Right,
        LeftTop,
        RightTop,
    }

    /// <summary>
    /// Opening sequence that Start runs; None matches no case there, so the chest stays idle until
    /// a caller drives it through the public methods.
    /// </summary>
    public enum StartMode
    {
        None,
        Fall,
        FallWithLocks,
        FallAndOpen,
        FallAndOpenCenterLock,
        FallWithLocksAndOpen
    }

    /// <summary>
    /// Animation on the chest body that plays every non-chain clip.
    /// </summary>
    [SerializeField]
    private Animation m_animComponent;
    
    [SerializeField]
    private Renderer m_skinnedMeshRenderer;
    
    /// <summary>
    /// Prefab holding the ChestRewardBehaviour box slots; Awake instantiates one copy under the
    /// chest.
    /// </summary>
    [SerializeField]
    private GameObject m_boxesPrefab;

    /// <summary>
    /// Bubble used when a booster has no loadable model or the chest is a boss chest; the slot
    /// shows it at m_unitBubbleScale.
    /// </summary>
    [SerializeField]
    private UnitBubbleController m_unitBubblePrefab;
    
    [SerializeField]
    private GameObject m_dustEffectPrefab;

    [SerializeField] 
    private Sounds m_sounds = new Sounds();

    /// <summary>
    /// Per-resource icon, idle particles and collect effect; Start and GetRewardSettings pick one
    /// by resource type and fall back to gold for any unlisted type.
    /// </summary>
    [SerializeField] 
    private RewardSettings m_goldSettings;
    
    [SerializeField] 
    private RewardSettings m_etherSettings;
    
    [SerializeField] 
    private RewardSettings m_heartsSettings;

    [SerializeField] 
    private RewardSettings m_friendPointsSettings;

    [SerializeField] 
    private RewardSettings m_crystalsSettings;

    [SerializeField] 
    private RewardSettings m_etherWindSettings;

    [SerializeField]
    private GameObject m_creatureCollectPrefab;

    [SerializeField]
    private GameObject m_openEffectPrefab;

    [SerializeField]
    private GameObject m_explosionEffectPrefab;

    /// <summary>
    /// Seconds ShowExplosionEffect waits before hiding the chest and spawning the explosion; zero
    /// or less skips the wait.
    /// </summary>
    [SerializeField] 
    private float m_explosionEffectDelay;

    [SerializeField] 
    private float m_unitBubbleScale = 0.5f;

    /// <summary>
    /// Seconds after the Open clip starts before the open effect appears.
    /// </summary>
    [SerializeField]
    private float m_openChestEffectDelay = 0.42f;

    [SerializeField]
    private float m_openLockAndChestEffectDelay = 1.0f;

    /// <summary>
    /// Seconds the explosion object lives before it is destroyed; ExplosionEffectPlaying turns
    /// false after that.
    /// </summary>
    [SerializeField]
    private float m_explosionitEffectLifeTime = 1.0f;

    /// <summary>
    /// When false, OnRewardClick ignores every tap, including the ones CollectAllBoxes issues.
    /// </summary>
    [SerializeField]
    private bool m_inputEnabled = true;

    /// <summary>
    /// Default sequence for a chest placed directly; createChest overwrites it.
    /// </summary>
    [SerializeField]
    private StartMode m_startMode = StartMode.FallAndOpen;

    /// <summary>
    /// Pause between consecutive slots in CollectAllBoxesC.
    /// </summary>
    [SerializeField]
    private float m_autoCollectDelayBetween = 0.1f;

    /// <summary>
    /// Delay passed to ShowRewards once the lid opens.
    /// </summary>
    [SerializeField]
    private float m_rewardsAppearanceDelay = 0.8f;

    /// <summary>
    /// Triggered at the start of every drop sequence, so every start mode except None shakes the
    /// camera.
    /// </summary>
    [SerializeField]
    private ShakeCamera m_shakeCamera = new ShakeCamera();
    
    [SerializeField]
    private Transform m_key;
    
    [SerializeField]
    private Transform m_lockCenterBone;

    [SerializeField]
    private Transform m_lockLeftBone;

    [SerializeField]
    private Transform m_lockLeftTopBone;

    [SerializeField]
    private Transform m_lockRightBone;

    [SerializeField]
    private Transform m_lockRightTopBone;
    
    /// <summary>
    /// Chain Animation for each side lock; Center has none.
    /// </summary>
    [SerializeField]
    private Animation m_chainLeft;

    [SerializeField]
    private Animation m_chainLeftTop;
    
    [SerializeField]
    private Animation m_chainRight;

    [SerializeField]
    private Animation m_chainRightTop;
    
    /// <summary>
    /// Clip names looked up on m_animComponent by GetAnimName; an empty name makes PlayAnimation
    /// log an error and play nothing.
    /// </summary>
    [SerializeField]
    private string m_fallAnimName;

    [SerializeField]
    private string m_openAnimName;

    [SerializeField]
    private string m_openCenterLock;

    [SerializeField]
    private string m_openLeftLock;

    [SerializeField]
    private string m_openRightLock;

    [SerializeField]
    private string m_openLeftTopLock;

    [SerializeField]
    private string m_openRightTopLock;

    /// <summary>
    /// Curve for the 0.5-second shrink of a collected box before its collect action runs.
    /// </summary>
    [SerializeField]
    private AnimationCurve m_boxScaleCurve;

    [SerializeField]
    private bool m_drawDebugGui;

    /// <summary>
    /// Maps key index to lock position: FallWithLocks shows the first MaxKeys entries and
    /// FallWithLocksAndOpen opens them from the last back to Center. Its five entries match the
    /// upper clamp in MaxKeys.
    /// </summary>
    private static readonly LockPos[] s_positionsByKeyIndex = new []
    {
        LockPos.Center,
        LockPos.Left,
        LockPos.Right,
        LockPos.LeftTop,
        LockPos.RightTop,
    };

    /// <summary>
    /// Every LockPos value, cached so ShowLocks and ShowChains iterate without calling
    /// Enum.GetValues each time.
    /// </summary>
    private static readonly LockPos[] s_lockPosValues = (LockPos[])(Enum.GetValues(typeof(LockPos)));
    private static readonly AnimType[] s_animTypes = (AnimType[])(Enum.GetValues(typeof(AnimType)));
    
    /// <summary>
    /// Number of box slots shown; Awake sets it to the slot count and Start lowers it to the reward
    /// count when there are fewer rewards.
    /// </summary>
    public int numberOfBoxes { get; set; }
    public float delay { get; set; }

    /// <summary>
    /// Reflects only the chest body's Animation; chain clips are not counted.
    /// </summary>
    public bool isAnimationPlaying { get { return m_animComponent.isPlaying; } }
    /// <summary>
    /// Becomes false once the destroyed explosion object compares equal to null under Unity's
    /// overloaded equality.
    /// </summary>
    public bool ExplosionEffectPlaying { get { return m_explositionEffect != null; } }

    /// <summary>
    /// Current open effect; it is destroyed before a new one is made and whenever a clip other than
    /// Open or OpenLock_Center plays.
    /// </summary>
    private GameObject m_openEffect;
    private GameObject m_explositionEffect;

    private ChestState m_chest;
    private ArenaMain m_arenaMain;

    private AnimPlayer m_animPlayer;
    private SoundPlayer m_soundPlayer;
    
    private UnitSkin m_skin;
    /// <summary>
    /// Clip and component from the last successful play: Update watches m_lastAnimComponent to know
    /// when m_onAnimationComplete may fire, and PlayAnimation samples m_lastAnimation at time zero
    /// before the next clip.
    /// </summary>
    private AnimationClip m_lastAnimation;
    private Animation m_lastAnimComponent;

    /// <summary>
    /// Parallel lists: entry i of m_resources is the reward data and entry i of m_onBoxCollected
    /// claims it; the shuffle swaps both together, so index i also names box slot m_rewards[i].
    /// </summary>
    private List<ChestData.RewardBase.Instance> m_resources = new List<ChestData.RewardBase.Instance>();
    private List<ChestRewardBehaviour> m_rewards = new List<ChestRewardBehaviour>();
    private List<Action> m_onBoxCollected = new List<Action>();
    /// <summary>
    /// Single pending completion callback; any later play replaces it.
    /// </summary>
    private Action m_onAnimationComplete;
    /// <summary>
    /// Set once by CollectAllBoxes and read when each collect action runs, so it reaches
    /// collectReward and decides whether boosters go through the booster reveal.
    /// </summary>
    private bool autoCollect;

    /// <summary>
    /// Keys and locks in play: 5 before data sync is ready or with no current episode, otherwise
    /// ChestState.maxKeys clamped to 0..5 so s_positionsByKeyIndex is never overrun. For example,
    /// maxKeys 8 gives 5 and -1 gives 0.
    /// </summary>
    private int MaxKeys { get { return !DataSync.IsInit || UserData.CurrentEpisode == null ? 5 : Mathf.Clamp(ChestState.maxKeys, 0, 5); } }

    /// <summary>
    /// Spawns the chest prefab at position and sets its state before Start runs; Awake has already
    /// run inside Instantiate, so it cannot see m_chest or the start mode. It logs and returns null
    /// when the instance is missing or not a ChestBehaviour.
    /// </summary>
    public static ChestBehaviour createChest(Vector3 position, Vector3 rotation, ArenaMain arenaMain, ChestState chest, StartMode startMode)
    {
        ChestBehaviour cb = Instantiate(BattleSettings.ChestPrefab, position, BattleSettings.ChestPrefab.transform.rotation) as ChestBehaviour;
        if (!cb)
        {
            Debug.LogError("Couldn't instantiate the effect");
            return null;
        }
        
        cb.m_chest = chest;
        cb.m_arenaMain = arenaMain;
        cb.m_startMode = startMode;
        cb.SetSkin(chest.number);
        return cb;
    }

    /// <summary>
    /// Resolves sibling components, spawns the box slots under the chest and hides them.
    /// GetComponentsInChildren skips inactive objects by default, so only slots active in the
    /// prefab are found. The second loop deactivates every direct child, the spawned box container
    /// among them.
    /// </summary>
    void Awake()
    {
        m_animPlayer = GetComponent<AnimPlayer>();
        m_soundPlayer = GetComponent<SoundPlayer>();
        m_skin = GetComponent<UnitSkin>();
        
        GameObject go = (GameObject)Instantiate(m_boxesPrefab, Vector3.zero, Quaternion.identity);
        go.transform.parent = transform;

        foreach (ChestRewardBehaviour cb in go.transform.GetComponentsInChildren<ChestRewardBehaviour>())
        {
            m_rewards.Add(cb);
            cb.gameObject.SetActive(false);
        }

        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }

        numberOfBoxes = m_rewards.Count;
    }

    // Use this for initialization
    void Start()
    {
        // Reset so the collect actions built below pass false until CollectAllBoxes runs.
        autoCollect = false;

        if (m_chest != null)
        {
            // Each action captures its item through a local copy and reads autoCollect when it
            // runs, not now. Resources are added before boosters, and each item goes to both lists
            // in the same order.
            foreach (ChestData.RewardResource.Instance at in m_chest.resources)
            { 
                ChestData.RewardResource.Instance itemCopy = at;
                m_onBoxCollected.Add(new Action(() => { m_chest.collectReward(itemCopy, autoCollect); }));
                m_resources.Add(at);
            }
            
            foreach (ChestData.RewardBooster.Instance br in m_chest.boosters)
            {
                ChestData.RewardBooster.Instance itemCopy = br;
                m_onBoxCollected.Add(new Action(() => { m_chest.collectReward(itemCopy, autoCollect); }));
                m_resources.Add(br);
            }
        }

        // Wires each slot's tap to OnRewardClick with that slot's own index; iCopy keeps the
        // handlers from sharing the loop variable.
        for (int i = 0; i < m_rewards.Count; ++i)
        {
            int iCopy = i;
            m_rewards[i].TouchEventListener.onMouseClick += (go) => OnRewardClick(go, iCopy); 
        }
        
        // Перемешиваем список.
        for (int i = 0; i < m_onBoxCollected.Count; ++i)
        {
            // One random index swaps both lists at once, so each reward's data and its collect
            // action stay on the same index. Every position is visited once, so a list of n
            // entries gets n swaps.
            int rnd = Random.Next(m_onBoxCollected.Count);

            var ai = m_onBoxCollected[rnd];
            m_onBoxCollected[rnd] = m_onBoxCollected[i];
            m_onBoxCollected[i] = ai;

            var ci = m_resources[rnd];
            m_resources[rnd] = m_resources[i];
            m_resources[i] = ci;
        }

        // Ставим картинки 'Reward box'
        for (int i = 0; i < m_resources.Count && i < m_rewards.Count; ++i)        
        {
            // Booster entries fail this cast and keep the slot's default look; ShowRewards places
            // their creature later. Unlisted resource types get the gold settings and are tagged
            // as GOLD.
            ChestData.RewardResource.Instance resourceInstance = m_resources[i] as ChestData.RewardResource.Instance;
            if (resourceInstance != null)
            {
                switch(resourceInstance.Resource)
                {
                    case SharedTypes.UserResource.GOLD:
                        m_rewards[i].SetIcon(m_goldSettings.Icon);
                        m_rewards[i].CreateEffect(m_goldSettings.FxParticlesPrefab);
                        m_rewards[i].SetResource(SharedTypes.UserResource.GOLD, resourceInstance.Value);
                        break;
                        
                    case SharedTypes.UserResource.ETHER:
                        m_rewards[i].SetIcon(m_etherSettings.Icon);
                        m_rewards[i].CreateEffect(m_etherSettings.FxParticlesPrefab);
                        m_rewards[i].SetResource(SharedTypes.UserResource.ETHER, resourceInstance.Value);
                        break;
                        
                    case SharedTypes.UserResource.LIVES:
                        m_rewards[i].SetIcon(m_heartsSettings.Icon);
                        m_rewards[i].CreateEffect(m_heartsSettings.FxParticlesPrefab);
                        m_rewards[i].SetResource(SharedTypes.UserResource.LIVES, resourceInstance.Value);
                        break;
                        
                    case SharedTypes.UserResource.FRIENDS_POINTS:
                        m_rewards[i].SetIcon(m_friendPointsSettings.Icon);
                        m_rewards[i].CreateEffect(m_friendPointsSettings.FxParticlesPrefab);
                        m_rewards[i].SetResource(SharedTypes.UserResource.FRIENDS_POINTS, resourceInstance.Value);
                        break;
                        
                    case SharedTypes.UserResource.CRYSTALS:
                        m_rewards[i].SetIcon(m_crystalsSettings.Icon);
                        m_rewards[i].CreateEffect(m_crystalsSettings.FxParticlesPrefab);
                        m_rewards[i].SetResource(SharedTypes.UserResource.CRYSTALS, resourceInstance.Value);
                        break;
                    
                    case SharedTypes.UserResource.ETHER_WIND:
                        m_rewards[i].SetIcon(m_etherWindSettings.Icon);
                        m_rewards[i].CreateEffect(m_etherWindSettings.FxParticlesPrefab);
                        m_rewards[i].SetResource(SharedTypes.UserResource.ETHER_WIND, resourceInstance.Value);
                        break;
                    
                    default:
                        m_rewards[i].SetIcon(m_goldSettings.Icon);
                        m_rewards[i].CreateEffect(m_goldSettings.FxParticlesPrefab);
                        m_rewards[i].SetResource(SharedTypes.UserResource.GOLD, resourceInstance.Value);
                        break;
                }
            }
        }
        
        // For example, 7 rewards with 5 slots gives 5, and the last two shuffled rewards get no
        // slot; 3 rewards gives 3, and the loop below hides slots 3 and 4.
        numberOfBoxes = Mathf.Clamp(m_onBoxCollected.Count, 0, m_rewards.Count);

        for (int i = numberOfBoxes; i < m_rewards.Count; ++i)
        {
            m_rewards[i].gameObject.SetActive(false);
        }

        switch (m_startMode)
        {
            case StartMode.Fall: Fall(); break;
            case StartMode.FallWithLocks: FallWithLocks(); break;
            case StartMode.FallAndOpen: FallAndOpen(); break;
            case StartMode.FallAndOpenCenterLock: FallAndOpenCenterLock(); break;
            case StartMode.FallWithLocksAndOpen: FallWithLocksAndOpen(); break;
        }
    }

    void Update()
    {
        // Once the Animation of the last played clip stops, that clip's callback runs; it may play
        // the next clip, which sets its own callback.
        if (m_onAnimationComplete == null || m_lastAnimComponent == null || m_lastAnimComponent.isPlaying)
            return;

        // Clearing the field before invoking lets the callback start another clip and register its
        // own callback without that callback being wiped afterwards.
        Action onComplete = m_onAnimationComplete;
        m_onAnimationComplete = null;
        onComplete();
    }

    /// <summary>
    /// Picks the skin from the chest number: 0 or a negative number gives Skin1, 1 gives Skin2, and
    /// 2 or above gives Skin3. It does nothing when Awake found no UnitSkin.
    /// </summary>
    public void SetSkin(int chestNumber)
    {
        if (m_skin == null)
            return;

        if (chestNumber >= 2)
            m_skin.Set(UnitSkinType.Skin3);
        else if (chestNumber == 1)
            m_skin.Set(UnitSkinType.Skin2);
        else
            m_skin.Set(UnitSkinType.Skin1);
    }

    public void ShowLocks(bool show)
    {
        foreach (LockPos lockPos in s_lockPosValues)
        {
            ShowLock(lockPos, show);
        }
    }

    /// <summary>
    /// Hides by scaling the lock bone to zero rather than deactivating it, and shows by restoring
    /// unit scale; an unmapped position only logs.
    /// </summary>
    public void ShowLock(LockPos position, bool show)
    {
        Transform lockTransform = GetLock(position);
        if (lockTransform == null)
        {
            Debug.LogError(string.Format("Lock at position {0} not found", position));
            return;
        }

        lockTransform.localScale = show ? Vector3.one : Vector3.zero;
    }

    /// <summary>
    /// Skips Center, which has no chain; GetChain would log an error for it.
    /// </summary>
    public void ShowChains(bool show)
    {
        foreach (LockPos lockPos in s_lockPosValues)
        {
            if (lockPos == LockPos.Center)
                continue;

            ShowChain(lockPos, show);
        }
    }

    public void ShowChain(LockPos position, bool show)
    {
        Animation chain = GetChain(position);
        if (chain == null)
        {
            Debug.LogError(string.Format("Chain at position {0} not found", position));
            return;
        }

        chain.transform.localScale = show ? Vector3.one : Vector3.zero;
    }

    public void ShowKey(bool show)
    {
        if (m_key != null)
            m_key.localScale = show ? Vector3.one : Vector3.zero;
    }

    void ShowChest(bool show)
    {
        if (m_skinnedMeshRenderer != null)
            m_skinnedMeshRenderer.enabled = show;
    }

    /// <summary>
    /// Returns true for every Chain_* type, so PlayAnimation stops there, and false for any other
    /// type without touching state. On a successful play it records the chain as the tracked
    /// component with onComplete, and plays the ChainBreak sound.
    /// </summary>
    bool PlayChainAnimation(AnimType animType, Action onComplete = null)
    {
        Animation chain = null;
        switch (animType)
        {
            case AnimType.Chain_Left:
                chain = GetChain(LockPos.Left);
                break;
            
            case AnimType.Chain_LeftTop:
                chain = GetChain(LockPos.LeftTop);
                break;
            
            case AnimType.Chain_Right:
                chain = GetChain(LockPos.Right);
                break;
            
            case AnimType.Chain_RightTop:
                chain = GetChain(LockPos.RightTop);
                break;
            
            default:
                return false;
        }

        m_onAnimationComplete = null;
        m_lastAnimation = null;
        m_lastAnimComponent = null;
        if (chain != null && chain.Play())
        {
            m_onAnimationComplete = onComplete;
            m_lastAnimation = chain.clip;
            m_lastAnimComponent = chain;
            PlaySound(m_sounds.ChainBreak);
        }

        return true;
    }

    /// <summary>
    /// Shows the chest, plays the clip and records it so Update can fire onComplete when it stops.
    /// Any clip except Open and OpenLock_Center removes the open effect first, and this includes
    /// chain clips. A Fall adds a one-shot dust effect; an Open schedules the open effect.
    /// </summary>
    public void PlayAnimation(AnimType animType, Action onComplete = null)
    {
        ShowChest(true);

        if (animType != AnimType.Open && animType != AnimType.OpenLock_Center)
        {
            if (m_openEffect != null)
                Destroy(m_openEffect.gameObject);
        }

        if (PlayChainAnimation(animType, onComplete))
            return;

        // Chain types never reach this line; for other types an empty name means the clip field is
        // unset.
        string animation = GetAnimName(animType);
        if (string.IsNullOrEmpty(animation))
        {
            Debug.LogError(string.Format("Play animation {0} failed", animType));
            return;
        }

        // Samples whichever clip was last recorded at time zero on the chest object before the new
        // clip starts.
        if (m_lastAnimation != null)
        {
            m_animComponent.gameObject.SampleAnimation(m_lastAnimation, 0.0f);
        }

        m_onAnimationComplete = null;
        m_lastAnimation = null;
        m_lastAnimComponent = null;
        // The callback and tracking are set only when Play succeeds; otherwise nothing is pending
        // and onComplete never runs.
        if (m_animComponent.Play(animation))
        {
            m_onAnimationComplete = onComplete;
            m_lastAnimation = m_animComponent.GetClip(animation);
            m_lastAnimComponent = m_animComponent;
            m_animPlayer.PlaySound(animation);

            if (animType == AnimType.Fall)
            {
                if (m_dustEffectPrefab != null)
                {
                    GameObject dustEffect = (GameObject) Instantiate(m_dustEffectPrefab, transform.position, transform.rotation);
                    dustEffect.AddComponent<EffectPlayOnce>();
                }
            }

            if (m_openEffectPrefab != null && animType == AnimType.Open)
            {
                StartCoroutine(ShowOpenEffect(m_openChestEffectDelay));
            }
        }
    }

    /// <summary>
    /// Waits the given seconds, then replaces any existing open effect with a fresh one parented to
    /// the chest.
    /// </summary>
    public IEnumerator ShowOpenEffect (float delay) {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        if (m_openEffect != null)
            Destroy(m_openEffect.gameObject);

        m_openEffect = (GameObject)Instantiate(m_openEffectPrefab);
        m_openEffect.transform.parent = transform;
    }

    // Show Explosion
    public void ShowExplosionEffect()
    {
        StartCoroutine(ShowExplosionEffectC(m_explosionEffectDelay));
    }

    /// <summary>
    /// Hides the chest, key, locks and chains, then spawns the explosion at the chest's origin and
    /// schedules its destruction after m_explosionitEffectLifeTime.
    /// </summary>
    IEnumerator ShowExplosionEffectC(float delay)
    {
        if (delay > 0)
            yield return new WaitForSeconds(delay);

        ShowChest(false);
        ShowKey(false);
        ShowLocks(false);
        ShowChains(false);

        m_explositionEffect = (GameObject)Instantiate(m_explosionEffectPrefab);
        m_explositionEffect.transform.parent = transform;
        m_explositionEffect.transform.localPosition = Vector3.zero;
        PlaySound(m_sounds.Explosion);
        Destroy(m_explositionEffect, m_explosionitEffectLifeTime);
    }

    /// <summary>
    /// Resets every slot to hidden, tappable and unit scale, since collected boxes were shrunk to
    /// zero. After the delay it activates the first numberOfBoxes slots and passes each slot's
    /// 1-based position and the total to its animation. Booster slots also get their creature model
    /// or bubble.
    /// </summary>
    public IEnumerator ShowRewards(float delay)
    {
        for (int i = 0; i < m_rewards.Count; ++i)
        {
            m_rewards[i].gameObject.SetActive(false);
            m_rewards[i].TouchEventListener.enabled = true;
            m_rewards[i].TouchEventListener.transform.localScale = Vector3.one;
        }

        if (delay > 0)
            yield return new WaitForSeconds(delay);

        if (m_arenaMain != null)
        {
            m_arenaMain.TweenCamController.ExecuteTask("Chest.Reward Dof");
        }

        PlaySound(m_sounds.RewardAppearance);

        for (int i = 0; i < numberOfBoxes; ++i)
        {
            m_rewards[i].gameObject.SetActive(true);
            m_rewards[i].PlayAnimation(i+1, numberOfBoxes);

            // i stays below numberOfBoxes, which never exceeds m_resources.Count, so this index is
            // in range.
            if (m_resources[i] is ChestData.RewardBooster.Instance)
            {
                var rewardBoosterInstance = m_resources[i] as ChestData.RewardBooster.Instance;
                var booster = InstantiateBooster(rewardBoosterInstance, i, m_chest.isBossChest);
                if (booster != null)
                {
                    // The match is on exact type, so an object of any other type, a subclass
                    // included, is not attached.
                    if (booster.GetType() == typeof(UnitBubbleController))
                    {
                        m_rewards[i].SetCreature(booster as UnitBubbleController, m_unitBubbleScale);
                    }
                    else if (booster.GetType() == typeof(GameObject))
                    {
                        m_rewards[i].SetCreature(booster as GameObject, m_unitBubbleScale);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Создаёт 3d модель приседки либо её иконку.
    /// </summary>
    private UnityEngine.Object InstantiateBooster(ChestData.RewardBooster.Instance booster, int rewardIndex, bool isBossChest)
    {
        // Returns either a GameObject, the loaded model, or a UnitBubbleController; ShowRewards
        // tells them apart by exact type.
        var useResources = !isBossChest;
        // Использовать ресурсы можно только для обычных приседок, не для крышек босса.
        if (useResources)
        {
            var boosterPattern = GameParamStorage.boosterParam.GetIconPath(booster.SkinType);
            // пытаемся получить 3d модель вместо иконки создания.
            var prefab = Resources.Load(boosterPattern, typeof(GameObject)) as GameObject;
            if (prefab != null)
            {
                return Instantiate(prefab);
            }
        }
        // либо это босс, либо мы не смогли получить 3d модель.
        // Создаем Иконку
        var result = Instantiate(m_unitBubblePrefab) as UnitBubbleController;
        // The bubble's unit is built from the booster's unit id, level and ether flag, with
        // UnitVariation.Common.
        result.init(UnitInstance.CreateNotForCollection(booster.UnitId, booster.Level, UnitVariation.Common, true, booster.IsEther));
        return result;
    }
    
    /// <summary>
    /// Only the first call starts the coroutine; setting autoCollect also changes how later collect
    /// actions behave in CollectChest.
    /// </summary>
    public void CollectAllBoxes()
    {
        if (autoCollect) return;
        autoCollect = true;
        StartCoroutine(CollectAllBoxesC());
    }
    
    /// <summary>
    /// Walks all slots, not just numberOfBoxes, and taps those whose listener is still enabled, so
    /// boxes tapped by hand are skipped. Slots past the reward count can reach OnRewardClick too;
    /// the index checks there leave them only shrunk and hidden. No wait follows the last slot.
    /// </summary>
    IEnumerator CollectAllBoxesC()
    {
        for (int i = 0; i < m_rewards.Count; ++i)
        {
            if (m_rewards[i].TouchEventListener.enabled)
                OnRewardClick(m_rewards[i].gameObject, i);
            
            if (i != m_rewards.Count - 1)
                yield return new WaitForSeconds(m_autoCollectDelayBetween);
        }
    }

    /// <summary>
    /// Resources use their type's collect prefab and boosters use m_creatureCollectPrefab; an
    /// out-of-range index or a missing prefab spawns nothing.
    /// </summary>
    void CreateCollectRewardEffect(Vector3 position, Quaternion rotation, int rewardIndex)
    {
        if (rewardIndex < 0 || rewardIndex >= m_resources.Count)
            return;

        GameObject fxCollectPrefab = null;

        if (m_resources[rewardIndex] is ChestData.RewardResource.Instance)
        {
            ChestData.RewardResource.Instance resourceInstance = m_resources[rewardIndex] as ChestData.RewardResource.Instance;
            RewardSettings rewardSettings = GetRewardSettings(resourceInstance.Resource);
            if (rewardSettings != null)
                fxCollectPrefab = rewardSettings.FxCollectPrefab;
        }
        else
            fxCollectPrefab = m_creatureCollectPrefab;

        if (fxCollectPrefab == null)
            return;

        GameObject go = (GameObject)Instantiate(fxCollectPrefab, position, rotation);
        go.AddComponent<EffectPlayOnce>();
    }


    /// <summary>
    /// Non-boss booster boxes run func at once; every other box shrinks to zero over 0.5 s along
    /// m_boxScaleCurve and runs func at the end. func hides the slot, then claims the reward by
    /// kind: resources after a loot effect and a 0.5 s tween, boss-chest boosters directly, and
    /// other boosters through the booster reveal unless auto-collecting.
    /// </summary>
    void CollectChest(GameObject go, int index)
    {
        CreateCollectRewardEffect(go.transform.position, go.transform.rotation, index);

        Action func = delegate() 
        {
            m_rewards[index].gameObject.SetActive(false);

            // Slots with no reward stop here, hidden.
            if (index < m_onBoxCollected.Count)
            {
                if (index >= 0 && index < m_resources.Count && m_resources[index] is ChestData.RewardResource.Instance)
                {
                    var item = m_resources[index] as ChestData.RewardResource.Instance;
                    ShowLootEffect(item.Resource, go);
                    TgTween.Custom(TgTween.GetRandomId(), 0.5f, 0.0f, false, null, null, null,
                        () => { m_onBoxCollected[index](); });
                }
                // Для битвы с босом эфирные приседки не всегда эфирные, поэтому вот такое странное условие
                else if (m_chest.isBossChest)
                {
                    m_onBoxCollected[index]();
                }
                else if (!autoCollect)
                {
                    ChestData.RewardBooster.Instance booster = m_resources[index] as ChestData.RewardBooster.Instance;
                    UnitInstance unitInstance = UnitInstance.CreateNotForCollection(booster.UnitId, booster.Level, UnitVariation.Common, true, false);
                    unitInstance.IsEther = booster.IsEther;

                    // Maps the box's screen position onto the booster camera: for example,
                    // viewport (0.5, 0.25) on a 1920x1080 booster camera gives screen point (960,
                    // 270), placed 270 units in front of that camera.
                    var destination = (Vector2)Camera.main.WorldToViewportPoint(m_rewards[index].transform.position);
                    var boosterCamera = EoUIRoot.instance.boosterCamera;
                    var position = boosterCamera.ScreenToWorldPoint(new Vector3(destination.x * boosterCamera.pixelWidth, destination.y * boosterCamera.pixelHeight, 270));

                    // The booster gets the reward's skin and is moved, with all its children, to
                    // layer 15.
                    BoosterBehaviour boss = BoosterController.Instance.CreateBooster(position, Quaternion.identity, unitInstance, boosterCamera);
                    boss.skin.SetSkin(booster.SkinType);
                    Common.GoHelper.setLayerRecursively(boss.gameObject, 15);
                    // The first callback shows the collider window and claims the reward; the
                    // second flashes the unit window and starts the deactivate effects.
                    // BoosterController decides when each one runs.
                    BoosterController.Instance.ActivateBooster(() =>
                    {
                        EoUIRoot.get<ColliderWindow>().show(UIWindow.WindowMode.Animated);
                        m_onBoxCollected[index]();
                    }, () =>
                    {
                        EoUIRoot.get<UnitWindowRoot>().InitFlashAppear();
                        BoosterController.Instance.StartDeactivateEffects();
                    }, boosterCamera);
                }
                else
                {
                    m_onBoxCollected[index]();
                }
            }
        };
        
        if (index < m_resources.Count && m_resources[index] is ChestData.RewardBooster.Instance && !m_chest.isBossChest)
        {
            func();
        }
        else
        {
            TgTween.ScaleTo(go.transform, Vector3.zero, 0.5f, 0.0f, false, m_boxScaleCurve, null, null, func);
        }
    }

    /// <summary>
    /// Spawns a zero-amount loot visual at the box; crystals, ether wind and any other type get
    /// none.
    /// </summary>
    void ShowLootEffect(SharedTypes.UserResource resource, GameObject rewardBox)
    {
        switch (resource)
        {
            case SharedTypes.UserResource.ETHER:
                LootManager.addEther(0, rewardBox.transform.position, false);
                break;

            case SharedTypes.UserResource.GOLD:
                LootManager.addGold(0, rewardBox.transform.position, false);
                break;

            case SharedTypes.UserResource.LIVES:
                LootManager.addLives(0, rewardBox.transform.position, false);
                break;

            case SharedTypes.UserResource.FRIENDS_POINTS:
                LootManager.addFriendPoints(0, rewardBox.transform.position, false);
                break;
        }
    }

    /// <summary>
    /// Ignored while input is off or a UI press is in progress. Stops the box's own animation and
    /// disables its listener, so the same box cannot be collected twice and CollectAllBoxesC skips
    /// it. Then it plays the collect sound for the reward type and collects.
    /// </summary>
    void OnRewardClick(GameObject go, int index)
    {
        if (!m_inputEnabled)
            return;

        if (UIGlobalEventReceiver.isPressed)
            return;

		Animation animation = go.animation;
		if (animation && animation.isPlaying)
			animation.Stop();

        TouchEventListener tel = go.GetComponent<TouchEventListener>();
        if (tel)
            tel.enabled = false;
        
        if (index >= 0 && index < m_resources.Count)
        {
            ChestData.RewardResource.Instance rewardResoure = m_resources[index] as ChestData.RewardResource.Instance;
            if (rewardResoure != null)
            {
                switch (rewardResoure.Resource)
                {
                    case SharedTypes.UserResource.GOLD:
                        PlaySound(MgSound.COLLECT_REWARD_GOLD);
                        break;
                    
                    case SharedTypes.UserResource.ETHER:
                        PlaySound(MgSound.COLLECT_REWARD_ETHER);
                        break;
                    
                    case SharedTypes.UserResource.LIVES:
                        PlaySound(MgSound.COLLECT_REWARD_HEARTS);
                        break;
                    
                    case SharedTypes.UserResource.FRIENDS_POINTS:
                        PlaySound(MgSound.COLLECT_REWARD_HONOR);
                        break;
                        
                    case SharedTypes.UserResource.CRYSTALS:
                        PlaySound(MgSound.COLLECT_REWARD_CRYSTALS);
                        break;
                    
                    case SharedTypes.UserResource.ETHER_WIND:
                        PlaySound(MgSound.COLLECT_REWARD_ETHERWIND);
                        break;
                }
            }
            else if (m_resources[index] is ChestData.RewardBooster.Instance)
            {
                PlaySound(MgSound.COLLECT_REWARD_CREATURE);
            }
        }

        CollectChest(go, index);
    }

    /// <summary>
    /// Both PlaySound overloads skip silently when no clip is available.
    /// </summary>
    void PlaySound(AudioClip clip)
    {
        if (clip != null)
            m_soundPlayer.Play(clip);
    }

    void PlaySound(MgSound mgSound)
    {
        Audio.Sound sound = GameConst.GetSound(mgSound);
        if (sound != null && sound.AudioClip != null)
            m_soundPlayer.Play(sound.AudioClip);
    }

    /// <summary>
    /// Plain drop: hides the key, chains and locks, shakes the camera and plays Fall with no
    /// follow-up.
    /// </summary>
    void Fall()
    {
        ShowKey(false);
        ShowChains(false);
        ShowLocks(false);

        m_shakeCamera.Action();
        PlayAnimation(AnimType.Fall);
    }

    /// <summary>
    /// Drops the chest; when Fall completes, the lid opens and ShowRewards starts.
    /// </summary>
    void FallAndOpen()
    {
        ShowKey(false);
        ShowChains(false);
        ShowLocks(false);

        m_shakeCamera.Action();
        PlayAnimation(AnimType.Fall, () =>
        {
            PlayAnimation(AnimType.Open);
            StartCoroutine(ShowRewards(m_rewardsAppearanceDelay));
        });
    }

    /// <summary>
    /// Shows MaxKeys locks in key order, with chains on all but Center: MaxKeys 3 gives Center,
    /// Left and Right locks plus Left and Right chains.
    /// </summary>
    void FallWithLocks(Action onComplete = null)
    {
        ShowKey(false);
        ShowChains(false);
        ShowLocks(false);
        for (int i = 0; i < MaxKeys; ++i)
        {
            ShowLock(s_positionsByKeyIndex[i], true);
            if (s_positionsByKeyIndex[i] != LockPos.Center)
                ShowChain(s_positionsByKeyIndex[i], true);
        }

        m_shakeCamera.Action();
        PlayAnimation(AnimType.Fall, onComplete);
    }

    void FallWithLocksAndOpen(Action onComplete = null)
    {
        FallWithLocks(() =>
        {
            // Builds a callback chain: the first OpenLock takes the last key position, each
            // actions[i] opens position Length-2-i and then runs actions[i+1], and the final
            // action opens the chest and shows the rewards. With 3 keys the order is Right, Left,
            // Center, then Open. With 1 key only Center opens; with 0 the chest stays shut and no
            // rewards appear.
            Action[] actions = new Action[MaxKeys];

            if (actions.Length == 0)
                return;
                        
            for (int i = 0; i < actions.Length; ++i)
            {
                if ((i+1) == actions.Length)
                {
                    Action ultimateAction = () =>
                    {
                        Action openComplete = () =>
                        {
                            if (onComplete != null)
                                onComplete();
                        };

                        PlayAnimation(AnimType.Open, openComplete);
                        StartCoroutine(ShowRewards(m_rewardsAppearanceDelay));
                    };

                    actions[i] = ultimateAction;
                }
                else
                {
                    int iCopy = i;
                    actions[i] = () =>
                                 {
                                     OpenLock(s_positionsByKeyIndex[actions.Length - 2 - iCopy], actions[iCopy + 1]);
                                 };
                }
            }

            // The array is already full when this runs, and each entry reads it only later, when
            // its lock clip completes.
            OpenLock(s_positionsByKeyIndex[actions.Length - 1], actions[0]);
        });
    }

    /// <summary>
    /// Center-only sequence: after the drop the key appears and the center lock clip plays, then
    /// the lid opens and the rewards show.
    /// </summary>
    void FallAndOpenCenterLock()
    {
        ShowKey(false);
        ShowChains(false);
        ShowLocks(false);
        ShowLock(LockPos.Center, true);

        m_shakeCamera.Action();
        PlayAnimation(AnimType.Fall, () =>
        {
            ShowKey(true);
            PlayAnimation(AnimType.OpenLock_Center, () =>
            {
                PlayAnimation(AnimType.Open);
                StartCoroutine(ShowRewards(m_rewardsAppearanceDelay));
            });
        });
    }

    /// <summary>
    /// A null onComplete becomes a no-op so the completion lambdas can call it unconditionally.
    /// Side locks start their chain clip and then the lock clip; the second PlayAnimation replaces
    /// the tracked callback, so completion follows the chest's lock clip, not the chain. Left and
    /// Right show the key; the top locks do not.
    /// </summary>
    void OpenLock(LockPos position, Action onComplete = null)
    {
        if (onComplete == null)
            onComplete = () => { };

        switch (position)
        {
            case LockPos.Center:
                ShowKey(true);
                PlayAnimation(AnimType.OpenLock_Center, () =>
                {
                    ShowLock(LockPos.Center, false);
                    ShowKey(false);
                    onComplete();
                });
                break;

            case LockPos.Left:
                ShowKey(true);
                PlayAnimation(AnimType.Chain_Left);
                PlayAnimation(AnimType.OpenLock_Left, () =>
                {
                    ShowChain(LockPos.Left, false);
                    ShowLock(LockPos.Left, false);
                    onComplete();
                });
                break;

            case LockPos.LeftTop:
                PlayAnimation(AnimType.Chain_LeftTop);
                PlayAnimation(AnimType.OpenLock_LeftTop, () =>
                {
                    ShowChain(LockPos.LeftTop, false);
                    ShowLock(LockPos.LeftTop, false);
                    onComplete();
                });
                break;

            case LockPos.Right:
                ShowKey(true);
                PlayAnimation(AnimType.Chain_Right);
                PlayAnimation(AnimType.OpenLock_Right, () =>
                {
                    ShowChain(LockPos.Right, false);
                    ShowLock(LockPos.Right, false);
                    onComplete();
                });
                break;

            case LockPos.RightTop:
                PlayAnimation(AnimType.Chain_RightTop);
                PlayAnimation(AnimType.OpenLock_RightTop, () =>
                {
                    ShowChain(LockPos.RightTop, false);
                    ShowLock(LockPos.RightTop, false);
                    onComplete();
                });
                break;
        }
    }

    /// <summary>
    /// Maps a lock position to its bone; it logs and returns null for values outside the enum.
    /// </summary>
    Transform GetLock(LockPos lockPos)
    {
        switch (lockPos)
        {
            case LockPos.Center:
                return m_lockCenterBone;

            case LockPos.Left:
                return m_lockLeftBone;

            case LockPos.Right:
                return m_lockRightBone;

            case LockPos.LeftTop:
                return m_lockLeftTopBone;

            case LockPos.RightTop:
                return m_lockRightTopBone;
        }

        Debug.LogError(string.Format("Case for {0} not implemented", lockPos));
        return null;
    }

    /// <summary>
    /// Center and unknown values log an error and return null.
    /// </summary>
    Animation GetChain(LockPos position)
    {
        switch(position)
        {
            case LockPos.Left:
                return m_chainLeft;

            case LockPos.LeftTop:
                return m_chainLeftTop;

            case LockPos.Right:
                return m_chainRight;

            case LockPos.RightTop:
                return m_chainRightTop;
        }

        Debug.LogError(string.Format("Case for {0} not implemented", position));
        return null;
    }

    /// <summary>
    /// Chain types have no name here; PlayChainAnimation handles them before PlayAnimation reaches
    /// this.
    /// </summary>
    string GetAnimName(AnimType animType)
    {
        switch (animType)
        {
            case AnimType.Fall:
                return m_fallAnimName;

            case AnimType.Open:
                return m_openAnimName;

            case AnimType.OpenLock_Center:
                return m_openCenterLock;

            case AnimType.OpenLock_Left:
                return m_openLeftLock;

            case AnimType.OpenLock_Right:
                return m_openRightLock;

            case AnimType.OpenLock_LeftTop:
                return m_openLeftTopLock;

            case AnimType.OpenLock_RightTop:
                return m_openRightTopLock;
        }

        Debug.LogError(string.Format("Case for {0} not implemented", animType));
        return string.Empty;
    }

    /// <summary>
    /// Unlisted types fall back to gold, matching the icon fallback in Start.
    /// </summary>
    RewardSettings GetRewardSettings(SharedTypes.UserResource resource)
    {
        switch (resource)
        {
            case SharedTypes.UserResource.GOLD:
                    return m_goldSettings;

            case SharedTypes.UserResource.ETHER:
                    return m_etherSettings;

            case SharedTypes.UserResource.LIVES:
                    return m_heartsSettings;

            case SharedTypes.UserResource.FRIENDS_POINTS:
                    return m_friendPointsSettings;
                    
            case SharedTypes.UserResource.CRYSTALS:
                    return m_crystalsSettings;
                    
            case SharedTypes.UserResource.ETHER_WIND:
                    return m_etherWindSettings;

            default:
                return m_goldSettings;
        }
    }

    /// <summary>
    /// Clips set in the Inspector for chain break, explosion and reward appearance; PlaySound skips
    /// any that are left empty.
    /// </summary>
    [Serializable]
    class Sounds
    {
        [SerializeField]
        private AudioClip m_chainBreak;

        [SerializeField]
        private AudioClip m_explosion;

        [SerializeField]
        private AudioClip m_rewardAppearance;
        
        public AudioClip ChainBreak { get { return m_chainBreak; } }
        public AudioClip Explosion { get { return m_explosion; } }
        public AudioClip RewardAppearance { get { return m_rewardAppearance; } }
    }

    /// <summary>
    /// Assets set in the Inspector for one resource type: the idle particles shown on the box, the
    /// collect effect and the box icon.
    /// </summary>
    [Serializable]
    class RewardSettings
    {
        [SerializeField]
        private GameObject m_fxParticlesPrefab;
        
        [SerializeField]
        private GameObject m_fxCollectPrefab;
        
        [SerializeField]
        private Texture2D m_icon;

        public GameObject FxParticlesPrefab { get { return m_fxParticlesPrefab; } }
        public GameObject FxCollectPrefab { get { return m_fxCollectPrefab; } }
        public Texture2D Icon { get { return m_icon; } }
    }
}
