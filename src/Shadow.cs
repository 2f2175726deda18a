using UnityEngine;

/// <summary>
/// Keeps a shadow at a fixed height and horizontal offset under its parent, turning only about the
/// vertical axis.
/// </summary>
public class Shadow : MonoBehaviour 
{

    public Transform shadow;
    private float _height;
    private float _dX;
    private float _dZ;

	// Use this for initialization
	void Start ()
    {
        // Offset measured once at start; later offset changes are not picked up.
        Vector3 diff = shadow.position - shadow.parent.position;
        _dX = diff.x;
        _dZ = diff.z;
        _height = transform.position.y;
    }
	
	// Update is called once per frame
	void LateUpdate () 
    {
        // move shadow to guy
        Vector3 pos = shadow.parent.transform.position;
        // Height is this object's y at start, not the shadow's.
        pos.y = _height;
        pos.x += _dX;
        pos.z += _dZ;

        shadow.transform.position = pos;

        // rotate shadow to veritcal
        Quaternion rot = shadow.parent.transform.rotation;
        // Zeroing quaternion components without renormalizing only approximates a yaw-only
        // rotation.
        rot.x = 0;
        rot.z = 0;
        shadow.transform.rotation = rot;
    }
}
