using System;
using System.Collections.Generic;
using UnityEngine;
using Veltelix.Battle;

/// <summary>
/// Dresses a unit window for a creature's rarity: its frame sprites take the sprite set for that
/// rarity.
/// </summary>
public class UnitWindowSkin : MonoBehaviour
{
    [SerializeField] private UISprite[] _frames = new UISprite[0];
    /// <summary>
    /// Indexed by rarity; a rarity past the end takes the last.
    /// </summary>
    [SerializeField] private List<string> _frameSpriteNames = new List<string>();

    public void SetSkin(UnitRarity rarity)
    {
        if (_frameSpriteNames.Count == 0)
        {
            Debug.LogError("Set unit window skin " + rarity + " failed: no sprites");
            return;
        }

        string spriteName = _frameSpriteNames[Math.Min((int)rarity, _frameSpriteNames.Count - 1)];
        foreach (var frame in _frames)
        {
            if (frame != null)
                frame.spriteName = spriteName;
        }
    }
}
