/*
 * Drives one displayed chest reward. Awake makes sure the mesh has a BoxCollider and a
 * TouchEventListener, gathers the six glory effects and six labels into two lists, and sets render
 * queues. Callers then choose the content with SetResource (one glow plus a count label),
 * SetCreature (reparents a unit bubble or booster under the mesh and hides the mesh), SetIcon or
 * CreateEffect, and call PlayAnimation to run the appearance clip and then levitation. The hide
 * helpers iterate the lists filled in Awake, so the content setters only hide anything after Awake
 * has run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChestRewardBehaviour : MonoBehaviour
{
    [SerializeField] private Renderer m_meshRenderer = null;

    [SerializeField] private Animation m_appearance = null;
    [SerializeField] private Animation m_levitation = null;

    [SerializeField] private GameObject m_gloryGoldEffect = null;
    [SerializeField] private GameObject m_gloryEtherEffect = null;
    [SerializeField] private GameObject m_gloryHeartEffect = null;
    [SerializeField] private GameObject m_gloryFriendPointsEffect = null;
    [SerializeField] private GameObject m_gloryCrystalsEffect = null;
    [SerializeField] private GameObject m_gloryEtherWindEffect = null;

    [SerializeField] private BitmapMeshText m_goldLabel = null;
    [SerializeField] private BitmapMeshText m_etherLabel = null;
    [SerializeField] private BitmapMeshText m_heartLabel = null;
    [SerializeField] private BitmapMeshText m_friendPointsLabel = null;
    [SerializeField] private BitmapMeshText m_crystalsLabel = null;
    [SerializeField] private BitmapMeshText m_etherWindLabel = null;

    private TouchEventListener m_touchEventListener = null;
    /// <summary>
    /// Null until Awake; callers use it to react to touches on the chest collider.
    /// </summary>
    public TouchEventListener TouchEventListener { get { return m_touchEventListener; } }

    private BoxCollider m_collider;

    /// <summary>
    /// Filled with reward index and count. For example, index 2 and count 5 give "fx_revard02_[5]".
    /// The 0 is literal, so index 12 gives "fx_revard012_[...]". A clip with that exact name must
    /// exist on m_appearance.
    /// </summary>
    private readonly string RewardAnimationTemplate = "fx_revard0{0}_[{1}]";

    /// <summary>
    /// 3000 is where Unity's Transparent queue starts; both values are set on material instances in
    /// Awake.
    /// </summary>
    [SerializeField] private int m_rewardMeshRenderQueue = 3000;
    [SerializeField] private int m_gloryEffectRenderQueue = 3000;

    private List<GameObject> m_gloryEffects = new List<GameObject>();
    private List<GameObject> m_labels = new List<GameObject>();

    private void Awake()
    {
        // The collider lives on the mesh's object. If none exists, one is added with a local size
        // of 2.15 on each axis.
        m_collider = m_meshRenderer.GetComponent<BoxCollider>();
        if (m_collider == null)
        {
            m_collider = m_meshRenderer.gameObject.AddComponent<BoxCollider>();
            m_collider.size = 2.15f * Vector3.one;
        }

        // The listener goes on the collider's object so touches on that collider reach it.
        m_touchEventListener = m_collider.GetComponent<TouchEventListener>();
        if (m_touchEventListener == null)
        {
            m_touchEventListener = m_collider.gameObject.AddComponent<TouchEventListener>();
        }

        // The order of these lists matters to nothing; they are only iterated to hide everything
        // before new content is shown.
        m_gloryEffects.Add(m_gloryGoldEffect);
        m_gloryEffects.Add(m_gloryEtherEffect);
        m_gloryEffects.Add(m_gloryHeartEffect);
        m_gloryEffects.Add(m_gloryFriendPointsEffect);
        m_gloryEffects.Add(m_gloryCrystalsEffect);
        m_gloryEffects.Add(m_gloryEtherWindEffect);

        // Every label must be assigned, since its gameObject is read here.
        m_labels.Add(m_goldLabel.gameObject);
        m_labels.Add(m_etherLabel.gameObject);
        m_labels.Add(m_heartLabel.gameObject);
        m_labels.Add(m_friendPointsLabel.gameObject);
        m_labels.Add(m_crystalsLabel.gameObject);
        m_labels.Add(m_etherWindLabel.gameObject);

        // Set Queue to Mesh and Glory Effects
        m_meshRenderer.material.renderQueue = m_rewardMeshRenderQueue;

        // Reading .material gives each effect its own copy, so the queue change does not touch
        // shared assets.
        foreach (GameObject gloryEffect in m_gloryEffects)
        {
            if (gloryEffect != null && gloryEffect.renderer != null)
            {
                gloryEffect.renderer.material.renderQueue = m_gloryEffectRenderQueue;
            }
        }
    }

    public void SetIcon(Texture2D icon)
    {
        m_meshRenderer.material.mainTexture = icon;
    }

    /// <summary>
    /// A null prefab is ignored. The instance sits at the mesh origin with identity rotation and
    /// scale, so it follows the chest. No reference is kept.
    /// </summary>
    public void CreateEffect(GameObject prefab)
    {
        if (prefab == null)
            return;

        GameObject effect = Instantiate(prefab) as GameObject;
        effect.transform.parent = m_meshRenderer.transform;
        effect.transform.localPosition = Vector3.zero;
        effect.transform.localRotation = Quaternion.identity;
        effect.transform.localScale = Vector3.one;
    }
    
    public void PlayAnimation(int rewardIndex, int rewardCount)
    {
        StartCoroutine(PlayAnimationC(rewardIndex, rewardCount));
    }

    /// <summary>
    /// Everything is hidden first, then one glow is enabled. Its label shows only for a positive
    /// count: GOLD with 0 gives a glow and no number. Unlisted resources get the gold glow and no
    /// label.
    /// </summary>
    public void SetResource(SharedTypes.UserResource resource, int count)
    {
        HideAllGloryEffects();
        HideAllLabels();

        switch (resource)
        {
            case SharedTypes.UserResource.GOLD:
                m_gloryGoldEffect.SetActive(true);
                SetResourceLabel(m_goldLabel, count);
                break;

            case SharedTypes.UserResource.ETHER:
                m_gloryEtherEffect.SetActive(true);
                SetResourceLabel(m_etherLabel, count);
                break;

            case SharedTypes.UserResource.LIVES:
                m_gloryHeartEffect.SetActive(true);
                SetResourceLabel(m_heartLabel, count);
                break;

            case SharedTypes.UserResource.FRIENDS_POINTS:
                m_gloryFriendPointsEffect.SetActive(true);
                SetResourceLabel(m_friendPointsLabel, count);
                break;

            case SharedTypes.UserResource.CRYSTALS:
                m_gloryCrystalsEffect.SetActive(true);
                SetResourceLabel(m_crystalsLabel, count);
                break;

            case SharedTypes.UserResource.ETHER_WIND:
                m_gloryEtherWindEffect.SetActive(true);
                SetResourceLabel(m_etherWindLabel, count);
                break;

            default:
                m_gloryGoldEffect.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Passes float.MaxValue as the auto-loot delay, parents the bubble at the mesh origin with the
    /// given uniform scale, and hides the chest mesh.
    /// </summary>
    public void SetCreature(UnitBubbleController unitBubble, float scale)
    {
        HideAllGloryEffects();
        HideAllLabels();

        unitBubble.setAutoLootDelay(float.MaxValue);
        
        unitBubble.transform.parent = m_meshRenderer.transform;
        m_meshRenderer.enabled = false;
        unitBubble.transform.localPosition = Vector3.zero;
        unitBubble.transform.localScale = Vector3.one * scale;

        // The position clip is stopped and the position is zeroed again, because a playing clip
        // can have moved the bubble off the mesh centre.
        if (unitBubble.PositionAnimation != null)
        {
            unitBubble.PositionAnimation.playAutomatically = false;
            unitBubble.PositionAnimation.Stop();
            unitBubble.transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// The booster gets an identity local transform. Only its root takes this object's layer; its
    /// children keep their own layers.
    /// </summary>
    public void SetCreature(GameObject booster, float scale)
    {
        HideAllGloryEffects();
        HideAllLabels();

        booster.transform.parent = m_meshRenderer.transform;
        m_meshRenderer.enabled = false;
        booster.transform.localPosition = Vector3.zero;
        booster.transform.localRotation = Quaternion.identity;
        booster.transform.localScale = Vector3.one;

        booster.layer = gameObject.layer;
    }

    /// <summary>
    /// Waits one frame after Play before polling isPlaying, then polls each frame. Levitation
    /// starts with its default clip once appearance ends.
    /// </summary>
    private IEnumerator PlayAnimationC(int rewardIndex, int rewardCount)
    {
        string animName = string.Format(RewardAnimationTemplate, rewardIndex, rewardCount);
        m_appearance.Play(animName);

        yield return null;
        while (m_appearance.isPlaying)
        {
            yield return null;
        }

        m_levitation.Play();
    }


    /// <summary>
    /// Zero or negative values hide the label; for example, -3 hides it and 7 shows "7".
    /// </summary>
    private void SetResourceLabel(BitmapMeshText label, int value)
    {
        if (value > 0)
        {
            label.gameObject.SetActive(true);
            label.Text = value.ToString();
        }
        else
        {
            label.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// No null check here, so every glory effect must be assigned before SetResource or SetCreature
    /// runs.
    /// </summary>
    private void HideAllGloryEffects()
    {
        foreach (GameObject gloryEffect in m_gloryEffects)
        {
            gloryEffect.SetActive(false);
        }
    }

    private void HideAllLabels()
    {
        foreach (GameObject label in m_labels)
        {
            label.SetActive(false);
        }
    }
}
