/*
 * Shows a gold reward amount, turns the streak bonus marker on or off, and snaps the form to its
 * shown pose.
 */
using UnityEngine;
using Extensions;

public class RewardSlotGold : UIForm {
    [SerializeField]
    UILabel _label;
    [SerializeField]
    UILabel _streakBonus;

    public void set(int value, bool bonus) {
        _label.applyLocalize(LocalizedLabel.LOC_IDX_DEFAULT, value.ToString());
        _streakBonus.gameObject.active = bonus;
        traverseTree();
        sampleAnimation(UIForm.Event.showEvent, SampleMethod.LastFrame);
    }

}
