/*
 * Glow on grid outline blocks that fades its material alpha along a configured curve. Static flags
 * set before play choose the mode. After a zone completes, each block lights later by its order,
 * up to a cap set by the zone size. Otherwise only the first six orders glow after a block is
 * placed, each weaker and later than the one before. Each play stops running coroutines and starts
 * again from zero alpha.
 */
using UnityEngine;
using System.Collections;

using Common.Logger;

public class GridOutlineGlowEffect : MonoBehaviour {
    private bool _isInit;

    public static readonly int GLOW_WAVE_LENGTH_ON_BLOCK_PLACED = 6;

    static public bool onZoneComplete;
    static public int zoneSize;

    private float _oneBlockDelay = 0.033f;

    private MeshRenderer _renderer;
    public MeshRenderer renderer { get { return _renderer; } }

    private IEnumerator _playOnBlockCoroutine(int order) {
        reset();

        AnimationCurve curve = GameParamStorage.mgEffectsParam.outlineGlowOnBlockPlacedCurve;

        // at which delay blocks placed at the same time will start glow effect, one block after another
        float delayStep = 0.05f;

        int maxOrder = GLOW_WAVE_LENGTH_ON_BLOCK_PLACED - 1; // because count started from 0
        float length = 0.5f;
        // Peak alpha falls linearly with order: order 0 gives 0.8 and order 5 gives 0.1, while
        // order 6 and above skip the glow and stay at zero.
        float maxValue = Mathf.Lerp(0.1f, 0.8f, 1f - order/(float)maxOrder);

        if (order <= maxOrder) {
            // Blocks placed together start 0.05 s apart, so order 3 waits 0.15 s.
            yield return new WaitForSeconds(delayStep * order);

            float timer = 0f;
            while (timer < length) {
                _setAlpha(maxValue * curve.Evaluate(timer/length));
                timer += Time.deltaTime;
                yield return null;
            }
            // Ends on the curve's value at 1, because the loop stops before timer reaches length.
            _setAlpha(curve.Evaluate(1));
        }
    }

    private void _setAlpha(float value) {
        Color c = _renderer.material.GetColor("_Color");
        c.a = value;
        _renderer.material.SetColor("_Color", c);
    }

    private IEnumerator _playOnZoneCoroutine(int order, int zoneSize, float oneBlockDelay) {
        reset();

        AnimationCurve curve = GameParamStorage.mgEffectsParam.outlineGlowOnZoneCompletedCurve;
        
        // Duration grows with the square root of the zone size: size 4 lasts 1 second and size 16
        // lasts 2.
        float length = Mathf.Sqrt(zoneSize)/2;
        // Each order waits another 0.033 s but never later than one step before the end. The timer
        // starts at that delay, so later blocks run a shorter tail of the same curve. For example,
        // size 4 and order 10 waits 0.33 s and animates from 0.33 to 1.
        float delay = Mathf.Min(length - oneBlockDelay, oneBlockDelay*order);
        yield return new WaitForSeconds(delay);
        
        float timer = delay;
        while (timer < length) {
            _setAlpha(curve.Evaluate(timer/length));
            timer += Time.deltaTime;
            yield return null;
        }
        _setAlpha(curve.Evaluate(1));

    }


    public void reset() {
        _setAlpha(0);
    }

    public void play(int order) {
        if (onZoneComplete) {
            _playFlashOnZone(order, zoneSize);
        }
        else {
            _playFlashOnBlock(order);
        }
    }

    private void _playFlashOnZone(int order, int zoneSize) {
        _init();
        _renderer.enabled = true;
        this.StopAllCoroutines();
        this.StartCoroutine(_playOnZoneCoroutine(order, zoneSize, _oneBlockDelay));
    }

    private void _playFlashOnBlock(int order) {
        _init();
        _renderer.enabled = true;
        this.StopAllCoroutines();
        this.StartCoroutine(_playOnBlockCoroutine(order));
    }

    private void _init() {
        if (_isInit) {
            return;
        }

        // First MeshRenderer on this object or its children; its material is replaced with the
        // shared glow material and set to zero alpha.
        _renderer = GetComponentInChildren<MeshRenderer>();

        _isInit = true;
        
        renderer.sharedMaterial = Data.MetagameData.data.getOutlineGlowMaterial();
        reset();
    }

    private void OnEnable() {
        _init();
    }

    private void Awake() {
        _init();
    }
}
