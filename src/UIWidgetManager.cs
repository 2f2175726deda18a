/*
 * Collects tagged widgets from four windows into a tag-to-widget map when constructed, then shows,
 * hides or focuses widgets by tag. Focus first looks in that map and falls back to a scene-wide
 * tag search. It then shows the focus widget and sets scale, click behaviour and blackout on the
 * effect it returns.
 */
using System.Collections.Generic;

public class UIWidgetManager
{
    #region Members

    private Dictionary<Tag_UIWidget, UIWidget> m_buttons = new Dictionary<Tag_UIWidget, UIWidget>(16);

    #endregion

    #region Constructors

    public UIWidgetManager()
    {
        // Each window contributes only tags whose names start with its prefix; because the
        // prefixes are distinct, the same tag is not added twice through two filters.
        Init<ResourcesPanel>(tag => tag.ToString().StartsWith("Resource") );
        Init<MetagamePanel>(tag => tag.ToString().StartsWith("Metagame") );
        Init<MissionBriefingWindow>(tag => tag.ToString().StartsWith("MissionBriefing"));
        Init<MissionMapBottomPanel>(tag => tag.ToString().StartsWith("MissionMap"));
    }

    #endregion

    #region Actions

    public void SetEnabled(Tag_UIWidget widgetTag, bool enabled)
    {
        UIWidget uiWidget = null;
        if ( m_buttons.TryGetValue(widgetTag, out uiWidget) )
            if( uiWidget != null )
            {
            }
    }

    /// <summary>
    /// Tags that are unknown or mapped to a null widget are ignored without a message.
    /// </summary>
    public void Show(Tag_UIWidget widgetTag)
    {
        UIWidget uiWidget = null;
        if ( m_buttons.TryGetValue(widgetTag, out uiWidget) )
            if( uiWidget != null )
                uiWidget.enabled = true;
    }

    public void Hide(Tag_UIWidget widgetTag)
    {
        UIWidget uiWidget = null;
        if ( m_buttons.TryGetValue(widgetTag, out uiWidget) )
            if( uiWidget != null )
                uiWidget.enabled = false;
    }

    /// <summary>
    /// Uses a zero offset, no hide on any click, and blackout on.
    /// </summary>
    public void Focus(Tag_UIWidget widgetTag, FocusEffectType effectType, float scale = 1f)
    {
        Focus(widgetTag, UnityEngine.Vector3.zero, effectType, false, true, scale);
    }

    public void Focus(Tag_UIWidget widgetTag, UnityEngine.Vector3 offset, FocusEffectType effectType, bool hideOnAnyClick, bool blackout, float scale = 1f)
    {
        UIWidget uiWidget;
        if ( !m_buttons.TryGetValue(widgetTag, out uiWidget) ) // performance optimization - for a widget belonging to the current window don't search in the all gamescene
            uiWidget = GameTags.Get<Tag_UIWidget, UIWidget>(null, widgetTag);

        if (uiWidget != null)
        {
            FocusWidget uiFocusWidget = EoUIRoot.get<FocusWidget>();
            uiFocusWidget.show(UIWindow.WindowMode.Animated, null);
            var effect = uiFocusWidget.SetUIWidget(uiWidget, effectType, offset);
            // Unity's bool conversion skips configuration when no effect was returned or it was
            // destroyed.
            if (effect)
            {
                effect.SetScale(scale);
                // With hideOnAnyClick false, only a click on the widget's collider closes the
                // focus.
                effect.ClickColliderOnly = !hideOnAnyClick;
                effect.BlackoutEnabled = blackout;
            }
        }
        else
        {
            UnityEngine.Debug.LogWarning("uiWidget == null. " + widgetTag.ToString());
        }
    }

    #endregion

    #region Private methods

    /// <summary> Gets the tagged widgets of a window that pass the filter and adds them to
    /// the Dictionary of widgets. </summary>
    /// <returns> Success </returns>
    /// <remarks> To include new windows to the manager, you simply add below with proper filtering. </remarks>
    private bool Init<T>(System.Func<Tag_UIWidget, bool> tagFilter) 
        where T : UIWindow
    {
        // Returns false and registers nothing when the window or the filter is null.
        T windowRoot = EoUIRoot.get<T>();
        if (windowRoot == null || tagFilter == null)
            return false;

        foreach (var uiWidget in GameTags.Get<Tag_UIWidget, UIWidget>(windowRoot, tagFilter))
        {
            // Dictionary.Add throws if the tag is already registered.
            m_buttons.Add(uiWidget.Key, uiWidget.Value);
        }

        return true;
    }

    #endregion Private methods
}
