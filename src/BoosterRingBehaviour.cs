/*
 * Spins a ring object around its z axis through a small state machine and reports taps and
 * horizontal swipes through Action callbacks. StartRotating ramps the speed along an
 * AnimationCurve. After that, Update keeps spinning at the curve's final value. StopRotating
 * begins a stop phase that iTween-rotates the ring onto the endPosition angle and then fires
 * onStopCompleted. Input is ignored while isLocked is set, swipes are read only while idle, and
 * taps only while spinning at constant speed.
 */
using UnityEngine;
using System;

public class BoosterRingBehaviour : MonoBehaviour
{
	private const float traverseSpeed = 0.3f;

	public bool isLocked;
	private float epsilonPixelsY = 100f;
	private float epsilonPixelsX = 10f;
	private Vector2 startPosition;
	
	public const float NICE_DEGREE = 45;

	public enum RingState
	{
		idle,
		startRotating,
		idleRotating,
		stopRotating,
		finished
	}

	public enum GemPositions
	{
		Blue = 0, 
		Green = 45, 
		White = 90, 
		Red = 135
	}
	
	public RingState state
	{
		get
		{
			return m_state;
		}
	}
	
	public GemPositions endPosition
	{
		get 
		{
			return m_endPosition;
		}
		set
		{
			m_endPosition = value;
		}
	}
	
	private bool m_isClockwise;
	private float m_startTime;
	private float m_traversalSpeed;
	private float m_curveEndTime = 0;
	private float m_lastTime;
	private float m_maxSpeed = 0;
	private AnimationCurve m_animationCurve;
	private RingState m_state = RingState.idle;
	private GemPositions m_endPosition = 0;

	[SerializeField] GameObject rotatingObject;
	
	/// <summary>
	/// Reads only the curve's last key: its time is how long the ramp lasts, and its value (degrees
	/// per second) becomes the constant speed afterwards.
	/// </summary>
	public void StartRotating(bool clockwise, AnimationCurve speedCurve, bool locked = false)
	{
		m_animationCurve = speedCurve;
		m_lastTime = Time.time;
		m_startTime = Time.time;
		m_curveEndTime = speedCurve[speedCurve.length - 1].time;
		m_maxSpeed = speedCurve[speedCurve.length - 1].value;
		m_isClockwise = clockwise;
		m_state = RingState.startRotating;
		isLocked = locked;
	}
	
	public void StopRotating()
	{
		m_state = RingState.stopRotating;
	}
	
	void OnMouseDown()
	{
		if (!isLocked)
		{
			if (m_state == RingState.idleRotating)
			{
				if (onTouch != null)
					onTouch();
			}
			else if (m_state == RingState.idle) 
			{
				// Records where a possible swipe begins; OnMouseUp measures against this point.
				startPosition = new Vector2( Input.mousePosition.x, Input.mousePosition.y );
			}
		}
	}
	
	void OnMouseUp()
	{
		if (!isLocked && m_state == RingState.idle)
		{
			Vector2 endPosition = new Vector2 (Input.mousePosition.x, Input.mousePosition.y);
			// A swipe counts only if vertical travel stays under 100 pixels and horizontal travel
			// exceeds 10. For example, a press at x=200 and release at x=150 gives 50 > 10, so
			// onLeftDrag fires; travel of 10 pixels or less fires nothing.
			if (Mathf.Abs (startPosition.y - endPosition.y) < epsilonPixelsY)
			{ 
				if (startPosition.x - endPosition.x > epsilonPixelsX)
				{
					if (onLeftDrag != null)
					{
						onLeftDrag();
					}
				}
				else if (startPosition.x - endPosition.x < -epsilonPixelsX)
				{
					if (onRightDrag != null)
					{
						onRightDrag();
					}
				}
			}
		}
	}
	
	public Action onLeftDrag;
	public Action onRightDrag;
	public Action onTouch;
	public Action onStopCompleted;
    
