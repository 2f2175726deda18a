using Common;
using System.Collections.Generic;
using UnityEngine;

namespace Veltelix.Battle
{
	/// <summary>
	/// Mark effect
	/// This script needs to be placed on the mark effect prefab.
	/// </summary>
	public class MarkEffect : BuffBehaviour
	{
        /// <summary>
        /// For debug
        /// </summary>
        [SerializeField] bool m_debugFadeIn;
        [SerializeField] bool m_debugFadeOut;

        /// <summary>
        /// Renderers in the object
        /// </summary>
        MeshRenderer[] m_renderers;

        /// <summary>
        /// Particles in the object
        /// </summary>
        ParticleSystem[] m_particles;

        /// <summary>
        /// The alpha that will be set when FadeOut is called
        /// </summary>
        [SerializeField] float m_fadeOutAlpha = 0.2f;

        /// <summary>
        /// The time that fade out will take
        /// </summary>
        [SerializeField] float m_fadeOutTime = 0.3f;

        /// <summary>
        /// The ease type for fade out
        /// </summary>
        [SerializeField] AnimationCurve m_fadeOutEaseType = TgTween.EaseType.Linear;

        /// <summary>
        /// The alpha that will be set when FadeIn is called
        /// </summary>
        [SerializeField] float m_fadeInAlpha = 1.0f;

        /// <summary>
        /// The time that fade in will take
        /// </summary>
        [SerializeField] float m_fadeInTime = 0.3f;

        /// <summary>
        /// The ease type for fade in
        /// </summary>
        [SerializeField] AnimationCurve m_fadeInEaseType = TgTween.EaseType.Linear;

        /// <summary>
        /// The alpha of the mark
        /// </summary>
        float m_alpha = 1.0f;

        /// <summary>
        /// Materials
        /// </summary>
        List<Material> m_materials = new List<Material>();

        /// <summary>
        /// Awake
        /// </summary>
        void Awake()
		{
            // Inactive children are included, so marks whose parts start hidden are still faded
            // and toggled by Appear and Disappear.
            m_renderers = GetComponentsInChildren<MeshRenderer>(true);
            m_particles = GetComponentsInChildren<ParticleSystem>(true);

            // Inspector values are clamped once here; a fade alpha above 1 or a negative duration
            // set in the editor cannot reach the tweens.
            m_fadeOutAlpha = Mathf.Clamp01(m_fadeOutAlpha);
            m_fadeOutTime = Mathf.Clamp(m_fadeOutTime, 0, float.MaxValue);
            m_fadeOutEaseType = TgTween.ValidateEaseTypeCurve(m_fadeOutEaseType);

            m_fadeInAlpha = Mathf.Clamp01(m_fadeInAlpha);
            m_fadeInTime = Mathf.Clamp(m_fadeInTime, 0, float.MaxValue);
            m_fadeInEaseType = TgTween.ValidateEaseTypeCurve(m_fadeInEaseType);

            // Reading renderer.material gives each renderer its own material instance, so fading
            // one mark does not change others sharing the asset; those instances are destroyed in
            // OnDestroy.
            foreach(MeshRenderer renderer in m_renderers)
            {
                // Only materials with a colour property are kept, because the Alpha setter writes
                // nothing else; a renderer without one stays fully opaque.
                if (renderer.material.HasProperty("_Color") || renderer.material.HasProperty("_TintColor"))
                {
                    m_materials.Add(renderer.material);
                }
            }

            foreach(ParticleSystem particle in m_particles)
            {
                if (particle.renderer != null)
                {
                    if (particle.renderer.material.HasProperty("_Color") || particle.renderer.material.HasProperty("_TintColor"))
                    {
                        m_materials.Add(particle.renderer.material);
                    }
                }
            }

			return;
		}

