/*
 * Builds a flat ribbon mesh from a start point to an end point, bent sideways and upwards by two
 * animation curves. GenerateMesh walks a hidden static helper GameObject along the straight line
 * and offsets it along its own forward and up axes by curve values scaled by the line length. At
 * each step it emits two vertices, half the width either side along the helper's up axis. Awake
 * generates only when the MeshFilter has no shared mesh. The instance overload assigns the result
 * to mesh in play mode and to sharedMesh otherwise.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class CurveToMesh : MonoBehaviour
{
	/// <summary>
	/// Shared hidden transform used purely for rotation and translation math; it is not saved with
	/// the scene.
	/// </summary>
	private static GameObject Helper;
	private MeshFilter m_meshFilter;

	[SerializeField]
	private Vector3 m_startPoint = new Vector3(0, 0, -1);
	[SerializeField]
	private Vector3 m_endPoint = new Vector3(0, 0, 1);
	[SerializeField]
	private Vector3 m_localRotation = Vector3.zero;

	[SerializeField]
	private AnimationCurve m_forwardPath = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
	[SerializeField]
	private AnimationCurve m_upPath = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
	[SerializeField]
	private float m_width = 1f;
	[SerializeField]
	private int m_segments = 10;



	#region Unity Methods
	
	static CurveToMesh()
	{
	}

	private void Awake()
	{
		EnsureHelperExist();
		m_meshFilter = GetComponent<MeshFilter>();
		// Only generates when the filter is empty, so an existing shared mesh is kept.
		if (m_meshFilter.sharedMesh == null)
			GenerateMesh();
	}


	#endregion


	#region Private Support Methods

	private static void EnsureHelperExist()
	{
		if (Helper == null || Helper.gameObject == null)
		{
			Helper = new GameObject("Helper");
			Helper.hideFlags = HideFlags.HideAndDontSave;
		}
	}

	/// <summary>
	/// Curve inputs run from 0 at the start point to 1 at the end point. Curve outputs are
	/// multiples of the start-to-end distance. Equal points return an empty mesh.
	/// </summary>
	public static Mesh GenerateMesh(Vector3 startPoint, Vector3 endPoint, AnimationCurve forwardPath, AnimationCurve upPath, float width, int segments, Quaternion localRotation)
	{
		Vector3 localEuler = localRotation.eulerAngles;
		// Rebuilds the rotation from its Euler angles with x and z swapped and the new z negated.
		localRotation = Quaternion.Euler(localEuler.z, localRotation.eulerAngles.y, -localRotation.eulerAngles.x);

		EnsureHelperExist();

	

		Mesh mesh = new Mesh();
		mesh.name = "Generated mesh";

		if (startPoint == endPoint)
			return mesh;

		if (forwardPath == null)
			forwardPath = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
		if (upPath == null)
			upPath = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
		// The count becomes the number of vertex rows. For example, 10 segments give 11 rows, 22
		// vertices and a step of 0.1. Values of 1 or less give 2 rows and a step of 1.
		segments = segments > 1 ? segments + 1 : 2;
		if (width < 0)
			width = 0;

		Vector3[] vertices = new Vector3[2 * segments];
		Color32[] colors = new Color32[vertices.Length];
		Vector2[] uvs = new Vector2[vertices.Length];
		int[] triangles = new int[6 * segments];

		float time = 0;
		float step = 1f / (segments - 1);

		float distance = Vector3.Distance(startPoint, endPoint);
		// The helper looks along the line and is then turned 270 degrees about y, so its local
		// forward and up axes define the directions the two curves bend.
		Helper.transform.rotation = (startPoint - endPoint) == Vector3.zero ?
			Quaternion.identity : Quaternion.LookRotation(endPoint - startPoint) * Quaternion.Euler(0, 270, 0);
		Helper.transform.rotation *= localRotation;


		for (int iSegment = 0; iSegment < segments; iSegment++)
		{
			float forward = forwardPath.Evaluate(time);
			float up = upPath.Evaluate(time);

			// Translate moves in the helper's local space. With a distance of 2 and a forward
			// curve value of 0.5, the row shifts 1 unit along the helper's forward axis.
			Helper.transform.position = startPoint + (endPoint - startPoint) * time;
			Helper.transform.Translate(Vector3.forward * distance * forward);
			Helper.transform.Translate(Vector3.up * distance * up);

			Vector3 centralVertex = Helper.transform.position;
			Vector3 offset = Helper.transform.up * width * 0.5f;

			vertices[iSegment * 2] = centralVertex + offset;
			vertices[iSegment * 2 + 1] = centralVertex - offset;

			colors[iSegment * 2] = Color.white;
			colors[iSegment * 2 + 1] = Color.white;

			// U runs from 1 at the start to 0 at the end. V is 0 on one edge and 1 on the other.
			uvs[iSegment * 2] = new Vector2(1f - time, 0);
			uvs[iSegment * 2 + 1] = new Vector2(1f - time, 1);

			// Each row after the first closes a quad with the previous row as two triangles that
			// share the diagonal between vertices i and i-1.
			if (iSegment != 0)
			{
				int iVerticesCount = iSegment * 2;
				int iTrianglesCount = (iSegment - 1) * 6;
				triangles[iTrianglesCount] = iVerticesCount - 2;
				triangles[iTrianglesCount + 1] = iVerticesCount - 1;
				triangles[iTrianglesCount + 2] = iVerticesCount;

				triangles[iTrianglesCount + 3] = iVerticesCount;
				triangles[iTrianglesCount + 4] = iVerticesCount - 1;
				triangles[iTrianglesCount + 5] = iVerticesCount + 1;
			}

			time += step;
			if (time > 1)
				time = 1;
		}



		mesh.vertices = vertices;
		mesh.colors32 = colors;
		mesh.uv = uvs;
		mesh.triangles = triangles;
		mesh.RecalculateNormals();
		return mesh;
	}

	private void GenerateMesh()
	{
		if (m_meshFilter == null)
			m_meshFilter = GetComponent<MeshFilter>();

		// Play mode writes to mesh, an instance owned by this renderer. In the editor the result
		// goes to sharedMesh.
		if (Application.isPlaying == true)
		{
			m_meshFilter.mesh = GenerateMesh(
				m_startPoint,
				m_endPoint,
				m_forwardPath,
				m_upPath,
				m_width,
				m_segments,
				Quaternion.Euler(m_localRotation)
				);
		}
		else
		{
			m_meshFilter.sharedMesh = GenerateMesh(
				m_startPoint,
				m_endPoint,
				m_forwardPath,
				m_upPath,
				m_width,
				m_segments,
				Quaternion.Euler(m_localRotation)
				);
		}
	}
	#endregion
}
