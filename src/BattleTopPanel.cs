/*
 * Shows the battle's top bar: names, effectiveness numbers and avatars for the attacking and
 * defending sides, plus a briefing notice about a boss with guards. The owner calls show(arena,
 * briefing), which stores the arena and opens the window. onWindowShow then fills the labels and
 * starts the avatar loads, and every later read of _arena depends on show having set it first.
 * Each avatar is set first from the hero's texture name, then replaced when the social network
 * API's asynchronous load returns a texture. UI events switch the start-battle and boss-briefing
 * animations between their first and last frames.
 */
using Veltelix.Battle;
using Veltelix.BattleLogic;
using Veltelix.Common;
using Veltelix;
using Common.Logger;
using Social;
using System;
using UnityEngine;

/// <summary>
/// Верхняя панелька арены. Отображается в течении всего сражения
/// </summary>
public class BattleTopPanel : UIWindow
{
    #region Data members and properties

    /// <summary>
    /// Player name widget
    /// </summary>
    [SerializeField]
    private UILabel _playerNameLabel;
    /// <summary>
    /// Effectiveness label
    /// </summary>
    [SerializeField]
    private UILabel _playerEffectLabel;

    /// <summary>
    /// Player icon widget
    /// </summary>
    [SerializeField]
    private UICharacterAvatar _playerIconSprite;

    /// <summary>
    /// Filled in onAwake from the player icon's current sprite name.
    /// </summary>
    private string _defaultSprite = string.Empty;

    /// <summary>
    /// Player button
    /// </summary>
    [SerializeField]
    private UITexture _playerAvatarTexture;

    /// <summary>
    /// default player button avatar
    /// </summary>
    [SerializeField]
    private string _defaultAvatarName = "battle_hud/bt_ava_icon";

    /// <summary>
    /// Avatar radius
    /// </summary>
    [SerializeField]
    private float _avatarRadius = 85f;

    /// <summary>
    /// Enemy name widget
    /// </summary>
    [SerializeField]
    private UILabel _enemyNameLabel;

    /// <summary>
    /// Enemy effectiveness widget 
    /// </summary>
    [SerializeField]
    private UILabel _enemyEffectLabel;

    /// <summary>
    /// Tips widget in effectiveness center
    /// </summary>
    [SerializeField]
    private GameObject _enemyRatingObject;

    /// <summary>
    /// Enemy avatar
    /// </summary>
    [SerializeField]
    private UICharacterAvatar _enemyIconSprite;

    [SerializeField]
    private UITexture _enemyCreatureSprite;

    /// <summary>
    /// Enemy button
    /// </summary>
    [SerializeField]
    private UITexture _enemyAvatarTexture;

    [SerializeField]
    private GameObject _bossWithGuardsTextObject;

    [SerializeField]
    private BitmapMeshText _bossWithGuardsText;

    [SerializeField]
    private UISprite _knbSprite;

    private ArenaMain _arena;

    [SerializeField]
    private GameObject _raceTooltipButton;

    [SerializeField]
    public GameObject raceBuffVitalObject;

    [SerializeField]
    public GameObject raceBuffKinetObject;

    [SerializeField]
    public GameObject raceBuffChaotObject;

    #endregion

    #region Logging
    private static readonly Logger _log = Logger.get(typeof(BattleTopPanel));
    /// <summary>
    /// The boss briefing event is looked up by name; show plays it, and the deckbuilding handlers
    /// rewind or replay it.
    /// </summary>
    private static UIForm.Event EVT_BRIEFING_BOSS_WITH_GUARDS = UIForm.Event.get("BRIEFING_BOSS_WITH_GUARDS");
    #endregion

    #region Common methods
    private void _setPlayerName(string name)
    {
        // Names pass through ShortName.getNameShortcut before display rather than being shown raw.
        _playerNameLabel.text = ShortName.getNameShortcut(name);
    }

    private void _setEnemyName(string name)
    {
        _enemyNameLabel.text = ShortName.getNameShortcut(name);
    }

    private void _setPlayerEffect(int value)
    {
        _playerEffectLabel.text = value.ToString();
    }

    private void _setEnemyEffect(int value)
    {
        _enemyEffectLabel.text = value.ToString();
    }

