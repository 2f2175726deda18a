/*
 * A singleton, built in the static constructor, that manages sound effects. It tracks SoundPlayer
 * components registered through regComponent and the SoundInstance components it makes in
 * CreateControllableSound. The Mute setter pushes changes to both lists, and Pitch updates
 * registered players. Volume scales only the one-shots played by PlaySoundOneShot(Sound).
 * One-shots are rate-limited per clip: once a clip plays, it is blocked until its length times
 * BattleSettings.Sound.NextPlayAfter has passed. One-shots without an AudioSource play on a
 * temporary GameObject that is destroyed when the clip ends.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using UnityEngine;

using SharedTypes;

#endregion

namespace Audio
{
    #region SoundManager Class

    public class SoundManager
    {
        #region Singleton

        /// <summary>
        /// Holds the same object as _instance; the static methods use _instance and the instance
        /// members use this field.
        /// </summary>
        public static SoundManager Singleton;
        private System.Collections.Generic.LinkedList<SoundPlayer> _listSources;
        private System.Collections.Generic.LinkedList<SoundInstance> _listInstances;
        
        private static SoundManager _instance;
        /// <summary>
        /// The static constructor creates both lists before regComponent or CreateControllableSound
        /// can run.
        /// </summary>
        static SoundManager()
        {
            _instance = new SoundManager();
            Singleton = _instance;

            _instance._listSources = new System.Collections.Generic.LinkedList<SoundPlayer>();
            _instance._listInstances = new System.Collections.Generic.LinkedList<SoundInstance>();
        }

        public static void regComponent(SoundPlayer soundPlayer)
        {
            // Players without an audio source are not registered, so Mute and Pitch changes never
            // reach them.
            if (null != soundPlayer && null != soundPlayer.audio)
            {
                _instance._listSources.AddLast(soundPlayer);
            }
        }

        public static void unregComponent(SoundPlayer soundPlayer)
        {
            if (null != soundPlayer)
            {
                // Removing a player that is not in the list has no effect.
                _instance._listSources.Remove(soundPlayer);
            }
        }
        #endregion

        protected bool mMute;
        /// <summary>
        /// Maps an AudioClip instance id to the earliest Time.time at which that clip may play
        /// again.
        /// </summary>
        private Dictionary<int, float> _nextSoundTime = new Dictionary<int, float>(20);
        float mPitch = 1.0f;
        protected float mVolume = 1.0f;

        public float Volume
        {
            get
            {
                return mVolume;
            }
            set
            {

                // Kept within 0..1; only PlaySoundOneShot(Sound) reads it, and only for later
                // plays.
                mVolume = System.Math.Max(System.Math.Min(1.0f, value), 0.0f);
            }
        }

        public bool Mute
        {
            get
            {
                return mMute;
            }
            set
            {
                // Lists are updated only when the value changes; mMute is stored either way.
                if (mMute != value)
                {
                    foreach (var audioSrc in _listSources)
                    {
                        if (null != audioSrc)
                        {
                            audioSrc.SetMute(value);
                        }
                    }

                    foreach (var audioInst in _listInstances)
                    {
                        // SoundInstance is a component, so Unity's overloaded null check also
                        // skips instances whose GameObject has been destroyed.
                        if (null != audioInst)
                        {
                            audioInst.getController().setMute(value);
                        }
                    }
                }

                mMute = value;
            }
        }

        public float Pitch
        {
            get
            {
                return mPitch;
            }
            set
            {
                // Limited to 0..1, so pitch can only be lowered, e.g. 1.2 becomes 1; controllable
                // instances are not updated.
                mPitch = System.Math.Max(System.Math.Min(1.0f, value), 0.0f);

                if (null != _listSources)
                {
                    foreach (var audioSrc in _listSources)
                    {
                        if (null != audioSrc)
                        {
                            audioSrc.SetPitch(mPitch);
                        }
                    }
                }
            }
        }

        #region old fasion

        //////////////////////////////////////////////////////////////////
        // PlaySoundOneShot
        public bool PlaySoundOneShot(Sound aSound)
        {
            // Returns false only when muted; a null sound, a missing clip or a blocked clip still
            // returns true.
            if (mMute == false)
            {
                if (aSound != null && aSound.AudioClip != null)
                {
                    int clipID = aSound.AudioClip.GetInstanceID();
                    bool play = true;
                    if (_nextSoundTime.ContainsKey(clipID))
                    {
                        if (_nextSoundTime[clipID] > Time.time)
                            play = false;
                    }
                    if (play)
                    {
                        // Sets the block window: for a 2 s clip and a NextPlayAfter of 0.5, the
                        // clip can play again 1 s later.
                        _nextSoundTime[clipID] = Time.time + aSound.AudioClip.length * BattleSettings.Sound.NextPlayAfter;

                        // The Sound converts to its AudioClip here; the volume is the sound's
                        // volume times the manager's, e.g. 0.8 × 0.5 = 0.4.
                        PlayClipAtPointFixed(aSound, Vector3.zero, aSound.Volume * mVolume);
                    }
                }
                return true;
            }
            return false;
        }

        public bool PlaySoundOneShot(AudioSource audioSource, Sound aSound)
        {
            // This overload returns false for every skipped case, including a blocked clip, and
            // plays on the given source.
            if (mMute || audioSource == null || aSound == null)
                return false;

            if (aSound.AudioClip == null)
                return false;

              int clipID = aSound.AudioClip.GetInstanceID();
              if (_nextSoundTime.ContainsKey(clipID))
              {
                  if (_nextSoundTime[clipID] > Time.time)
                      return false;
              }

            _nextSoundTime[clipID] = Time.time + aSound.AudioClip.length * BattleSettings.Sound.NextPlayAfter;

            // Only the sound's own volume is used here; the manager Volume is not applied.
            audioSource.PlayOneShot(aSound.AudioClip, aSound.Volume);

            return true;
        }

        public bool PlaySoundOneShot(MgSound name)
        {
            // Plays the GameConst sound for the id, with the same rules as the Sound overload.
            Sound sound = GameConst.GetSound(name);
            return PlaySoundOneShot(sound);
        }

        #endregion //old fasion

        public SoundInstance.Controller CreateControllableSound(bool useHighPriority = false)
        {
            // Each controllable sound gets its own GameObject, with an Unloadable component and a
            // SoundInstance.
            GameObject obj = new GameObject("SoundSourceInstance");
            obj.AddComponent<Unloadable>();

            SoundInstance si = obj.AddComponent<SoundInstance>();
            SoundInstance.Controller controller = si.getController();
            if (useHighPriority)
                controller.SetHighestPriority();

            // Registered so that later Mute changes reach it; it also starts with the current mute
            // state.
            _listInstances.AddLast(si);
            controller.setMute(Mute);

            return controller;
        }

        void ClearDeadInstances()
        {
            var listNodeCurrent = _listInstances.First;
            while (listNodeCurrent != null)
            {
                // Next is read before Remove, because a removed node no longer links to the rest
                // of the list.
                var listNodeNext = listNodeCurrent.Next;
                if (listNodeCurrent.Value == null)
                {
                    _listInstances.Remove(listNodeCurrent);
                }

                listNodeCurrent = listNodeNext;
            }
        }

        // fix of PlayerClipAtPoint with timeScale correction
        public static void PlayClipAtPointFixed(AudioClip clip, Vector3 position, float volume)
        {
            // A separate GameObject with its own AudioSource places the sound at the given
            // position and lets it play regardless of the caller's lifetime.
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = (AudioSource)go.AddComponent(typeof(AudioSource));
            source.clip = clip;
            source.volume = volume;
            source.Play();
            // Lifetime is multiplied by timeScale because the delay is counted in scaled time;
            // with a timeScale of 0 the clip's length is used, so the object goes once time runs.
            UnityEngine.Object.Destroy(go, Time.timeScale > 0f ? clip.length * Time.timeScale : clip.length);
        }
    }
    #endregion

}
