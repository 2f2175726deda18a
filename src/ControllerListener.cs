/*
 * Delegate notified of a Controller event that returns nothing to the caller.
 */
using UnityEngine;

public delegate void ControllerListener(Controller theComponent, ControllerEvent theEvent);
