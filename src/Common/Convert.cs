/*
 * Provides general Unity helpers: number and time formatting, hex color conversion, stoppable
 * coroutines run from one persistent host object, a frame-driven countdown, components that
 * deactivate or destroy their object after a delay, and a component that swaps scene fog settings.
 * A coroutine started through CoroutineTask or StartCoroutineExt is wrapped by MyCoroutine, which
 * forwards each step to Unity and returns a handle that can end it early. CoroutineTask keeps
 * these handles in a static list so that stopAllCoroutines can end them together. FogSettings
 * saves the current RenderSettings fog when enabled and restores them when disabled.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Common {
    public static class Convert {
        /// <summary>
        /// Ordered from largest to smallest value and including the subtractive pairs, because
        /// ToRomanNumerals consumes values greedily in list order.
        /// </summary>
        private static List<KeyValuePair<int, string>> _romanNumerals = new List<KeyValuePair<int, string>>();

        static Convert() {
            _romanNumerals.Add(new KeyValuePair<int, string>(1000, "M"));
            _romanNumerals.Add(new KeyValuePair<int, string>(900, "CM"));
            _romanNumerals.Add(new KeyValuePair<int, string>(500, "D"));
            _romanNumerals.Add(new KeyValuePair<int, string>(400, "CD"));
            _romanNumerals.Add(new KeyValuePair<int, string>(100, "C"));
            _romanNumerals.Add(new KeyValuePair<int, string>(90, "XC"));
            _romanNumerals.Add(new KeyValuePair<int, string>(50, "L"));
            _romanNumerals.Add(new KeyValuePair<int, string>(40, "XL"));
            _romanNumerals.Add(new KeyValuePair<int, string>(10, "X"));
            _romanNumerals.Add(new KeyValuePair<int, string>(9, "IX"));
            _romanNumerals.Add(new KeyValuePair<int, string>(5, "V"));
            _romanNumerals.Add(new KeyValuePair<int, string>(4, "IV"));
            _romanNumerals.Add(new KeyValuePair<int, string>(1, "I"));
        }

        /// <summary>
        /// Greedy conversion, for example 1994: M leaves 994, CM leaves 94, XC leaves 4, IV leaves
        /// 0, giving "MCMXCIV". Inputs below 1 return "0", and values of 4000 or more simply repeat
        /// M.
        /// </summary>
        public static string ToRomanNumerals(int number) {
            if (number < 1) {
                return "0";
            }

            StringBuilder sb = new StringBuilder();
            foreach (var item in _romanNumerals) {
                int factor = number / item.Key;
                if (factor > 0) {
                    number %= item.Key;
                    for (int i = 0; i < factor; i++) {
                        sb.Append(item.Value);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Minutes are not wrapped into hours and only seconds are zero-padded, so 125 gives "2:05"
        /// and 3725 gives "62:05".
        /// </summary>
        public static string toMinSecs( uint seconds ) {
            uint min = seconds / 60;
            uint sec = seconds % 60;
            return string.Format("{0}:{1}", min, sec >= 10 ? sec.ToString() : "0" + sec.ToString());
        }

        /// <summary>
        /// Shows hours only when there is at least one, so 3725 gives "1:02:05" while 125 gives
        /// "2:05" with unpadded minutes.
        /// </summary>
        public static string toHoursMinSecs(uint seconds) {
            uint hours = seconds / 3600;
            uint min = (seconds / 60) % 60;
            uint sec = seconds % 60;
            if (hours == 0) {
                return string.Format("{0}:{1}", min, sec >= 10 ? sec.ToString() : "0" + sec.ToString());
            }
            else {
                return string.Format("{0}:{1}:{2}", hours, min >= 10 ? min.ToString() : "0" + min.ToString(), sec >= 10 ? sec.ToString() : "0" + sec.ToString());
            }
            
        }

        /// <summary>
        /// Packs the channels as ARGB into one int, each rounded from 0..1 to 0..255, and prints it
        /// as eight uppercase hex digits; opaque red gives "FFFF0000". Channels are expected to
        /// stay in 0..1 so that each fits in its own byte.
        /// </summary>
        public static string ToString(Color theColor) {
            // NOTE: This conversion is NOT accurate: it loses color precision.
            //       Better check http://en.wikipedia.org/wiki/YUV
            // Convert the floats in the color to bytes (in range 0..255)

            int alpha = Mathf.RoundToInt(theColor.a * 255f) << 24;

            int packedColor = Mathf.RoundToInt(theColor.r * 255f) << 16;
            packedColor |= Mathf.RoundToInt(theColor.g * 255f) << 8;
            packedColor |= Mathf.RoundToInt(theColor.b * 255f);

            packedColor = packedColor | alpha;

            return string.Format("{0:X8}", packedColor);
        }

        /// <summary>
        /// Reverses ToString(Color): "FFFF0000" gives r=1, g=0, b=0, a=1. A string of six or fewer
        /// digits is read as RGB and made fully opaque, so "00FF00" is opaque green. Text that is
        /// not hex makes System.Convert.ToUInt32 throw.
        /// </summary>
        public static Color ToColor(string theStr) {
            // NOTE: As the conversion is not accurate in toString(Color value) method,
            //       the colors obtained with this method will be less accurate as well.
            Color tempColor;

            uint color = System.Convert.ToUInt32(theStr, 16);

            // Convert color values in our string (range 0..255) to float
            // values in Color (range 0..1)
            tempColor.b = (float)(color & 0xff) / 255;
            tempColor.g = (float)((color >> 8) & 0xff) / 255;
            tempColor.r = (float)((color >> 16) & 0xff) / 255;

            if (theStr.Length > 6) {
                tempColor.a = (float)((color >> 24) & 0xff) / 255;
            }
            else {
                tempColor.a = 1f;
            }

            return tempColor;
        }

    };
}

/// <summary>
/// Runs a coroutine on the given behaviour through a MyCoroutine wrapper and returns that wrapper
/// as a handle for stopping it.
/// </summary>
public static class MonoBehaviourExt
{
    public static MyCoroutine StartCoroutineExt(this MonoBehaviour mono, System.Collections.IEnumerator coroutine)
    {
 	    return StartCoroutineExt(mono, coroutine, null);
    }

    public static MyCoroutine StartCoroutineExt(this MonoBehaviour mono, System.Collections.IEnumerator coroutine, System.Action onBreak )
    {
        var internalCoroutine = new MyCoroutine();
        mono.StartCoroutine(internalCoroutine.internalCoroutine(coroutine, onBreak));
        return internalCoroutine;
    }
}

/// <summary>
/// The handle stays running while _coroutine is non-null; finishing or stopping clears it.
/// </summary>
public class MyCoroutine
{
    private System.Collections.IEnumerator _coroutine = null;

    public MyCoroutine()
    {
    }

    /// <summary>
    /// A handle that never ran, so isStopped is already true.
    /// </summary>
    public static MyCoroutine empty
    {
        get
        {
            return new MyCoroutine();
        }
    }

    public bool isStopped
    {
        get
        {
            return _coroutine == null;
        }
    }

    /// <summary>
    /// Takes effect only when the wrapper resumes next: it then sees null, calls onBreak, and ends,
    /// so onBreak runs on a stop as well.
    /// </summary>
    public void stopCoroutine()
    {
        _coroutine = null;
    }

    /// <summary>
    /// Yields each value of the inner enumerator to Unity so waits such as WaitForSeconds still
    /// apply. onBreak runs once, whether the inner coroutine finishes or the handle is stopped.
    /// </summary>
    public System.Collections.IEnumerator internalCoroutine(System.Collections.IEnumerator coroutine, System.Action onBreak)
    {
        _coroutine = coroutine;
        while (true)
        {
            if (_coroutine == null || !_coroutine.MoveNext() )
            {
                if ( onBreak != null )
                {
                    onBreak();
                }
                _coroutine = null;
                yield break;
            }
            yield return _coroutine.Current;
        }
    }
}

/// <summary>
/// A static entry point that runs coroutines on a hidden object kept across scene loads, so they do
/// not rely on the caller staying alive.
/// </summary>
public class CoroutineTask : MonoBehaviour
{
    private static CoroutineTask _instance = null;
    /// <summary>
    /// Stopped handles are pruned only when start is called.
    /// </summary>
    private static List<MyCoroutine> _activeCoroutines = new List<MyCoroutine>();

    class Wait
    {
        private float _delay;

        public Wait(float delay)
        {
            _delay = delay;
        }

        public System.Collections.IEnumerator coroutine()
        {
            yield return new WaitForSeconds(_delay);
        }
    }

    protected static CoroutineTask instance
    {
        get
        {
            // Unity's overloaded bool check also treats a destroyed host as missing, so a new one
            // is created.
            if (!_instance)
            {
                GameObject obj = new GameObject();
                DontDestroyOnLoad(obj);
                obj.name = "CoroutineTasks";
                _instance = obj.AddComponent<CoroutineTask>();
            }
            return _instance;
        }
    }

    public static void stopAllCoroutines()
    {
        foreach ( var item in _activeCoroutines )
        {
            item.stopCoroutine();
        }
        _activeCoroutines.Clear();
    }

    /// <summary>
    /// Acts as a timer: onBreak runs after time seconds, or earlier if the handle is stopped.
    /// </summary>
    public static MyCoroutine startWaitForSeconds(float time, System.Action onBreak)
    {
        Wait wait = new Wait(time);
        return start(wait.coroutine, onBreak);
    }

    /// <summary>
    /// func is called at once to build the enumerator that the host then runs.
    /// </summary>
    public static MyCoroutine start( System.Func<System.Collections.IEnumerator> func, System.Action onBreak = null )
    {
        _activeCoroutines.RemoveAll(i => i.isStopped);
        MyCoroutine started = instance.StartCoroutineExt( func(), onBreak );
        _activeCoroutines.Add(started);
        return started;
    }
};

/// <summary>
/// The owner must call OnUpdate every frame with the elapsed time.
/// </summary>
public class CountdownTimer
{
    private float _limit;
    private float _value;
    private countdownTimerDelegate _callback;

    public CountdownTimer(float limit, countdownTimerDelegate callback)
    {
        _limit = limit;
        _value = limit;
        _callback = callback;
    }

    /// <summary>
    /// With limit 1 and deltas of 0.4 the value goes 0.6, 0.2, -0.2, so the callback fires on the
    /// third call. It receives the limit by ref and may change the next period; any overshoot is
    /// discarded when the value resets.
    /// </summary>
    public void OnUpdate(float theDelta)
    {
        _value -= theDelta;
        if (_value < 0) {
            _callback(ref _limit);
            _value = _limit;
        }
    }
};
/// <summary>
/// Counts delay down each frame and deactivates the object with its children once it falls below
/// zero; an inactive object no longer updates.
/// </summary>
public class DeactivateWithDelay : MonoBehaviour {
    public float delay;

    void Update() {
        delay -= Time.deltaTime;
        if (delay < 0) {
            gameObject.SetActiveRecursively(false);
        }
    }
};
/// <summary>
/// Same countdown as DeactivateWithDelay, but the whole object is destroyed.
/// </summary>
public class DestroyWithDelay : MonoBehaviour {
    public float delay;
    void Update() {
        delay -= Time.deltaTime;
        if (delay < 0) {
            GameObject.Destroy(this.gameObject);
        }
    }
};

public class FPSCounter : MonoBehaviour
{
	private const double _updateInterval = 0.5;
	
	private double _lastInterval;
	private double _frames = 0;
	private double _fps;

    public static bool mEnabled = false;
    public static FPSCounter instance;

    private static int _lastDrawedFrame = -1;

    /// <summary>
    /// The most recently awakened counter becomes the static instance.
    /// </summary>
    void Awake()
    {
        instance = this;  
    }

	// Use this for initialization
	void Start ()
	{
		_lastInterval = Time.realtimeSinceStartup;
		_frames = 0;
	}
};

/// <summary>
/// ExecuteInEditMode makes these callbacks run in the editor too, so fog changes show without
/// entering play mode.
/// </summary>
[ExecuteInEditMode]
public class FogSettings : MonoBehaviour {
	/// <summary>
	/// A snapshot of the fog fields of RenderSettings. store does not capture cameraColor.
	/// </summary>
	[Serializable]
	public class Settings {
		public bool fog;
		public FogMode fogMode;
		public Color fogColor;
		public float fogDensity;
		public float fogLinearStart;
		public float fogLinearEnd;
		public Color cameraColor;

		public void apply() {
			RenderSettings.fog = fog;
			RenderSettings.fogMode = fogMode;
			RenderSettings.fogDensity = fogDensity;
			RenderSettings.fogColor = fogColor;
			RenderSettings.fogStartDistance = fogLinearStart;
			RenderSettings.fogEndDistance = fogLinearEnd;
		}

		public void applyCameraColor() {
			if (Camera.main) {
				Camera.main.backgroundColor = cameraColor;
			}
		}

		public void store() {
			fog = RenderSettings.fog;
			fogMode = RenderSettings.fogMode;
			fogDensity = RenderSettings.fogDensity;
			fogColor = RenderSettings.fogColor;
			fogLinearStart = RenderSettings.fogStartDistance;
			fogLinearEnd = RenderSettings.fogEndDistance;
		}
	}

	public Settings fogSettings = new Settings();
	/// <summary>
	/// Holds the fog that was active before this component was enabled, so OnDisable can put it
	/// back.
	/// </summary>
	private Settings _storedSettings = new Settings();

	private void OnEnable() {
		_storedSettings.store();
		fogSettings.apply();
	}

	/// <summary>
	/// In edit mode the fog is reapplied every frame so inspector edits show at once; during play
	/// only the camera background color is reapplied.
	/// </summary>
	private void Update() {
		if (!Application.isPlaying) {
			fogSettings.apply();
		}
		else {
			fogSettings.applyCameraColor();
		}
	}

	private void OnDisable() {
		_storedSettings.apply();
	}
};
