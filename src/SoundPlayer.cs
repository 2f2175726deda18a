/*
 * Plays clips one-shot through the shared Audio.SoundManager, registering each enabled player with
 * it and applying its mute and pitch on enable. A clip set in the inspector is played on enable,
 * immediately or after a delay, unless the manager is muted or the static flag is off.
 */
using UnityEngine;
using System.Collections;




[AddComponentMenu("Dalvavia/SoundPlayer")]
public class SoundPlayer : MonoBehaviour
{
    /// <summary>
    /// Static, so one switch suppresses the enable-time clip for every player.
    /// </summary>
    public static bool CanPlayOnEnable = true;

    float m_volume = 1.0f;

    #region Inspector
    [SerializeField]
    AudioClip m_clipOnAwake;

    [SerializeField]
    float m_delay;
    #endregion

    #region Properties

    public float Volume
    {
        get
        {
            return m_volume;
        }
        set
        {
            // Negative values become 0; there is no upper limit.
            m_volume = Mathf.Clamp(value, 0, float.MaxValue); ;
        }
    }

    #endregion

    #region Methods

    public void Play(AudioClip clip)
    {
        var sound = new Audio.Sound();
        sound.AudioClip = clip;
        // Scales by the manager's volume: 0.8 times a player volume of 0.5 gives 0.4.
        sound.Volume = Audio.SoundManager.Singleton.Volume * Volume;
        if (EoAudioListener.instance != null && !EoAudioListener.instance.isSoundEnabled)
            return;

        if ((bool)audio)
        {
            Audio.SoundManager.Singleton.PlaySoundOneShot(audio, sound);
        }
    }


    public void SetMute(bool flag)
    {
        if ((bool)audio)
        {
            audio.mute = flag;
        }
    }

    public void SetPitch(float pitch)
    {
        if ((bool)audio)
        {
            audio.pitch = pitch;
        }
    }


    void OnEnable()
    {
        if (audio == null)
        {
            gameObject.AddComponent<AudioSource>();
        }



        if ((bool)audio)
        {
            Audio.SoundManager.regComponent(this);
            SetMute(Audio.SoundManager.Singleton.Mute);

            SetPitch(Audio.SoundManager.Singleton.Pitch);

            if (m_clipOnAwake != null && !Audio.SoundManager.Singleton.Mute && CanPlayOnEnable)
            {    
                StartCoroutine(PlayAfterDelay(m_delay));
            }
        }
    }

    IEnumerator PlayAfterDelay(float delay)
    {
        if (delay <= 0)
        {
            if(m_clipOnAwake != null )
                Play(m_clipOnAwake);
            yield break;
        }

        yield return new WaitForSeconds(delay);
        // Disabling the component does not stop its coroutine, so the enabled check is what drops
        // a clip whose player was disabled during the wait.
        if (enabled && m_clipOnAwake != null)
            Play(m_clipOnAwake);
    }

    void OnDisable()
    {
        if ((bool)audio)
        {
            Audio.SoundManager.unregComponent(this);
        }
    }

    #endregion
}
