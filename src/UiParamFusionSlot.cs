using System;
using UnityEngine;

/// <summary>
/// What a fusion slot shows: the effect around a selected creature and the icons of the race
/// bonus, single and double.
/// </summary>
[Serializable]
public class UiParamFusionSlot
{
    [SerializeField] private FusionSlotSelectionEffect _selectionEffect;
    [SerializeField] private GameObject _vitalBonus;
    [SerializeField] private GameObject _vitalBonus2;
    [SerializeField] private GameObject _kinetBonus;
    [SerializeField] private GameObject _kinetBonus2;
    [SerializeField] private GameObject _chaotBonus;
    [SerializeField] private GameObject _chaotBonus2;

    public FusionSlotSelectionEffect SelectionEffect { get { return _selectionEffect; } }
    public GameObject VitalBonus { get { return _vitalBonus; } }
    public GameObject VitalBonus2 { get { return _vitalBonus2; } }
    public GameObject KinetBonus { get { return _kinetBonus; } }
    public GameObject KinetBonus2 { get { return _kinetBonus2; } }
    public GameObject ChaotBonus { get { return _chaotBonus; } }
    public GameObject ChaotBonus2 { get { return _chaotBonus2; } }
}
