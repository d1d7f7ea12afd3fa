// Stand-in for UnityEngine's renderers and render assets (engine not present): nothing is drawn.
// Renderers keep enabled, shadow mode and a non-empty material list (per-renderer copies once
// .material/.materials is read, as the engine does); Material is a property bag keyed by name;
// textures, sprites and meshes are blank placeholders.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
        [SerializeField] private Material[] m_Materials = new Material[0];

        [NonSerialized] private bool m_instanced;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public ShadowCastingMode shadowCastingMode { get { return m_CastShadows; } set { m_CastShadows = value; } }

        public Material sharedMaterial
        {
            // With no materials assigned, SharedList gives this renderer one blank material, so
            // index 0 always exists here; Unity's sharedMaterial returns null for a renderer that
            // has no materials.
            get { return SharedList()[0]; }
            set { SharedList()[0] = value; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])SharedList().Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        public Material material
        {
            get { return materials[0]; }
            set { SharedList()[0] = value; m_instanced = true; }
        }

        /// <summary>This renderer's own copies of its materials (made on first read).</summary>
        public Material[] materials
        {
            get
            {
                Material[] list = SharedList();
                if (!m_instanced)
                {
                    for (int i = 0; i < list.Length; i++)
                    {
                        list[i] = list[i] != null ? new Material(list[i]) : new Material((Shader)null);
                    }
                    m_instanced = true;
                }
                return (Material[])list.Clone();
            }
            set { sharedMaterials = value; m_instanced = true; }
        }

        private Material[] SharedList()
        {
            if (m_Materials == null || m_Materials.Length == 0)
            {
                m_Materials = new[] { new Material((Shader)null) };
            }
            return m_Materials;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;

        [NonSerialized] private bool m_instanced;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_instanced = false; } }

        /// <summary>This filter's own copy of its mesh (made on first read).</summary>
        public Mesh mesh
        {
            get
            {
                if (!m_instanced)
                {
                    m_Mesh = m_Mesh != null ? m_Mesh.Copy() : new Mesh();
                    m_instanced = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_instanced = true; }
        }
    }

    public class Mesh : Object
    {
        [SerializeField] private Vector2[] m_UV = new Vector2[0];
        [SerializeField] private Bounds m_Bounds = new Bounds(Vector3.zero, Vector3.one);

        /// <summary>Copied in and out, as the engine does.</summary>
        public Vector2[] uv
        {
            get { return (Vector2[])m_UV.Clone(); }
            set { m_UV = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        internal Mesh Copy()
        {
            Mesh copy = new Mesh();
            copy.name = name + " Instance";
            copy.m_UV = (Vector2[])m_UV.Clone();
            copy.m_Bounds = m_Bounds;
            return copy;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            foreach (KeyValuePair<string, object> pair in source.m_properties)
            {
                m_properties[pair.Key] = pair.Value;
            }
        }

        public Shader shader { get; set; }

        /// <summary>"_MainTex"; a blank texture until one is set, so callers can set its wrap mode.</summary>
        public Texture mainTexture
        {
            get
            {
                Texture texture = Get<Texture>("_MainTex", null);
                // Unity returns null for an unset main texture; this stub instead creates a 1x1
                // Texture2D and stores it as "_MainTex".
                if (texture == null)
                {
                    texture = new Texture2D(1, 1);
                    SetTexture("_MainTex", texture);
                }
                return texture;
            }
            set { SetTexture("_MainTex", value); }
        }

        /// <summary>Every property exists, as the game's shaders are not here to say otherwise.</summary>
        public bool HasProperty(string name)
        {
            // Unity instead returns false for a name that the material's shader does not declare.
            return true;
        }

        public void SetColor(string name, Color value) { m_properties[name] = value; }
        public Color GetColor(string name) { return Get(name, new Color(0f, 0f, 0f, 0f)); }
        public void SetFloat(string name, float value) { m_properties[name] = value; }
        public void SetInt(string name, int value) { m_properties[name] = (float)value; }
        public void SetTexture(string name, Texture value) { m_properties[name] = value; }

        private T Get<T>(string name, T fallback)
        {
            object value;
            return m_properties.TryGetValue(name, out value) && value is T ? (T)value : fallback;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        /// <summary>Any name is found: one Shader object per name.</summary>
        public static Shader Find(string name)
        {
            Shader shader;
            // Unity's Shader.Find returns null for a name it cannot find; this stub makes and
            // caches a new Shader instead.
            if (!s_shaders.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader();
                shader.name = name;
                s_shaders[name] = shader;
            }
            return shader;
        }
    }

    public class Texture : Object
    {
        [SerializeField] private int m_Width;
        [SerializeField] private int m_Height;
        [SerializeField] private TextureWrapMode m_WrapMode;

        public int width { get { return m_Width; } set { m_Width = value; } }
        public int height { get { return m_Height; } set { m_Height = value; } }
        public TextureWrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        /// <summary>A blank placeholder sprite over that part of the texture.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite sprite = new Sprite();
            sprite.texture = texture;
            sprite.rect = rect;
            sprite.pivot = pivot;
            return sprite;
        }
    }
}
