using UnityEngine;

/// <summary>
/// Represents tasks for a specific game window.
/// </summary>
public abstract class UIWindowTask<T> where T : UIWindow
{
    #region Constructors

    /// <summary>
    /// Protected: only derived task types can be constructed.
    /// </summary>
    protected UIWindowTask()
    {
    }

    #endregion
}
