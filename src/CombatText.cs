/*
 * Plays one floating combat text with an optional particle effect. Fire starts a coroutine that
 * undoes colour, scale and tween changes from a previous use and waits the start delay. It then
 * shows the text facing the camera and either plays an Animation clip for its length or fades,
 * moves and scales the text with tweens. Either way, the text and effect are hidden at the end and
 * onDone receives this instance, which lets a spawner pool it. Two static flags, polled every
 * frame, switch every instance's renderers on or off.
 */
using System.Collections;
using UnityEngine;

public class CombatText : MonoBehaviour
{
    #region Vars

    [SerializeField]
    private BitmapMeshText m_bitmapMesh;

    [SerializeField]
    private GameObject m_effect;

    [SerializeField]
    private float m_startDelay;

    [SerializeField]
    private float m_moveUp = 5f;

    [SerializeField]
    private float m_moveTime = 2f;

    [SerializeField]
    private AnimationCurve m_moveEasyType = TgTween.EaseType.Linear;

    /// <summary>
    /// The fade settings are used only when no Animation clip plays.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private float m_fadeTime = 2f;

    [SerializeField]
    [HideInInspector]
    private float m_fadeDelay;

    [SerializeField]
    [HideInInspector]
    private AnimationCurve m_fadeEasyType = TgTween.EaseType.Linear;

    [SerializeField]
    private bool m_scaleEnabled;

    [SerializeField]
    private float m_scaleTime = 1f;

    [SerializeField]
    private float m_scaleValue = 1.6f;

    [SerializeField]
    private float m_scaleDelay = 0f;

    [SerializeField]
    private AnimationCurve m_scaleEasyType = TgTween.EaseType.Linear;

    /// <summary>
    /// Feeds only GetHeight; it does not scale the text.
    /// </summary>
    [SerializeField]
    private float m_finalTextScale = 1f;

    [SerializeField]
    private bool m_useAnimation;

    [SerializeField]
    private Animation m_animation;

    public Animation Animation
    {
        get
        {
            return m_animation;
        }
    }

    private Transform m_transform;
    private Transform m_bitmapMeshTransform;

    private Color m_startColor = Color.white;
    private Color m_startShadowColor = Color.black;
    private Vector3 m_startTextScale = Vector3.one;
    /// <summary>
    /// Id for the Custom tween that tracks the animation clip's length.
    /// </summary>
    private int m_tgTweenId;
    private ParticleSystem[] m_particles;
    private MeshRenderer[] m_renderers;

    private bool m_visible = true;
    /// <summary>
    /// Every instance starts visible and not hidden by the debug toggle.
    /// </summary>
    static CombatText()
    {
        GlobalVisible = true;
        HiddenFromDebug = false;
    }

    public static bool HiddenFromDebug { get; set; }
    public static bool GlobalVisible { get; set; }
    private Vector3 m_startScale = Vector3.one;

    #endregion Vars

    #region Methods

    #region Public
    /// <summary>
    /// Caches the starting colour, shadow colour and scales so each Fire can restore them, and
    /// hides the text and effect until fired. Renderers and particle systems are gathered including
    /// inactive children, so SetVisible also reaches the switched-off effect.
    /// </summary>
    private void Awake()
    {
        m_tgTweenId = TgTween.GetRandomId();
        m_transform = transform;
        m_bitmapMeshTransform = m_bitmapMesh.transform;
        m_bitmapMesh.gameObject.SetActive(false);
        m_startColor = m_bitmapMesh.Color;
        m_startShadowColor = m_bitmapMesh.ShadowColor;
        m_startTextScale = m_bitmapMesh.transform.localScale;
        m_startScale = m_transform.localScale;

        if (m_effect != null)
            m_effect.SetActive(false);

        if (m_effect != null)
            m_particles = m_effect.GetComponentsInChildren<ParticleSystem>(true);
        m_renderers = GetComponentsInChildren<MeshRenderer>(true);
    }

    public void SetText(string text)
    {
        m_bitmapMesh.Text = text;
    }

    public float GetHeight()
    {
        // World height used by the spawner to stack texts: line count times m_finalTextScale times
        // this object's Y scale, e.g. 2 lines at 1 and 0.5 give 1.
        return BitmapFont.SplitIntoLines(m_bitmapMesh.Text).Count * m_finalTextScale * transform.localScale.y;
    }

    public void Fire(System.Action<CombatText> onDone, bool animateMoveAndScale)
    {
        StartCoroutine(WaitAndFire(onDone, animateMoveAndScale));
    }

    /// <summary>
    /// The spawner calls this before firing so an instance starts from the scale recorded in Awake.
    /// </summary>
    public void SetStartScale()
    {
        m_transform.localScale = m_startScale;
    }

    #endregion Public

    #region Private

    /// <summary>
    /// Toggles renderer components rather than GameObjects, so the coroutine and its tweens keep
    /// running while hidden.
    /// </summary>
    public void SetVisible(bool visible)
    {
        if (m_visible == visible)
            return;

        if(m_renderers != null)
            foreach (var renderer in m_renderers)
                renderer.enabled = visible;

        if (m_particles != null)
            foreach (var particle in m_particles)
                particle.renderer.enabled = visible;

        m_visible = visible;
    }

