/*
 * Forwards a skin type to an optional UnitSkin reference and does nothing when none is assigned.
 */
using UnityEngine;
using Veltelix.BattleLogic;

public class EffectSkin: MonoBehaviour
{
	[SerializeField]
	private UnitSkin m_unitSkin;

	
	public void SetSkin(UnitSkinType type)
	{
		if(m_unitSkin != null)
			m_unitSkin.Set(type);
        
	}
}