    /// <summary>
    /// Set while the stop tween runs so Update does not start another tween every frame;
    /// OnCompleteTween clears it.
    /// </summary>
    private bool m_finishTweenActive;
	
	void Update()
	{
		Vector3 eulerAngles = rotatingObject.transform.rotation.eulerAngles;
		
		switch (m_state)
		{
		case RingState.idle:
			break;
		case RingState.startRotating:
			// The curve is sampled at the accumulated elapsed time m_lastTime - m_startTime, and
			// its value is taken as degrees per second; clockwise means decreasing z.
			if( m_lastTime < m_startTime + m_curveEndTime)
			{
				float newAngle = (m_isClockwise ? -1 : 1) * Time.deltaTime * m_animationCurve.Evaluate(m_lastTime - m_startTime);
				Vector3 eulerDelta = new Vector3(eulerAngles.x, eulerAngles.y, eulerAngles.z + newAngle);
				rotatingObject.transform.rotation = Quaternion.Euler(eulerDelta);
				m_lastTime += Time.deltaTime;
			}
			else
			{
				m_state = RingState.idleRotating;
			}
			break;
		case RingState.idleRotating:
		{
            float newAngle = (m_isClockwise ? -1 : 1) * Time.deltaTime * m_maxSpeed;
			Vector3 newRotation = new Vector3(eulerAngles.x, eulerAngles.y, eulerAngles.z + newAngle);

			rotatingObject.transform.rotation = Quaternion.Euler(newRotation);
		}
			break;
		case RingState.stopRotating:
            if (!m_finishTweenActive)
            {
                // The target z is the gem angle. For a clockwise spin, a current z more than 180
                // above it raises the target by 180. For a counterclockwise spin, a current z less
                // than 180 above it lowers the target by 180. Example: clockwise with z=300 and
                // end White (90) gives 210 > 180, so the target is 270.
                Vector3 newEulerAngles = new Vector3(eulerAngles.x, eulerAngles.y, (int)m_endPosition);
                if (m_isClockwise)
                {
				    if (eulerAngles.z - (int)m_endPosition > NICE_DEGREE * 4)
				    {
					    newEulerAngles = new Vector3(eulerAngles.x, eulerAngles.y, (int)m_endPosition + NICE_DEGREE * 4);
				    }
				}
			    else
			    {
				    if (eulerAngles.z - (int)m_endPosition < NICE_DEGREE * 4)
				    {
					    newEulerAngles = new Vector3(eulerAngles.x, eulerAngles.y, (int)m_endPosition - NICE_DEGREE * 4);
				    }
			    }

                // The tween starts only when the ring is more than 45 degrees from the gem angle;
                // closer than that, it keeps spinning at full speed.
                if (Math.Abs(eulerAngles.z - (int)m_endPosition) > NICE_DEGREE)
                {
                    m_finishTweenActive = true;
                    iTween.RotateTo(rotatingObject, iTween.Hash(
                        "time", GameParamStorage.boosterParam.ringStopTime,
                        "onCompleteTarget", gameObject,
                        "oncomplete", "OnCompleteTween",
					    "rotation", newEulerAngles));
                }
                else
                {
                    // make full rotation until stop to prevent position flickering near end
                    float newAngle = (m_isClockwise ? -1 : 1) * Time.deltaTime * m_maxSpeed;
                    Vector3 newRotation = new Vector3(eulerAngles.x, eulerAngles.y, eulerAngles.z + newAngle);

                    rotatingObject.transform.rotation = Quaternion.Euler(newRotation);
                }
            }
		    break;
		}
	}
	
    /// <summary>
    /// iTween calls this by name through "oncomplete" on this gameObject, so that string must match
    /// the method name.
    /// </summary>
    private void OnCompleteTween()
    {
        m_finishTweenActive = false;
        m_state = RingState.finished;
        if (onStopCompleted != null)
        {
            onStopCompleted();
        }
    }
}
