/*
 * Turns a serialized list of extra effect objects on when the unit's skin is Skin3 and off for any
 * other skin. It also adds their particle systems to the set the base behaviour collects. Null or
 * destroyed entries are skipped.
 */
using Veltelix.BattleLogic;
using System.Collections.Generic;
using UnityEngine;

public class BearBehaviour : UnitBehaviour
{
    [SerializeField]
    private List<GameObject> m_skin3Effects = new List<GameObject>();

    public void EnableSkin3Effects(bool enable)
    {
        foreach (GameObject effect in m_skin3Effects)
        {
            if (effect)
            {
                effect.gameObject.SetActive(enable);
            }
        }
    }

    protected override ParticleSystem[] GetParticleSystems()
    {
        List<ParticleSystem> list = new List<ParticleSystem>();
        list.AddRange(GetComponentsInChildren<ParticleSystem>(false));
        foreach (GameObject effect in m_skin3Effects)
        {
            if (effect)
            {
                // Inactive children are included here, unlike the active-only search above, so
                // these effects' particles are collected even while the effects are switched off.
                list.AddRange(effect.GetComponentsInChildren<ParticleSystem>(true));
            }
        }
        return list.ToArray();
    }

    protected override void OnSkinSetted(UnitSkinType skinType)
    {
        base.OnSkinSetted(skinType);
        EnableSkin3Effects(skinType == UnitSkinType.Skin3);
    }
}
