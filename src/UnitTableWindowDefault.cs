/*
 * A unit table window for fusion and bonus selection. It positions the hint text according to the
 * hint mode, plays a passive-ability effect at a slot, and routes the back button according to the
 * active selection logic.
 */
using System;
using Veltelix.BattleLogic;
using Veltelix.Common;
using UnityEngine;

public class UnitTableWindowDefault : UnitTableWindowBase
{
    
    [SerializeField]
    private BitmapMeshText _chooseText;
    [SerializeField] private Vector2 fusionTextCenter;
    [SerializeField] private Vector2 fusionTextBottom;
    [SerializeField]
    private GameObject _passiveAbilEffectObject;

    [GameTag(Tag_UIForm.Fusion_Slot01, Tag_UIForm.Fusion_Slot02, Tag_UIForm.Fusion_Slot03, Tag_UIForm.Fusion_Slot04, Tag_UIForm.Fusion_Slot05)]
    private FusionCreatureSlot[] sortedSlots
    {
        // Slots are read from the grid on every access and sorted with sortBy, except that two
        // slots holding the same collection id other than -1 compare as equal.
        get
        {
            FusionCreatureSlot[] slots = _grid.GetComponentsInChildren<FusionCreatureSlot>();
            var comparison = new Comparison<FusionCreatureSlot>(
                delegate(FusionCreatureSlot s1, FusionCreatureSlot s2)
                    {
                        if (s1.unitInstance.CollectionId == s2.unitInstance.CollectionId && s1.unitInstance.CollectionId != -1)
                        {
                            return 0;
                        }
                        return sortBy(s1.unitInstance, s2.unitInstance);
                    });
            Array.Sort(slots, comparison);
            return slots;
        }
    }

    protected override void onSetHintMode(HintTextMode mode)
    {
        base.onSetHintMode(mode);
        fusionText.transform.localPosition = (mode == HintTextMode.NoCreatures ? fusionTextCenter : fusionTextBottom);
    }

    public void playPassiveAbilEffect(FusionCreatureSlot slot)
    {
        // The effect object is moved to the slot's world position, and it is switched off again
        // when the window shows.
        _passiveAbilEffectObject.transform.position = slot.transform.position;
        _passiveAbilEffectObject.SetActive(true);
    }

    protected override void onWindowShow()
    {
        base.onWindowShow();
        _passiveAbilEffectObject.SetActive(false);
        if (_chooseText != null)
        {
            _chooseText.Text = TextStorage.GetText("paste_passive_key");
            _chooseText.Format(EoUIRoot.uiCamera);
        }
    }

    protected override void onAwake()
    {
        base.onAwake();
        _passiveAbilEffectObject.SetActive(false);
        bindInputEvent(InputEvent.ButtonBack, delegate
        {
            // In bonus selection, back closes this window and reopens the passive ability change
            // window without a unit.
            if (_selectLogic is MgBonusSelectLogic)
            {
                hide(WindowMode.Animated);
                PassiveAbilityChangeWindow.showWithoutUnit(true);
            }
            else if (_selectLogic is FusionSelectLogic)
            {
                // In fusion, if the base unit panel accepts input, back becomes a press followed
                // by a release on its close button through the UI camera for that layer, as a tap
                // would produce; otherwise back goes to the bottom panel.
                if (_baseUnitPanel.collider.enabled)
                {
                    UICamera otherCam = UICamera.FindCameraForLayer(17);
                    if (otherCam)
                    {
                        otherCam.SimulateOnPressEvent(_baseUnitPanel.buttonClose.gameObject, true);
                        otherCam.SimulateOnPressEvent(_baseUnitPanel.buttonClose.gameObject, false);
                    }
                }
                else
                {
                    EoUIRoot.get<FusionRoundBottomPanel>().EmulateBackClick();
                }
            }
        });
    }
}
