/*
 * Adds RQ to the render queue of every renderer under this object, including inactive ones.
 * LateUpdate applies it only in frames where RQ has changed.
 */
using UnityEngine;

public class RenderQueueSetter : MonoBehaviour {

    private Renderer[] _renderers;
    private int[] _originalRQ;

    public int RQ = 3000;
    /// <summary>
    /// _lastRQ starts equal to the default RQ, so nothing is applied until RQ differs from 3000.
    /// </summary>
    private int _lastRQ = 3000;

	// Use this for initialization
	void Awake () {
        _renderers = GetComponentsInChildren<Renderer>(true);
        _originalRQ = new int[_renderers.Length];
    }
	
	// Update is called once per frame
	void LateUpdate () {
	    if (RQ != _lastRQ)
        {
            for (int i = 0; i < _renderers.Length; i++)
            {
                _renderers[i].material.renderQueue = RQ + _originalRQ[i];
            }
            _lastRQ = RQ;
        }
    }
}
