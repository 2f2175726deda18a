/*
 * Copies the position and rotation of an assignable target onto this object every frame, and does
 * nothing while no target is set; its own transform is cached in Awake.
 */
using UnityEngine;

namespace Veltelix.Effects
{
	public class FollowTheTarget : MonoBehaviour 
	{
		private Transform m_target;
		private Transform m_transform;

		public Transform Target { get { return m_target; } set { m_target = value; } }

		private void Awake()
		{
			m_transform = this.transform; 
		}

		private void Update() 
		{ 
			if(m_target == null)
			{
				return;
			}

			m_transform.position = m_target.position;
			m_transform.rotation = m_target.rotation;
		}
	}
}
