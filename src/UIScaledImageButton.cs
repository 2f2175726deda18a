/*
 * Swaps a target sprite's name between normal, pressed and inactive states. While the button is
 * active, OnPress picks the pressed or normal sprite, and toggling isActive switches between the
 * normal and inactive sprites. On Awake the target falls back to the first UISprite among the
 * children. Without one, the component logs an error and disables itself.
 */
using UnityEngine;

public class UIScaledImageButton : MonoBehaviour
{
	public string normalSprite { get { return _normalSprite; } set { _normalSprite = value; } }
	[SerializeField] string _normalSprite = null;
	
	public string activeSprite { get { return _activeSprite; } set { _activeSprite = value; } }
	[SerializeField] string _activeSprite = null;
	
	public string inactiveSprite { get { return _inactiveSprite;} set { _inactiveSprite = value; 
			// Assigning the inactive sprite updates the target at once only while the button is
			// inactive. The other sprite names take effect at the next state change.
			if(!isActive)
			{
				_setInactiveSprite();
			} } }
	[SerializeField] string _inactiveSprite = null;

	Vector2 _scale = Vector2.one;

	public UISprite target { get { return _target; } set { _target = value; } }
	[SerializeField] UISprite _target = null;
	
	void Awake()
	{
		_init();
	}
	
	void OnEnable()
	{
        if(isActive)
        {
		    _setNormalSprite();
        }
	}
		
	void OnPress(bool pressed)
	{
        // Press events are ignored while the button is inactive, so the inactive sprite stays in
        // place.
        if(isActive)
        {
		    if (pressed)
		    {
			    _setActiveSprite();
		    }
		    else
		    {
			    _setNormalSprite();
		    }
        }
	}

	void _init()
	{
		if(_target == null)
		{
			_target = GetComponentInChildren<UISprite>();
			if (_target == null)
			{
				UnityEngine.Debug.LogError("Can't find a target sprite, disabling...");
				this.enabled = false;
				return;
			}
		}

	}
	
	void _setSprite(string spriteName)
	{
		_target.spriteName = spriteName;
		_setScaledSize();
	}
	
	void _setNormalSprite()
	{
		_setSprite(_normalSprite);
	}
	
	void _setActiveSprite()
	{
		_setSprite(_activeSprite);
	}

	void _setInactiveSprite()
	{
		_setSprite(_inactiveSprite);
	}

	void _setScaledSize()
	{
	}

	bool _isActive = true;
	public bool isActive
	{
		get
		{
			return _isActive;
		}
		set
		{
			// Only a real change applies a sprite, so assigning the current value leaves the
			// target as it is.
			if(_isActive != value)
			{
				_isActive = value;

				if(_isActive)
				{
					_setNormalSprite();
				}
				else
				{
					_setInactiveSprite();
				}

			}
		}
	}
}
