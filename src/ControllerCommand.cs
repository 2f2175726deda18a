/*
 * Delegate given a Controller and an event, which answers through the ref bool result.
 */
using UnityEngine;


public delegate void ControllerCommand (Controller theComponent,ControllerEvent theEvent,ref bool theResult);
