/*
 * Per-unit preview placement with default values: position, scale, two rotation angles and
 * render-camera settings. CopyParametersFrom copies all eight fields from another instance, which
 * UnitPreviewInstance uses to fill a unit that lacks its own parameters.
 */
using UnityEngine;

public class UnitPreviewParameters : MonoBehaviour {
		public Vector3 position;
		public Vector3 scale         = Vector3.one;
		public float   rotationX     = -1f;
		public float   rotationY     = -1f;
		
		public Vector3 renderCamCenter      = new Vector3(0, 4.24f, 0);
		public float   renderCamHorzAngle   = 200;
		public float   renderCamVertAngle   = 19;
		public float   renderCamDistance    = 9.58f;
		
		public void CopyParametersFrom(UnitPreviewParameters source)
		{
			position            = source.position;
			scale               = source.scale;
			rotationX           = source.rotationX;
			rotationY           = source.rotationY;
			renderCamCenter     = source.renderCamCenter;
			renderCamHorzAngle  = source.renderCamHorzAngle;
			renderCamVertAngle  = source.renderCamVertAngle;
			renderCamDistance   = source.renderCamDistance;
		}
}
