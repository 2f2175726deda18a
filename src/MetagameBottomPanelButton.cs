/*
 * Shows one bottom-panel button. It dims its sprites and hides its label whenever its collider is
 * disabled, and restores them when the collider is enabled. The panel sets isActive and asks the
 * button to snap to its deactivate pose.
 */
using System;

using UnityEngine;


[RequireComponent(typeof(BoxCollider))]
public class MetagameBottomPanelButton : UIForm
{
    [SerializeField]
    private UILabel _label;
    
    [SerializeField]
    private UISprite _background;

    [SerializeField]
    private UISprite _icon;
    
    private Collider _collider;
    
    
    public Boolean isActive { get; set; }
    
    
    public void UpdateView()
    {
        if (_background == null || _icon == null)
            return;
        
        // A missing collider counts as enabled.
        if (_collider != null && !_collider.enabled)
        {
            // Saturate 0 greys the background before the disabled tint is applied.
            _background.saturate = 0;
            _background.color = GameParamStorage.uiParam.disabledButtonBackgroundColor;
            _icon.color = GameParamStorage.uiParam.disabledButtonIconColor;
            
            if (_label != null && ui_isActive(_label))
                ui_setActiveRec(_label, false);
        
        }
        else
        {
            _background.saturate = 1;
            _background.color = UnityEngine.Color.white;
            _icon.color = UnityEngine.Color.white;

            if (_label != null && !ui_isActive(_label))
                ui_setActiveRec(_label, true);
        }
    }

    public void sampleAnimationState()
    {
        clearAnimationQueue();
        sampleAnimation (
            MetagameBottomPanel.EVT_DEACTIVE,
            isActive ? SampleMethod.FirstFrame : SampleMethod.LastFrame,
            true /* send animation sample event */
        );
    }

    protected override void onAwake()
    {
        isActive = false;
        // Cached once, so UpdateView reads the collider the panel toggles.
        _collider = GetComponent<Collider>();
    }
}
