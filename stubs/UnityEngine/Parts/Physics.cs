// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>What a ray met: the collider, and how far along the ray.</summary>
    public struct RaycastHit
    {
        internal Collider m_collider;
        internal float m_distance;
        internal Vector3 m_point;

        public Collider collider
        {
            get { return m_collider; }
        }

        /// <summary>Where the ray entered the collider, in world space.</summary>
        public Vector3 point
        {
            get { return m_point; }
        }
    }

    /// <summary>The shape of an object that rays can hit; rays are cast against it for real.</summary>
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>The distance along the ray (its direction of length 1) where it first enters the shape, if it does.</summary>
        internal abstract bool Intersect(Ray ray, out float distance);

        /// <summary>Casts a ray against this collider alone.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float d;
            if (!enabled || !gameObject.activeInHierarchy || !Intersect(ray, out d) || d > maxDistance)
                return false;
            hitInfo.m_collider = this;
            hitInfo.m_distance = d;
            hitInfo.m_point = ray.GetPoint(d);
            return true;
        }
    }

    /// <summary>A box (center and size in the object's own space, carried by its transform).</summary>
    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>The ray taken into the box's space (where the box is axis-aligned), then the slab test.</summary>
        internal override bool Intersect(Ray ray, out float distance)
        {
            distance = 0f;
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z;
                float da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                float lo = axis == 0 ? min.x : axis == 1 ? min.y : min.z;
                float hi = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
                if (Math.Abs(da) < 1e-12f)
                {
                    if (oa < lo || oa > hi)
                        return false;
                    continue;
                }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                }
                tNear = Math.Max(tNear, t1);
                tFar = Math.Min(tFar, t2);
                if (tNear > tFar || tFar < 0f)
                    return false;
            }
            distance = tNear >= 0f ? tNear : 0f;
            return true;
        }
    }

    /// <summary>Rays cast against the enabled colliders of the scene's active objects.</summary>
    public static class Physics
    {
        /// <summary>Every layer but the one named "Ignore Raycast" (2).</summary>
        const int DefaultRaycastLayers = ~(1 << 2);

        static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0)
                    continue;
                RaycastHit hit;
                if (c.Raycast(ray, out hit, maxDistance))
                    hits.Add(hit);
            }
            hits.Sort((a, b) => a.m_distance.CompareTo(b.m_distance));
            return hits;
        }

        /// <summary>The nearest collider on the ray.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            List<RaycastHit> hits = Cast(ray, float.PositiveInfinity, DefaultRaycastLayers);
            hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
            return hits.Count > 0;
        }

        /// <summary>Every collider on the ray within maxDistance on the layers of the mask, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            return Cast(ray, maxDistance, layerMask).ToArray();
        }
    }
}
