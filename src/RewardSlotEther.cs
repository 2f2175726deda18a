/*
 * Shows an ether reward amount in a localized label and snaps the form to the last frame of its
 * show animation.
 */
using UnityEngine;
using Extensions;

public class RewardSlotEther : UIForm {
    [SerializeField]
    UILabel _label;

    public void set(int value) {
        _label.applyLocalize(LocalizedLabel.LOC_IDX_DEFAULT, value.ToString());
        traverseTree();
        sampleAnimation(UIForm.Event.showEvent, SampleMethod.LastFrame);
    }

}
