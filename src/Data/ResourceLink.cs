/*
 * Resolves a serialized Unity object reference that may point at a GameObject or at a Component.
 * It can return the GameObject, return a component of a requested type, or clone that component.
 * The instantiate overloads all go through getComponent and then Object.Instantiate, and the
 * shorter overloads default to the origin and identity rotation.
 */
using System;
using UnityEngine;

namespace Data
{
    [Serializable]
    public class ResourceLink
    {
        [SerializeField]
        private UnityEngine.Object _object;

        public GameObject getGameObject()
        {
            if (this._object is GameObject)
            {
                return (this._object as GameObject);
            }
            if (this._object is Component)
            {
                return (this._object as Component).gameObject;
            }
            return null;
        }

        public T getComponent<T>() where T : Component
        {
            // An exact match is returned first, so a link that already points at a T needs no
            // GetComponent lookup.
            if (this._object is T)
            {
                return (this._object as T);
            }
            if (this._object is Component)
            {
                return (this._object as Component).GetComponent<T>();
            }
            if (this._object is GameObject)
            {
                return (this._object as GameObject).GetComponent<T>();
            }
            // An unset reference, or an asset that is neither a GameObject nor a Component, gives
            // null.
            return default(T);
        }

        public T instantiate<T>(Vector3 position, Quaternion rotation) where T : Component
        {
            T type = this.getComponent<T>();
            // Nothing is cloned when no component of type T can be resolved; the caller gets null.
            if (type == null)
            {
                return default(T);
            }
            return (UnityEngine.Object.Instantiate(type, position, rotation) as T);
        }

        public T instantiate<T>(Vector3 position) where T : Component
        {
            return this.instantiate<T>(position, Quaternion.identity);
        }

        public T instantiate<T>() where T : Component
        {
            return this.instantiate<T>(Vector3.zero);
        }
    }
}
