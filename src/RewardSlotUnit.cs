/*
 * Shows a rewarded unit's icon and level from the given unit instance.
 */
using UnityEngine;


public class RewardSlotUnit : UIForm {
    [SerializeField]
    UISprite _unitIcon;
    [SerializeField]
    UILabel _unitLevel;

    public void setContent(UnitInstance ui) {
        _unitIcon.spriteName = ui.UnitData.Icon;
        _unitLevel.text = ui.Level.ToString();
    }
}
