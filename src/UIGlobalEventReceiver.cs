using UnityEngine;

/// <summary>
/// Tracks one global pressed object for the whole UI by becoming NGUI's generic event handler,
/// which receives a copy of every event.
/// </summary>
public class UIGlobalEventReceiver : MonoBehaviour
{
	/// <summary>
	/// Egyedi címke, az objektumoknak ahol ez a tag szerepel, nem vizsgáljuk a blokkolást.
	/// </summary>
	public static readonly string IGNORE_TAG = "ignore_block_controls";

	public static bool isPressed { get; private set; }
	public static GameObject objPressed { get; private set; }

	bool _toReset;

	void OnPress( bool pressed )
	{
		if ( null == UICamera.currentTouch )
			return;

		// Presses on the receiver's own object, and on objects tagged with IGNORE_TAG, are not
		// tracked.
		if ( UICamera.currentTouch.pressed == gameObject )
			return; // saját magunkat figyeli 

		if ( UICamera.currentTouch.pressed.tag == IGNORE_TAG )
			return;

		if ( pressed )
		{
			isPressed = true;
			objPressed = UICamera.currentTouch.pressed;
		}
		else
		{
			// Release is deferred to LateUpdate so that isPressed stays true for the rest of the
			// current frame.
			_toReset = true;
		}
	}

	void Start()
	{
		UICamera.genericEventHandler = gameObject;
	}



	void Update()
	{
		// elengedés nem a "cleanup" responderen "Pressed" eseményben jön, mert előbb beragad, hanem mindenféle esetekre figyelünk

		if ( !_toReset && isPressed )
		{			
			// A pressed object that is destroyed or deactivated never reports its release, so this
			// is treated as a release.
			if ( objPressed == null || !objPressed.active )
			{
				_toReset = true;
			}
			

		}
	}


	void LateUpdate()
	{
		if(_toReset)
		{
			isPressed = false;
			objPressed = null;
			_toReset = false;
		}
	}

}
