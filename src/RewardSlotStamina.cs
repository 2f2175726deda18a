/*
 * Writes a stamina reward amount into a localized label, with no animation.
 */
using UnityEngine;
using Extensions;

public class RewardSlotStamina : MonoBehaviour {
    [SerializeField]
    UILabel _label;

    public void set(int value) {
        _label.applyLocalize(LocalizedLabel.LOC_IDX_DEFAULT, value.ToString());
    }
}
