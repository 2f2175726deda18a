/*
 * Drives shadow meshes under a character. Awake creates one copy of the prefab per OccludeInfo
 * entry, moves the copy to this object's layer, stores its material back into that entry and hides
 * it. Update then places each copy under its bone at this object's height plus a small offset,
 * widening the copy and changing its transparency as the bone rises above that height. Copies and
 * OcclShadowItems are paired by index, so both lists must stay in the same order. Hide and Show
 * toggle only the mesh renderers, and OnDestroy removes the copies and their materials.
 */
using System;
using System.Collections.Generic;
using Common;
using UnityEngine;

[Serializable]
public class OccludeInfo
{
    public Transform BoneTransform;
    public Material MaterialReference;
    public float Size = 1.9f;
    public float BaseHeight = 2.0f;
    public float Scale = 0.5f;
}

public class OccludeShadow : MonoBehaviour
{
    /// <summary>
    /// Height added above this object's y so the shadow mesh sits just over the base.
    /// </summary>
    private const float _offset = 0.2f;
    private Transform m_transform;
    
    public GameObject OccludeMeshPrefab;
    public float _transOverride = 0.7f;

    public List<OccludeInfo> OcclShadowItems = new List<OccludeInfo>();
    /// <summary>
    /// Filled only in Awake, one entry per OcclShadowItems entry when a prefab is set; it stays
    /// empty without a prefab, so Update then does nothing.
    /// </summary>
    private List<GameObject> _createdShadowObjects = new List<GameObject>();

    public void Hide()
    {
        for (var i = 0; i < _createdShadowObjects.Count; i++)
        {
            if (_createdShadowObjects[i] == null) continue;
            var renderer = _createdShadowObjects[i].GetComponentInChildren<MeshRenderer>();
            if (renderer != null)
                renderer.enabled = false;
        }
    }

    public void Show()
    {
        for (var i = 0; i < _createdShadowObjects.Count; i++)
        {
            _createdShadowObjects[i].GetComponentInChildren<MeshRenderer>().enabled = true;
        }
    }

    void OnDestroy()
    {
        for(int i = 0; i < _createdShadowObjects.Count; i++)
        {
            GameObject.Destroy(_createdShadowObjects[i]);
            GameObject.Destroy(OcclShadowItems[i].MaterialReference);
        }
    }

    void Awake()
    {
        m_transform = GetComponent<Transform>();

        if (OccludeMeshPrefab != null)
        {
            for (int i = 0; i < OcclShadowItems.Count; i++)
            {
                GameObject newShadowObj = Instantiate(OccludeMeshPrefab) as GameObject;
                // The copy starts at the world origin; Update moves it to its bone on the first
                // frame.
                newShadowObj.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
                GoHelper.iterateThroughChilds<Transform>(newShadowObj.transform, (Transform tr) => { tr.gameObject.layer = this.gameObject.layer; });

                // Reading renderer.material gives each copy its own material instance, so
                // transparency can differ per shadow; OnDestroy destroys these instances
                // explicitly.
                OcclShadowItems[i].MaterialReference = newShadowObj.GetComponentInChildren<MeshRenderer>().material;
                _createdShadowObjects.Add(newShadowObj);
            }
        }

        // Shadows start hidden, so they stay invisible until Show is called.
        Hide();
    }

    void Update()
    {
        Vector3 position = m_transform.position;
        var y = position.y;
        var defScale = m_transform.localScale;

        for (var i = 0; i < _createdShadowObjects.Count; i++)
        {
            var shadowTransform = _createdShadowObjects[i].transform;
            var ohitem = OcclShadowItems[i];
            var obtr = ohitem.BoneTransform;
            // A missing bone falls back to the root of this object's hierarchy.
            if (obtr == null)
                obtr = m_transform.root;

            // With BaseHeight 2 and a bone 2 above y, trans is 1, so scaleOffset is Size (1.9) and
            // the written value is clamped up to 0.1. With the bone 4 above y, trans is 0, so
            // scaleOffset is 1.9 * 1.5 = 2.85 and the value is 0.5 * 1 = 0.5. Bones 2 or less
            // above y clamp trans to 1.
            float trans = 2.0f - (obtr.position.y - y) / ohitem.BaseHeight;
            trans = Mathf.Clamp(trans, 0.0f, 1.0f);
            // Scale grows by up to 50% as trans drops, and it is computed before trans is reused
            // for the transparency value.
            float scaleOffset = ohitem.Size * (1.0f + (1.0f - trans) * 0.5f);
            trans = Mathf.Clamp((1.0f - trans) * ohitem.Scale, 0.1f, 1.0f);

            ohitem.MaterialReference.SetFloat("_Transparency", trans);

            // Only x and z follow the bone; height is pinned to this object's y plus the offset.
            shadowTransform.position = new Vector3(obtr.position.x, y + _offset, obtr.position.z);
            var scale = shadowTransform.localScale;
            scale.x = scaleOffset * defScale.x;
            scale.z = scaleOffset * defScale.z;
            
            // A zero BaseHeight with the bone level with y gives 0/0, and that NaN passes through
            // Clamp, so any NaN axis is zeroed before the scale is assigned.
            if(float.IsNaN(scale.x))
                scale.x = 0;
            if(float.IsNaN(scale.z))
                scale.z = 0;
            
            shadowTransform.localScale = scale;

            // The layer is rechecked every frame so the copies follow this object if its layer
            // changes after Awake.
            if (shadowTransform.gameObject.layer != gameObject.layer)
                GoHelper.setLayerRecursively(shadowTransform.gameObject, gameObject.layer);
        }
    }
}
