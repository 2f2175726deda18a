/*
 * Drives one AudioSource through a small state machine so that a requested sound resumes, replaces
 * or fades out what is playing. playSound stops the current task and records the request in
 * _nextTask, and Update starts that task only once the state reaches Idle, so a fading loop
 * finishes its fade-out first. The fade states share _fadingLeft, the seconds remaining, which
 * Update counts down by frame time while interpolating the volume.
 */
using UnityEngine;

public class SoundInstance : MonoBehaviour
{
    #region Enums

    private enum SoundState
    {
        FadeIn,
        FadeOut,
        Idle,
        Playing,
        Invalid
    }

    public enum TaskType
    {
        OneShot,
        Loop,
        LoopWithFading,
        Destroy,
        Invalid
    }

    #endregion

    /// <summary>
    /// Pairs a sound with how to play it and the sample position to start from; clip, volume and
    /// fade durations are read through from the wrapped sound.
    /// </summary>
    public class Task
    {
        #region Fields

        private Audio.Sound _sound;

        #endregion

        #region Constructor/Destructor

        public Task(Audio.Sound sound, TaskType taskType, int playbackState = 0)
        {
            _sound = sound;
            this.taskType = taskType;
            this.playbackState = playbackState;
        }

        public Task(TaskType taskType)
        {
            _sound = new Audio.Sound();
            this.taskType = taskType;
            playbackState = 0;;
        }

        #endregion

        #region Properties

        public AudioClip audioClip
        {
            get
            {
                return _sound.AudioClip;
            }
        }

        public float volume
        {
            get
            {
                return _sound.Volume;
            }
        }

        public float fadein
        {
            get
            {
                return _sound.FadeInDuration;
            }
        }

        public float fadeout
        {
            get
            {
                return _sound.FadeOutDuration;
            }
        }

        public TaskType taskType { get; private set; }

        public int playbackState {get; private set;}

        #endregion Properties

        #region Methods

        /// <summary>
        /// Compares sound settings only; task type and playback position are ignored, so the same
        /// clip requested as a different task type still counts as a match in playSound.
        /// </summary>
        public bool Equals(Task p)
        {
            if (p == null)
                return false;

            return audioClip == p.audioClip &&
                volume == p.volume &&
                fadein == p.fadein &&
                fadeout == p.fadeout;
        }

        #endregion
    }

    /// <summary>
    /// Handle over one instance; apart from playSound and stopSound, its calls reach the
    /// AudioSource directly.
    /// </summary>
    public class Controller : System.IDisposable
    {
        private SoundInstance _soundInstance;
        public Controller(SoundInstance soundInstance)
        {
            _soundInstance = soundInstance;
        }

        public void SetHighestPriority()
        {
            // Zero is the highest priority a Unity AudioSource accepts.
            _soundInstance.audio.priority = 0;
        }

        public void playSound(Audio.Sound sound, TaskType playType, int playbackState = 0, bool force = false)
        {
            _soundInstance.playSound(sound, playType, playbackState, force);
        }

        public void stopSound(bool force = false)
        {
            _soundInstance.stopSound(force);
        }

        public bool isPlaying()
        {
            return _soundInstance.audio.isPlaying;
        }

        public void setMute(bool muted)
        {
            _soundInstance.audio.mute = muted;
        }

        public int getPlaybackState()
        {
            // The sample position returned here can be passed back as playbackState to restart a
            // sound at the same point.
            return _soundInstance.audio.timeSamples;
        }

        public bool isValid()
        {
            // Unity's overloaded equality makes a destroyed instance compare equal to null, so
            // this turns false once Dispose's destruction has happened.
            return _soundInstance != null;
        }

        #region IDisposable
        public void Dispose()
        {
            if (isValid())
                Destroy(_soundInstance.gameObject);
        }
        #endregion
    }

