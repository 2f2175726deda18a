using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Weapon trail drawn while a unit's attack animation swings: each frame it samples the base and
/// tip points and builds a strip mesh through the samples of the last segment lifetime. It runs
/// for TrailDuration seconds of animation time (Speed is the animation's speed), then fades out as
/// its last samples expire.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class TrailArc : MonoBehaviour
{
	[SerializeField] private Transform m_base;
	[SerializeField] private Transform m_tip;
	[SerializeField] private float m_segmentLifeTime = 0.2f;

	public float Speed { get; set; }
	public float TrailDuration { get; set; }

	public bool IsActive { get; private set; }

	private struct Sample
	{
		public Vector3 Base;
		public Vector3 Tip;
		public float Age;
	}

	private readonly List<Sample> m_samples = new List<Sample>();
	private float m_timeLeft;
	private Animation m_animation;
	private Mesh m_mesh;

	/// <summary>
	/// Starts a new trail for the given animation; the previous trail is cleared.
	/// </summary>
	public void Activate(Animation animation)
	{
		m_animation = animation;
		m_timeLeft = TrailDuration;
		m_samples.Clear();
		IsActive = true;
		gameObject.SetActive(true);
	}

	private void LateUpdate()
	{
		if (!IsActive)
			return;

		float dt = Time.deltaTime * Speed;

		for (int i = m_samples.Count - 1; i >= 0; i--)
		{
			Sample s = m_samples[i];
			s.Age += dt;
			if (s.Age > m_segmentLifeTime)
				m_samples.RemoveAt(i);
			else
				m_samples[i] = s;
		}

		// The trail stops taking samples when its time is up or its animation was destroyed.
		if (m_timeLeft > 0f && m_animation != null && m_base != null && m_tip != null)
		{
			m_samples.Add(new Sample { Base = m_base.position, Tip = m_tip.position, Age = 0f });
			m_timeLeft -= dt;
		}

		BuildMesh();

		if (m_samples.Count == 0 && m_timeLeft <= 0f)
		{
			IsActive = false;
			gameObject.SetActive(false);
		}
	}

	private void BuildMesh()
	{
		if (m_mesh == null)
		{
			m_mesh = new Mesh();
			GetComponent<MeshFilter>().mesh = m_mesh;
		}

		m_mesh.Clear();
		if (m_samples.Count < 2)
			return;

		var vertices = new Vector3[m_samples.Count * 2];
		var triangles = new int[(m_samples.Count - 1) * 6];
		for (int i = 0; i < m_samples.Count; i++)
		{
			vertices[i * 2] = transform.InverseTransformPoint(m_samples[i].Base);
			vertices[i * 2 + 1] = transform.InverseTransformPoint(m_samples[i].Tip);
			if (i == 0)
				continue;

			int t = (i - 1) * 6;
			int v = (i - 1) * 2;
			triangles[t] = v;
			triangles[t + 1] = v + 1;
			triangles[t + 2] = v + 2;
			triangles[t + 3] = v + 1;
			triangles[t + 4] = v + 3;
			triangles[t + 5] = v + 2;
		}
		m_mesh.vertices = vertices;
		m_mesh.triangles = triangles;
	}
}