    private void Update()
    {
        // Either flag hides the text; polling each frame applies flag changes to texts already
        // playing.
        var visible = GlobalVisible && !HiddenFromDebug;
        if (visible != m_visible)
            SetVisible(visible);
    }

    private IEnumerator WaitAndFire(System.Action<CombatText> onDone, bool animateMoveAndScale)
    {
        // Stops tweens from a previous firing so a pooled instance does not keep moving, fading or
        // scaling.
        iTween.Stop(m_bitmapMesh.gameObject);
        TgTween.StopAll(m_bitmapMesh.gameObject.transform);

        if (m_particles != null)
        {
            foreach (var particle in m_particles)
            {
                particle.time = 0f;
            }
        }

        // The fade path drives both alphas to zero and the scale tween changes the text scale, so
        // both are restored before reuse.
        m_bitmapMesh.Color = m_startColor;
        m_bitmapMesh.ShadowColor = m_startShadowColor;
        m_bitmapMesh.transform.localScale = m_startTextScale;

        if (m_startDelay > 0f)
            yield return new WaitForSeconds(m_startDelay);

        // The move tween leaves the text raised in world space; zeroing the local position returns
        // it to this object's origin.
        m_bitmapMeshTransform.localPosition = Vector3.zero;
        if (Camera.main != null)
            m_bitmapMeshTransform.localRotation = Camera.main.transform.rotation;
        m_bitmapMesh.gameObject.SetActive(true);

        if (m_effect != null)
        {
            m_effect.SetActive(true);
            m_effect.transform.localPosition = Vector3.zero;
            if (Camera.main != null)
                m_effect.transform.localRotation = Camera.main.transform.rotation;
        }

        if (m_useAnimation && m_animation != null && m_animation.clip != null)
        {
            m_animation.Rewind();
            m_animation.Play();

            // Runs for the clip's length, turning the text and effect to the battle camera each
            // step, then hides them and calls onDone.
            TgTween.Custom(m_tgTweenId,
                m_animation.clip.length,
                0f,
                false,
                null,
                null,
                (float currentTime, float easeTypeCurveValue) =>
                {
                    if (CameraController.BattleCamera != null)
                    {
                        m_bitmapMeshTransform.rotation = CameraController.BattleCamera.transform.rotation;
                        if (m_effect != null)
                        {
                            m_effect.transform.rotation = CameraController.BattleCamera.transform.rotation;
                        }
                    }
                },
                delegate
                {
                    if (m_bitmapMesh != null)
                        m_bitmapMesh.gameObject.SetActive(false);
                    if (m_effect != null)
                        m_effect.SetActive(false);
                    if (onDone != null)
                        onDone(this);
                });

            // Moves up by m_moveUp in world space. The scale target is absolute, e.g. 1.6 on every
            // axis whatever the starting text scale.
            if (animateMoveAndScale)
            {
                TgTween.MoveTo(m_bitmapMesh.transform,
                               m_bitmapMesh.transform.position + Vector3.up * m_moveUp,
                               m_moveTime,
                               0f,
                               false,
                               Space.World,
                               m_moveEasyType,
                               null,
                               null,
                               null,
                               null,
                               null);

                if (m_scaleEnabled && m_scaleValue > 0f)
                {
                    TgTween.ScaleTo(m_bitmapMesh.transform, Vector3.one * m_scaleValue, m_scaleTime, m_scaleDelay, false, m_scaleEasyType, null, null, null);
                }
            }
        }
        else
        {
            // Without a clip, move and scale always run whatever animateMoveAndScale says, and the
            // fade runs on its own timing.
            TgTween.ValueTo(m_bitmapMesh, "Color.a", 0f, m_fadeTime, m_fadeDelay, false, m_fadeEasyType, null, null, null);
            TgTween.ValueTo(m_bitmapMesh, "ShadowColor.a", 0f, m_fadeTime, m_fadeDelay, false, m_fadeEasyType, null, null, null);

            TgTween.MoveTo(m_bitmapMesh.transform,
                           m_bitmapMesh.transform.position + Vector3.up * m_moveUp,
                           m_moveTime,
                           0f,
                           false,
                           Space.World,
                           m_moveEasyType,
                           null,
                           null,
                           null,
                           () =>
            {
                if (CameraController.BattleCamera != null)
                {
                    m_bitmapMeshTransform.rotation = CameraController.BattleCamera.transform.rotation;
                    if (m_effect != null)
                    {
                        m_effect.transform.rotation = CameraController.BattleCamera.transform.rotation;
                    }
                }
            },
                           () =>
            {
                // Completion comes from the move tween, so m_moveTime sets how long the text is
                // shown, and a fade longer than the move is cut off here.
                m_bitmapMesh.gameObject.SetActive(false);
                if (m_effect != null)
                    m_effect.SetActive(false);
                if (onDone != null)
                    onDone(this);
            });

            if (m_scaleEnabled && m_scaleValue > 0f)
            {
                TgTween.ScaleTo(m_bitmapMesh.transform, Vector3.one * m_scaleValue, m_scaleTime, m_scaleDelay, false, m_scaleEasyType, null, null, null);
            }
        }
    }

    #endregion Private

    #endregion Methods
}
