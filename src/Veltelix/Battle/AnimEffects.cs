/*
 * Times trail arcs and effect objects per animation: serialized lists name, for each state name,
 * effects that each have a start and end time. InitTrailArcs and InitEffects index the matching
 * children of a unit and switch effect objects off. Update, called each frame, switches on each
 * effect whose window an enabled state's time has reached, and counts down active effects'
 * lifetimes to switch them off again. SetPaused pauses or resumes the particle systems and
 * animations of effects still counting down.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Veltelix.Battle
{
    [System.Serializable]
    public class AnimEffects
    {
        #region Field

        [SerializeField]
        List<EffectList> m_effectsByAnimName = new List<EffectList>();

        /// <summary>
        /// Trail arcs and effect objects by GameObject name, rebuilt by the Init methods.
        /// </summary>
        Dictionary<string, TrailArc> m_trailArcs = new Dictionary<string, TrailArc>();
        Dictionary<string, GameObject> m_effects = new Dictionary<string, GameObject>();
        /// <summary>
        /// Remaining seconds per active effect; an effect is switched off when its entry runs out.
        /// </summary>
        Dictionary<string, float> m_playingEffects = new Dictionary<string, float>();

        /// <summary>
        /// Lazily filled cache of effect lists per state name; the Init methods do not reset it.
        /// </summary>
        Dictionary<string, List<EffectItem>> m_knownEffects = new Dictionary<string, List<EffectItem>>();

        #endregion

        #region Public Method

        /// <summary>
        /// Includes inactive children; a duplicate name logs a warning, and the later arc replaces
        /// the earlier one.
        /// </summary>
        public void InitTrailArcs(GameObject root)
        {
            m_trailArcs = new Dictionary<string, TrailArc>();

            TrailArc[] trailArcArray = root.GetComponentsInChildren<TrailArc>(true);
            for (int i = 0; i < trailArcArray.Length; ++i)
            {
                if (m_trailArcs.ContainsKey(trailArcArray[i].gameObject.name))
                    Debug.LogWarning("add trail arc " + trailArcArray[i].gameObject.name);

                if (trailArcArray[i] == null)
                    Debug.LogWarning("TrailArc is null");

                m_trailArcs[trailArcArray[i].gameObject.name] = trailArcArray[i];
            }
        }


        public void InitEffects(GameObject root)
        {
            m_effects = new Dictionary<string, GameObject>();
            m_playingEffects = new Dictionary<string, float>();

            // Scans every transform, including inactive ones, and skips trail arc objects so they
            // are driven only as arcs; when several children share an effect name, the last one
            // found is kept.
            foreach (Transform tr in root.GetComponentsInChildren<Transform>(true))
            {
                if (tr.GetComponent<TrailArc>() != null)
                    continue;

                foreach (EffectList list in m_effectsByAnimName)
                {
                    foreach (EffectItem effectItem in list.Effects)
                    {
                        if (tr.name == effectItem.Name)
                        {
                            m_effects[effectItem.Name] = tr.gameObject;
                            tr.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }


        public void DisableAllEffects()
        {
            foreach (KeyValuePair<string, GameObject> effect in m_effects)
            {
                if (effect.Value.gameObject != null)
                {
                    effect.Value.gameObject.SetActive(false);
                }
            }
        }


        public void Update(Animation animComponent)
        {
            foreach (AnimationState state in animComponent)
            {
                // Disabled states and states with zero speed, such as while paused, trigger
                // nothing.
                if (state.enabled && state.speed != 0f)
                {
                    string key = state.name;

                    if (!m_knownEffects.ContainsKey(key))
                        m_knownEffects[key] = GetEffects(key);

                    List<EffectItem> effectList = m_knownEffects[key];

                    foreach (var effect in effectList)
                    {
                        // One effect name can drive both an arc and an object when both maps hold
                        // it.
                        if (m_trailArcs.ContainsKey(effect.Name))
                            UpdateTrailArc(effect, animComponent, state);

                        if (m_effects.ContainsKey(effect.Name))
                            UpdateEffect(effect, animComponent, state);
                    }
                }
            }

            foreach (var pair in m_effects)
            {
                string effectName = pair.Key;
                float lifeTime;

                if (!m_playingEffects.TryGetValue(effectName, out lifeTime))
                    continue;

				// Counts down in scaled frame time, so 0.25 s lasts five frames of 0.05 s.
				lifeTime -= Time.deltaTime;

                if (lifeTime > 0f)
                {
                    m_playingEffects[effectName] = lifeTime;
                }
                else
                {
                    m_effects[effectName].SetActive(false);
                    pair.Value.SetActive(false);

                    m_playingEffects.Remove(effectName);
                }
            }
        }


        /// <summary>
        /// Returns at once when no effect objects were found; otherwise only effects still counting
        /// down are touched.
        /// </summary>
        public void SetPaused(bool paused)
        {
            if (m_effects == null || m_effects.Count == 0)
                return;

            foreach (KeyValuePair<string, float> effectName in m_playingEffects)
            {
                GameObject effect;
                if (!m_effects.TryGetValue(effectName.Key, out effect))
                    continue;

                foreach (var ps in effect.GetComponentsInChildren<ParticleSystem>())
                {
                    if (paused)
                        ps.Pause(true);
                    else
                        ps.Play(true);
                }

                // Animations inside the effect are frozen by setting speed to zero and resumed at
                // speed 1, not at any earlier speed.
                float speed = paused ? 0f : 1f;
                foreach (var an in effect.GetComponentsInChildren<Animation>())
                    foreach (AnimationState anSt in an)
                        anSt.speed = speed;
            }
        }

        #endregion

        #region Private Method

        /// <summary>
        /// A destroyed arc is dropped from the map after a warning, so later frames skip it.
        /// </summary>
        private void UpdateTrailArc(EffectItem effect, Animation animComponent, AnimationState playingAnim)
        {
            if (m_trailArcs[effect.Name] == null)
            {
                Debug.LogWarning("TrailArc for " + animComponent.name + " is null");
                m_trailArcs.Remove(effect.Name);
                return;
            }

            float ctime = playingAnim.time;
            // Starts up to half a frame early: with start 0.5 s, time 0.48 s and a 0.05 s frame,
            // 0.505 is at least 0.5, so the arc activates.
            bool enableArc = ctime + Time.deltaTime / 2f >= effect.StartTime && ctime < effect.EndTime;
            bool isActive = m_trailArcs[effect.Name].IsActive;

            // Only activates an inactive arc, using the state's speed and the window length as
            // trail duration; this method never deactivates it.
            if (!isActive)
            {
                if (enableArc)
                {
                    m_trailArcs[effect.Name].Speed = playingAnim.speed;
                    m_trailArcs[effect.Name].TrailDuration = effect.LifeTime;
                    m_trailArcs[effect.Name].Activate(animComponent);
                }
            }


        }


        /// <summary>
        /// A destroyed effect object is removed from the map after a warning.
        /// </summary>
        private void UpdateEffect(EffectItem effect, Animation animComponent, AnimationState playingAnim)
        {
            if (m_effects[effect.Name] == null)
            {
                Debug.LogWarning("Effect for " + animComponent.name + " is null");
                m_effects.Remove(effect.Name);
                return;
            }

            float ctime = playingAnim.time;

            // The ctime != 0 check skips the frame in which a state was just restarted at time 0,
            // so an effect starting at 0 waits until time advances.
            bool enableArc = ctime != 0f && ctime + Time.deltaTime / 2f >= effect.StartTime && ctime < effect.EndTime;
            if (!m_effects[effect.Name].activeInHierarchy)
            {
                if (enableArc)
                {
                    m_effects[effect.Name].SetActive(true);
                    // Lifetime is the window divided by playback speed, so a 0.2 to 0.7 s window
                    // at speed 2 gives 0.25 s; Update has already excluded speed 0.
                    m_playingEffects[effect.Name] = effect.LifeTime / playingAnim.speed;
                }
            }
        }

        List<EffectItem> GetEffects(string animName)
        {
            for (int i = 0; i < m_effectsByAnimName.Count; i++)
            {
                if (m_effectsByAnimName[i].AnimName == animName)
                {
                    // Returns a copy, so the cached list does not share storage with the
                    // serialized one.
                    return new List<EffectItem>(m_effectsByAnimName[i].Effects);
                }
            }

            return new List<EffectItem>();
        }

        #endregion

        #region Sub-Classes

        [System.Serializable]
        class EffectItem
        {
            [SerializeField]
            float m_startTime;
            [SerializeField]
            float m_endTime;
            [SerializeField]
            string m_name = string.Empty;

            public string Name { get { return m_name; } }

            public float StartTime { get { return m_startTime; } }

            public float EndTime { get { return m_endTime; } }

            /// <summary>
            /// Window length in animation time; UpdateEffect converts it to seconds by dividing by
            /// speed.
            /// </summary>
            public float LifeTime { get { return m_endTime - m_startTime; } }
        }


        [System.Serializable]
        class EffectList
        {
            [SerializeField]
            string m_animName = "???";
            [SerializeField]
            List<EffectItem> m_effects = new List<EffectItem>();

            public string AnimName { get { return m_animName; } }
            /// <summary>
            /// Read-only view over the serialized list.
            /// </summary>
            public System.Collections.ObjectModel.ReadOnlyCollection<EffectItem> Effects { get { return m_effects.AsReadOnly(); } }
        }

        #endregion
    }
}
