using UnityEngine;
using Veltelix.Tools;

/// <summary>
/// The camera the battle is seen through, set by the arena when it makes its camera: cells,
/// health bars and combat texts turn toward it. Free-move mode is on while that camera carries an
/// enabled debug FreeMoveCamera.
/// </summary>
public static class CameraController
{
    public static Camera BattleCamera { get; set; }

    public static bool IsFreeMove
    {
        get
        {
            if (BattleCamera == null)
                return false;

            FreeMoveCamera freeMove = BattleCamera.GetComponent<FreeMoveCamera>();
            return freeMove != null && freeMove.enabled;
        }
    }
}
