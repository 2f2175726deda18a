/*
 * Building controller that adds tree animations and an activation effect on top of the standard
 * sign-and-feedback handling.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ChristmasTreeController : BuildingController {
    [SerializeField]
    private GameObject _treeActivateEffect;

    [SerializeField]
    private Animation _treeActivateAnimation;

    [SerializeField]
    private Animation _treeDisableAnimation;

    public override void onActivated(bool playSound) {
        base.onActivated(playSound);

        _treeActivateAnimation.Stop();
        _treeActivateAnimation.Play();

        _treeActivateEffect.SetActive(false);
        // Switching the effect off and then on restarts it even if it was already showing.
        _treeActivateEffect.SetActive(true);
    }

    protected override void OnEnable() {
        base.OnEnable();

        _treeActivateEffect.SetActive(false);

        if (logicBuilding != null && !logicBuilding.Active) {
            // Sampling the disable clip at its end puts an inactive tree straight into its final
            // disabled pose without playing the animation.
            _treeDisableAnimation.gameObject.SampleAnimation(_treeDisableAnimation.clip, _treeDisableAnimation.clip.length);
        }
    }

    public override void onDisabled(bool playSound) {
        base.onDisabled(playSound);

        _treeDisableAnimation.Play();
    }

    protected override void Start() {
        base.Start();

        if (logicBuilding != null && !logicBuilding.Active) {
            _treeDisableAnimation.gameObject.SampleAnimation(_treeDisableAnimation.clip, _treeDisableAnimation.clip.length);
        }
    }
}
