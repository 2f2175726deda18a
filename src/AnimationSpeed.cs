/*
 * Supplies a playback speed coefficient per animation name. While the static switch is on, it uses
 * fixed multipliers; otherwise it looks the name up in an inspector list of name/time pairs and
 * falls back to a range-checked default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class AnimationSpeedData {
    public string name;
    public float time;
}


public class AnimationSpeed : MonoBehaviour {
    public const float minSpeed = 0.1f;
    public const float maxSpeed = 4.0f;

    private static bool USE_SPEED_MULT = true; 
    private static float SPEED_MULT = 2.0f;
    public float defSpeed = 1.0f;
    
    public List<AnimationSpeedData> list;

	public float getSpeedCoeff( string animationName ) {
	    // With the switch on, "idle" plays at 1 and every other name at SPEED_MULT (2), and the
	    // list is not consulted.
	    if (USE_SPEED_MULT) {
	        if (animationName == "idle") {
	            return 1.0f;
	        }
	        return SPEED_MULT;
	    }

        // The first entry whose name matches exactly wins. With no match, a defSpeed outside
        // 0.1..4.0 (for example 0 or 10) is reset to 1 on the component itself before it is
        // returned.
        AnimationSpeedData findResult = list.Find((d) => animationName == d.name);
	    float ret = float.Epsilon;

        if (findResult == null) {
            if (defSpeed < minSpeed || defSpeed > maxSpeed) {    // значение по умолчанию вторая асса бывает очень странным
                defSpeed = 1.0f;
            }
            ret = defSpeed;
        } else {
            ret = findResult.time;
        }

        return ret;
	}
}
