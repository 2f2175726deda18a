/*
 * Plays sounds for global game events. initEvents registers one handler for each of four event
 * types on the session's global event system. Phantom, block and recycle events each play a
 * one-shot sound effect. Location start chooses between arena and metagame music.
 */
using UnityEngine;
using Ether.Events;
using Data;

namespace Ether
{
    public class SoundEvents
    {
        private void _onPhantomPlaced(PhantomPlacedEventData data)
        {
            // Plays the phantom placement sound.
            Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.PHANTOM_PLACE);
        }

        private void _onBlockPlaced(BlockPlacedEventData data)
        {
            // Special sound for autobuild
            if( Logic.MetagameAutoBuildingTask.isActive() )
            {
                Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.PHANTOM_PLACE);
            }
            else
            {
                Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BLOCK_PLACE);
            }
        }

        private void _onBlockRecycled(BlockRecycledEventData data)
        {
            Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BLOCK_RECYCLE);
        }

        private void _onLocationStarted(LocationStartEventData data)
        {
            // Without a current mission no music change is made.
            if( UserData.CurrentMission == null )
            {
                return;
            }

            BossData boss = BossData.Get(UserData.CurrentMission.bossId);
            // Currently we have no boss music
            if( EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.Boss && boss != null && !boss.BossDisabled )
            {
                Audio.MusicManager.PlayMusicAndAmbient(Audio.MusicManager.MusicType.Arena);
            }
            else
            {
                Audio.MusicManager.PlayMusicAndAmbient(Audio.MusicManager.MusicType.Metagame);
            }
        }

        /// <summary>
        /// Must be called for any of these sounds to play.
        /// </summary>
        public void initEvents()
        {
            GameCore.Session.globalEventSystem.addListener<PhantomPlacedEventData>(_onPhantomPlaced);
            GameCore.Session.globalEventSystem.addListener<BlockPlacedEventData>(_onBlockPlaced);
            GameCore.Session.globalEventSystem.addListener<BlockRecycledEventData>(_onBlockRecycled);
            GameCore.Session.globalEventSystem.addListener<LocationStartEventData>(_onLocationStarted);
        }
    }
}
