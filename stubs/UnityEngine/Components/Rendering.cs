// Stand-in for Unity's renderers, meshes, materials and shaders: they keep what callers set, draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        public int renderQueue { get; set; } = 2000;
    }

    public class Material : Object
    {
        Dictionary<string, object> m_Props = new Dictionary<string, object> { { "_Color", Color.white }, { "_MainTex", null } };
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Material(Shader s) { shader = s; }
        public Material(Material m) { name = m.name; CopyPropertiesFromMaterial(m); shader = m.shader; renderQueue = m.renderQueue; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return Get<Texture>("_MainTex"); } set { m_Props["_MainTex"] = value; } }
        public bool HasProperty(string n) { return m_Props.ContainsKey(n); }
        T Get<T>(string n) { object o; return m_Props.TryGetValue(n, out o) && o is T ? (T)o : default(T); }
        public Color GetColor(string n) { return Get<Color>(n); }
        public void SetColor(string n, Color c) { m_Props[n] = c; }
        public void SetTextureOffset(string n, Vector2 v) { m_Props[n + "_ST"] = v; }
        public void CopyPropertiesFromMaterial(Material m) { m_Props = new Dictionary<string, object>(m.m_Props); }
    }

    public class MaterialPropertyBlock
    {
        internal Dictionary<string, object> m_Props = new Dictionary<string, object>();
        public void Clear() { m_Props.Clear(); }
        public void SetColor(string n, Color c) { m_Props[n] = c; }
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        MaterialPropertyBlock m_Block;
        public bool enabled { get; set; } = true;
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { m_Materials = new[] { value }; }
        }
        public Material material
        {
            get { if (sharedMaterial == null) sharedMaterial = new Material((Shader)null); return sharedMaterial; }
            set { sharedMaterial = value; }
        }
        public Material[] materials { get { return m_Materials; } set { m_Materials = value; } }
        public void SetPropertyBlock(MaterialPropertyBlock b) { m_Block = b; }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds
        {
            get
            {
                if (vertices.Length == 0) return new Bounds();
                var b = new Bounds(vertices[0], Vector3.zero);
                foreach (var v in vertices) b.Encapsulate(v);
                return b;
            }
        }
        public void Optimize() { }
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
        public Mesh mesh { get { return m_Mesh ?? (m_Mesh = new Mesh()); } set { m_Mesh = value; } }
    }

    public class TextMesh : Component
    {
        public string text { get; set; }
    }

    public class TextAsset : Object
    {
        byte[] m_Bytes;
        public TextAsset(string sText) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(sText ?? ""); }
        public TextAsset(byte[] aBytes) { m_Bytes = aBytes ?? new byte[0]; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(m_Bytes); } }
        public byte[] bytes { get { return m_Bytes; } }
    }
}
