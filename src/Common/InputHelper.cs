/*
 * Returns true when the first touch in Unity's list has just ended; mouse input is not considered.
 */
using UnityEngine;

using Common.Logger;

namespace Common
{
public static class InputHelper
{
    public static bool checkTouch()
    {
        if (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Ended)
            return true;

        return false;
    }
}

}
