/*
 * Swaps the main texture on one or more skinned mesh renderers according to a UnitSkinType. Each
 * Skin entry maps the three handled types to textures. UnitSkin forwards Set and SetCurrent to
 * every entry, and reports a type as assigned if any entry has a texture for it. On disable, every
 * entry destroys the material it obtained and the list is emptied.
 */
using Veltelix.BattleLogic;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnitSkin : MonoBehaviour
{
    [Serializable]
    private class Skin : IDisposable
    {
        [SerializeField]
        public Texture m_common;

        [SerializeField]
        public Texture m_uncommon;

        [SerializeField]
        public Texture m_rare;

        [SerializeField]
        private SkinnedMeshRenderer m_skinnedMeshRenderer;

        /// <summary>
        /// The last type actually applied; it keeps its default value until a Set call finds a
        /// texture.
        /// </summary>
        private UnitSkinType m_currentSkin;

        private Material m_material;

        public Skin(SkinnedMeshRenderer skinnedMeshRenderer)
        {
            m_skinnedMeshRenderer = skinnedMeshRenderer;
        }

        public SkinnedMeshRenderer MeshRenderer
        {
            get { return m_skinnedMeshRenderer; }
        }

        public void Set(UnitSkinType skinType)
        {
            Texture targetSkin = null;

            switch (skinType)
            {
                case UnitSkinType.Skin1:
                    targetSkin = m_common;
                    break;

                case UnitSkinType.Skin2:
                    targetSkin = m_uncommon;
                    break;

                case UnitSkinType.Skin3:
                    targetSkin = m_rare;
                    break;

                default:
                    Debug.LogWarning(string.Format("Set {0} skin not implemented", skinType));
                    break;
            }

            // An unhandled type or a missing texture leaves both the material and m_currentSkin
            // unchanged.
            if (targetSkin == null)
                return;

            m_currentSkin = skinType;

            if (m_skinnedMeshRenderer != null)
                m_material = m_skinnedMeshRenderer.material;

            if (m_material != null)
                m_material.mainTexture = targetSkin;
        }

        public void SetCurrent()
        {
            Set(m_currentSkin);
        }

        public bool IsAssigned(UnitSkinType skinType)
        {
            switch (skinType)
            {
                case UnitSkinType.Skin1:
                    return m_common != null;

                case UnitSkinType.Skin2:
                    return m_uncommon != null;

                case UnitSkinType.Skin3:
                    return m_rare != null;

                default:
                    Debug.LogWarning(string.Format("Case for {0} not implemented", skinType));
                    return false;
            }
        }

        public void Dispose()
        {
            if (m_material != null)
                GameObject.Destroy(m_material);

            m_material = null;
        }
    }

    [SerializeField]
    private List<Skin> m_skinns = new List<Skin>();

    public void Set(UnitSkinType skinType)
    {
        foreach (var skin in m_skinns)
            skin.Set(skinType);
    }

    public void SetCurrent()
    {
        foreach (var skin in m_skinns)
            skin.SetCurrent();
    }

    public bool IsAssigned(UnitSkinType skinType)
    {
        bool result = false;

        // ORs the results of all entries, so one entry with the texture is enough for true.
        foreach (var skin in m_skinns)
            result |= skin.IsAssigned(skinType);

        return result;
    }

    private void OnDisable()
    {
        foreach (var skin in m_skinns)
            skin.Dispose();
        // After clearing there are no entries left, so later Set calls do nothing and IsAssigned
        // returns false.
        m_skinns.Clear();
    }

}
