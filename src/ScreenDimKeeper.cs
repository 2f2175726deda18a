/*
 * Keeps the screen awake while it is touched or refocused, and hands sleep control back to the
 * system setting after 180 seconds without a touch; it survives scene loads.
 */
using UnityEngine;

public class ScreenDimKeeper : MonoBehaviour
{
	private const float TIME_TO_DIM_SECONDS = 180;
	private float _timeToDimOff = 0;

	private void Awake()
	{
		ResetTimer();
		DontDestroyOnLoad(this);
		Debug.Log("ScreenDimKeeper attached");
	}
	
	private void FixedUpdate()
	{
		if (Input.touchCount > 0)
		{
			ResetTimer();
		}
		else
		{
			_timeToDimOff -= Time.deltaTime;
			
			if (_timeToDimOff < 0f)
			{
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
			}
		}
	}
	
	private void OnApplicationFocus(bool focusStatus)
	{
		if (focusStatus) {
			ResetTimer();
		}
	}
	
	private void ResetTimer()
	{
		_timeToDimOff = TIME_TO_DIM_SECONDS;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}
}
