using System;
using UnityEngine;

/// <summary>
/// Ids of the Facebook Open Graph objects the game publishes that stand for one fixed thing.
/// </summary>
[Serializable]
public class OpenGraphCustomIds : GameParamBase
{
    /// <summary>
    /// The object every won battle is published with.
    /// </summary>
    [SerializeField] private string _battle = string.Empty;

    public string battle { get { return _battle; } }

    public override void tryValidate()
    {
        if (_battle == null)
        {
            _battle = string.Empty;
            errorCount++;
        }
    }
}
