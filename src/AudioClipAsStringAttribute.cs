/*
 * An empty PropertyAttribute that marks Sound's path string field for inspector handling.
 */
using UnityEngine;

public class AudioClipAsStringAttribute : PropertyAttribute
{

}
