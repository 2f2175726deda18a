using UnityEngine;

/// <summary>
/// Start, Stop, Release are 0, 1, 2.
/// </summary>
public enum ControllerEvent
{
	/// <summary>
	/// Запуск.
	/// </summary>
	Start,

	/// <summary>
	/// Останов.
	/// </summary>
	Stop,

	/// <summary>
	/// Окончание.
	/// </summary>
	Release
}
