/// <summary>
/// Delegate handed a countdown limit by reference, so it may change that limit.
/// </summary>
public delegate void countdownTimerDelegate(ref float limit);
