using System;
using UnityEngine;

/// <summary>
/// Recognizes single-button mouse swipes with a three-phase state machine and raises onSwipe once
/// per valid swipe.
/// </summary>
public class EoSwipeNotifier : MonoBehaviour
{
	public class SwipeEventData
	{
		public SwipeEventData()
		{
			direction = SwipeDirection.Invalid;
		}
		
		public SwipeDirection 	direction 		{set; get;}
		public float			velocity		{set; get;}
		public Vector2			touchPosition	{set; get;}
		public Vector2			releasePosition	{set; get;}
		public float			touchTime		{set; get;}
		public float			releaseTime		{set; get;}
		
		public SwipeEventData getCopy()
		{
			SwipeEventData copy		= new SwipeEventData();
			copy.direction 			= this.direction;
			copy.velocity			= this.velocity;
			copy.touchPosition		= this.touchPosition;
			copy.releasePosition	= this.releasePosition;
			copy.touchTime			= this.touchTime;
			copy.releaseTime		= this.releaseTime;
			return copy;
		}
	}
	
	public enum SwipePhase
	{
		None,
		Started,
		Ended
	}
	
	public enum SwipeDirection
	{
		Right,
		Left,
		Up,
		Down,
		Invalid
	}
	
	/// <summary>
	/// Called with a copy, so listeners may keep the data without it being overwritten.
	/// </summary>
	public Action<SwipeEventData>		onSwipe;
	
	/// <summary>
	/// Upper bound so the four direction sectors never overlap.
	/// </summary>
	private static readonly float		MAX_DEVIATION_ANGLE	= 45;
	
	[SerializeField]
	private float						_maxDeviationAngle	= 30;
	
	[SerializeField]
	private float						_minDistance		= 10;
	
	[SerializeField]
	private float						_minVelocity		= 10;
	
	private SwipePhase					_swipePhase			= SwipePhase.None;
	
	private Vector2						_lastPosition		= Vector2.zero;	// Saves last recorded position
	private SwipeEventData				_swipeData 			= new SwipeEventData();
	
	
	private Vector2	_getTouchPosition()
	{
		return new Vector2(Input.mousePosition.x, Input.mousePosition.y);
	}
	
	private void _handleNonePhase()
	{
		// Wait for touch/mouse down to recognise a swipe after this
		if(Input.GetMouseButtonDown(0))
		{
			_swipePhase		= SwipePhase.Started;
			_lastPosition	= _getTouchPosition();
			// Fresh data each press so the direction check starts from Invalid.
			_swipeData		= new SwipeEventData();
			
			_swipeData.touchTime		= Time.time;
			_swipeData.touchPosition	= _lastPosition;
		}
	}
	
	private void _handleStartedPhase()
	{
		if(Input.GetMouseButtonUp(0))
		{
			// Processing continues this frame so the release position is still evaluated.
			_swipePhase = SwipePhase.Ended;
		}
		
		_lastPosition					= _getTouchPosition();
		
		// Check for MIN DISTANCE
		Vector2 diff 					= _lastPosition - _swipeData.touchPosition;
		float	magnitude				= diff.magnitude;
		// Short movements keep the swipe pending without failing it.
		if(magnitude < _minDistance) 	return; // Not yet possible as a swipe distance too short
		
		// Check for MIN VELOCITY
		float deltaTime					= Time.time - _swipeData.touchTime;
		// Same-frame press and move gives zero time; velocity becomes 0 and the swipe is dropped
		// below.
		if(deltaTime > 0)	_swipeData.velocity = magnitude / deltaTime;
		else				_swipeData.velocity = 0;
		
		// Average speed since press in pixels per second; e.g. 200 px in 0.5 s gives 400.
		if(_swipeData.velocity < _minVelocity)
		{
			_swipePhase = SwipePhase.None;
			return;
		}
		
		// IDENTIFY THE SWIPE DIRECTION
		// Calculate the swipe direction by getting the angle between start and current finger position as normal to x axis.
		float angle 					= Vector2.Angle(Vector2.right, diff);
		if(diff.y < 0)
		{
			// Maps the unsigned 0-180 angle to 0-360 counter-clockwise, e.g. straight down gives
			// 270.
			angle = 360 - angle;
		}
		
		SwipeDirection direction = SwipeDirection.Invalid;
		// With the default 30, up covers 60 to 120 degrees; angles between sectors stay Invalid.
		if(angle < 90 + _maxDeviationAngle && angle > 90 - _maxDeviationAngle) // UP SWIPE
		{
			direction = SwipeDirection.Up;
		}
		else if(angle < 180 + _maxDeviationAngle && angle > 180 - _maxDeviationAngle) // LEFT SWIPE
		{
			direction = SwipeDirection.Left;
		}
		else if(angle < 270 + _maxDeviationAngle && angle > 270 - _maxDeviationAngle) // DOWN SWIPE
		{
			direction = SwipeDirection.Down;
		}
		else if((angle < _maxDeviationAngle || angle > 360 - _maxDeviationAngle)) // RIGHT SWIPE
		{
			direction = SwipeDirection.Right;
		}
		
		// Check for MAX DEVIATION ANGLE
		if(direction != _swipeData.direction && SwipeDirection.Invalid != _swipeData.direction)
		{
			// No consistency in swipe direction, direction deviates too much
			_swipePhase = SwipePhase.None;
			return;
		}
		
		_swipeData.direction = direction;
	}
	
	private void _handleEndedPhase()
	{
		// Check if the swipe was valid
		if(_swipeData.direction != SwipeDirection.Invalid)
		{
			if(null != onSwipe)
			{
				// Only reached when the last sample had a direction.
				onSwipe(_swipeData.getCopy());
			}
		}
		
		_swipePhase = SwipePhase.None;
	}
	
	private void Update()
	{	
		switch(_swipePhase)
		{
			case SwipePhase.None:
				_handleNonePhase();
				break;
				
			case SwipePhase.Started:	// Started & Moved
				_handleStartedPhase();
				break;
				
			case SwipePhase.Ended:
				_handleEndedPhase();
				break;
		}
	}
	
	private void Start()
	{
		// Clamped once at start; later inspector edits are not re-clamped.
		_maxDeviationAngle = Mathf.Clamp(_maxDeviationAngle, 0, MAX_DEVIATION_ANGLE);
	}
	
	private void OnEnable()
	{
		// Re-enabling discards any swipe in progress.
		_swipePhase = SwipePhase.None;
	}
}
