using UnityEngine;

/// <summary>
/// The component whose Start, Stop and Release events ControllerCommand and ControllerListener
/// take; nothing in the game raises them, so it stands only as their type.
/// </summary>
public class Controller : MonoBehaviour
{
}