        /// <summary>
        /// Alpha
        /// </summary>
        public float Alpha {
            get { return m_alpha; }
            set
            {
                // The early return compares the raw value before clamping, so setting 1.5 while
                // alpha is 1 still walks every material once.
                if (m_alpha == value)
                {
                    return;
                }

                // Alpha is kept in 0..1 whatever the tween or caller passes.
                m_alpha = Mathf.Clamp01(value);
                foreach (Material material in m_materials)
                {
                    // Set alpha to all materials
                    if (material.HasProperty("_Color"))
                    {
                        Color color = (Color)material.GetColor("_Color");
                        color.a = m_alpha;
                        material.SetColor("_Color", color);
                    }

                    // Both properties are written when both exist, so shaders using either tint
                    // fade together.
                    if (material.HasProperty("_TintColor"))
                    {
                        Color color = material.GetColor("_TintColor");
                        color.a = m_alpha;
                        material.SetColor("_TintColor", color);
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Appear
        /// </summary>
        public override void Appear()
        {
            // Set up the initial alpha
            Alpha = 0;

            // Make all the renderers visible
            foreach(MeshRenderer renderer in m_renderers)
            {
                renderer.enabled = true;
            }

            // Make all the particles visible
            foreach (ParticleSystem particle in m_particles)
            {
                if (particle.renderer != null)
                {
                    particle.renderer.enabled = true;
                }
            }

            // Fade in
            FadeIn();
        }

        /// <summary>
        /// Disappear
        /// </summary>
        public override void Disappear()
        {
            // Renderers are switched off only once the fade to zero completes; if another tween
            // replaces this one first, the mark stays visible.
            TgTween.ValueTo(
                this,
                "Alpha",
                0,
                m_fadeOutTime,
                0,
                false,
                m_fadeOutEaseType,
                onComplete: () =>
                {
                    // Make all the renderers invisible
                    foreach (MeshRenderer renderer in m_renderers)
                    {
                        renderer.enabled = false;
                    }

                    // Make all the particles invisible
                    foreach (ParticleSystem particle in m_particles)
                    {
                        if (particle.renderer != null)
                        {
                            particle.renderer.enabled = false;
                        }
                    }
                    return;
                }
            );

            return;
        }

        /// <summary>
        /// Fade in
        /// </summary>
        public void FadeIn()
        {
            TgTween.ValueTo(
                this,
                "Alpha",
                m_fadeInAlpha,
                m_fadeInTime,
                0,
                false,
                m_fadeInEaseType
            );

            return;
        }

        /// <summary>
        /// Fade out
        /// </summary>
        public void FadeOut()
        {
            TgTween.ValueTo(
                this,
                "Alpha",
                m_fadeOutAlpha,
                m_fadeOutTime,
                0,
                false,
                m_fadeOutEaseType
            );

            return;
        }

        /// <summary>
        /// Set alpha
        /// </summary>
        public void SetAlpha(float value, float time)
        {
            // The target is clamped to 0..1 and a negative time becomes 0, which snaps the alpha
            // at once.
            value = Mathf.Clamp01(value);
            if (time < 0)
            {
                time = 0;
            }

            TgTween.ValueTo(
                this,
                "Alpha",
                value,
                time
            );

            return;
        }

        /// <summary>
        /// Fade out when the target starts to attack
        /// </summary>
        public override void OnAttackBegin()
        {
            // Unit starts attacking
            FadeOut();

            return;
        }

        /// <summary>
        /// Fade in when the target finishes attacking
        /// </summary>
        public override void OnAttackEnd()
        {
            // Unit finishes attacking
            FadeIn();

            return;
        }

        /// <summary>
        /// Update
        /// </summary>
        void Update()
		{
		}

        /// <summary>
        /// Destroyed
        /// </summary>
        void OnDestroy()
        {
            // Clear out materials.
            // Because material is assigned through GetComponent, so these are not destroyed with the object, we need to manually destroy them.
            foreach (Material material in m_materials)
            {
                // A material may already be gone when the scene unloads, so null entries are
                // skipped.
                if (material != null)
                {
                    Destroy(material);
                }
            }
            m_materials.Clear();

            return;
        }
	}
}
