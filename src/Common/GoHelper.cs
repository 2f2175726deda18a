/*
 * Static helpers for Unity object hierarchies. They toggle UI visibility per component instead of
 * deactivating whole objects, and walk a transform and all its descendants with an optional
 * filter. They also search ancestors or descendants for a component, set the layer or tag on a
 * subtree, and create objects tagged with EtherWorldCore.METAGAME_TAG. ui_setActiveRec,
 * setLayerRecursively and setTagRecursively all go through iterateThroughChilds into _iterate, so
 * visiting order and null handling for them are decided there.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Common.Logger;

namespace Common
{

public static class GoHelper
{
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(GoHelper));

    public static bool ui_isActive(MonoBehaviour mono)
    {
        // Checks only the behaviour's own enabled flag, not whether its GameObject is active.
        // Unity's overloaded null check also treats a destroyed behaviour as null.
        return (mono != null && mono.enabled);
    }

    public static void ui_setActive(GameObject go, bool active)
    {
        ui_setActive(go.transform, active);
    }

    public static void ui_setActive(Component component, bool active)
    {
        ui_setActive(component.transform, active);
    }

    public static void ui_setActive(Transform transform, bool active)
    {
        // Hides or shows one node without deactivating its GameObject. Colliders, renderers and
        // behaviours are enabled or disabled one by one, while the Transform and other component
        // kinds are left alone.
        Component[] components = transform.GetComponents<Component>();
        foreach (Component component in components)
        {
            // Anchor, tweener and table components are skipped so they keep whatever enabled state
            // they already have.
            if (component is UIAnchor)
                continue;
            if (component is UITweener)
                continue;
            if (component is UITable)
                continue;

            // The else-if order matters, because a component is handled only by the first type it
            // matches. A particle system is toggled by activating or deactivating its whole
            // GameObject.
            if (component is Collider)
                (component as Collider).enabled = active;
            else if (component is Renderer)
                (component as Renderer).enabled = active;
            else if (component is MonoBehaviour)
                (component as MonoBehaviour).enabled = active;
            else if (component is ParticleSystem)
                component.gameObject.SetActive(active);
        }
    }

    public static void ui_setActiveRec(this GameObject go, bool active)
    {
        ui_setActiveRec(go.transform, active);
    }

    public static void ui_setActiveRec(this Component component, bool active)
    {
        ui_setActiveRec(component.transform, active);
    }

    public static void ui_setActiveRec(Transform transform, bool active)
    {
        // Each GameObject has exactly one Transform, so ui_setActive runs once per node, root
        // first, then every descendant.
        iterateThroughChilds<Transform>(
            transform,
            delegate(Transform item)
            {
                ui_setActive(item, active);
            });
    }

    public static void iterateThroughChilds<T>(Component root, Action<T> action) where T : Component
    {
        // A null predicate means every component of type T is passed to action.
        iterateThroughChilds(root, (Predicate<T>)null, action);
    }

    public static void iterateThroughChilds<T>(GameObject root, Action<T> action) where T : Component
    {
        iterateThroughChilds(root, (Predicate<T>)null, action);
    }

    public static void iterateThroughChilds<T>(this Component root, Predicate<T> predicate, Action<T> action) where T : Component
    {
        // A null root is ignored without any log.
        if (root == null)
            return;

        _iterate(root.transform, predicate, action);
    }

    public static void iterateThroughChilds<T>(GameObject root, Predicate<T> predicate, Action<T> action) where T : Component
    {
        if (root == null)
            return;

        iterateThroughChilds(root.transform, predicate, action);
    }

    private static void _iterate<T>(Transform tr, Predicate<T> predicate, Action<T> action) where T : Component
    {
        // This is a depth-first pre-order walk. The T components on tr itself go to action first,
        // in GetComponents order, then each child's subtree in child order, and the recursion
        // depth equals the hierarchy depth. A null action still walks the whole tree but calls
        // nothing.
        T[] components = tr.GetComponents<T>();
        for (int i = 0; i < components.Length; i++)
        {
            if (predicate == null)
            {
                if (action != null)
                    action(components[i]);
            }
            else
            if (predicate(components[i]) && action != null)
                action(components[i]);
        }

        if (tr == null)
            return;

        foreach (Transform item in tr)
        {
            _iterate(item, predicate, action);
        }
    }

    // helpers

    // find component in the parents of 'go'
    public static T findInParents<T>(GameObject go) where T : Component
    {
        if (go == null)
            return null;

        T comp = null;
        // The search starts at the parent, so a T on go itself is never returned. The nearest
        // ancestor that has a T wins, and null comes back when no ancestor has one.
        Transform parent = go.transform.parent; 
        while (parent != null && comp == null) 
        {
            comp = parent.gameObject.GetComponent<T>();
            parent = parent.parent;             
        }
            
        return comp;
    }

    // use Breadth-first search
    public static T getComponentInChildren<T>(Component comp) where T : Component
    {
        _log.Assert(comp != null, "comp is null");

        return getComponentInChildren<T>(comp.transform);
    }

    // use Breadth-first search
    public static T getComponentInChildren<T>(GameObject go) where T : Component
    {
        _log.Assert(go != null, "go is null");

        return getComponentInChildren<T>(go.transform);
    }

    // use Breadth-first search
    public static T getComponentInChildren<T>(Transform root) where T : Component
    {
        _log.Assert(root != null, "root is null");

        // Breadth-first order returns the shallowest match, which can be root itself. Among nodes
        // at the same depth the earlier child wins, and null means no node in the subtree has a T.
        Queue<Transform> queue = new Queue<Transform>();
        queue.Enqueue(root);

        while (queue.Count > 0)
        {
            Transform c = queue.Dequeue();
            T comp = c.GetComponent<T>();
            if (comp != null)
                return comp;

            foreach (Transform t in c)
            {
                queue.Enqueue(t);
            }
        }

        return null;
    }

    public static void checkRootAndSetActiveRecursively(GameObject go, bool active)
    {
        // Compares only the root's own active flag. When it already equals active nothing is
        // called, so descendants in a different state stay as they are.
        if (go.active != active)
            go.SetActiveRecursively(active);
    }

    public static void checkRootAndSetActiveRecursively(Component comp, bool active)
    {
        checkRootAndSetActiveRecursively(comp.gameObject, active);
    }

    public static void setLayerRecursively(this GameObject go, int layer)
    {
        // Covers go itself and every descendant, visited in _iterate's order.
        iterateThroughChilds<Transform>(
            go.transform,
            (item) => item.gameObject.layer = layer);
    }

    public static void setTagRecursively(GameObject go, string tag)
    {
        iterateThroughChilds<Transform>(
            go.transform,
            (item) => item.gameObject.tag = tag);
    }

    // метагейм

    // WARNING: при первой же необходимости использовать кроме метагейма - клонировать и использовать (например EtherWorldCore.GAMETYPE_TAG)
    // НЕ ДЕЛАЙТЕ ТАК!! НЕ УДАЛЯЙТЕ
    public static GameObject instantiateForMetagame(GameObject prefab)
    {
        return instantiateForMetagame(prefab, Vector3.zero);
    }

    public static GameObject instantiateForMetagame(GameObject prefab, Vector3 pos)
    {
        return instantiateForMetagame(prefab, pos, Quaternion.Euler(Vector3.zero));
    }

    public static GameObject instantiateForMetagame(GameObject prefab, Vector3 pos, Vector3 rot)
    {
        return instantiateForMetagame(prefab, pos, Quaternion.Euler(rot));
    }

    public static GameObject instantiateForMetagame(GameObject prefab, Vector3 pos, Quaternion rot)
    {
        // Every instantiateForMetagame overload ends here, using Vector3.zero for a missing
        // position and the identity rotation for a missing one. Only the new root gets the tag,
        // not its children.
        return _instantiateAndTag(prefab, pos, rot, EtherWorldCore.METAGAME_TAG);
    }

    // WARNING: при первой же необходимости использовать кроме метагейма - клонировать и использовать (например EtherWorldCore.GAMETYPE_TAG)
    // НЕ ДЕЛАЙТЕ ТАК!! НЕ УДАЛЯЙТЕ
    public static GameObject getGameObjectForMetagame()
    {
        // Creates an empty object in the open scene and tags it immediately.
        GameObject go = new GameObject();
        go.tag = EtherWorldCore.METAGAME_TAG;
        return go;
    }

    // WARNING: при первой же необходимости использовать кроме метагейма - клонировать и использовать (например EtherWorldCore.GAMETYPE_TAG)
    // НЕ ДЕЛАЙТЕ ТАК!! НЕ УДАЛЯЙТЕ
    public static void tagForMetagame(this GameObject go, bool isTagged = true)
    {
        // Passing false resets the tag to "Untagged"; a null go is ignored.
        if (go != null)
            go.tag = isTagged ? EtherWorldCore.METAGAME_TAG : "Untagged";
    }

    private static GameObject _instantiateAndTag(GameObject prefab, Vector3 pos, Quaternion rot, string tag)
    {
        // Instantiate returns an Object, so the clone is cast back to GameObject before it is
        // tagged.
        GameObject item = (GameObject)UnityEngine.Object.Instantiate(prefab, pos, rot);
        item.tag = tag;

        return item;
    }
}

}
