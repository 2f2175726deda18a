/*
 * Gives one mesh renderer its own material instance carrying a configured texture, and destroys
 * that instance when the component is destroyed.
 */
using UnityEngine;

public class ChestBoosterBehaviour : MonoBehaviour
{
    [SerializeField] private MeshRenderer m_renderer;
    [SerializeField] private Texture2D m_texture;

    private Material m_material;

    private void Awake()
    {
        if (m_renderer == null)
            m_renderer = GetComponentInChildren<MeshRenderer>();

        // Reading Renderer.material creates a per-renderer copy; it is kept so OnDestroy can free
        // it, because it is not destroyed along with the object.
        m_material = m_renderer.material;
        if (m_texture != null)
            m_material.mainTexture = m_texture;
        else
            Debug.LogError("Set texture failed");
    }

    private void DestroyMaterial()
    {
        
    }

    private void OnDestroy()
    {
        if (m_material != null)
        {
            // Destroy is deferred and only allowed in play mode, so edit mode needs
            // DestroyImmediate.
            if (Application.isPlaying)
                Destroy(m_material);
            else
                DestroyImmediate(m_material);

            m_material = null;
        }
    }
}
