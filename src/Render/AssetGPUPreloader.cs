/*
 * Draws a game object once with a hidden camera into a small offscreen texture. PrepareCamera must
 * run first: it creates the persistent camera object and the 32x32 target, which is static and
 * shared by all instances. SnapshotObject renders one object per call, and FinishAndCleanup
 * destroys both the target and the camera object.
 */
using UnityEngine;

namespace Render
{
    public class AssetGPUPreloader
    {
        private const int TEXTURE_SIZE = 32;
        private static RenderTexture m_preloadRT;
        private Camera m_preloadCamera;
        private GameObject m_preloadObject;

        public AssetGPUPreloader()
        {

        }

        public void PrepareCamera()
        {
            m_preloadObject = new GameObject("GPUPreloader");
            m_preloadCamera = m_preloadObject.AddComponent<Camera>();
            GameObject.DontDestroyOnLoad(m_preloadObject);

            // A destroyed texture compares equal to null under Unity's ==, so a call after
            // FinishAndCleanup creates a new one.
            if (m_preloadRT == null) {//texture could be shared
                m_preloadRT = new RenderTexture(TEXTURE_SIZE, TEXTURE_SIZE, 24);
                m_preloadRT.Create();
            }
            m_preloadCamera.targetTexture = m_preloadRT;
            m_preloadCamera.farClipPlane = 10000;
            m_preloadCamera.nearClipPlane = 0.3f;//min distance
        }

        private void PreLoadObject(GameObject obj)
        {
            SnapshotObject(obj);
        }

        public void SnapshotObject(GameObject obj)
        {
            if (obj == null || obj.gameObject == null)
                return;

            Vector3 spottedPosition = obj.transform.position;
            Renderer renderer = obj.GetComponent<Renderer>();
            float objectBoundingSphereSize = 0;
            if (renderer)
            {
                objectBoundingSphereSize = renderer.bounds.size.magnitude * 2;
            }
            // The offset on each axis is twice the bounds diagonal, at least 35. For example, a
            // size of (20,20,10) has a diagonal of 30, giving 60. Only a renderer on obj itself
            // counts.
            float forwardOffset = Mathf.Max(objectBoundingSphereSize, 35);
            spottedPosition += new Vector3(forwardOffset, forwardOffset, forwardOffset);
            m_preloadCamera.transform.position = spottedPosition;
            m_preloadCamera.transform.LookAt(obj.transform.position);

            m_preloadCamera.targetTexture = m_preloadRT;
            m_preloadCamera.Render();
            RenderTexture.active = m_preloadRT;
            m_preloadCamera.targetTexture = null;
            RenderTexture.active = null;
            // Drawing happens only through Render(), and disabling the camera keeps it from
            // rendering every frame between snapshots.
            m_preloadCamera.enabled = false;
        }

        public void FinishAndCleanup()
        {
            GameObject.DestroyImmediate(m_preloadRT);
            GameObject.DestroyImmediate(m_preloadObject);
        }
    }
}
