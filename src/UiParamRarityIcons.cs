using System;
using System.Collections.Generic;
using UnityEngine;
using Veltelix.Battle;

/// <summary>
/// Icons and frames that change with a creature's rarity, one set for each place they show in.
/// </summary>
[Serializable]
public class UiParamRarityIcons : GameParamBase
{
    [SerializeField] private RarityIcons _arenaTooltipFighter = new RarityIcons();
    [SerializeField] private RarityIcons _arenaTooltipTank = new RarityIcons();
    [SerializeField] private RarityIcons _arenaTooltipFrame = new RarityIcons();
    [SerializeField] private RarityIcons _unitWindowFighter = new RarityIcons();
    [SerializeField] private RarityIcons _unitWindowTank = new RarityIcons();
    [SerializeField] private RarityIcons _smallUnitCardFrame = new RarityIcons();
    [SerializeField] private RarityIcons _friendListCreatureFrame = new RarityIcons();

    public RarityIcons arenaTooltipFighter { get { return _arenaTooltipFighter; } }
    public RarityIcons arenaTooltipTank { get { return _arenaTooltipTank; } }
    public RarityIcons arenaTooltipFrame { get { return _arenaTooltipFrame; } }
    public RarityIcons unitWindowFighter { get { return _unitWindowFighter; } }
    public RarityIcons unitWindowTank { get { return _unitWindowTank; } }
    public RarityIcons smallUnitCardFrame { get { return _smallUnitCardFrame; } }
    public RarityIcons friendListCreatureFrame { get { return _friendListCreatureFrame; } }

    public override void tryValidate()
    {
        foreach (var icons in new[] { _arenaTooltipFighter, _arenaTooltipTank, _arenaTooltipFrame, _unitWindowFighter, _unitWindowTank, _smallUnitCardFrame, _friendListCreatureFrame })
        {
            if (icons.spriteCount == 0)
                errorCount++;
        }
    }

    /// <summary>
    /// One sprite per rarity, all in one atlas.
    /// </summary>
    [Serializable]
    public class RarityIcons
    {
        [SerializeField] private UIResourcesContainer.AtlasSetting.AtlasTag _atlasTag = UIResourcesContainer.AtlasSetting.AtlasTag.MainAtlas;
        /// <summary>
        /// Indexed by rarity.
        /// </summary>
        [SerializeField] private List<string> _spriteNames = new List<string>();

        public UIAtlas atlas
        {
            get { return UIResourcesContainer.getContainer().getAtlasByTag(_atlasTag); }
        }

        internal int spriteCount
        {
            get { return _spriteNames == null ? 0 : _spriteNames.Count; }
        }

        /// <summary>
        /// A rarity past the end of the list takes its last sprite; an empty list gives an empty
        /// name.
        /// </summary>
        public string getSpriteName(UnitRarity rarity)
        {
            if (spriteCount == 0)
                return string.Empty;
            return _spriteNames[Math.Min((int)rarity, _spriteNames.Count - 1)];
        }
    }
}
