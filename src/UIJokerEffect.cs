/*
 * A button whose look is one of three effect objects chosen by CurrState, with only the object for
 * the current state active. Press, release and move-off do nothing, and the action goes to
 * onAction when a handler is set.
 */
using UnityEngine;

public class UIJokerEffect : UIButtonBase
{
	public enum State
	{
		Idle,
		Active,
		Disabled
	}

	[SerializeField]
	private GameObject _idleEffect;
	
	[SerializeField]
	private GameObject _activeEffect;

	[SerializeField]
	private GameObject _disabledEffect;

	[SerializeField]
	private MeshRenderer _idleEffectRenderer;
	
	[SerializeField]
	private MeshRenderer _activeEffectRenderer;
	
	[SerializeField]
	private MeshRenderer _disabledEffectRenderer;

	public State CurrState
	{
		get { return _state; }
		set
		{
			// Assigning the same state skips the refresh.
			if(_state != value)
			{
				_state = value;
				_updateEffect();
			}
		}
	}

	private void _updateEffect()
	{
		_idleEffect.SetActive(CurrState == State.Idle);
		_activeEffect.SetActive(CurrState == State.Active);
		_disabledEffect.SetActive(CurrState == State.Disabled);
	}

	protected override void onPressInternal()
	{
	}

	protected override void onReleaseInternal()
	{
	}

	protected override void onMoveOffInternal()
	{
	}

	public System.Action onAction;

	protected override void onActionInternal()
	{
		if(onAction != null)
			onAction();
	}
	
	State _state = State.Idle;

	protected override void onEnable()
	{
		// Materials are applied only once metagame data is loaded, and idle and active share the
		// enabled material. The effect is refreshed on every enable, so the stored state shows
		// even if it never changed.
		if(Data.MetagameData.isDataLoaded)
		{
			Material enableMat = Data.MetagameData.data.jokerEffect.enabledMaterial;
			Material disableMat = Data.MetagameData.data.jokerEffect.disabledMaterial;
			_activeEffectRenderer.sharedMaterial = enableMat;
			_idleEffectRenderer.sharedMaterial = enableMat;
			_disabledEffectRenderer.sharedMaterial = disableMat;
		}
		_updateEffect();
	}
}
