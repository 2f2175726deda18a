// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox,
        SolidColor,
        Depth,
        Nothing
    }

    /// <summary>
    /// A camera: where it looks from (its transform), how it projects (perspective or orthographic) and what part of
    /// the screen or its target texture it covers. Points are carried between world, viewport and screen for real
    /// from these. Rendering draws nothing: it clears the camera's part of its target as its clear flags say and
    /// tells the object's scripts (OnPreRender, OnPostRender).
    /// </summary>
    public class Camera : Behaviour
    {
        float m_fieldOfView = 60f;
        float m_near = 0.3f;
        float m_far = 1000f;
        bool m_orthographic;
        float m_orthographicSize = 5f;
        Rect m_rect = new Rect(0f, 0f, 1f, 1f);
        Matrix4x4? m_customProjection;

        public float fieldOfView
        {
            get { return m_fieldOfView; }
            set { m_fieldOfView = value; }
        }

        public float nearClipPlane
        {
            get { return m_near; }
            set { m_near = value; }
        }

        public float farClipPlane
        {
            get { return m_far; }
            set { m_far = value; }
        }

        public bool orthographic
        {
            get { return m_orthographic; }
            set { m_orthographic = value; }
        }

        /// <summary>Half the height the orthographic camera sees, in world units.</summary>
        public float orthographicSize
        {
            get { return m_orthographicSize; }
            set { m_orthographicSize = value; }
        }

        /// <summary>The part of the target the camera covers, 0..1 of its width and height.</summary>
        public Rect rect
        {
            get { return m_rect; }
            set { m_rect = value; }
        }

        public float depth { get; set; }

        public int cullingMask { get; set; } = -1;

        /// <summary>The layers whose colliders the camera's ray gives the mouse's messages to, of those it draws.</summary>
        public int eventMask { get; set; } = -1;

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public Color backgroundColor { get; set; } = new Color(0f, 0f, 0f, 1f);

        public RenderTexture targetTexture { get; set; }

        // --- where on the target ----------------------------------------------------------------

        float TargetWidth
        {
            get { return targetTexture != null ? targetTexture.width : Screen.width; }
        }

        float TargetHeight
        {
            get { return targetTexture != null ? targetTexture.height : Screen.height; }
        }

        /// <summary>The part of the target the camera covers, in pixels (rect clamped to the target).</summary>
        public Rect pixelRect
        {
            get
            {
                float x0 = Mathf.Clamp01(m_rect.xMin), y0 = Mathf.Clamp01(m_rect.yMin);
                float x1 = Mathf.Clamp01(m_rect.xMax), y1 = Mathf.Clamp01(m_rect.yMax);
                float w = TargetWidth, h = TargetHeight;
                return new Rect(x0 * w, y0 * h, (x1 - x0) * w, (y1 - y0) * h);
            }
        }

        public int pixelWidth
        {
            get { return (int)pixelRect.width; }
        }

        public int pixelHeight
        {
            get { return (int)pixelRect.height; }
        }

        float Aspect
        {
            get
            {
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
        }

        // --- matrices ---------------------------------------------------------------------------

        /// <summary>The projection set by hand, else the one made from the field of view (or size), clip planes and aspect.</summary>
        public Matrix4x4 projectionMatrix
        {
            get { return m_customProjection ?? BuiltProjection(); }
            set { m_customProjection = value; }
        }

        public void ResetProjectionMatrix()
        {
            m_customProjection = null;
        }

        Matrix4x4 BuiltProjection()
        {
            Matrix4x4 m = new Matrix4x4();
            float n = m_near, f = m_far;
            if (m_orthographic)
            {
                m.m00 = 1f / (m_orthographicSize * Aspect);
                m.m11 = 1f / m_orthographicSize;
                m.m22 = -2f / (f - n);
                m.m23 = -(f + n) / (f - n);
                m.m33 = 1f;
            }
            else
            {
                float cot = (float)(1.0 / System.Math.Tan(m_fieldOfView * Mathf.Deg2Rad * 0.5f));
                m.m00 = cot / Aspect;
                m.m11 = cot;
                m.m22 = -(f + n) / (f - n);
                m.m23 = -2f * f * n / (f - n);
                m.m32 = -1f;
            }
            return m;
        }

        /// <summary>World to the camera's own space, where it looks down -z (the convention of the projection).</summary>
        Matrix4x4 WorldToCamera()
        {
            Matrix4x4 flip = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, -1f));
            Matrix4x4 inverse = Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(transform.rotation), Vector3.one)
                * Matrix4x4.TRS(-transform.position, Quaternion.identity, Vector3.one);
            return flip * inverse;
        }

        /// <summary>A world point as viewport x, y (0..1 over the camera's rect) and its distance in front of the camera.</summary>
        Vector3 WorldToViewport(Vector3 position)
        {
            Vector3 view = WorldToCamera().MultiplyPoint3x4(position);
            Vector4 clip = Geometry.Multiply(projectionMatrix, new Vector4(view.x, view.y, view.z, 1f));
            float w = clip.w != 0f ? clip.w : 1f;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
        }

        /// <summary>The world point at viewport (x, y) that lies z in front of the camera.</summary>
        Vector3 ViewportToWorld(Vector3 viewport)
        {
            Vector3 nearPoint, farPoint;
            ViewportLine(viewport, out nearPoint, out farPoint);
            Vector3 forward = transform.rotation * Vector3.forward;
            float dNear = Vector3.Dot(nearPoint - transform.position, forward);
            float dFar = Vector3.Dot(farPoint - transform.position, forward);
            float t = dFar != dNear ? (viewport.z - dNear) / (dFar - dNear) : 0f;
            return nearPoint + (farPoint - nearPoint) * t;
        }

        /// <summary>Where the line through viewport (x, y) meets the near and far planes, in world space.</summary>
        void ViewportLine(Vector3 viewport, out Vector3 nearPoint, out Vector3 farPoint)
        {
            Matrix4x4 inverse = Geometry.Inverse(projectionMatrix * WorldToCamera());
            float x = viewport.x * 2f - 1f, y = viewport.y * 2f - 1f;
            Vector4 a = Geometry.Multiply(inverse, new Vector4(x, y, -1f, 1f));
            Vector4 b = Geometry.Multiply(inverse, new Vector4(x, y, 1f, 1f));
            nearPoint = new Vector3(a.x / a.w, a.y / a.w, a.z / a.w);
            farPoint = new Vector3(b.x / b.w, b.y / b.w, b.z / b.w);
        }

        Vector3 ScreenToViewport(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        Vector3 ViewportToScreen(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreen(WorldToViewport(position));
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            return WorldToViewport(position);
        }

        /// <summary>The world point at screen pixel (x, y), z world units in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorld(ScreenToViewport(position));
        }

        /// <summary>The ray from the near plane through screen pixel (x, y).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 nearPoint, farPoint;
            ViewportLine(ScreenToViewport(position), out nearPoint, out farPoint);
            return new Ray(nearPoint, farPoint - nearPoint);
        }

        // --- the cameras of the scene -----------------------------------------------------------

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                    if (c.enabled && c.CompareTag("MainCamera"))
                        return c;
                return null;
            }
        }

        /// <summary>The camera rendering now (inside its OnPreRender / OnPostRender), else null.</summary>
        internal static Camera current { get; private set; }

        /// <summary>The enabled cameras of active objects.</summary>
        public static Camera[] allCameras
        {
            get
            {
                List<Camera> found = new List<Camera>();
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                    if (c.enabled)
                        found.Add(c);
                return found.ToArray();
            }
        }

        // --- rendering --------------------------------------------------------------------------

        /// <summary>Renders now: tells the scripts, clears its part of the target (its texture, else the screen) as the clear flags say.</summary>
        public void Render()
        {
            Camera previous = current;
            current = this;
            try
            {
                SendToScripts("OnPreRender");
                if (clearFlags == CameraClearFlags.Skybox || clearFlags == CameraClearFlags.SolidColor)
                {
                    RenderTexture target = targetTexture ?? RenderTexture.Screen;
                    Rect r = pixelRect;
                    target.Clear((int)r.x, (int)r.y, (int)r.width, (int)r.height, backgroundColor);
                }
                SendToScripts("OnPostRender");
            }
            finally
            {
                current = previous;
            }
        }

        void SendToScripts(string message)
        {
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
                if (mb.isActiveAndEnabled)
                    Messages.Call(mb, message);
        }

        /// <summary>
        /// The frame's rendering, for the engine's frame step: the draws and gizmos of the last frame are let go and every enabled
        /// camera renders, the lowest depth first.
        /// </summary>
        internal static void RenderAll()
        {
            Graphics.s_draws.Clear();
            Gizmos.s_wireCubes.Clear();
            List<Camera> cameras = new List<Camera>(allCameras);
            cameras.Sort((a, b) => a.depth.CompareTo(b.depth));
            foreach (Camera c in cameras)
                if (c && c.isActiveAndEnabled)
                    c.Render();
        }
    }
}
