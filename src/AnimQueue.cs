/*
 * Plays queued unit animations one after another on the AnimPlayer found on the same object, and
 * can fire up to two delayed callbacks per animation. push records an item and its callbacks,
 * enables the component and tries to start the item at once. While the component is enabled,
 * Update retries every frame, so the next item starts as soon as the player stops playing. The
 * component disables itself when the queue runs out. Callback delays are counted from the moment
 * an item starts playing, not from when it was pushed.
 */
using UnityEngine;
using Veltelix.Battle;
using System.Collections.Generic;
using System.Collections;
using System;

/// <summary>
/// For sinchronize animation play.
/// </summary>
public class AnimQueue : MonoBehaviour
{
    AnimPlayer _animPlayer;

    /// <summary>
    /// Each push creates a new instance, and the callback dictionaries key on it by reference, so
    /// two pushes of the same animation keep separate callbacks.
    /// </summary>
    class QueueItem
    {
        public QueueItem(UnitAnim animation, bool loop)
        {
            this.animation = animation;
            this.loop = loop;
        }

        public UnitAnim animation { get; private set; }
        public bool loop { get; private set; }
    }

    /// <summary>
    /// The item started most recently; it is null until the first start and after clear, which lets
    /// _tryDequeue start the next item even while the player still reports playing.
    /// </summary>
    QueueItem _currItem;

    Queue<QueueItem> _queue = new Queue<QueueItem>();

    class DelayedCallback {
        public DelayedCallback(Action action, float time) {
            this.action = action;
            this.time = time;
        }

        public Action action {
            get;
            set;
        }

        public float time {
            get;
            set;
        }
    }

    Dictionary<QueueItem, DelayedCallback> _animsCallbacks = new Dictionary<QueueItem, DelayedCallback>();

    Dictionary<QueueItem, DelayedCallback> _animsAddCallbacks = new Dictionary<QueueItem, DelayedCallback>();

    /// <summary>
    /// Play all scheduled animations one by one.
    /// </summary>
    public void push(UnitAnim anim, bool loop = false, Action onTimeCallback = null, float time = 0, Action onAddTimeCallback = null, float timeAdd = 0)
    {
        var item = new QueueItem(anim, loop);
        
        if (onTimeCallback != null) {
            _animsCallbacks.Add(item, new DelayedCallback(onTimeCallback, time));
        }
        
        if (onAddTimeCallback != null) {
            _animsAddCallbacks.Add(item, new DelayedCallback(onAddTimeCallback, timeAdd));
        }
        _queue.Enqueue(item);
        // Re-enabling resumes the per-frame Update polling that _tryDequeue switched off when the
        // queue last emptied.
        if (!this.enabled) { this.enabled = true; }
        _tryDequeue();
    }
    
    public void clear()
    {
        _queue.Clear();
        _currItem = null;
        _animsCallbacks.Clear();
        _animsAddCallbacks.Clear();
    }

    void _tryDequeue()
    {
        if (_queue.Count == 0) {
            this.enabled = false;
            return;
        }
        // The next item starts only when the player is idle or nothing has been started since
        // clear; otherwise it waits for a later Update.
        if (!_animPlayer.IsPlaying || _currItem == null) {
            _currItem = _queue.Dequeue();
            if (_animsCallbacks.ContainsKey(_currItem)) {
                // The wait starts now, when this animation begins, so with time 0.5 the callback
                // runs half a second after the Play call below.
                StartCoroutine(invAfter(_animsCallbacks[_currItem].action, _animsCallbacks[_currItem].time));
            }
            
            if (_animsAddCallbacks.ContainsKey(_currItem)) {
                StartCoroutine(invAfter(_animsAddCallbacks[_currItem].action, _animsAddCallbacks[_currItem].time));
            }

            _animPlayer.Play(_currItem.animation, _currItem.loop);
        }
    }

    void Update()
    {
        // _tryDequeue reads the player, so without one the component turns itself off instead of
        // failing every frame.
        if (_animPlayer == null) {
            enabled = false;
            return;
        }
        _tryDequeue();
    }

    /// <summary>
    /// Drops every pending item and callback and stops any callback coroutines that are still
    /// waiting.
    /// </summary>
    void OnDisabled()
    {
        clear();
        StopAllCoroutines();
    }

    void OnDestroy()
    {
        OnDisabled();
    }

    void Awake()
    {
        // push and Update both go through _tryDequeue, which needs this reference, so it is
        // fetched here first.
        _animPlayer = GetComponent<AnimPlayer>();
    }



    
    IEnumerator invAfter(Action action, float seconds)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }
}
