/*
 * Picks a sound clip for an animation by name. Each named list holds weighted clips, and GetClip
 * returns one of them at random in proportion to its weight. It returns null when no list has the
 * name, the list is empty, or all weights are zero. The first list with a matching name wins, so
 * any later list with the same name is never used.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Veltelix.Battle
{
    [Serializable]
    public class AnimSounds
    {
        [Serializable]
        class SoundItem
        {
            [SerializeField]
            AudioClip m_clip = null;
            [SerializeField]
            string m_assetPath = string.Empty;
            [SerializeField]
            int m_weight = 1;

            public AudioClip Clip { get { return m_clip; } }
            public int Weight { get { return m_weight; } }
        }

        [Serializable]
        class SoundList
        {
            [SerializeField]
            string m_animName = "???";
            [SerializeField]
            List<SoundItem> m_sounds = new List<SoundItem>();

            public string AnimName { get { return m_animName; } }

            public AudioClip GetClip()
            {
                if (m_sounds.Count == 0)
                    return null;

                // All weights are summed first so that the roll below covers the whole range.
                int totalWeight = 0;
                for (int i = 0; i < m_sounds.Count; i++)
                    totalWeight += m_sounds[i].Weight;

                if (totalWeight == 0)
                    return null;

                // The int overload of Range excludes its max, so the roll is 0..totalWeight-1. With
                // weights 1 and 3 the first item wins on 0, one chance in four.
                int random = UnityEngine.Random.Range(0, totalWeight);
                int accumWeight = 0;
                for (int i = 0; i < m_sounds.Count; i++)
                {
                    accumWeight += m_sounds[i].Weight;
                    // An item whose weight is 0 is never selected.
                    if (accumWeight > random)
                        return m_sounds[i].Clip;
                }

                // With non-negative weights the loop always returns before reaching this point,
                // because the final sum equals totalWeight, which is larger than the roll.
                Debug.LogWarning("Unexpected code path");
                return null;
            }
        }

        [SerializeField]
		List<SoundList> m_soundsByAnimName = new List<SoundList>();

        public AudioClip GetClip(string animName)
        {
            for (int i = 0; i < m_soundsByAnimName.Count; i++)
            {
                // Names are compared with ordinal string equality, so case matters.
                if (m_soundsByAnimName[i].AnimName == animName)
                    return m_soundsByAnimName[i].GetClip();
            }
            return null;  
        }

    }
}
