/*
 * Keeps an NGUI widget tree inside given bounds by computing a corrected position for its root,
 * with flags to leave chosen axes alone. The public methods measure the tree's widget bounds in
 * world or parent-local space. They pass those bounds and the matching position to one shared
 * clamp routine and return the result without applying it.
 */
using System;
using UnityEngine;

namespace Common
{
    public static class UiHelper
    {
        #region --- CUSTOM PRIMITIVES ---
        // ========================= //
        // CUSTOM PRIMITIVE TYPES
        // ========================= //

        [Flags]
        public enum ClampOptions
        {
            /// <summary>
            /// Flag values combine, e.g. IgnoreX | IgnoreY clamps along Z only.
            /// </summary>
            None = 0,
            IgnoreX = 1,
            IgnoreY = 2,
            IgnoreZ = 4,
        }

        #endregion

        #region --- Methodes Public ---
        // ========================== //
        // METHODES PUBLIC
        // ========================== //

        private static Vector3 _clampWidgetTreePos(Vector3 position, Bounds internalBounds, Bounds externalBounds, ClampOptions options)
        {
            // clamp x max
            if ((options & ClampOptions.IgnoreX) == 0)
                if (internalBounds.max.x > externalBounds.max.x)
                    position.x -= internalBounds.max.x - externalBounds.max.x;
            // clamp y max
            if ((options & ClampOptions.IgnoreY) == 0)
                if (internalBounds.max.y > externalBounds.max.y)
                    position.y -= internalBounds.max.y - externalBounds.max.y;
            // clamp z max
            if ((options & ClampOptions.IgnoreZ) == 0)
                if (internalBounds.max.z > externalBounds.max.z)
                    position.z -= internalBounds.max.z - externalBounds.max.z;

            // clamp x min
            if ((options & ClampOptions.IgnoreX) == 0)
                if (internalBounds.min.x < externalBounds.min.x)
                    position.x -= internalBounds.min.x - externalBounds.min.x;
            // clamp y min
            if ((options & ClampOptions.IgnoreY) == 0)
                if (internalBounds.min.y < externalBounds.min.y)
                    position.y -= internalBounds.min.y - externalBounds.min.y;
            // clamp z min
            if ((options & ClampOptions.IgnoreZ) == 0)
                if (internalBounds.min.z < externalBounds.min.z)
                    position.z -= internalBounds.min.z - externalBounds.min.z;

            // Both corrections are measured from the original bounds, so a tree larger than the
            // target on an axis gets both shifts added. Example: internal x [8,12] inside external
            // [0,10] moves x by -2.
            return position;
        }

        /// <summary>
        /// Pairs world position with absolute bounds, so the bounds argument must be in world
        /// space.
        /// </summary>
        public static Vector3 clampWidgetTreePos(Transform root, Bounds bounds, ClampOptions options = ClampOptions.None)
        {
            return _clampWidgetTreePos(root.transform.position, NGUIMath.CalculateAbsoluteWidgetBounds(root), bounds, options);
        }

        /// <summary>
        /// Pairs local position with bounds relative to the parent, so the bounds argument must be
        /// in the parent's space.
        /// </summary>
        public static Vector3 clampWidgetTreeLocalPos(Transform root, Bounds bounds, ClampOptions options = ClampOptions.None)
        {
            return _clampWidgetTreePos(root.transform.localPosition, NGUIMath.CalculateRelativeWidgetBounds(root.parent, root), bounds, options);
        }

        #endregion
    }
}
