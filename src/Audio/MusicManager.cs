/*
 * Plays background music and ambient sound on two channels: Singleton for music, created with high
 * priority, and Ambient. Each channel owns a controllable sound from SoundManager.
 * PlayMusicAndAmbient picks the music and ambient Sound for a MusicType and sets the weather
 * ambient mute. It then restarts a channel only when its clip differs from the one already loaded.
 * Each channel keeps a playback state per MusicType. This state is saved when a track is stopped
 * or replaced and passed back when that type plays again, so a track can resume instead of
 * starting over; Rewind resets it to 0.
 */
#region Namespaces

using System.Collections.Generic;

using Data;
using SharedTypes;
using UnityEngine;

#endregion

namespace Audio
{
    #region MusicManager Class

    public class MusicManager
    {
        public enum MusicType
        {
            MissionMap,
            Metagame,
            Arena,
            Fusion,
        }

        #region Private Constructor

        /// <summary>
        /// Uses SoundManager.Singleton, so the SoundManager static setup runs before the static
        /// fields below are built.
        /// </summary>
        protected MusicManager(bool useHighPriority = false)
        {
            mSoundInstance = SoundManager.Singleton.CreateControllableSound(useHighPriority);
        }

        #endregion

        #region Singleton
        public static MusicManager Singleton = new MusicManager(useHighPriority: true);
        public static MusicManager Ambient = new MusicManager();

        public static void PlayMusicAndAmbient(MusicType musicType, bool rewind = false)
        {
            Sound newMusic = null;
            Sound newAmbient = null;

            switch (musicType)
            {
                case MusicType.MissionMap:
                    // MissionMap plays arenaMusic only when metagame music is loaded; with no
                    // ambient chosen, Ambient is stopped below and stays silent.
                    if (MetagameData.isMusicLoaded)
                    {
                        newMusic = MetagameData.musicData.arenaMusic;
                    }
                    if (Weather.instance)
                    {
                        Weather.instance.setAmbientSoundMute(true);
                    }
                    break;
                case MusicType.Metagame:
                    newMusic = MetagameData.musicData.metagameMusic;
                    newAmbient = MetagameData.musicData.metagameAmbient;
                    if(Weather.instance)
                    {
                        Weather.instance.setAmbientSoundMute(false);
                    }
                    break;
                case MusicType.Arena:
                    newMusic = MetagameData.musicData.arenaMusic;
                    newAmbient = MetagameData.musicData.arenaAmbient;
                    if(Weather.instance)
                    {
                        Weather.instance.setAmbientSoundMute(true);
                    }
                    break;
                case MusicType.Fusion:
                    // Fusion takes its music from GameConst and sets no ambient, so any playing
                    // ambient is stopped.
                    newMusic = GameConst.GetSound(MgSound.FUSION_AMBIENT);
                    if(Weather.instance)
                    {
                        Weather.instance.setAmbientSoundMute(true);
                    }
                    break;
                default:
                    break;
            }

            // Stop must come first: it saves the current playback state, and Rewind then
            // overwrites that entry with 0. Only the music channel is rewound.
            if (rewind)
            {
                Singleton.Stop();
                Singleton.Rewind(musicType);
            }

            AudioClip curMusicClip = Singleton.Track == null ? null : Singleton.Track.AudioClip;
            AudioClip newMusicClip = newMusic == null ? null : newMusic.AudioClip;
            // Compared by AudioClip, not by type, so switching between two types that share a clip
            // keeps the track running. After a rewind Track is null, so a non-null clip always
            // restarts from 0.
            if (curMusicClip != newMusicClip)
            {
                Singleton.Stop();
                if( newMusic != null )
                    Singleton.Play(newMusic, musicType);
            }

            // Same rule for the ambient channel; a null new ambient just stops the current one.
            AudioClip curAmbientClip = Ambient.Track == null ? null : Ambient.Track.AudioClip;
            AudioClip newAmbientClip = newAmbient == null ? null : newAmbient.AudioClip;
            if (curAmbientClip != newAmbientClip)
            {
                Ambient.Stop();
                if (newAmbient != null)
                    Ambient.Play(newAmbient, musicType);
            }
        }
        #endregion

        #region Protected

        /// <summary>
        /// Controller from SoundManager.CreateControllableSound; it does the actual playback.
        /// </summary>
        protected SoundInstance.Controller mSoundInstance;
        protected bool mMute;
        protected Sound mTrack;
        protected float mVolume = 1.0f;

        /// <summary>
        /// Starts as Arena, so the first Play of any other type counts as a change of type.
        /// </summary>
        protected MusicType mCurrenMusicType = MusicType.Arena;
        /// <summary>
        /// Saved playback state per music type; a type that has never played has no entry and
        /// starts at 0.
        /// </summary>
        protected Dictionary<MusicType,int> mPlaybackStates = new Dictionary<MusicType , int>();

        #endregion

        #region Properties

        public bool Mute
        {
            get { return mMute; }
            set
            {
                mMute = value;
                // The controller is only updated while playing; otherwise the flag is just stored.
                if (IsPlaying) mSoundInstance.setMute(value);
            }
        }

        public bool IsPlaying { get { return mSoundInstance != null && mSoundInstance.isPlaying(); } }

        public Sound Track { get { return mTrack; } }

        #endregion

        #region main functions

        public bool Play(Sound aSound, MusicType musicType)
        {
            if (aSound == null)
            {
                Debug.LogWarning("aSound is null for music type " + musicType);
                return false;
            }
            // The same Sound for the same type is already current, so nothing restarts.
            if (aSound == mTrack && musicType == mCurrenMusicType)
            {
                return false;
            }

            // Saves where the outgoing type stopped before mTrack and mCurrenMusicType are
            // overwritten.
            if( mTrack != null && mSoundInstance.isValid() )
            {
                mPlaybackStates[mCurrenMusicType] = mSoundInstance.getPlaybackState();
            }

            mTrack = aSound;
            mCurrenMusicType = musicType;

            int playbackState;
            if (!mPlaybackStates.TryGetValue(musicType, out playbackState))
            {
                playbackState = 0;
            }

            // Plays as a fading loop, starting from the saved state for this type, or from 0.
            mSoundInstance.playSound(aSound, SoundInstance.TaskType.LoopWithFading, playbackState);

            return false;
        }

        public void Rewind(MusicType musicType)
        {
            mPlaybackStates[musicType] = 0;
        }

        public bool Stop()
        {
            if (mSoundInstance == null) return false;

            // As in Play, the position is stored under the type that was playing before it is
            // cleared.
            if (mTrack != null && mSoundInstance.isValid())
            {
                mPlaybackStates[mCurrenMusicType] = mSoundInstance.getPlaybackState();
            }

            mSoundInstance.stopSound();
            // With mTrack null, Track reports null, so the next PlayMusicAndAmbient treats this
            // channel as silent and starts the new clip.
            mTrack = null;

            return true;
        }

        #endregion
    }
    #endregion

}
