/*
 * Holds the icon and border sprites of an ability slot.
 */
using UnityEngine;

public class EtherlordAbilitySlot : MonoBehaviour
{
	public UISprite iconSpr, borderSpr;

	void Start () {
	
	}
	}
