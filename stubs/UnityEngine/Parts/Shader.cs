// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A shader, known by name. Nothing is drawn, so no shader source is needed: every shader the game names is
    /// taken to be in the build, one object per name. Global values are kept by name.
    /// </summary>
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, Color> s_globalColors = new Dictionary<string, Color>();

        Shader(string name)
        {
            this.name = name;
        }

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            Shader shader;
            if (!s_shaders.TryGetValue(name, out shader) || !shader)
            {
                shader = new Shader(name);
                s_shaders[name] = shader;
            }
            return shader;
        }

        public static void SetGlobalColor(string propertyName, Color color)
        {
            s_globalColors[propertyName] = color;
        }

        /// <summary>A global value a material falls back to when it holds no value of its own.</summary>
        internal static bool TryGetGlobalColor(string propertyName, out Color color)
        {
            return s_globalColors.TryGetValue(propertyName, out color);
        }
    }
}
