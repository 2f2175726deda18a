/*
 * A window holding serialized references to a button prefab, a close button, a button parent and a
 * grid; it declares no behaviour.
 */
using UnityEngine;

using EtherGUI;

public class UnitListWindow : UIWindow
{
    [SerializeField]
    private GameObject _buttonPrefab;

    [SerializeField]
    private GameObject _closeButton;

    [SerializeField]
    private Transform _buttonParent;

    [SerializeField]
    private UIGrid _grid;
}