    protected override void onInitEvents()
    {
        registerEvent(EoUIRoot.EVT_START_BATTLE_PRESSED);
        registerEvent(EoUIRoot.EVT_DECKBUILDING_ENABLED);
        registerEvent(EoUIRoot.EVT_DECKBUILDING_DISABLED);
        registerEvent(EVT_BRIEFING_BOSS_WITH_GUARDS);
    }

    /// <summary>
    /// Returns the UnitData of the first non-null defender unit at the center position. If there is
    /// none, it returns the last non-null unit seen, or null when every slot is empty; for units [A
    /// at left, null, B at right] the result is B.
    /// </summary>
    private UnitData _pickDefenderUnitForAvatar()
    {
        UnitData toReturn = null;
        foreach(Unit unit in _arena.Defender.Units)
        {
            if(unit != null && unit.Position == UnitPos.Center) return unit.UnitData;
            if(unit != null) toReturn = unit.UnitData;
        }
        return toReturn;
    }

    /// <summary>
    /// Callback for the social network avatar load, which may finish after the panel has closed or
    /// without a texture; both cases leave the hero-texture avatar from _setAvatar in place.
    /// </summary>
    private void _onAvatarLoaded(object param, Texture2D textureData, UITexture texture)
    {
        if(windowState == WindowState.Idle)
        {
            // Уже ушли из экрана, не нужно ничего отображать
            return;
        }
        // Unity's object-to-bool conversion treats a null or destroyed Texture2D as false.
        if(!textureData)
        {
            // Аватары нет
            return;
        }
        UIForm.ui_setActiveRec(texture, true);
        // Ставим текстурку
        texture.textureName = string.Empty;
        texture.mainTexture = textureData;

        _setTextureParameters(texture);
    }

    /// <summary>
    /// Задать радиус скругления
    /// </summary>
    private void _setTextureParameters(UITexture texture)
    {
        if(texture.mainTexture != null)
        {
            // The cast truncates before doubling: a radius of 85 gives 170 by 170 pixels, and 85.6
            // would also give 170.
            texture.width  = (int)_avatarRadius * 2;
            texture.height = (int)_avatarRadius * 2;

            // For radius 85 the shader receives _radius 76.5, both scales 170 and centers 85, the
            // centers coming from integer division of the widget size.
            texture.material.SetFloat("_radius", _avatarRadius * 0.9f);
            texture.material.SetFloat("_scaleX", _avatarRadius * 2);
            texture.material.SetFloat("_scaleY", _avatarRadius * 2);
            texture.material.SetFloat("_centerX", texture.width / 2);
            texture.material.SetFloat("_centerY", texture.height / 2);
        }
    }
    #endregion

    public void setPlayersInfo()
    {
        _setPlayerName(_arena.Agressor.Name);
        _setPlayerEffect(_arena.Agressor.Effect);
        _setEnemyEffect(_arena.Defender.Effect);
        _setEnemyName(_arena.Defender.Name);
        _log.Debug("Start battle with {0}", _arena.Defender.Name);
    }

    /// <summary>
    /// Resets the widget, then shows the hero's UnitAvatar texture sized and rounded. If that
    /// texture does not resolve, the widget is hidden until the network avatar arrives.
    /// </summary>
    private void _setAvatar(Veltelix.Battle.BattleHero hero, UITexture texture, bool defender = false)
    {
        UIForm.ui_setActiveRec(texture, true);
        texture.textureName = string.Empty;
        texture.mainTexture = null;

        texture.textureName = hero.UnitAvatar;
        _setTextureParameters(texture);
        if(texture.mainTexture == null)
        {
            UIForm.ui_setActiveRec(texture, false);
        }

        // The lambda captures the target widget, so the player and enemy loads each update their
        // own texture.
        GameCore.Instance.GetComponent<SocialNetworkApi>().LoadAvatar(hero.Avatar, 0, (param, textureData) => _onAvatarLoaded(param, textureData, texture));
    }

    public void setPlayersAvatar()
    {
        _setAvatar(_arena.Agressor, _playerAvatarTexture);
    }

    public void setEnemiesAvatar()
    {
        _setAvatar(_arena.Defender, _enemyAvatarTexture, true);
    }


