/*
 * Form-based button that plays a form animation and a sound on press and release, driven by NGUI's
 * OnPress message on its box collider.
 */
using UnityEngine;
using Audio;
using Ether;

[ExecuteInEditMode]
[RequireComponent(typeof(UnityEngine.BoxCollider))]
public class UIButton_new : UIForm
{
	// новая реализация формовой кнопки

	[SerializeField]
	private MgSound _pressSound;
	
	[SerializeField]
	private MgSound _releaseSound;
    
    private static UIForm.Event
            FORM_EVENT_CLICK = UIForm.Event.get("click"),
            FORM_EVENT_PRESS = UIForm.Event.get("press"),
            FORM_EVENT_RELEASE = UIForm.Event.get("release");

    /// <summary>
    /// Turning the collider off stops touches from reaching the button.
    /// </summary>
    public bool isActive 
    { 
    	get 
    	{ 
    		return collider.enabled; 
    	} 
    	set 
    	{ 
    		collider.enabled = value; 
    	} 
    }
	
	override protected void onInitEvents()
	{
		registerEvent(FORM_EVENT_CLICK);
		registerEvent(FORM_EVENT_PRESS);
		registerEvent(FORM_EVENT_RELEASE);
	}
    
    void OnPress(bool isPressed)
    {
    	// A new press drops queued animations so the press animation plays at once.
    	if (isPressed)
    	{
            clearAnimationQueue();
    		queueAnimation(FORM_EVENT_PRESS);
    		Audio.SoundManager.Singleton.PlaySoundOneShot(_pressSound);
    	}
    	else
    	{
    		// A release counts as a click only when the touch ends over the same object it
    		// pressed; otherwise the release animation plays. Both cases play the release sound.
    		if (UICamera.currentTouch.pressed == UICamera.currentTouch.current)
    		{
    			queueAnimation(FORM_EVENT_CLICK);
    			Audio.SoundManager.Singleton.PlaySoundOneShot(_releaseSound);
    		}
    		else
    		{
    			queueAnimation(FORM_EVENT_RELEASE);
    			Audio.SoundManager.Singleton.PlaySoundOneShot(_releaseSound);
    		}
    	}
    }
}
