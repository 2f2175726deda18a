/*
 * Places and fills unit tooltip widgets over the living units of both arena sides. Each unit's
 * world anchor goes through the main camera to screen space, then back through the UI camera.
 * _setContent does the placement and content update. It runs on window show with immediate
 * transitions, on a briefing-board change, and from onLateUpdate whenever the main camera has
 * moved or rotated since the last run. The arena property and the cached cameras must be set
 * before any of these paths run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Veltelix.Battle;

public class ArenaUnitTooltipWindow : UIWindow
{
    [SerializeField]
    private List<UnitWidget> _tooltipWidgets;

    [SerializeField]
    private float _tooltipTweenDuration = 0.4f;

    #region Mono and Unity stuff
    #region Public functions
    public ArenaUnitTooltipWindow()
    {
    }
    #endregion

    #region Private functions
    #endregion
    #endregion

    public ArenaMain arena
    { get; set; }

    #region Unity camera stuff
    private Camera mainCamera = null;
    private Camera guiCamera = null;
    /// <summary>
    /// Main-camera pose at the end of the last _setContent, compared in onLateUpdate to detect
    /// camera motion.
    /// </summary>
    private Vector3 _lastPosition;
    private Quaternion _lastRotation;
    #endregion

    protected override void onInitEvents()
    {
        registerEvent(EoUIRoot.EVT_BRIEFING_BOARD_CHANGE);
    }

    #region overriden methods
    #region Generic overrides
    protected override void onWindowShow()
    {
        mainCamera = Camera.main;
        guiCamera = EoUIRoot.uiCamera;
        _setContent(false, true);
    }

    protected override void onEvent(Event evt, params object[] args)
    {
        if (evt == EoUIRoot.EVT_BRIEFING_BOARD_CHANGE)
        {
            _setContent(false, false);
        }
    }

    #endregion
    #endregion
    private void _setContent(bool onlyPos, bool immediate)
    {
        // Grows the pool to at least six widgets by cloning the first, which must already exist.
        // Local scale is read before reparenting and written back afterwards.
        while (_tooltipWidgets.Count < 6)
        {
            UnitWidget uWidget = Instantiate(_tooltipWidgets[0]) as UnitWidget;
            Vector3 localScale = uWidget.transform.localScale;
            uWidget.transform.parent = _tooltipWidgets[0].transform.parent;
            uWidget.transform.localScale = localScale;
            _tooltipWidgets.Add(uWidget);
        }

        int k = 0;
        foreach (Unit u0 in this.arena.Agressor.Units)
        {
            if (u0 == null)
            { continue; }

            if (u0.GameObject == null)
            { continue; }

            if (u0.IsDead)
            { continue; }

            // Aggressor tooltips anchor 3.6 units below the unit's cell view, while defender ones
            // anchor 11.5 units above the unit's transform.
            Vector3 unitScreenPosition = mainCamera.WorldToScreenPoint(u0.Cell.View.WorldPosition - Vector3.up * 3.6f);
            // Scaling by (1,1,0) drops the screen depth, so the point converts at zero depth. The
            // widget's own z is then restored.
            Vector3 unitGUIPosition = guiCamera.ScreenToWorldPoint(Vector3.Scale(unitScreenPosition, Vector3.right + Vector3.up));
            Vector3 tooltipPosition = _tooltipWidgets[k].transform.position;
            unitGUIPosition.z = tooltipPosition.z;
            _tooltipWidgets[k].transform.position = unitGUIPosition;
            
            if (!onlyPos)
            {
                _tooltipWidgets[k].showTooltip(immediate);
                _tooltipWidgets[k].setContent(u0.UnitInstance);
            }
            k++;
        }

        foreach (Unit u1 in this.arena.Defender.Units)
        {
            if (u1 == null)
            { continue; }

            if (u1.GameObject == null)
            { continue; }

            if (u1.IsDead)
            { continue; }

            Vector3 unitScreenPosition = mainCamera.WorldToScreenPoint(u1.GameObject.transform.position + Vector3.up * 11.5f);
            Vector3 unitGUIPosition = guiCamera.ScreenToWorldPoint(Vector3.Scale(unitScreenPosition, Vector3.right + Vector3.up));
            unitGUIPosition.z = _tooltipWidgets[k].transform.position.z;
            _tooltipWidgets[k].transform.position = unitGUIPosition;
            
            if (!onlyPos)
            {
                _tooltipWidgets[k].showTooltip(immediate);
                _tooltipWidgets[k].setContent(u1.UnitInstance);
            }
            k++;
        }

        if (!onlyPos)
        {
            // Widgets past the last living unit are hidden, so a dead or removed unit's tooltip
            // disappears on the next refresh.
            for (; k < _tooltipWidgets.Count; k++)
            {
                _tooltipWidgets[k].hideTooltip(immediate);
            }
        }

        _lastPosition = mainCamera.transform.position;
        _lastRotation = mainCamera.transform.rotation;
    }

    protected override void onLateUpdate()
    {
        if (_lastPosition != mainCamera.transform.position ||
            _lastRotation != mainCamera.transform.rotation)
        {
            _setContent(false, false);
        }
    }
}
