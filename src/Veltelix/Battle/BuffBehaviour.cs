/*
 * Shows a buff's visual state. Appear activates the object and its start effect; Disappear
 * switches to the end effect or, when there is none, hides the whole object. Both effects start
 * inactive from Awake, and the empty attack hooks are there for subclasses to override.
 */
using UnityEngine;

namespace Veltelix.Battle
{
    /// <summary>
    /// Контроллер FX и анимаций для условий боя, полезен при создании статусов для боя
    /// </summary>
    public class BuffBehaviour : MonoBehaviour
    {
        private void Awake()
        {
            if (m_effectOnStart != null)
            {
                m_effectOnStart.SetActive(false);
            }
            if (m_effectOnEnd != null)
            {
                m_effectOnEnd.SetActive(false);
            }
        }

        public virtual void Appear()
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
            if (m_effectOnEnd != null)
            {
                m_effectOnEnd.gameObject.SetActive(false);
            }
            if (m_effectOnStart != null)
            {
                m_effectOnStart.gameObject.SetActive(true);
            }
        }

        public virtual void Disappear()
        {
            if (m_effectOnStart != null)
            {
                m_effectOnStart.gameObject.SetActive(false);
            }
            if (m_effectOnEnd != null)
            {
                // When an end effect exists, the root object stays active, and the next Appear
                // turns the end effect off again.
                m_effectOnEnd.gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public virtual void OnAttackBegin()
        {
        }

        public virtual void OnAttackEnd()
        {
        }

        [SerializeField]
        private GameObject m_effectOnStart;

        [SerializeField]
        private GameObject m_effectOnEnd;
    }
}
