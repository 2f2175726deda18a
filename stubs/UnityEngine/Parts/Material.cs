// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A shader with the values given to its properties. Nothing is drawn: values are kept by property name and
    /// read back as they were set.
    /// </summary>
    public class Material : Object
    {
        const string ColorProperty = "_Color";
        const string MainTextureProperty = "_MainTex";

        /// <summary>One property's values; a struct, so that a copied list is a copy of the values.</summary>
        struct Property
        {
            public string name;
            public float floatValue;
            public bool hasColor;
            public Color colorValue;
            public Texture textureValue;
            public Vector2 textureOffset;
            public Vector2 textureScale;
        }

        List<Property> m_properties = new List<Property>();
        Shader m_shader;
        int m_renderQueue = -1;

        public Material(Shader shader)
        {
            m_shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            m_shader = source.m_shader;
            m_properties = new List<Property>(source.m_properties);
            m_renderQueue = source.m_renderQueue;
            name = source.name;
        }

        public Shader shader
        {
            get { return m_shader; }
            set { m_shader = value; }
        }

        public Color color
        {
            get { return GetColor(ColorProperty); }
            set { SetColor(ColorProperty, value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture(MainTextureProperty); }
            set { SetTexture(MainTextureProperty, value); }
        }

        /// <summary>The queue set on the material, else its shader's (the engine's geometry queue, 2000).</summary>
        public int renderQueue
        {
            get { return m_renderQueue >= 0 ? m_renderQueue : 2000; }
            set { m_renderQueue = value; }
        }

        int IndexOf(string propertyName)
        {
            for (int i = 0; i < m_properties.Count; i++)
                if (m_properties[i].name == propertyName)
                    return i;
            return -1;
        }

        Property Get(string propertyName)
        {
            int i = IndexOf(propertyName);
            if (i >= 0)
                return m_properties[i];
            return new Property { name = propertyName, textureScale = new Vector2(1f, 1f) };
        }

        void Set(Property p)
        {
            int i = IndexOf(p.name);
            if (i >= 0)
                m_properties[i] = p;
            else
                m_properties.Add(p);
        }

        public bool HasProperty(string propertyName)
        {
            return IndexOf(propertyName) >= 0;
        }

        public void SetFloat(string propertyName, float value)
        {
            Property p = Get(propertyName);
            p.floatValue = value;
            Set(p);
        }

        public float GetFloat(string propertyName)
        {
            return Get(propertyName).floatValue;
        }

        public void SetColor(string propertyName, Color color)
        {
            Property p = Get(propertyName);
            p.hasColor = true;
            p.colorValue = color;
            Set(p);
        }

        /// <summary>The color set on the material, else the global one set through Shader.SetGlobalColor.</summary>
        public Color GetColor(string propertyName)
        {
            Property p = Get(propertyName);
            Color global;
            if (!p.hasColor && Shader.TryGetGlobalColor(propertyName, out global))
                return global;
            return p.colorValue;
        }

        public void SetTexture(string propertyName, Texture texture)
        {
            Property p = Get(propertyName);
            p.textureValue = texture;
            Set(p);
        }

        public Texture GetTexture(string propertyName)
        {
            return Get(propertyName).textureValue;
        }

        public void SetTextureOffset(string propertyName, Vector2 offset)
        {
            Property p = Get(propertyName);
            p.textureOffset = offset;
            Set(p);
        }

        public void SetTextureScale(string propertyName, Vector2 scale)
        {
            Property p = Get(propertyName);
            p.textureScale = scale;
            Set(p);
        }

        /// <summary>Makes this material the one that draws next (Graphics.DrawMeshNow); its shader has one pass.</summary>
        public bool SetPass(int pass)
        {
            if (pass != 0)
                return false;
            Graphics.s_activeMaterial = this;
            return true;
        }
    }
}
