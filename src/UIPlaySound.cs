using UnityEngine;

/// <summary>
/// Play the specified sound on click.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Play Sound")]
public class UIPlaySound : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
	}

	public Trigger trigger = Trigger.OnClick;
	public UIScaledImageButton buttonTarget;
	/// <summary>
	/// The sound played on the selected trigger; BUTTON_DEFAULT unless set otherwise.
	/// </summary>
	public MgSound clip = MgSound.BUTTON_DEFAULT;
}
