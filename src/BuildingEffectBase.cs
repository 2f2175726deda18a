/*
 * Empty MonoBehaviour base that constrains the effect type of building controllers.
 */
using UnityEngine;

public class BuildingEffectBase : MonoBehaviour {}
