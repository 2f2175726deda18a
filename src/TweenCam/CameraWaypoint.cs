using System;
using System.Collections.Generic;
using UnityEngine;

namespace TweenCam
{
    /// <summary>
    /// A point the battle camera moves to. Links to other waypoints carry the curves that bend the
    /// move between the two (forward and up offsets over the move's progress); a move between
    /// unlinked waypoints goes straight.
    /// </summary>
    public class CameraWaypoint : MonoBehaviour
    {
        [Serializable]
        public class Link
        {
            [SerializeField] private CameraWaypoint m_node;
            [SerializeField] private AnimationCurve m_moveForwardCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f));
            [SerializeField] private AnimationCurve m_moveUpCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f));

            public CameraWaypoint Node { get { return m_node; } }
            public AnimationCurve MoveForwardCurve { get { return m_moveForwardCurve; } }
            public AnimationCurve MoveUpCurve { get { return m_moveUpCurve; } }
        }

        [SerializeField] private List<Link> m_links = new List<Link>();

        /// <summary>
        /// The link from this waypoint to node, or null when they are not linked.
        /// </summary>
        public Link GetLinkedNode(CameraWaypoint node)
        {
            return m_links.Find(link => link.Node == node);
        }
    }
}
