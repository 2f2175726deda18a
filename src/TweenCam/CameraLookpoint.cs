using UnityEngine;

namespace TweenCam
{
    /// <summary>
    /// A point the battle camera looks at, and its depth of field focuses on.
    /// </summary>
    public class CameraLookpoint : MonoBehaviour
    {
        public Vector3 WorldPos
        {
            get { return transform.position; }
        }
    }
}
