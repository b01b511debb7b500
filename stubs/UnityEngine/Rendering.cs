// Stand-in for the Unity engine (renderers, materials, shaders, textures, sprites): not Unity's code; plain holders of
// their state. Nothing is drawn; sprite renderers compute their world bounds from their sprite or size.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, Default = 7, ARGBFloat = 11 }
    public enum SpriteDrawMode { Simple, Sliced, Tiled }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        private static readonly MaterialPropertyBlock s_globals = new MaterialPropertyBlock();

        public static int PropertyToID(string name)
        {
            if (!s_ids.TryGetValue(name, out int l_id))
            {
                l_id = s_ids.Count + 1;
                s_ids[name] = l_id;
            }
            return l_id;
        }

        // Shaders are known by name; the first Find of a name makes it.
        public static Shader Find(string name)
        {
            // Every name gives a shader here, so a null check on a Find result never fails.
            // Unity's Shader.Find returns null for a name it does not know.
            if (!s_shaders.TryGetValue(name, out Shader l_shader))
            {
                l_shader = new Shader { name = name };
                s_shaders[name] = l_shader;
            }
            return l_shader;
        }

        public static void SetGlobalFloat(string name, float value) => s_globals.SetFloat(name, value);
        public static void SetGlobalFloat(int nameID, float value) => s_globals.SetFloat(nameID, value);
        public static float GetGlobalFloat(string name) => s_globals.GetFloat(name);
        public static void SetGlobalVector(string name, Vector4 value) => s_globals.SetVector(name, value);
        public static void SetGlobalVector(int nameID, Vector4 value) => s_globals.SetVector(nameID, value);
        public static Vector4 GetGlobalVector(string name) => s_globals.GetVector(name);
        public static void SetGlobalTexture(string name, Texture value) => s_globals.SetTexture(name, value);
        public static Texture GetGlobalTexture(string name) => s_globals.GetTexture(name);
    }

    // Property values by id; a color is kept as a vector, as a shader keeps it.
    public class MaterialPropertyBlock
    {
        internal Dictionary<int, float> m_floats = new Dictionary<int, float>();
        internal Dictionary<int, Vector4> m_vectors = new Dictionary<int, Vector4>();
        internal Dictionary<int, Texture> m_textures = new Dictionary<int, Texture>();

        internal void CopyFrom(MaterialPropertyBlock p_other)
        {
            m_floats = new Dictionary<int, float>(p_other.m_floats);
            m_vectors = new Dictionary<int, Vector4>(p_other.m_vectors);
            m_textures = new Dictionary<int, Texture>(p_other.m_textures);
        }

        public void SetFloat(string name, float value) => m_floats[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => m_floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => m_floats.TryGetValue(nameID, out float l_v) ? l_v : 0f;
        public void SetVector(string name, Vector4 value) => m_vectors[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => m_vectors[nameID] = value;
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => m_vectors.TryGetValue(nameID, out Vector4 l_v) ? l_v : Vector4.zero;
        public void SetColor(string name, Color value) => SetVector(name, value);
        public void SetColor(int nameID, Color value) => SetVector(nameID, value);
        public Color GetColor(string name) => GetVector(name);
        public void SetTexture(string name, Texture value) => m_textures[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => m_textures[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => m_textures.TryGetValue(nameID, out Texture l_t) ? l_t : null;
    }

    public class Material : Object
    {
        private readonly MaterialPropertyBlock m_properties = new MaterialPropertyBlock();
        private readonly HashSet<string> m_keywords = new HashSet<string>();

        // The renderer whose own copy this is, when a renderer made it through .material.
        internal Renderer m_owner;

        public Material(Shader p_shader) { shader = p_shader; name = p_shader != null ? p_shader.name : ""; }

        public Material(Material p_source)
        {
            shader = p_source.shader;
            name = p_source.name;
            m_properties.CopyFrom(p_source.m_properties);
            m_keywords = new HashSet<string>(p_source.m_keywords);
        }

        public Shader shader { get; set; }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public void SetFloat(string name, float value) => m_properties.SetFloat(name, value);
        public void SetFloat(int nameID, float value) => m_properties.SetFloat(nameID, value);
        public float GetFloat(string name) => m_properties.GetFloat(name);
        public float GetFloat(int nameID) => m_properties.GetFloat(nameID);
        public void SetInt(string name, int value) => m_properties.SetFloat(name, value);
        public void SetInt(int nameID, int value) => m_properties.SetFloat(nameID, value);
        public int GetInt(string name) => (int)m_properties.GetFloat(name);
        public int GetInt(int nameID) => (int)m_properties.GetFloat(nameID);
        public void SetVector(string name, Vector4 value) => m_properties.SetVector(name, value);
        public void SetVector(int nameID, Vector4 value) => m_properties.SetVector(nameID, value);
        public Vector4 GetVector(string name) => m_properties.GetVector(name);
        public Vector4 GetVector(int nameID) => m_properties.GetVector(nameID);
        public void SetColor(string name, Color value) => m_properties.SetColor(name, value);
        public void SetColor(int nameID, Color value) => m_properties.SetColor(nameID, value);
        public Color GetColor(string name) => m_properties.GetColor(name);
        public Color GetColor(int nameID) => m_properties.GetVector(nameID);
        public void SetTexture(string name, Texture value) => m_properties.SetTexture(name, value);
        public void SetTexture(int nameID, Texture value) => m_properties.SetTexture(nameID, value);
        public Texture GetTexture(string name) => m_properties.GetTexture(name);
        public Texture GetTexture(int nameID) => m_properties.GetTexture(nameID);

        public void EnableKeyword(string keyword) => m_keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_keywords.Contains(keyword);
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        /// <summary>
        /// Here texelSize is a Vector4: 1/width and 1/height, then width and height, laid out like
        /// a shader's _TexelSize property. A zero width or height gives 0 instead of dividing.
        /// Unity's Texture.texelSize is a Vector2 of only the two reciprocals.
        /// </summary>
        public Vector4 texelSize => new Vector4(width != 0 ? 1f / width : 0f, height != 0 ? 1f / height : 0f, width, height);
    }

    public class Texture2D : Texture
    {
        public Texture2D(int p_width, int p_height) { width = p_width; height = p_height; }
    }

    public class RenderTexture : Texture
    {
        private bool m_created;

        public RenderTexture(int p_width, int p_height, int p_depth, RenderTextureFormat p_format)
        {
            width = p_width;
            height = p_height;
            depth = p_depth;
            format = p_format;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        /// <summary>
        /// Create only sets a flag and always returns true. Unity allocates the texture on the GPU
        /// and can fail.
        /// </summary>
        public bool Create() { m_created = true; return true; }
        public void Release() => m_created = false;
        public bool IsCreated() => m_created;
    }

    public static class Graphics
    {
        // No pixels are kept here, so a copy moves nothing.
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, null);

        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class GL
    {
        /// <summary>
        /// Nothing is cleared here; Unity clears the active render target.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        // In pixels from the rect's bottom-left corner.
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public Bounds bounds =>
            new Bounds(new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f),
                new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite
            {
                name = texture != null ? texture.name : "",
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit
            };
        }
    }

    public class Renderer : Component
    {
        private Material[] m_sharedMaterials = new Material[1];
        private MaterialPropertyBlock m_block = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => m_sharedMaterials.Length > 0 ? m_sharedMaterials[0] : null;
            set { Material[] l_m = (Material[])m_sharedMaterials.Clone(); if (l_m.Length == 0) l_m = new Material[1]; l_m[0] = value; m_sharedMaterials = l_m; }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_sharedMaterials.Clone();
            set => m_sharedMaterials = (Material[])value.Clone();
        }

        // Reading .material gives this renderer its own copy, made once.
        public Material material
        {
            get { Material[] l_m = materials; return l_m.Length > 0 ? l_m[0] : null; }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                Material[] l_m = (Material[])m_sharedMaterials.Clone();
                bool l_changed = false;
                for (int i = 0; i < l_m.Length; i++)
                {
                    if (l_m[i] != null && l_m[i].m_owner == this) continue;
                    l_m[i] = l_m[i] != null ? new Material(l_m[i]) { name = l_m[i].name + " (Instance)" } : new Material((Shader)null);
                    l_m[i].m_owner = this;
                    l_changed = true;
                }
                if (l_changed) m_sharedMaterials = l_m;
                return (Material[])l_m.Clone();
            }
            set => sharedMaterials = value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_block = new MaterialPropertyBlock();
            m_block.CopyFrom(properties);
        }
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(m_block);

        /// <summary>
        /// A renderer type without its own override reports a zero-size box at its transform's
        /// position. LineRenderer and SpriteShapeRenderer are such types. Unity's renderers report
        /// the world box around what they draw.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class SpriteRenderer : Renderer
    {
        private Sprite m_sprite;

        public Color color { get; set; } = Color.white;
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; }

        // In simple mode, setting a sprite sets the size to the sprite's.
        public Sprite sprite
        {
            get => m_sprite;
            set
            {
                m_sprite = value;
                if (value != null && drawMode == SpriteDrawMode.Simple) size = value.bounds.size;
            }
        }

        public override Bounds bounds
        {
            get
            {
                if (m_sprite == null && drawMode == SpriteDrawMode.Simple) return new Bounds(transform.position, Vector3.zero);
                Vector3 l_scale = transform.lossyScale;
                Vector2 l_size = drawMode == SpriteDrawMode.Simple ? (Vector2)m_sprite.bounds.size : size;
                // The pivot, as a fraction of the sprite's rect, stays at the transform's position.
                Vector2 l_pivot = new Vector2(0.5f, 0.5f);
                if (m_sprite != null && m_sprite.rect.width > 0f && m_sprite.rect.height > 0f)
                {
                    l_pivot = new Vector2(m_sprite.pivot.x / m_sprite.rect.width, m_sprite.pivot.y / m_sprite.rect.height);
                }
                Vector3 l_center = new Vector3((0.5f - l_pivot.x) * l_size.x, (0.5f - l_pivot.y) * l_size.y, 0f);
                // Only the lossy scale is applied, not the transform's rotation, so a rotated
                // sprite gets the box of the unrotated one. Unity's bounds enclose the rotated
                // sprite.
                Vector3 l_worldCenter = transform.position + Vector3.Scale(l_center, l_scale);
                return new Bounds(l_worldCenter, new Vector3(Math.Abs(l_size.x * l_scale.x), Math.Abs(l_size.y * l_scale.y), 0f));
            }
        }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_positions = new Vector3[2];

        public int positionCount
        {
            get => m_positions.Length;
            set { Vector3[] l_p = new Vector3[value]; Array.Copy(m_positions, l_p, Math.Min(value, m_positions.Length)); m_positions = l_p; }
        }

        public void SetPosition(int index, Vector3 position)
        {
            Vector3[] l_p = (Vector3[])m_positions.Clone();
            l_p[index] = position;
            m_positions = l_p;
        }

        public Vector3 GetPosition(int index) => m_positions[index];
    }
}
