/// <summary>
/// Button with an enabled and a disabled look that can be switched without animation; a click
/// while enabled calls onEnableAction as well as onAction.
/// </summary>
public class UIButtonSwitch : UIButton2
{
	public System.Action onEnableAction;

	public void setEnabledAndSample(bool enabled)
	{
		setEnabledSampled(enabled);
	}

	protected override void onActionInternal()
	{
		if (!isEnabled)
			return;

		base.onActionInternal();
		if (onEnableAction != null)
			onEnableAction();
	}
}
