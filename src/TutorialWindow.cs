/*
 * Displays text looked up by the name given to show, fits a background sprite around it, and hides
 * itself when its background collider is clicked. If the AbilityPanel is active, showing pauses
 * the scene's ArenaMain and hiding resumes it.
 */
using UnityEngine;

public class TutorialWindow : UIWindow
{
    [SerializeField] private UILabel _text;
    [SerializeField] private UISprite _backgroundSpr;
    [SerializeField] private Vector3 _backgroundScaleBounds;

    private string _windowName = string.Empty;

    public void show(string windowName)
    {
        // Must be set before show, since onWindowShow reads it.
        _windowName = windowName;
		show(WindowMode.Animated, null);
    }

    protected override void onWindowShow()
    {
        _text.text = Veltelix.Common.TextStorage.GetText(_windowName);
        Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(transform, _text.transform);
        
        // Full text size plus padding: extents.x 50 with padding 20 gives width 120.
        _backgroundSpr.width  = Mathf.RoundToInt(2f * bounds.extents.x + _backgroundScaleBounds.x);
        _backgroundSpr.height = Mathf.RoundToInt(2f * bounds.extents.y + _backgroundScaleBounds.y);
        
        if(EoUIRoot.get<AbilityPanel>().isActive())
        {
            ((ArenaMain)FindObjectOfType(typeof(ArenaMain))).SetPaused(true);
        }
    }

    protected override void onWindowHidden()
    {
        base.onWindowHidden();
        
        if(EoUIRoot.get<AbilityPanel>().isActive())
        {
            ((ArenaMain)FindObjectOfType(typeof(ArenaMain))).SetPaused(false);
        }
    }
    
    protected override void onAwake()
    {
        getEventListener(backgroundCollider).onClick += delegate(GameObject go)
		{
        	hide(WindowMode.Animated);
		};
    }
}
