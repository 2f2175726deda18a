/*
 * Spawns an effect prefab under this object and keeps it placed by inspector values. Update
 * creates an instance whenever none exists, destroys it when m_instantiate is cleared, and
 * otherwise puts it m_radius along its forward axis and turns it by m_rotation around up.
 */
using UnityEngine;

public class EffectTesting : MonoBehaviour
{
    [SerializeField] private GameObject m_prefab = null;

    [SerializeField] private float m_rotation = 0f;
    [SerializeField] private float m_radius = 0f;
    [SerializeField] private bool m_instantiate = false;

    private GameObject m_effect = null;

	// Use this for initialization
	void Start ()
    {
        m_prefab = null;
	}

    void CreateEffect()
    {
        if (m_prefab == null)
            return;

        m_effect = Instantiate(m_prefab) as GameObject;
        m_effect.AddComponent<EffectPlayOnce>();

        m_effect.transform.parent = transform;
        m_effect.transform.localPosition = Vector3.zero;
        m_effect.transform.localRotation = Quaternion.identity;
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (m_prefab == null)
            return;

        // Unity's null check also catches an instance that was destroyed elsewhere.
        bool isInstantiated = (m_effect != null && m_effect.gameObject != null);

        if (!isInstantiated)
        {
            CreateEffect();
            m_instantiate = true;
        }
        else if (!m_instantiate)
        {
            // Unticking m_instantiate destroys the effect. On the next frame m_effect is null, so
            // a fresh one is created and the flag is set again, which acts as a respawn.
            Destroy(m_effect);
            m_effect = null;
            return;
        }
        
        m_effect.transform.localPosition = Vector3.zero;
        // Translate works in the effect's own space, whose rotation here is still the previous
        // frame's.
        m_effect.transform.Translate(Vector3.forward * m_radius);
        m_effect.transform.localRotation = Quaternion.identity;
        m_effect.transform.Rotate(Vector3.up, m_rotation);

	}
}
