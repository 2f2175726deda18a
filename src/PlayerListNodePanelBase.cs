/*
 * Fills a player entry's name, effect value, avatar and unit slots. It keeps the filtered unit
 * list so that setUnitAvatar can show a unit icon when no avatar texture is available.
 */
using System.Collections.Generic;
using UnityEngine;
using Extensions;
using SharedTypes;

public class PlayerListNodePanelBase : UIForm {
	[SerializeField] protected UILabel nameLabel;
	[SerializeField] protected UILabel effectLabel;
	[SerializeField] protected UITexture avatarTexture;
	[SerializeField] protected List<FusionCreatureSlot> unitSlots;
	[SerializeField] public Collider shrinkCollider;

	/// <summary>
	/// Holds the units from the last setUnits call, updated only when unitSlots is set;
	/// setUnitAvatar reads it.
	/// </summary>
	private List<UnitInstance> _units = new List<UnitInstance>();

	public PlayerListNodePanelBase() {
	}

	public virtual void setName (string name) {
		if (nameLabel != null) {
			nameLabel.text = name.getNameShortcut();
		}
	}

	public void setEffect (List<UnitInstance> units) {
		// A null list is treated as empty before the effect is calculated.
		if (units == null) {
			units = new List<UnitInstance>();
		}
		if (effectLabel != null) {
			var modifier = RatingProcessor.calcEffect(units);
			effectLabel.applyLocalizeDefault(modifier);
		}
	}

	public void setUnits(List<UnitInstance> units)
	{
		if (units == null) {
			units = new List<UnitInstance>();
		}
		if(unitSlots != null)
		{
			// RemoveAll works on the list passed in, so the caller's list also loses null units
			// and units without UnitData. For example, 3 slots and 2 units fill slots 0 and 1 and
			// hide slot 2.
			units.RemoveAll(i => i == null || i.UnitData == null);
			_units.Clear();
			_units.AddRange(units);
			var creaturesCount = Mathf.Min(unitSlots.Count, units.Count);
			for(int i = 0; i < creaturesCount; ++i)
			{
				unitSlots[i].gameObject.SetActive(true);
				unitSlots[i].setContent(units[i]);
			}
			
			for(int i = creaturesCount; i < unitSlots.Count; ++i)
			{
				unitSlots[i].gameObject.SetActive(false);
			}
		}
	}
	
	public void setAvatar(Texture2D texture) {
		if(avatarTexture != null) {
			avatarTexture.gameObject.SetActive(true);
			avatarTexture.textureName = string.Empty;
			avatarTexture.mainTexture = texture;
		}
	}

	public void setUnitAvatar() {
		UnitInstance unitInstance = null;
		// Prefers the second unit, then the first, then the third.
		if (_units.Count > 1) {
			unitInstance = _units[1];
		}
		if (unitInstance == null && _units.Count > 0) {
			unitInstance = _units[0];
		}
		if (unitInstance == null && _units.Count > 2) {
			unitInstance = _units[2];
		}
		// Without a usable icon, the avatar texture is left unchanged.
		if (( unitInstance != null ) && !string.IsNullOrEmpty(unitInstance.UnitData.Icon) && ( avatarTexture != null )) {
			avatarTexture.gameObject.SetActive(true);
			avatarTexture.textureName = unitInstance.UnitData.Icon;
		}
	}
}
