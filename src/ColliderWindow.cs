using UnityEngine;

/// <summary>
/// UIWindow that just blocks inputs
/// </summary>
public class ColliderWindow : UIWindow
{
    /// <summary>
    /// Resets the special-input flag on hide so the next user of this window starts with it
    /// cleared.
    /// </summary>
    override protected void onWindowHidden()
    {
        ignoreSpecialInputEvents = false;
    }
}
