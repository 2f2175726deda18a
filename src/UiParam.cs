/*
 * Holds UI tuning values set in the Unity inspector (delays, colors, animation curves, sprite and
 * icon names, prefab, clip, camera and frame references) and hands them out through read-only
 * getters, so callers read but never write them. Most getters return a field as is. A few lookups
 * map a game enum, a string prefix or a leaderboard position to one of several fields, and fall
 * back to an empty string or a default frame when nothing matches. Some getters convert on read:
 * blackout bytes become 0–1 floats and an atlas tag becomes an atlas. tryValidate passes four
 * delay fields to the inherited clampL, and the nested BossBattleEnd groups the delays of the boss
 * fight ending.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;

[System.Serializable]
[ProtoBuf.ProtoContract]
public class UiParam : GameParamBase {
    #region Serialized fields
    /// <summary>
    /// No initializer, so these three start at 0 until set in the inspector. tryValidate passes the
    /// first two to clampL, but not _unitWindowTapDelay.
    /// </summary>
    [SerializeField] float _fusionUnitWindowDelay;
    [SerializeField] float _fusionUnitWindowShrinkDelay;
    [SerializeField] float _unitWindowTapDelay;
    /// <summary>
    /// Unity applies initializers only when the asset has no stored value. Changing 16 here does
    /// not alter assets that already store a length.
    /// </summary>
    [SerializeField] int _briefingNameMaxLength = 16;
    /// <summary>
    /// Both tables are built with a pair of label strings and exposed as the same instances through
    /// their getters, so callers evaluate them directly.
    /// </summary>
    [SerializeField] Common.LinearTableFunction _fusionProgrBarDuration = new Common.LinearTableFunction("ExpPerc", "Duration");
    [SerializeField] Common.LinearTableFunction _fusionParamChangeDuration = new Common.LinearTableFunction("ParamDelta", "Duration");
    /// <summary>
    /// Default 0.125; tryValidate also passes this field to clampL with a bound of 0f.
    /// </summary>
    [SerializeField] float _fusionLevelChangeDelay = 0.125f;
    /// <summary>
    /// Both scales default to Vector3.zero, so a window animated between unset values stays at zero
    /// size.
    /// </summary>
    [SerializeField] Vector3 _fusionUnitWindowScaleFrom = Vector3.zero;
    [SerializeField] Vector3 _fusionUnitWindowScaleTo = Vector3.zero;
    [SerializeField] Color32 _unitTagColor = Color.white;
    [SerializeField] Color32 _unitNameColor = Color.white;
    [SerializeField] Color32 _unitDescColor = Color.white;
    [SerializeField] Color32 _abilityNameColor = Color.white;
    [SerializeField] Color32 _abilityDescColor = Color.white;
    [SerializeField] Color32 _currentPassiveAbilityDescColor = Color.white;
    [SerializeField] Color32 _passiveAbilityNameColor = Color.white;
    [SerializeField] Color32 _passiveAbilityDescColor = Color.white;
    /// <summary>
    /// Alpha 112/255 ≈ 0.44 and, on the next line, 70/255 ≈ 0.27; the RGB channels stay full white.
    /// </summary>
    [SerializeField] Color _disabledButtonBackgroundColor = new Color(1f, 1f, 1f, 112f / 255f);
    [SerializeField] Color _disabledButtonIconColor = new Color(1f, 1f, 1f, 70f / 255f);
    /// <summary>
    /// The Color32 of 165 per channel converts to a Color of about 0.647 per channel with alpha 1.
    /// </summary>
    [SerializeField] Color _disabledUIButtonBaseColor = (Color32) (new Color32(165, 165, 165, 255));

    [SerializeField] QuestProgressElement _questProgressPrefab;
    /// <summary>
    /// questTerrainIcon reads the nine terrain fields in this block. questSettingIcon reads the
    /// three per-setting PlaceAll fields. Building, battle and PlaceAllBlocks have their own
    /// getters.
    /// </summary>
    [SerializeField] string _questBuildingIcon = string.Empty;
    [SerializeField] string _questBattleIcon = string.Empty;
    [SerializeField] string _questLakeIcon = string.Empty;
    [SerializeField] string _questGladeIcon = string.Empty;
    [SerializeField] string _questForestIcon = string.Empty;
    [SerializeField] string _questRockIcon = string.Empty;
    [SerializeField] string _questFieldIcon = string.Empty;
    [SerializeField] string _questLavaIcon = string.Empty;
    [SerializeField] string _questMountainsIcon = string.Empty;
    [SerializeField] string _questIceIcon = string.Empty;
    [SerializeField] string _questSnowIcon = string.Empty;
    [SerializeField] string _questPlaceAllBlocks = string.Empty;
    [SerializeField] string _questPlaceAllVitalBlocks = string.Empty;
    [SerializeField] string _questPlaceAllKinetBlocks = string.Empty;
    [SerializeField] string _questPlaceAllChaotBlocks = string.Empty;

    /// <summary>
    /// These four fields are read only through friendOriginIcon, one per accepted prefix.
    /// </summary>
    [SerializeField] string _friendOriginFacebookIcon = string.Empty;
    [SerializeField] string _friendOriginGooglePlayIcon = string.Empty;
    [SerializeField] string _friendOriginGameCenterIcon = string.Empty;
    [SerializeField] string _friendOriginInGameIcon = string.Empty;

    /// <summary>
    /// Default half a second; tryValidate passes this field to clampL with a bound of 0f.
    /// </summary>
    [SerializeField] float _questBriefingDelay = 0.5f;

    [SerializeField] AnimationClip _blockFadeOutClip;
    [SerializeField] AnimationClip _blockFadeInClip;

    [SerializeField] EoCamera _modelViewerCamera;

    [SerializeField] string _mgOrbAbilityIcon = string.Empty;

    /// <summary>
    /// Exposed through formIconColors as a read-only wrapper rather than a copy, so later changes
    /// to this list still show through it.
    /// </summary>
    [SerializeField] List<Color32> _formIconColors;

    [SerializeField] string _goldCurrencySprite = string.Empty;
    [SerializeField] string _etherCurrencySprite = string.Empty;

    /// <summary>
    /// getPassiveAbilitySprite indexes these lists by a clamped level, one list per setting type.
    /// </summary>
    [SerializeField] List<string> _vitalPassiveIcons;
    [SerializeField] List<string> _kinetPassiveIcons;
    [SerializeField] List<string> _chaotPassiveIcons;

    [SerializeField] string _resurrectIcon;
    [SerializeField] string _healIcon;

    /// <summary>
    /// The status icons default to empty strings and the matching colors below default to opaque
    /// black, so an unset status shows as black with no icon name.
    /// </summary>
    [SerializeField] string _statusMightIcon = string.Empty;
    [SerializeField] string _statusWeaknessIcon = string.Empty;
    [SerializeField] string _statusRegenerationIcon = string.Empty;
    [SerializeField] string _statusWoundIcon = string.Empty;
    [SerializeField] string _statusPoisonIcon = string.Empty;
    [SerializeField] string _statusIgniteIcon = string.Empty;
    [SerializeField] string _statusShockIcon = string.Empty;
    [SerializeField] string _statusAbsorbShieldIcon = string.Empty;
    [SerializeField] string _statusProvokeIcon = string.Empty;

    [SerializeField] Color _statusMightColor = Color.black;
    [SerializeField] Color _statusWeaknessColor = Color.black;
    [SerializeField] Color _statusRegenerationColor = Color.black;
    [SerializeField] Color _statusWoundColor = Color.black;
    [SerializeField] Color _statusPoisonColor = Color.black;
    [SerializeField] Color _statusIgniteColor = Color.black;
    [SerializeField] Color _statusShockColor = Color.black;
    [SerializeField] Color _statusAbsorbShieldColor = Color.black;
    [SerializeField] Color _statusProvokeColor = Color.black;

    /// <summary>
    /// Each UiParam builds its own BossBattleEnd instance, and bossBattleEnd returns that same
    /// instance.
    /// </summary>
    [SerializeField] BossBattleEnd _bossBattleEndParam = new BossBattleEnd();

    /// <summary>
    /// Exposed under the names fusionSelectDuration and fusionSelectAlpha, not under their field
    /// names.
    /// </summary>
    [SerializeField] float m_selectDuration;
    [SerializeField] float m_selectAlpha;

    /// <summary>
    /// The getter for this offset is named offsetCardsFusion, without the UI suffix.
    /// </summary>
    [SerializeField] Vector3 m_offsetCardsFusionUI;
    [SerializeField] float m_initialDelayFusionUI;
    [SerializeField] float m_betweenDelayFusionUI;
    [SerializeField] float m_durationFusionUI;
    [SerializeField] AnimationCurve m_curveFusionUI;

    [SerializeField] float m_selectedTransitionDelayFusionUI;
    [SerializeField] float m_selectedTransitionDurationFusionUI;
    [SerializeField] AnimationCurve m_selectedMoveCurveTransitionFusionUI;
    [SerializeField] AnimationCurve m_selectedScaleCurveTransitionFusionUI;
    [SerializeField] AnimationCurve m_selectedAlphaCurveTransitionFusionUI;

    [SerializeField] AnimationCurve m_baseAppearanceAlphaCurve;
    /// <summary>
    /// The field name has three p's while its getter is baseAppearanceAlphaDelay. Unity stores
    /// values by field name, so renaming the field drops the value kept in existing assets.
    /// </summary>
    [SerializeField] float m_baseApppearanceAlphaDelay;
    [SerializeField] float m_baseAppearanceAlphaDuration;
    [SerializeField] AnimationCurve m_baseDisappearanceAlphaCurve;
    [SerializeField] float m_baseDisappearanceAlphaDelay;
    [SerializeField] float m_baseDisappearanceAlphaDuration;

    [SerializeField] float m_gridFloatingDelay;
    [SerializeField] float m_gridFloatingDuration;
    [SerializeField] AnimationCurve m_gridFloatingCurve;

    [SerializeField] float m_slotsFloatingGlobalDelay;
    [SerializeField] float m_slotsFloatingBetweenDelay;
    [SerializeField] float m_slotsFloatingDuration;
    [SerializeField] AnimationCurve m_slotsFloatingCurve;

    [SerializeField] float m_creatureSlotBonusExpDelay;

    /// <summary>
    /// Only the atlas tag is stored; windowBackgroundAtlas turns it into an atlas each time it is
    /// read.
    /// </summary>
    [SerializeField] UIResourcesContainer.AtlasSetting.AtlasTag _windowBackgroundAtlas = UIResourcesContainer.AtlasSetting.AtlasTag.MainAtlas;
    [SerializeField] string _windowBackgroundSpriteName = "common/black_planel";
    [SerializeField] Color _windowBackgroundColor = new Color(1f, 1f, 1f, 0.6f);

    [SerializeField] string _chaotRaceSprite;
    [SerializeField] string _kinetRaceSprite;
    [SerializeField] string _vitalRaceSprite;

    /// <summary>
    /// Read through missionMapFriendEpisodeMaxDiff; default 2.
    /// </summary>
    [SerializeField] int _episodeMapFriendEpisodeMaxDiff = 2;

    [SerializeField] float _missionNodeInactiveSaturation;
    /// <summary>
    /// Stored as bytes and returned as a Color by missionNodeInactiveColor: 199/255 ≈ 0.78 per
    /// channel, alpha 1.
    /// </summary>
    [SerializeField] Color32 _missionNodeInactiveColor = new Color32(199, 199, 199, 255);
    [SerializeField] bool _alwayShowMissionMap;

    /// <summary>
    /// Stored as 0–255 bytes and read as 0–1 floats by dialogBlackout and focusBlackout. The
    /// default 172 reads as about 0.67.
    /// </summary>
    [SerializeField] int _dialogBlackout = 172;
    [SerializeField] int _focusBlackout = 172;

    [SerializeField] Font _chineseFont;

    /// <summary>
    /// Four separate instances, so editing one frame never changes another;
    /// getLeaderboardFrameByPosition chooses among them.
    /// </summary>
    [SerializeField] LeaderboardNodeFrame _leaderboardDefaultFrame = new LeaderboardNodeFrame();
    [SerializeField] LeaderboardNodeFrame _leaderboardCopperFrame = new LeaderboardNodeFrame();
    [SerializeField] LeaderboardNodeFrame _leaderboardSilverFrame = new LeaderboardNodeFrame();
    [SerializeField] LeaderboardNodeFrame _leaderboardGoldFrame = new LeaderboardNodeFrame();

    /// <summary>
    /// Groups the ending delays of a boss battle as a nested parameter object with its own getters.
    /// </summary>
    [System.Serializable]
    public class BossBattleEnd : GameParamBase {
        [SerializeField] float _delayBeforeMessage;
        [SerializeField] float _delayBeforeFirstVictoryDialog;
        [SerializeField] float _delayBeforeSecondVictoryDialog;
        [SerializeField] float _delayBeforeChestSpawn;
        [SerializeField] float _delayBeforeUnitUnlockedMsg;
        [SerializeField] float _delayBeforeTransitionToMG;
        [SerializeField] float _delayBeforeDefeatDialog;

        public float delayBeforeMessage { get { return _delayBeforeMessage; } }
        public float delayBeforeFirstVictoryDialog { get { return _delayBeforeFirstVictoryDialog; } }
        public float delayBeforeSecondVictoryDialog { get { return _delayBeforeSecondVictoryDialog; } }
        public float delayBeforeChestSpawn { get { return _delayBeforeChestSpawn; } }
        public float delayBeforeUnitUnlockedMsg { get { return _delayBeforeUnitUnlockedMsg; } }
        public float delayBeforeDefeatDialog { get { return _delayBeforeDefeatDialog; } }
        public float delayBeforeTransitionToMG { get { return _delayBeforeTransitionToMG; } }

        /// <summary>
        /// Empty override: none of these delays are passed to clampL.
        /// </summary>
        public override void tryValidate() { }
    }
    #endregion

    #region Accessors
    public bool alwayShowMissionMap { get { return _alwayShowMissionMap; } }
    public Font chineseFont { get { return _chineseFont; } }

    public int briefingNameMaxLength { get { return _briefingNameMaxLength; } }

    public string chaotRaceSprite { get { return _chaotRaceSprite; } }
    public string kinetRaceSprite { get { return _kinetRaceSprite; } }
    public string vitalRaceSprite { get { return _vitalRaceSprite; } }

    public Common.LinearTableFunction fusionProgrBarDuration { get { return _fusionProgrBarDuration; } }
    public Common.LinearTableFunction fusionParamChangeDuration { get { return _fusionParamChangeDuration; } }
    public float fusionLevelChangeDelay { get { return _fusionLevelChangeDelay; } }
    public float fusionUnitWindowDelay { get { return _fusionUnitWindowDelay; } }
    public float fusionUnitWindowShrinkDelay { get { return _fusionUnitWindowShrinkDelay; } }
    public Vector3 fusionUnitWindowScaleFrom { get { return _fusionUnitWindowScaleFrom; } }
    public Vector3 fusionUnitWindowScaleTo { get { return _fusionUnitWindowScaleTo; } }
    public float unitWindowTapDelay { get { return _unitWindowTapDelay; } }
    public Color32 unitTagColor { get { return _unitTagColor; } }
    public Color32 unitNameColor { get { return _unitNameColor; } }
    public Color32 unitDescColor { get { return _unitDescColor; } }
    public Color32 abilityNameColor { get { return _abilityNameColor; } }
    public Color32 abilityDescColor { get { return _abilityDescColor; } }
    public Color32 passiveAbilityNameColor { get { return _passiveAbilityNameColor; } }
    public Color32 passiveAbilityDescColor { get { return _passiveAbilityDescColor; } }
    public Color32 currentPassiveAbilityDescColor { get { return _currentPassiveAbilityDescColor; } }
    public Color disabledButtonBackgroundColor { get { return _disabledButtonBackgroundColor; } }
    public Color disabledButtonIconColor { get { return _disabledButtonIconColor; } }
    public Color disabledUIButtonBaseColor { get { return _disabledUIButtonBaseColor; } }

    public float questBriefingDelay { get { return _questBriefingDelay; } }
    public string questBuildingIcon { get { return _questBuildingIcon; } }
    public string questBattleIcon { get { return _questBattleIcon; } }
    /// <summary>
    /// These two getters return the m_select fields under fusion-prefixed names.
    /// </summary>
    public float fusionSelectDuration { get { return m_selectDuration; } }
    public float fusionSelectAlpha { get { return m_selectAlpha; } }

    public Vector3 offsetCardsFusion { get { return m_offsetCardsFusionUI; } }
    public float initialDelayFusionUI { get { return m_initialDelayFusionUI; } }
    public float betweenDelayFusionUI { get { return m_betweenDelayFusionUI; } }
    public float durationFusionUI { get { return m_durationFusionUI; } }
    public AnimationCurve curveFusionUI { get { return m_curveFusionUI; } }

    public float selectedTransitionDelayFusionUI { get { return m_selectedTransitionDelayFusionUI; } }
    public float selectedTransitionDurationFusionUI { get { return m_selectedTransitionDurationFusionUI; } }
    public AnimationCurve selectedMoveCurveTransitionFusionUI { get { return m_selectedMoveCurveTransitionFusionUI; } }
    public AnimationCurve selectedScaleCurveTransitionFusionUI { get { return m_selectedScaleCurveTransitionFusionUI; } }
    public AnimationCurve selectedAlphaCurveTransitionFusionUI { get { return m_selectedAlphaCurveTransitionFusionUI; } }

    public float gridFloatingDelay { get { return m_gridFloatingDelay; } }
    public float gridFloatingDuration { get { return m_gridFloatingDuration; } }
    public AnimationCurve gridFloatingCurve { get { return m_gridFloatingCurve; } }

    public float baseAppearanceAlphaDelay { get { return m_baseApppearanceAlphaDelay; } }
    public float baseAppearanceAlphaDuration { get { return m_baseAppearanceAlphaDuration; } }
    public AnimationCurve baseAppearanceAlphaCurve { get { return m_baseAppearanceAlphaCurve; } }

    public float baseDisappearanceAlphaDelay { get { return m_baseDisappearanceAlphaDelay; } }
    public float baseDisappearanceAlphaDuration { get { return m_baseDisappearanceAlphaDuration; } }
    public AnimationCurve baseDisappearanceAlphaCurve { get { return m_baseDisappearanceAlphaCurve; } }

    public float slotsFloatingGlobalDelay { get { return m_slotsFloatingGlobalDelay; } }
    public float slotsFloatingBetweenDelay { get { return m_slotsFloatingBetweenDelay; } }
    public float slotsFloatingDuration { get { return m_slotsFloatingDuration; } }
    public AnimationCurve slotsFloatingCurve { get { return m_slotsFloatingCurve; } }

    public float creatureSlotBonusExpDelay { get { return m_creatureSlotBonusExpDelay; } }

    public string statusMightIcon { get { return _statusMightIcon; } }
    public string statusWeaknessIcon { get { return _statusWeaknessIcon; } }
    public string statusRegenerationIcon { get { return _statusRegenerationIcon; } }
    public string statusWoundIcon { get { return _statusWoundIcon; } }
    public string statusPoisonIcon { get { return _statusPoisonIcon; } }
    public string statusIgniteIcon { get { return _statusIgniteIcon; } }
    public string statusShockIcon { get { return _statusShockIcon; } }
    public string statusAbsorbShieldIcon { get { return _statusAbsorbShieldIcon; } }
    public string statusProvokeIcon { get { return _statusProvokeIcon; } }

    public Color statusMightColor { get { return _statusMightColor; } }
    public Color statusWeaknessColor { get { return _statusWeaknessColor; } }
    public Color statusRegenerationColor { get { return _statusRegenerationColor; } }
    public Color statusWoundColor { get { return _statusWoundColor; } }
    public Color statusPoisonColor { get { return _statusPoisonColor; } }
    public Color statusIgniteColor { get { return _statusIgniteColor; } }
    public Color statusShockColor { get { return _statusShockColor; } }
    public Color statusAbsorbShieldColor { get { return _statusAbsorbShieldColor; } }
    public Color statusProvokeColor { get { return _statusProvokeColor; } }

    /// <summary>
    /// No clamping is done here: 172 gives 172/255 ≈ 0.675, 255 gives 1, and a byte above 255 would
    /// give a value above 1.
    /// </summary>
    public float dialogBlackout { get { return _dialogBlackout / 255f; } }
    public float focusBlackout { get { return _focusBlackout / 255f; } }

    /// <summary>
    /// Returns the icon for each of nine terrain types. Any other TerrainType value falls through
    /// the switch and gets an empty string, so callers can test for empty rather than null.
    /// </summary>
    public string questTerrainIcon(SharedTypes.TerrainType terrain) {
        switch (terrain) {
            case SharedTypes.TerrainType.GLADE: {
                return _questGladeIcon;
            }
            case SharedTypes.TerrainType.LAKE: {
                return _questLakeIcon;
            }
            case SharedTypes.TerrainType.FOREST: {
                return _questForestIcon;
            }
            case SharedTypes.TerrainType.ROCK: {
                return _questRockIcon;
            }
            case SharedTypes.TerrainType.FIELD: {
                return _questFieldIcon;
            }
            case SharedTypes.TerrainType.LAVA: {
                return _questLavaIcon;
            }
            case SharedTypes.TerrainType.MOUNTAINS: {
                return _questMountainsIcon;
            }
            case SharedTypes.TerrainType.ICE: {
                return _questIceIcon;
            }
            case SharedTypes.TerrainType.SNOW: {
                return _questSnowIcon;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Maps VITAL, KINET and CHAOT to their place-all-blocks strings. Any other setting returns an
    /// empty string.
    /// </summary>
    public string questSettingIcon(SharedTypes.SettingType setting) {
        switch (setting) {
            case SharedTypes.SettingType.VITAL: {
                return _questPlaceAllVitalBlocks;
            }
            case SharedTypes.SettingType.KINET: {
                return _questPlaceAllKinetBlocks;
            }
            case SharedTypes.SettingType.CHAOT: {
                return _questPlaceAllChaotBlocks;
            }
        }
        return string.Empty;
    }

    public string questPlaceAllBlocks { get { return _questPlaceAllBlocks; } }

    /// <summary>
    /// Uses an exact, case-sensitive match on four prefixes. A null or unknown prefix matches no
    /// case and returns an empty string.
    /// </summary>
    public string friendOriginIcon(string socPrefix) {
        switch (socPrefix) {
            case "gc": return _friendOriginGameCenterIcon;
            case "fb": return _friendOriginFacebookIcon;
            case "gpgs": return _friendOriginGooglePlayIcon;
            case "ingame": return _friendOriginInGameIcon;
        }
        return string.Empty;
    }

    public QuestProgressElement questProgressPrefab { get { return _questProgressPrefab; } }
    public AnimationClip blockFadeOutClip { get { return _blockFadeOutClip; } }
    public AnimationClip blockFadeInClip { get { return _blockFadeInClip; } }

    public string mgOrbAbilityIcon { get { return _mgOrbAbilityIcon; } }

    public EoCamera modelViewerCamera { get { return _modelViewerCamera; } }

    /// <summary>
    /// AsReadOnly wraps the list without copying it, so callers cannot add or remove colors but do
    /// see later changes.
    /// </summary>
    public ReadOnlyCollection<Color32> formIconColors { get { return _formIconColors.AsReadOnly(); } }

    public string resurrectIcon { get { return _resurrectIcon; } }
    public string healIcon { get { return _healIcon; } }

    /// <summary>
    /// Only GOLD and ETHER have sprites; every other resource returns an empty string.
    /// </summary>
    public string getSpriteForCurrency(SharedTypes.UserResource resource) {
        switch (resource) {
            case SharedTypes.UserResource.GOLD: return _goldCurrencySprite;
            case SharedTypes.UserResource.ETHER: return _etherCurrencySprite;
        }
        return string.Empty;
    }

    /// <summary>
    /// Picks the icon list for the setting, then the entry for the level, clamped into the list.
    /// With three icons, level 5 gives index 2 and level -1 gives index 0. A setting outside the
    /// three returns an empty string.
    /// </summary>
    public string getPassiveAbilitySprite(SharedTypes.SettingType setting, int level) {
        List<string> passivesNames = null;
        switch (setting) {
            case SharedTypes.SettingType.VITAL: passivesNames = _vitalPassiveIcons; break;
            case SharedTypes.SettingType.KINET: passivesNames = _kinetPassiveIcons; break;
            case SharedTypes.SettingType.CHAOT: passivesNames = _chaotPassiveIcons; break;
        }
        // The list for a matched setting must hold at least one entry. With an empty list the
        // upper bound becomes -1, no index is valid, and the indexer throws.
        return passivesNames == null ? string.Empty : passivesNames[Mathf.Clamp(level, 0, passivesNames.Count - 1)];
    }

    public BossBattleEnd bossBattleEnd { get { return _bossBattleEndParam; } }

    /// <summary>
    /// Looks the atlas up again through UIResourcesContainer each time it is read, so the result
    /// follows whatever the container holds for this tag at that moment.
    /// </summary>
    public UIAtlas windowBackgroundAtlas {
        get {
            return UIResourcesContainer.getContainer().getAtlasByTag(_windowBackgroundAtlas);
        }
    }
    public string windowBackgroundSpriteName { get { return _windowBackgroundSpriteName; } }
    public Color windowBackgroundColor { get { return _windowBackgroundColor; } }

    public int missionMapFriendEpisodeMaxDiff { get { return _episodeMapFriendEpisodeMaxDiff; } }

    public float missionNodeInactiveSaturation { get { return _missionNodeInactiveSaturation; } }
    /// <summary>
    /// Converts the stored Color32 bytes to 0–1 floats on every read.
    /// </summary>
    public Color missionNodeInactiveColor { get { return (Color)_missionNodeInactiveColor; } }

    /// <summary>
    /// Takes a zero-based position: 0 gives gold, 1 silver and 2 copper. Every other position,
    /// including negative ones, gets the default frame.
    /// </summary>
    public LeaderboardNodeFrame getLeaderboardFrameByPosition(int position) {
        switch (position) {
            case 0: return _leaderboardGoldFrame;
            case 1: return _leaderboardSilverFrame;
            case 2: return _leaderboardCopperFrame;
        }
        return _leaderboardDefaultFrame;
    }
	#endregion

    /// <summary>
    /// Passes each delay by reference to the inherited clampL with a bound of 0f, so clampL can
    /// rewrite the stored value in place. The other delays and all durations are not passed.
    /// </summary>
    public override void tryValidate() {
        clampL(ref _fusionUnitWindowDelay, 0f);
        clampL(ref _fusionUnitWindowShrinkDelay, 0f);
        clampL(ref _fusionLevelChangeDelay, 0f);
        clampL(ref _questBriefingDelay, 0f);
    }
}