    #region Constants

    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(SoundInstance), false);

    #endregion

    #region Fields

    private Task _currTask;
    private Task _nextTask;
    private SoundState _currState = SoundState.Idle;
    private float _fadingLeft;

    #endregion

    #region Properties

    public Task currentTask { get { return _currTask; } }

    #endregion

    #region Methods

    public Controller getController()
    {
        return new Controller(this);
    }

    public void playSound(Audio.Sound sound, TaskType playType, int playbackState = 0, bool force = false)
    {
        // Position 0 here does not matter because Equals ignores it; the requested position is
        // kept only in the task queued below.
        var newTask = new Task(sound, playType, 0);
        // A matching sound that is playing keeps going, and one fading out is turned back into a
        // fade-in; otherwise the current task is stopped and the new one waits in _nextTask for
        // Update.
        if (!force && newTask.Equals(_currTask) && _tryResumeCurrentTask())
        {
            return;
        }

        _stopCurrentTask(force);
        _nextTask = new Task(sound, playType, playbackState);
    }

    //Stopping must be forced when sound remains cached (not destroyed) and then's played again
    public void stopSound(bool force = false)
    {
        _stopCurrentTask(force);
        // Clearing the pending task keeps Update from starting anything once the current sound
        // reaches Idle.
        _nextTask = null;
    }

    private bool _tryResumeCurrentTask()
    {
        switch (_currState)
        {
            case SoundState.Playing:
                return true;
            case SoundState.FadeOut:
                // Starts the fade-in from the current volume: fadein 2 s, task volume 1 and
                // current volume 0.25 give 1.5 s left, and Update's first fraction (2 - 1.5) / 2 =
                // 0.25 keeps the volume at 0.25.
                _fadingLeft = _currTask.fadein * (1 - audio.volume / _currTask.volume);
                _currState = SoundState.FadeIn;
                return true;
            case SoundState.Idle:
            default:
                return false;
        }
    }

    private void _stopCurrentTask(bool force)
    {
        if (_currState == SoundState.Idle)
            return;

        // A forced stop goes straight to Idle, so the next Update can start a pending task without
        // waiting for a fade.
        if (force)
        {
            audio.Stop();
            audio.clip = null;
            audio.volume = 0;
            _currState = SoundState.Idle;
            return;
        }

        switch (_currTask.taskType)
        {
            case TaskType.OneShot:
            case TaskType.Loop:
                audio.Stop();
                audio.clip = null;
                _currState = SoundState.Idle;
                break;
            case TaskType.LoopWithFading:
                switch (_currState)
                {
                    case SoundState.FadeIn:
                    case SoundState.Playing:
                        _currState = SoundState.FadeOut;
                        // Scales the fade-out to the current volume: fadeout 2 s at volume 0.5 of
                        // 1 leaves 1 s, and Update resumes from 0.5 without a jump. A task already
                        // fading out is left as it is.
                        _fadingLeft = _currTask.fadeout * (audio.volume / currentTask.volume);
                        break;
                }
                break;
            case TaskType.Invalid:
                _log.Error("Invalid task type");
                break;
        }
    }

    private void _replaceTask()
    {
        var newTask = _nextTask;
        if (newTask == null)
        {
            _log.Error("The next task is null");
            return;
        }

        var soundVolume = newTask.volume;
        var fadingDuration = newTask.fadein;

        audio.clip = newTask.audioClip;
        // Set before Play, so a value taken from getPlaybackState resumes mid-clip.
        audio.timeSamples = newTask.playbackState;
        switch (newTask.taskType)
        {
            case TaskType.OneShot:
                audio.loop = false;
                audio.volume = soundVolume;
                audio.Play();
                _currState = SoundState.Playing;
                break;
            case TaskType.LoopWithFading:
                audio.loop = true;
                audio.volume = 0;
                audio.Play();
                _currState = SoundState.FadeIn;
                _fadingLeft = fadingDuration;
                break;
            case TaskType.Loop:
                audio.loop = true;
                audio.volume = soundVolume;
                audio.Play();
                _currState = SoundState.Playing;
                break;
            case TaskType.Destroy:
                Destroy(gameObject);
                break;
            case TaskType.Invalid:
                _log.Error("Invalid task type");
                break;
        }

        _currTask = newTask;
        _nextTask = null;
    }

    private void Update()
    {
        switch (_currState)
        {
            case SoundState.FadeIn:
                // Once the countdown passes zero the volume is set exactly to the task volume,
                // since the last interpolated step may fall short of it.
                if (_fadingLeft < 0)
                {
                    audio.volume = currentTask.volume;
                    _currState = SoundState.Playing;
                }
                else
                {
                    // A zero fade-in skips interpolation and avoids dividing by zero; otherwise
                    // the fraction elapsed, e.g. (2 - 0.5) / 2 = 0.75, picks the volume.
                    audio.volume = currentTask.fadein > 0 ? Mathf.Lerp(0, currentTask.volume, (currentTask.fadein - _fadingLeft) / currentTask.fadein) : currentTask.volume;
                    _fadingLeft -= Time.deltaTime;
                }

                break;
            case SoundState.FadeOut:
                if (_fadingLeft < 0)
                {
                    audio.clip = null;
                    _currState = SoundState.Idle;
                }
                else
                {
                    audio.volume = currentTask.fadeout > 0 ? Mathf.Lerp(currentTask.volume, 0, (currentTask.fadeout - _fadingLeft) / currentTask.fadeout) : 0;
                    _fadingLeft -= Time.deltaTime;
                }

                break;
            case SoundState.Idle:
                if (_nextTask != null)
                {
                    _replaceTask();
                }
                break;
        }
    }

    private void Awake()
    {
        gameObject.AddComponent<AudioSource>();
        // Keeps the new source silent until a task is started.
        audio.playOnAwake = false;
    }

    #endregion
}
