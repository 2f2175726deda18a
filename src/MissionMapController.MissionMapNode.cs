/*
 * A map button for one mission, whose look is set by setState. Each state turns the new, active,
 * completed and locked widgets on or off. The mission data is looked up from missionId on every
 * access. For an available main mission outside a location with the finger-tap feature, a
 * coroutine shows the active widget after a delay as a hint. That coroutine is stopped on every
 * state change and when the node is disabled.
 */
using System.Collections;

using UnityEngine;

using Extensions;
using Veltelix.Common;
using Common;

[ExecuteInEditMode]
public class MissionMapNode : UIButton
{
	public static UIForm.Event EVT_BRIEFING_CLOSED = new UIForm.Event("EVT_BRIEFING_CLOSED");

	[SerializeField]	private	GameObject		_newWidget					= null;
	[SerializeField]	private GameObject		_activeWidget				= null;
	[SerializeField]	private GameObject		_completedWidget			= null;
	[SerializeField]	private GameObject		_lockedWidget				= null;
	[SerializeField]	private AvatarController _avatarController			= null;

						public	bool			hasFriend					{ get; set; }

	[SerializeField]	[HideInInspector]
	public	int			missionId;

	private	MyCoroutine	m_showArrowCoroutine;

	public	State	state		{ get; private set; }

	/// <summary>
	/// Looks the mission up on every read, so a changed missionId takes effect at once.
	/// </summary>
	public	GameMission mission
	{
		get	{	return	GameMission.Get (missionId);	}
	}

	/// <summary>
	/// Shows the avatar object and loads it from url when enabled, and otherwise only hides it.
	/// </summary>
	public void		setFriendAvatar (bool enabled,string url)
	{
		if (enabled)
		{
			_avatarController.gameObject.SetActive (true);
			_avatarController.setAvatarFromUrlOrSprite (url);
		}
		else
		{
			_avatarController.gameObject.SetActive (false);
		}
	}

	protected override void onAwake()
	{
		base.onAwake ();
	}

	protected override void onInitEvents()
	{
		base.onInitEvents ();
		registerEvent (EVT_BRIEFING_CLOSED);
	}

	protected override void onEnable()
	{
		base.onEnable();
		
		// Set resting button sprites.
		sampleAnimation(EVT_BTN_PRESS_PLAY, UIForm.SampleMethod.FirstFrame, true);
	}
	
	protected override void onDisable()
	{
		base.onDisable();
		// Stops any pending arrow hint and drops the handle.
		if (m_showArrowCoroutine != null)
		{
			m_showArrowCoroutine.stopCoroutine();
			m_showArrowCoroutine = null;
		}
	}

	public void		setState ( State state )
	{
		this.state = state;

		// Stopping the previous coroutine first keeps a hint started in an earlier Available state
		// from running after the change.
		if (m_showArrowCoroutine != null)
		{
			m_showArrowCoroutine.stopCoroutine();
			m_showArrowCoroutine = null;
		}

		switch(state)
		{
			// Locked and NonReplayable share the locked look.
			case State.Locked:
			case State.NonReplayable:
				_activeWidget.SetActive ( false );
				_newWidget.SetActive ( false );
				_completedWidget.SetActive ( false );
				_lockedWidget.SetActive ( true );
				break;

			case State.Completed:
				_activeWidget.SetActive ( false );
				_newWidget.SetActive ( false );
				_completedWidget.SetActive ( true );
				_lockedWidget.SetActive ( false );
				break;

			case State.Available:
				_activeWidget.SetActive ( false );
				// The hint starts only when all three conditions hold: it is a main mission, the
				// user is not in a location, and FingerTapHint is set in the mission's
				// enabledFeatures bit mask.
				if (mission.isMainMission && !UserData.IsInLocation && (mission.enabledFeatures & SharedTypes.GameFeature.FingerTapHint) == SharedTypes.GameFeature.FingerTapHint)
				{
					m_showArrowCoroutine = MonoBehaviourExt.StartCoroutineExt(this,WaitAndShowArrow_C(GameParamStorage.mgEffectsParam.fingerTapHintDelay));
				}

				_activeWidget.SetActive ( false );
				_newWidget.SetActive ( true );
				_completedWidget.SetActive ( false );
				_lockedWidget.SetActive ( false );
				break;

			case State.Active:
				_activeWidget.SetActive ( true );
				_newWidget.SetActive ( false );
				_completedWidget.SetActive ( false );
				_lockedWidget.SetActive ( false );
				break;
		}
	}

	IEnumerator WaitAndShowArrow_C(float delay)
	{
		yield return new WaitForSeconds(delay);
		// After the delay, the active widget is shown only if the feature is also enabled
		// globally; otherwise it is set inactive.
		_activeWidget.SetActive( GameCore.isFeatureEnabled(SharedTypes.GameFeature.FingerTapHint) );
	}

	public enum State
	{
		Locked			= 0,
		Available		= 1,
		Active			= 2,
		Completed		= 3,
		NonReplayable	= 4,
	}
}
