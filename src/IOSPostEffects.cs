using UnityEngine;

/// <summary>
/// Depth of field of a camera, light enough for mobile devices: the camera's post-effect material
/// gets the distance to the focus transform, the aperture and the in-focus range every frame.
/// EoCamera sets DOFApature and DOFDelta from its camera presets.
/// </summary>
[RequireComponent(typeof(Camera))]
public class IOSPostEffects : MonoBehaviour
{
	private const string FocalDistanceProperty = "_FocalDistance";
	private const string ApertureProperty = "_Aperture";
	private const string DeltaProperty = "_Delta";

	[SerializeField] private Material m_material;
	[SerializeField] private float m_dofApature = 1f;
	[SerializeField] private float m_dofDelta = 1f;

	/// <summary>
	/// What the camera focuses on; with none the focal distance stays as it was.
	/// </summary>
	public Transform focusTransform { get; set; }

	public float FocalDistance { get; private set; }

	public float DOFApature
	{
		get { return m_dofApature; }
		set { m_dofApature = value; }
	}

	public float DOFDelta
	{
		get { return m_dofDelta; }
		set { m_dofDelta = value; }
	}

	private void LateUpdate()
	{
		if (focusTransform != null)
			FocalDistance = Vector3.Distance(transform.position, focusTransform.position);

		if (m_material == null)
			return;

		m_material.SetFloat(FocalDistanceProperty, FocalDistance);
		m_material.SetFloat(ApertureProperty, m_dofApature);
		m_material.SetFloat(DeltaProperty, m_dofDelta);
	}
}
