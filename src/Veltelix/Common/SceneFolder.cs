/*
 * Keeps one empty root GameObject per name for grouping scene objects. The first request for a
 * name creates it at the origin, and later requests reuse it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Veltelix.Common
{
    public static class SceneFolder
    {
        private static Dictionary<string, Transform> m_folders = new Dictionary<string, Transform>();
        public static Transform Get(string name)
        {
            // Uses layer 0.
            return Get(name, 0);
        }

        /// <summary>
        /// The layer is applied only when the folder is created; an existing folder is returned
        /// with its layer unchanged.
        /// </summary>
        public static Transform Get(string name, int layer)
        {
            var isFolderExist = false;

            if (m_folders.ContainsKey(name))
            {
                // Unity's overloaded null check makes a destroyed folder count as missing, so it
                // is recreated and its entry replaced.
                isFolderExist = m_folders[name] != null;
            }

            if (isFolderExist)
            {
                return m_folders[name];
            }
            else
            {
                GameObject gameObject = new GameObject(name);
                var transform = gameObject.transform;
                transform.position = Vector3.zero;
                transform.rotation = Quaternion.identity;
                gameObject.layer = layer;

                m_folders[name] = transform;

                return transform;
            }
        }
    }
}
