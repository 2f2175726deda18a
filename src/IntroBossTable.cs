/*
 * Stores per-intro settings in a ScriptableObject as parallel serialized lists, where the entry at
 * index i of each list belongs to the key at m_keys[i]. Key lookups go through getIndex, a linear
 * IndexOf, and the ByKey and ByKeyIndex accessors read or write the entries at that index. New
 * keys get a full set of default rows from AddNewKeyWithDefaultData, helper clips are padded on
 * demand, and removals drop the same index from the lists. The enabled asset registers itself as
 * the shared Instance, which also carries scene-wide camera, island and sphere values.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class IntroBossTable : ScriptableObject
{
   /// <summary>
   /// Template for the first wow-text entry of a new key; AddNewKeyWithDefaultData adds Clone() of
   /// it, never the static object itself.
   /// </summary>
   private static readonly DelayedWowText defaultDelayedWowText = new DelayedWowText(
      0f,
      "Boss",
      20f,
      20f,
      1,
      0
      );

   /// <summary>
   /// Template for coupled boss animation entries, used through Clone() both for a new key's first
   /// entry and by AddBossAnimByKeyIndex.
   /// </summary>
   private static readonly CoupledAnimations defaultCoupledAnim = new CoupledAnimations(
      Veltelix.Battle.UnitAnim.Idle,
      string.Empty,
      string.Empty,
      0,
      0, 
      false,
      false
      );

   /// <summary>
   /// Per-key defaults that AddNewKeyWithDefaultData appends to the start-time, ground fx delay and
   /// ability delay lists.
   /// </summary>
   private static readonly float defaultBossStartTime = 1;
   private static readonly float defaultGroundFxStartTime = 2;
   private static readonly float defaultAbilityWindowDelay = 0;

   /// <summary>
   /// Default ground fx placement for new keys; Vector3 is a struct, so each list entry holds its
   /// own value.
   /// </summary>
   private static readonly Vector3 defaultGroundFxPosition = new Vector3(12,0,0);
   private static readonly Vector3 defaultGroundFxScale = Vector3.one;
   
   
   [SerializeField]private float m_sphereDuration;
   [SerializeField]private AnimationCurve m_animCurve;
   
   [SerializeField] private float m_sphereRadius;
   [SerializeField] private float m_finalIslandScale;
   
   [SerializeField]private MgSphereController m_globe;
   
   [SerializeField]private GameObject m_background;
   [SerializeField]private GameObject m_bossText;
   [SerializeField]private GameObject m_bossAbilities;
   [SerializeField]private GameObject m_groundFx;
   
   [SerializeField]private Vector3 m_bossPosition = new Vector3(12f, 0f, 0f);
   
   /// <summary>
   /// Master key list whose positions define the row in every parallel list below; AddNewKey and
   /// AddNewRef refuse keys already present, so IndexOf finds one row per key.
   /// </summary>
   [SerializeField]private List<string> m_keys = new List<string>();
   [SerializeField]private List<float> m_abilities_delays = new List<float>();
   [SerializeField]private List<float> m_ground_fx_delays = new List<float>();
   [SerializeField]private List<Vector3> m_ground_fx_position = new List<Vector3>();
   [SerializeField]private List<Vector3> m_ground_fx_scale = new List<Vector3>();
   /// <summary>
   /// AddNewKeyWithDefaultData does not extend this list, so it can be shorter than m_keys;
   /// GetHelperClipByKey pads it with nulls before indexing.
   /// </summary>
   [SerializeField]private List<AnimationClip> m_helperAnimations = new List<AnimationClip>();
   
   [SerializeField]private List<AnimationClip> m_animations = new List<AnimationClip>();
   [SerializeField]private List<float> m_bossStartTimes = new List<float>();
   /// <summary>
   /// Each key owns a list of wow texts and a list of coupled animations; Unity does not serialize
   /// a list of lists, so the inner lists sit in the wrapper classes below.
   /// </summary>
   [SerializeField]private List<DelayedWowTextListWrapper> m_wowTexts = new List<DelayedWowTextListWrapper>();
   [SerializeField]private List<CoupledAnimationsListWrapper> m_bossAnims = new List<CoupledAnimationsListWrapper>();
   
   /// <summary>
   /// Scene-wide starting values shared by all keys rather than stored per key.
   /// </summary>
   [SerializeField]private Vector3 m_cameraStartPos = new Vector3(24.4f, 12.2f, 0);
   [SerializeField]private Vector3 m_cameraStartRot = new Vector3(20, 90, 0);
   [SerializeField]private float m_cameraStartFov = 65;
   [SerializeField]private Vector3 m_islandStartPos = new Vector3(48f, 8f, 0);
   
   [System.Serializable]
   private class DelayedWowTextListWrapper
   {
      [SerializeField]private List<DelayedWowText> m_list = new List<DelayedWowText>();

      public List<DelayedWowText> list
      {
         get { return m_list; }
         set { m_list = value; }
      }
   }

   [System.Serializable]
   private class CoupledAnimationsListWrapper
   {
      [SerializeField] private List<CoupledAnimations> m_list = new List<CoupledAnimations>();

      public List<CoupledAnimations> list
      {
         get { return m_list; }
         set { m_list = value; }
      }
   }
   
   /// <summary>
   /// Set by OnEnable; the getter calls DataLoader.Run(false) on every access and then returns the
   /// asset that registered last.
   /// </summary>
   private static IntroBossTable _instance = null;
   public static IntroBossTable Instance{
      get
      {
         DataLoader.Run(false);
         return _instance;
      }
   }

   /// <summary>
   /// With more than one table asset enabled, the last one to enable wins; the warning only reports
   /// the replacement.
   /// </summary>
   private void OnEnable()
   {
      if (_instance != null)
      {
         Debug.LogWarning("IntroBossTable already exist. Replace value.");
      }
      
      _instance = this;
   }

   public List<string> keys{
      get { return m_keys; }
   }

   public MgSphereController globe
   {
      get { return m_globe; }
      set { m_globe = value; }
   }

   public GameObject background
   {
      get { return m_background; }
      set { m_background = value; }
   }

   public GameObject bossText
   {
      get { return m_bossText; }
      set { m_bossText = value; }
   }

   public GameObject bossAbilities
   {
      get { return m_bossAbilities; }
      set { m_bossAbilities = value; }
   }

   public GameObject groundFx
   {
      get { return m_groundFx; }
      set { m_groundFx = value; }
   }

   public Vector3 bossPosition
   {
      get { return m_bossPosition; }
      set { m_bossPosition = value; }
   }

   public Vector3 cameraStartPos
   {
      get { return m_cameraStartPos; }
      set { m_cameraStartPos = value; }
   }

   public Vector3 cameraStartRot
   {
      get { return m_cameraStartRot; }
      set { m_cameraStartRot = value; }
   }

   public Vector3 islandStartPos
   {
      get { return m_islandStartPos; }
      set { m_islandStartPos = value; }
   }

   public float cameraStartFov
   {
      get { return m_cameraStartFov; }
      set { m_cameraStartFov = value; }
   }

   public float finalScale
   {
      get { return m_finalIslandScale; }
      set { m_finalIslandScale = value; }
   }

   public AnimationCurve animCurve
   {
      get { return m_animCurve; }
      set { m_animCurve = value; }
   }

   public float sphereDuration
   {
      get { return m_sphereDuration; }
      set { m_sphereDuration = value; }
   }

   /// <summary>
   /// Upserts the clip for a key: an existing key has its clip replaced at the same index, while a
   /// new key is appended to m_keys and m_animations only, and the other parallel lists are not
   /// extended here.
   /// </summary>
   public void AddNewRef(string introName, AnimationClip animClip)
   {
      if (m_keys.Contains(introName))
      {
         int idx = m_keys.IndexOf(introName);
         m_animations.RemoveAt(idx);
         m_animations.Insert(idx, animClip);
      }
      else
      {
         m_keys.Add(introName);
         m_animations.Add(animClip);
      }
      
   }

   /// <summary>
   /// Removes the key and clip, and the last entry of each other parallel list that has one. Throws on an
   /// empty table because the index would be -1.
   /// </summary>
   public void RemoveLast()
   {
      int idx = m_keys.Count-1;
      m_keys.RemoveAt(idx);
      m_animations.RemoveAt(idx);
      // These lists may be shorter than m_keys, so a row is removed only if one exists at idx.
      // Example: with 4 keys and 2 helper clips, idx is 3 and the helper list is left as it is.
      RemoveAtIfPresent(m_bossStartTimes, idx);
      RemoveAtIfPresent(m_wowTexts, idx);
      RemoveAtIfPresent(m_bossAnims, idx);
      RemoveAtIfPresent(m_abilities_delays, idx);
      RemoveAtIfPresent(m_ground_fx_delays, idx);
      RemoveAtIfPresent(m_ground_fx_position, idx);
      RemoveAtIfPresent(m_ground_fx_scale, idx);
      RemoveAtIfPresent(m_helperAnimations, idx);
   }

   /// <summary>
   /// Bounds-checked RemoveAt; an out-of-range index, including -1, leaves the list unchanged.
   /// </summary>
   private static void RemoveAtIfPresent<T>(List<T> list, int idx)
   {
      if (idx >= 0 && idx < list.Count)
      {
         list.RemoveAt(idx);
      }
   }

   /// <summary>
   /// An unknown key gives -1 and RemoveAt throws. Delays, ground fx lists and helper clips are
   /// removed here where the list has an entry at that index.
   /// </summary>
   public void RemoveAtKey(string s)
   {
      int idx = getIndex(s);
      
      m_keys.RemoveAt(idx);
      m_animations.RemoveAt(idx);
      // Start times, wow texts and boss animations are expected to have a row for every key, so
      // they are removed without the bounds check.
      m_bossStartTimes.RemoveAt(idx);
      m_wowTexts.RemoveAt(idx);
      m_bossAnims.RemoveAt(idx);
      RemoveAtIfPresent(m_abilities_delays, idx);
      RemoveAtIfPresent(m_ground_fx_delays, idx);
      RemoveAtIfPresent(m_ground_fx_position, idx);
      RemoveAtIfPresent(m_ground_fx_scale, idx);
      RemoveAtIfPresent(m_helperAnimations, idx);
   }

   /// <summary>
   /// Clears every parallel list.
   /// </summary>
   public void RemoveAll()
   {
      m_keys.Clear();
      m_animations.Clear();
      m_wowTexts.Clear();
      m_bossStartTimes.Clear();
      m_bossAnims.Clear();
      m_abilities_delays.Clear();
      m_ground_fx_delays.Clear();
      m_ground_fx_position.Clear();
      m_ground_fx_scale.Clear();
      m_helperAnimations.Clear();
   }

   public AnimationClip GetHelperClipByKey(string s)
   {
      int idx = getIndex(s);

      if (idx < 0)
      {
         return null;
      }

      // Pads the helper list with nulls up to the key count. Example: 5 keys and 3 helper clips
      // give missing = 2, two nulls are appended, and index 4 is then valid. This getter therefore
      // changes the serialized list.
      if (m_helperAnimations.Count < m_keys.Count)
      {
         int missing = m_keys.Count - m_helperAnimations.Count;
         for (int i = 0; i < missing; i++)
         {
             m_helperAnimations.Add(null);
         }
      }
      return m_helperAnimations[idx];
   }

   public AnimationClip GetClipByKey(string s)
   {
      int idx = getIndex(s);
      
      if (idx < 0)
      {
          return null;
      }
      return m_animations[idx];
   }

   /// <summary>
   /// The key must exist: getIndex returns -1 for an unknown key and the list indexer throws
   /// ArgumentOutOfRangeException.
   /// </summary>
   public void SetClipByKey(string s, AnimationClip aClip)
   {
      m_animations[getIndex(s)] = aClip;
   }
   
   public void SetHelperClipByKey(string s, AnimationClip aClip)
   {
      // Pads through the getter first so the helper list is long enough for the index.
      GetHelperClipByKey(s);
      m_helperAnimations[getIndex(s)] = aClip;
   }

   private int getIndex(string s)
   {
      return m_keys.IndexOf(s);
   }

   /// <summary>
   /// Like the other plain getters and setters below, these index directly, so the key must exist
   /// and the list must have a row at its index.
   /// </summary>
   public void SetAbilityDelayByKey(string s, float newDelay)
   {
      m_abilities_delays[getIndex(s)] = newDelay;
   }
   public float GetAbilityDelayByKey(string s)
   {
      return m_abilities_delays[getIndex(s)];
   }
   
   public void SetGroundFxDelayByKey(string s, float newDelay)
   {
      m_ground_fx_delays[getIndex(s)] = newDelay;
   }
   public float GetGroundFxDelayByKey(string s)
   {
      return m_ground_fx_delays[getIndex(s)];
   }

   public void SetGroundFxPositionByKey(string s, Vector3 newPos)
   {
      m_ground_fx_position[getIndex(s)] = newPos;
   }
   public Vector3 GetGroundFxPositionByKey(string s)
   {
      return m_ground_fx_position[getIndex(s)];
   }

   public void SetGroundFxScaleByKey(string s, Vector3 newScale)
   {
      m_ground_fx_scale[getIndex(s)] = newScale;
   }
   public Vector3 GetGroundFxScaleByKey(string s)
   {
      return m_ground_fx_scale[getIndex(s)];
   }

   /// <summary>
   /// Unlike the plain getters, an unknown key gives a start time of 0 instead of throwing.
   /// </summary>
   public float GetStartTimeByKey(string s)
   {
      int idx = getIndex(s);
      if (idx < 0)
      {
         return 0;
      }
      return m_bossStartTimes[idx];
   }

   public void SetTimeByKey(string s, float newTime)
   {
      m_bossStartTimes[getIndex(s)] = newTime;
   }

   /// <summary>
   /// Adds the key alone; matching rows in the parallel lists have to be appended separately, as
   /// AddNewKeyWithDefaultData does.
   /// </summary>
   public bool AddNewKey(string s)
   {
      if (m_keys.Contains(s))
      {
         Debug.LogError("Key already exist!");
         return false;
      }

       m_keys.Add(s);
      return true;
   }

   public List<CoupledAnimations> GetBossAnimsByKey(string s)
   {
      int idx =getIndex(s);
      if (idx < 0)
      {
         // Falls back to the "default" intro; if "default" is itself missing an empty list is
         // returned.
         if (s == "default")
         {
            return new List<CoupledAnimations>();
         }
         return GetBossAnimsByKey("default");
      }
      // Returns the stored list itself, so changes made by the caller change the table.
      return m_bossAnims[idx].list;
   }

   public CoupledAnimations GetBossAnimByKeyIndex(string s, int index)
   {
      // The index must lie within the key's coupled animation list.
      return m_bossAnims[getIndex(s)].list[index];
   }

   public void SetBossAnimByKeyIndex(string s, int index, Veltelix.Battle.UnitAnim anim)
   {
      // CoupledAnimations is modified in place through the indexer, so the new value is stored
      // without reassigning the list element.
      m_bossAnims[getIndex(s)].list[index].animation = anim;
   }

   /// <summary>
   /// Appends Clone() of the default entry; an unknown key is ignored rather than throwing.
   /// </summary>
   public void AddBossAnimByKeyIndex(string s)
   {
      int idx  = getIndex(s);
      if (idx < 0)
      {
         return;
      }

      m_bossAnims[idx].list.Add(defaultCoupledAnim.Clone());
   }
   
   public bool IsKeyExist(string s)
   {
      if (getIndex(s) < 0)
      {
         return false;
      }
      return true;
   }

   public void RemoveLastCoupledAnimByKey(string s)
   {
      int idx = getIndex(s);
      // At least one coupled animation always remains: with 3 entries the one at index 2 is
      // removed, while with 1 entry an error is logged and nothing changes.
      int anims = m_bossAnims[getIndex(s)].list.Count;
      if (anims <2)
      {
         Debug.LogError("Could not delete last element");
         return;
      }

      m_bossAnims[idx].list.RemoveAt(anims-1);
   }

   public void SetBossEffectByKeyIndex(string s, int index, string prefabName)
   {
      m_bossAnims[getIndex(s)].list[index].effectPrefabName = prefabName;
   }

   public void SetBossEffectTimeByKeyIndex(string s , int index, float time)
   {
      m_bossAnims[getIndex(s)].list[index].effectTime = time;
   }
   public void SetBossCoupledAnimByKeyIndex(string s , int index, Veltelix.Battle.UnitAnim anim, string prefabName, float time)
   {
      // Sets the three fields one after another, each call doing its own key lookup.
      SetBossAnimByKeyIndex(s,index,anim);
      SetBossEffectByKeyIndex(s,index,prefabName);
      SetBossEffectTimeByKeyIndex(s,index,time);
   }

   public void SetAdditionalPrefabByKeyIndex(string s, int index, string prefabName)
   {
      m_bossAnims[getIndex(s)].list[index].addEffectPrefabName = prefabName;
   }
   
   public void SetIsSelfRecieverPlayedByKeyIndex(string s, int index, bool newValue)
   {
      m_bossAnims[getIndex(s)].list[index].playReceiver = newValue;
   }

   /// <summary>
   /// Nothing is added when AddNewKey refuses a duplicate. Otherwise one row goes to each list
   /// except m_helperAnimations: a null clip, one default wow text, one default coupled animation,
   /// and the default times, delay, position and scale.
   /// </summary>
   public void AddNewKeyWithDefaultData(string s)
   {
      if (AddNewKey(s))
      {
         m_animations.Add(null);
         DelayedWowTextListWrapper temp = new DelayedWowTextListWrapper();
         temp.list.Add(defaultDelayedWowText.Clone());
         m_wowTexts.Add(temp);
         CoupledAnimationsListWrapper temp2 = new CoupledAnimationsListWrapper();
         temp2.list.Add(defaultCoupledAnim.Clone());
         m_bossAnims.Add(temp2);
         m_bossStartTimes.Add(defaultBossStartTime);
         m_abilities_delays.Add(defaultAbilityWindowDelay);
         m_ground_fx_delays.Add(defaultGroundFxStartTime);
         m_ground_fx_position.Add(defaultGroundFxPosition);
         m_ground_fx_scale.Add(defaultGroundFxScale);
      }
   }

   /// <summary>
   /// These write the additional-effect fields of an existing entry; both the key and the index
   /// must be valid.
   /// </summary>
   public void SetAddBossEffectTimeByKeyIndex(string currKey, int j, float p)
   {
      m_bossAnims[getIndex(currKey)].list[j].addEffectTime = p;
   }

   public void SetAddIsSelfRecieverPlayedByKeyIndex(string currKey, int j, bool p)
   {
      m_bossAnims[getIndex(currKey)].list[j].addPlayReceiver = p;
   }
}
