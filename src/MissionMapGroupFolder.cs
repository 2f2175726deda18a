/*
 * Marker component whose object parents a layout's mission map groups.
 */
using UnityEngine;

public class MissionMapGroupFolder : MonoBehaviour
{
}
