/*
 * Stores a serialized list of tag values that can be queried two ways: Has asks whether a tag is
 * present anywhere in the list, while Is asks whether the list consists of exactly that tag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Veltelix.BattleLogic;
using Veltelix.Battle;

[Serializable]
public class AbilityTags
{
    public enum Type
    {
        None,
        AutoAbility,
        SpecialAbility,
    }

    [SerializeField]
    List<Type> m_values = new List<Type>();

    public AbilityTags() { }

    public bool Has(Type tag)
    {
        for (int i = 0; i < m_values.Count; i++)
        {
            if (m_values[i] == tag)
            {
                return true;
            }
        }
        return false;
    }

    public bool Is(Type tag)
    {
        // None matches only an empty list, so a list holding a single None entry makes Is(None)
        // false even though Has(None) is true.
        if (tag == Type.None)
        {
            return m_values.Count == 0;
        }

        if (m_values.Count != 1)
        {
            return false;
        }

        return m_values[0] == tag;
    }
}
