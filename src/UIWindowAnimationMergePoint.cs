/*
 * Declares an empty MonoBehaviour component that carries no fields or behaviour of its own.
 */
using UnityEngine;
using Common.Logger;

public class UIWindowAnimationMergePoint : MonoBehaviour {

	
}
