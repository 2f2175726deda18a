/// Text displaying effect window used for ability names, autobuilding units, and quest rewards.
public class WowTextEffect : UIWindow
{
	private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(WowTextEffect), false);

	private System.Collections.Generic.List<UnityEngine.GameObject> _allObjects = new System.Collections.Generic.List<UnityEngine.GameObject>();

    /// Modes of text effects - each one displays a different message and animation
    public enum Mode
    {
		AbilityName,		
        SelectFeederUnits,				///< Select food to feed the hero text effect
        AutoBuilding,					///< Autobuilding reward text effect
        QuestCompleted,					///< Quest rewards text effect
        BossBattle,						///< New boss battle is added
        BossAbilityName,				///< Boss used an ability and reset some of the energy
        BossBattleEnd,					///< Boss battle completed
        RareDrop,						///< A text explaining the rare element drop on a boss battle
        MgBoss,							///< Text explaining a boss battle

		PromoDrop,						///< A text explaining the promo element drop on a boss battle
		EtherWindDrop,					///< acts like RareDrop
		Rarity,							///< appears in center of the screen displaying element rarity
    }

    [UnityEngine.SerializeField]
    private Mode _textMode;				///< The currently displayed text effect mode
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject _abilityNameObject;			///< Texts displayed in the window
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject _bossAbilityNameObject;		///< Boss Texts displayed in the window
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject _selectFeederUnitsObject;	///< Texts displayed in the window
    [UnityEngine.SerializeField]
    private WowTextQuestCompleted _questCompleted;				///< Texts displayed in the window
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject _autoBuilding;				///< Texts displayed in the window
	[UnityEngine.SerializeField]
    private UnityEngine.GameObject _bossBattleEnd;				///< Texts displayed in the window
	[UnityEngine.SerializeField]
    private UnityEngine.GameObject _rareDrop;					///< Text displayed to highlight the rare drop of energies
	[UnityEngine.SerializeField]
    private UnityEngine.GameObject _promoDrop;					///< Text displayed to highlight the rare drop of energies
	[UnityEngine.SerializeField]
    private UnityEngine.GameObject _etherWindDrop;				///< Text displayed to highlight the rare drop of energies
	[UnityEngine.SerializeField]
    private UnityEngine.GameObject _mgBoss;						///< Text displayed to highlight the boss battles
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject _rarity;						///< Text displayed to highlight element rarity

    private string _text = string.Empty;			///< Displayed message text
    private string _text2 = string.Empty;			///< Displayed message text
    private UnityEngine.Color _color = UnityEngine.Color.clear;	///< Text color to display
    private float _delayLeft;						///< Time to wait before the effect is displayed
    private float _duration;						///< Time that the effect is displayed
    private bool _isPlaying;						///< Whether the effect is currently played
    private UnityEngine.GameObject _currentObject;	///< Currently displayed object

	/// Hide helper function
	private void _hideAllObjects()
	{
		foreach (UnityEngine.GameObject go in _allObjects)
		{
			if (go)
			{
				go.gameObject.SetActive(false);
			}
		}
	}

    /// Shows the specified effect
    public void show(Mode textMode, string text, UnityEngine.Color color, float delay = 0, float duration = 0)
    {
        // The second text is left empty.
        show(textMode, text, string.Empty, color, delay, duration);
    }

    /// Shows the specified effect
    public void show(Mode textMode, string text, string text2, UnityEngine.Color color, float delay = 0, float duration = 0)
    {
        // These values are only read when the window is shown, in onWindowShow through _play.
        _textMode = textMode;
        _text = text;
        _text2 = text2;
        _color = color;
        _delayLeft = delay;
        _duration = duration;

        show(UIWindow.WindowMode.Animated, null);
    }

    /// Returns the UIForm with the objects of a specific effect mode
    public UIForm getUIForm(Mode textMode)
    {
        UnityEngine.GameObject go = null;
        switch (textMode)
        {
            case Mode.AbilityName:
				go = _abilityNameObject;
				break;
            case Mode.AutoBuilding:			
				// If no dedicated autobuilding object is assigned, the ability name object is used
				// instead.
				go = _autoBuilding ? _autoBuilding : _abilityNameObject;
                break;
            case Mode.SelectFeederUnits:
                go = _selectFeederUnitsObject;
                break;
            case Mode.QuestCompleted:
				go = _questCompleted.gameObject;
                break;
            case Mode.BossBattle:
				go = _selectFeederUnitsObject;
                break;
            case Mode.BossAbilityName:
				go = _bossAbilityNameObject;
                break;
            case Mode.BossBattleEnd:
				go = _bossBattleEnd;
                break;
            case Mode.RareDrop:
				go = _rareDrop;
                break;
            case Mode.PromoDrop:
				go = _promoDrop;
                break;
            case Mode.EtherWindDrop:
				go = _etherWindDrop;
                break;
            case Mode.MgBoss:
				go = _mgBoss;
                break;
            case Mode.Rarity:
				go = _rarity;
                break;
        }

        // Returns null when the mode has no assigned object; _play logs this and shows nothing.
        return go != null ? go.GetComponent<UIForm>() : null;
    }

	/// Triggers playing of the animation
	private void _play()
	{
		var uiForm = getUIForm(_textMode);

		BitmapMeshText textLabel = null;
		BitmapMeshText textLabel2 = null;
		switch (_textMode)
		{
			// For quest completion the reward label is targeted directly, because the form may
			// hold several BitmapMeshText children and the child search below would take the first
			// one.
			case Mode.QuestCompleted:
				textLabel = this._questCompleted.etherReward;
				break;
		}

		if (!uiForm)
		{
			_log.Error("GameObject is null for the mode {0}", mode);
			return;
		}

		// Rarity moves this window's local z to 0, and no other mode restores it, so later effects
		// keep that depth.
		if (_textMode == Mode.Rarity)
		{
			var pos = transform.localPosition;
			pos.z = 0.0f;
			transform.localPosition = pos;
		}

		// Only one effect object is active at a time; if the new mode uses the same object, it is
		// simply re-enabled below.
		if (_currentObject != null)
        {
            _currentObject.SetActive(false);
        }

        uiForm.gameObject.SetActive(true);
        _currentObject = uiForm.gameObject;

		if (textLabel == null)
		{
			textLabel = uiForm.GetComponentInChildren<BitmapMeshText>();
		}
		if (textLabel == null)
        {
            _log.Error("BitmapMeshText object not found for mode {0}", mode);
            return;
        }

        // onPlay runs before the text is set; for quest completion it starts the reward coroutine.
        var effect = uiForm.GetComponent<WowText>();
		if (effect)
		{
			effect.onPlay();
		}
		textLabel.Text = _text;
		// Formatting runs after the new text is assigned, so the layout matches this message.
		textLabel.Format(EoUIRoot.uiCamera);
		textLabel.Color = _color;

		if (textLabel2)
		{
			textLabel2.Text = _text2;
			textLabel2.Color = _color;
		}

		if (effect)
		{
			// The position is refreshed last, after text and formatting have set the label's final
			// size.
			effect.UpdatePositionIfChanged();
		}
    }

    /// Converts 3D bounds to screen size
    private static UnityEngine.Rect ToScreenSpace(UnityEngine.Bounds bounds, UnityEngine.Camera camera)
    {
        var x0 = camera.WorldToScreenPoint(new UnityEngine.Vector3(bounds.min.x, bounds.min.y, bounds.center.z));
        var x1 = camera.WorldToScreenPoint(new UnityEngine.Vector3(bounds.max.x, bounds.max.y, bounds.center.z));

        return new UnityEngine.Rect(x0.x, UnityEngine.Screen.height - x0.y, x1.x - x0.x, x0.y - x1.y);
    }

    /// <summary>
    /// Every effect object is hidden before playing, so objects left active in the scene never show
    /// alongside the chosen one.
    /// </summary>
    protected override void onWindowShow()
    {
        _isPlaying = false;
        _hideAllObjects();
        _play();
    }

    protected override void onWindowHidden()
    {
        // Deactivating the object also stops any coroutine running on it, including the quest
        // reward sequence.
        if (_currentObject != null)
        {
            _currentObject.SetActive(false);
        }
    }

    protected override void onWindowUpdate()
    {
        switch (this.windowState)
        {
            case UIWindow.WindowState.Active:
				// Duration counts down only while the window is Active; the default duration of 0
				// hides the window on its first Active update, so callers must pass a positive
				// duration to keep the effect on screen.
				if (_duration <= 0.0f)
				{
					hide(UIWindow.WindowMode.Animated);
				}
				else
				{
					_duration -= UnityEngine.Time.deltaTime;
				}
                break;
        }
    }

    protected override void onAwake()
    {
		// Unassigned entries are skipped when hiding, but _questCompleted must be assigned, or
		// reading its gameObject throws.
		_allObjects.Add(_abilityNameObject);
		_allObjects.Add(_bossAbilityNameObject);
		_allObjects.Add(_selectFeederUnitsObject);
		_allObjects.Add(_questCompleted.gameObject);
		_allObjects.Add(_autoBuilding);
		_allObjects.Add(_bossBattleEnd);
		_allObjects.Add(_rareDrop);
		_allObjects.Add(_promoDrop);
		_allObjects.Add(_etherWindDrop);
		_allObjects.Add(_mgBoss);
		_allObjects.Add(_rarity);
    }
}
