using UnityEngine;

/// <summary>
/// Scene helper: ticking animate plays one zone outline animation and then resets the flag.
/// </summary>
public class GridOutineTestUtility : MonoBehaviour {
    public bool animate;

    public int zoneSize = 4;

    // Update is called once per frame
    void Update () {
        if (animate){
            MetagameLocation.AnimateOutline(true, zoneSize);
            animate=false;
        }
    }
}
