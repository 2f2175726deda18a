/// <summary>
/// Button with two looks, one per state (for example two tabs sharing one button). Setting state
/// plays the look's form event ("state_0" or "state_1"); setStateAndSample shows it at once.
/// </summary>
public class UIButtonDuel : UIButton2
{
	public enum State
	{
		ST_0,
		ST_1
	}

	private static readonly UIForm.Event
		FORM_EVENT_STATE_0 = UIForm.Event.get("state_0"),
		FORM_EVENT_STATE_1 = UIForm.Event.get("state_1");

	private State _state = State.ST_0;

	public State state
	{
		get { return _state; }
		set
		{
			if (_state == value)
				return;

			_state = value;
			queueAnimation(getStateEvent(_state));
		}
	}

	public void setStateAndSample(State state)
	{
		_state = state;
		sampleAnimation(getStateEvent(_state), SampleMethod.LastFrame);
	}

	protected override void onInitEvents()
	{
		base.onInitEvents();
		registerEvent(FORM_EVENT_STATE_0);
		registerEvent(FORM_EVENT_STATE_1);
	}

	private static UIForm.Event getStateEvent(State state)
	{
		return state == State.ST_0 ? FORM_EVENT_STATE_0 : FORM_EVENT_STATE_1;
	}
}
