/*
 * Once enabled, waits m_delay seconds and then swaps the target renderer's material shader for
 * m_shader a single time, and puts the saved original shader back on disable. Re-enabling restarts
 * the countdown.
 */
using UnityEngine;

namespace Veltelix.Effects
{
	public class SetShader : MonoBehaviour 
	{
		[SerializeField]
		private Shader m_shader;
		[SerializeField]
		private Renderer m_target;		
		[SerializeField]
		private float m_delay;

		private float m_time;

		private bool m_changed = false;

		private Shader m_originalShader;

		private void OnEnable()
		{
			m_time = m_delay;
			m_changed = false;
		}

		private void Update() 
		{
			if(m_shader == null || m_target == null || m_changed)
			{
				return;
			}

			m_time -= Time.deltaTime;

			if(m_time <=0)
			{
				// The original shader is saved right before the swap so OnDisable can restore it.
				m_originalShader = m_target.material.shader;
				m_target.material.shader = m_shader;
				m_time = 0;
				m_changed = true;
			}
		}

		private void OnDisable()
		{
			if(m_originalShader != null && m_target != null)
			{
				m_target.material.shader = m_originalShader;
			}
		}
	}
}
