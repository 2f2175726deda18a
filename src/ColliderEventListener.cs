/*
 * Relays the OnClick message received by this object to subscribers, passing along the object's
 * collider; clearListeners removes all subscribers at once.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(Collider))]
public class ColliderEventListener : MonoBehaviour {

    private Action<Collider> onClickDelegate;
    public event Action<Collider> onClick { 
        add { onClickDelegate += value; } 
        remove { onClickDelegate -= value; } 
    }

    public void clearListeners() {
        onClickDelegate = null;
    }

    private void OnClick() {
        if (onClickDelegate != null) {
            onClickDelegate(this.collider);
        }
    }
}
