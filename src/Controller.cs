using UnityEngine;

/// <summary>
/// Component that runs through Start, Stop and Release events. Before an event takes effect every
/// command is asked and any of them can refuse it; once it does, every listener is told.
/// </summary>
public class Controller : MonoBehaviour
{
	public event ControllerCommand Commands;
	public event ControllerListener Listeners;

	/// <summary>
	/// Returns false, telling no listener, when a command refused the event.
	/// </summary>
	public bool Fire(ControllerEvent theEvent)
	{
		bool result = true;
		if (Commands != null)
		{
			foreach (ControllerCommand command in Commands.GetInvocationList())
				command(this, theEvent, ref result);
		}

		if (!result)
			return false;

		if (Listeners != null)
			Listeners(this, theEvent);
		return true;
	}
}