    #region Обработка событий
    /// <summary>
    /// Starts with the start-battle animation at its first frame. The buff widget is cleared before
    /// showing the aggressor's damage multipliers, so effects from an earlier battle do not remain.
    /// </summary>
    protected override void onWindowShow()
    {
        sampleAnimation(EoUIRoot.EVT_START_BATTLE_PRESSED, UIForm.SampleMethod.FirstFrame, true);
        setPlayersInfo();
        setPlayersAvatar();
        setEnemiesAvatar();
        EoUIRoot.get<BuffEffectWidget>().hideEffect();
        EoUIRoot.get<BuffEffectWidget>().showEffect(Battle.Agressor.DamageMultipliers);
    }

    protected override void onEvent(UIForm.Event evt, params object[] args)
    {
        if (evt == EoUIRoot.EVT_BRIEFING_BOARD_CHANGE)
        {
            setEnemiesAvatar();
        }
        else if (evt == EoUIRoot.EVT_START_BATTLE_PRESSED)
        {
            // Pressing start hides the buff effects and jumps the start animation to its last
            // frame without playing it.
            EoUIRoot.get<BuffEffectWidget>().hideEffect();
            sampleAnimation(EoUIRoot.EVT_START_BATTLE_PRESSED, UIForm.SampleMethod.LastFrame, true);
        }
        else if (evt == EoUIRoot.EVT_DECKBUILDING_ENABLED)
        {
            // While deckbuilding is on, the boss briefing animation is held at its first frame;
            // turning deckbuilding off plays it again.
            sampleAnimation(EVT_BRIEFING_BOSS_WITH_GUARDS, UIForm.SampleMethod.FirstFrame, true);
        }
        else if (evt == EoUIRoot.EVT_DECKBUILDING_DISABLED)
        {
            playAnimation(EVT_BRIEFING_BOSS_WITH_GUARDS, true, true);
        }
    }

    #endregion

    protected override void onAwake()
    {
        _defaultSprite = _playerIconSprite.spriteName;
        // The race tooltip opens only while the arena is waiting for the battle to start; clicks
        // during the fight do nothing.
        getEventListener(_raceTooltipButton).onClick += go => { 
            if(Battle.arenaMain.ArenaState == ArenaMain.StateType.WaitForStart)
                EoUIRoot.get<BattleTopPanelTooltip>().show();
        };
    }

    public static bool inPause = false;

    /// <summary>
    /// Показать панель
    /// </summary>
    public void show(ArenaMain arena, bool briefing)
    {
        // Set before the window is shown so that onWindowShow and the avatar methods have an arena
        // to read.
        _arena = arena;
        // Показываем панельку
        show(WindowMode.NotAnimated);
        sampleAnimation(EoUIRoot.EVT_START_BATTLE_PRESSED, UIForm.SampleMethod.FirstFrame, true);

        // The boss notice appears only in briefing, for a boss battle whose current defender index
        // is 0, with at least one defender, and after the first tutorial is completed.
        if (briefing && Battle.Type == BattleType.Boss && Battle.DefenderCount >= 1 && Battle.DefenderIndx == 0 && UserData.Stats.FirstTutorialCompleted) {
            playAnimation(EVT_BRIEFING_BOSS_WITH_GUARDS);
            ui_setActiveRec(_bossWithGuardsTextObject, true);
            // The text key depends on the defender count: 1 uses ...guards1, 2 to 4 use ...guards,
            // and 5 or more use ...guards5; for example, 3 defenders selects
            // battle_briefing_boss_with_guards.
            if (Battle.DefenderCount == 1)
                _bossWithGuardsText.Text = TextStorage.ParseAndFormat("battle_briefing_boss_with_guards1", Battle.DefenderCount);	
            else if (Battle.DefenderCount <= 4)
                _bossWithGuardsText.Text = TextStorage.ParseAndFormat("battle_briefing_boss_with_guards", Battle.DefenderCount);	
            else
                _bossWithGuardsText.Text = TextStorage.ParseAndFormat("battle_briefing_boss_with_guards5", Battle.DefenderCount);	
        }
        else
        {
            ui_setActiveRec(_bossWithGuardsTextObject, false);
        }

        // The _knbSprite widget is visible only during briefing.
        ui_setActiveRec(_knbSprite, briefing);
    }

}
