/// Text displaying effect for quest completion
public class WowTextQuestCompleted : WowText
{
	public BitmapMeshText etherReward;			///< Text displaying the quest ether reward
	public UISprite _etherIcon;					///< Ether icon used for displaying the effect
	public LootEffectController _lootEffect;	///< The particle effect played when text displayed
	public UnityEngine.GameObject _collectEffect;///< The effect played after the text fades
	private UnityEngine.GameObject _collectEffectInstance;///< Collect effect instance
	private bool _etherRewardPending;			///< True while the reward is held as not collected
	public float collectEffectDelay = 1.0f;		///< Time to wait between loot effect start and collect effect
	public float lootEffectDelay = 0.5f;		///< Time to wait between collect effect and loot explosion at UI

    private System.Collections.IEnumerator _onPlayCoroutine()
    {
        // The reward is held as not collected from here until just before it is credited, so it is
        // counted exactly once while the animation plays.
        LootManager.EtherNotCollected += UserData.QuestEtherReward;
        _etherRewardPending = true;

		yield return new UnityEngine.WaitForSeconds(this.collectEffectDelay);

		var opDisplayPos = new UnityEngine.Vector3(0, 0, 0); // Operation text screen position
		var uiCamera = EoUIRoot.uiCamera;
        // The icon's UI position becomes a screen point, and a ray from the bubble camera through
        // it is intersected with a plane 15 units ahead of the main camera.
        var ray = MetagameGui.MainCamera.UnitBubbleCamera.ScreenPointToRay(uiCamera.WorldToScreenPoint(_etherIcon.transform.position));
        var cameraForward = MetagameGui.MainCamera.transform.forward;
        var cameraPlane = new UnityEngine.Plane(cameraForward, MetagameGui.MainCamera.transform.position + cameraForward * 15.0f);
        float distance = 0.0f;
        cameraPlane.Raycast(ray, out distance);
        opDisplayPos = ray.GetPoint(distance);

        // A single instance is reused across plays and destroyed when this object is disabled.
        if (_collectEffectInstance == null)
        {
            _collectEffectInstance = UnityEngine.Object.Instantiate(_collectEffect) as UnityEngine.GameObject;
        }

        // It is parented to the bubble camera and moved onto the loot layer so that camera renders
        // it.
        _collectEffectInstance.transform.parent = MetagameGui.MainCamera.UnitBubbleCamera.transform;
        _collectEffectInstance.transform.localRotation = UnityEngine.Quaternion.identity;
        _collectEffectInstance.transform.localScale = UnityEngine.Vector3.one;
        _collectEffectInstance.transform.position = opDisplayPos;
        Common.GoHelper.setLayerRecursively(_collectEffectInstance, LootManager.SECOND_LAYER);

        yield return new UnityEngine.WaitForSeconds(lootEffectDelay);

        // The icon is hidden just as the ether is credited and flies from the effect position.
        UIForm.ui_setActiveRec(_etherIcon, false);
        _etherRewardPending = false;
        LootManager.EtherNotCollected -= UserData.QuestEtherReward;
        LootManager.addEther(UserData.QuestEtherReward, opDisplayPos, false);
        Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.COLLECT_REWARD_ETHER);
    }

    protected override void onDisable()
    {
        if (_etherRewardPending)
        {
            _etherRewardPending = false;
            LootManager.EtherNotCollected -= UserData.QuestEtherReward;
            LootManager.addEther(UserData.QuestEtherReward, new UnityEngine.Vector3(0, 0, 0), false);
        }
        if (_collectEffectInstance != null)
        {
            UnityEngine.Object.Destroy(_collectEffectInstance);
        }        
    }

    public override void onPlay()
    {
        StartCoroutine(_onPlayCoroutine());
    }
}
