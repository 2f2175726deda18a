/*
 * Serializable settings for one clip, shown in the inspector: the AudioClip, its volume, fade-in
 * and fade-out times, and a stored path string. The volume and fade setters clamp their values,
 * but Unity's serializer writes the fields directly and skips those clamps. Copy and Reset carry
 * over or restore the playback settings. The implicit conversion lets a Sound be passed wherever
 * an AudioClip is expected, as SoundManager does with PlayClipAtPointFixed.
 */
#region Namespaces


using UnityEngine;
using System;

#endregion

namespace Audio
{
    #region Sound

    [Serializable]
    public class Sound
    {
        #region Fields

        [SerializeField]
        protected AudioClip _audioClip;
        [SerializeField]
        protected float _volume = 1.0f;
        [SerializeField]
        [HideInInspector]
        protected float _fadeInDuration;
        [HideInInspector] [SerializeField]
        protected float _fadeOutDuration;
        /// <summary>
        /// Plain path string, edited through AudioClipAsStringAttribute; Copy and Reset leave it
        /// unchanged.
        /// </summary>
        [HideInInspector] [SerializeField][AudioClipAsStringAttribute]
        string _audioClipAsString = string.Empty;

        #endregion

        #region Properiest

        public AudioClip AudioClip
        {
            get { return _audioClip; }
            set { _audioClip = value; }
        }

        public string AudioClipPath
        {
            get { return _audioClipAsString; }
            set { _audioClipAsString = value; }
        }

        public float Volume
        {
            get { return _volume; }
            // Kept within 0..1, e.g. 1.5 becomes 1 and -0.2 becomes 0.
            set { _volume = System.Math.Max(System.Math.Min(1.0f, value), 0.0f); }
        }

        public float FadeInDuration
        {
            get { return _fadeInDuration; }
            // Only the lower bound of the clamp has any effect: negative durations become 0.
            set { _fadeInDuration = Mathf.Clamp(value, 0.0f, float.MaxValue); }
        }
        public float FadeOutDuration
        {
            get { return _fadeOutDuration; }
            set { _fadeOutDuration = Mathf.Clamp(value, 0.0f, float.MaxValue); }
        }

        public bool IsValid { get { return _audioClip != null; } }

        #endregion

        #region operators

        /// <summary>
        /// Copying from null restores the defaults; otherwise the clip, volume and both fades are
        /// taken from the source.
        /// </summary>
        public void Copy(Sound theSound)
        {
            if (theSound == null)
            {
                Reset();
                return;
            }

            _audioClip = theSound.AudioClip;
            _volume = theSound.Volume;

            _fadeInDuration = theSound.FadeInDuration;
            _fadeOutDuration = theSound.FadeOutDuration;
        }

        public void Reset()
        {
            _audioClip = null;
            _volume = 1.0f;

            _fadeInDuration = 0.0f;
            _fadeOutDuration = 0.0f;
        }

        #endregion
        public static implicit operator AudioClip (Sound theSound)
        {
            // A null Sound converts to a null clip instead of throwing.
            if (theSound == null) return null;
            return theSound._audioClip;
        }
    }

    #endregion
}
