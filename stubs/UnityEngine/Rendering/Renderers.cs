// Stand-in for UnityEngine (Unity engine rendering): renderers, sprites, materials, textures; plain, values kept.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        internal Material m_Material;
        [NonSerialized] internal bool m_OwnMaterial;
        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        // Reading gives this renderer its own copy of the assigned material, as Unity does.
        public Material material
        {
            get
            {
                if (!m_OwnMaterial) { m_Material = m_Material == null ? new Material() : new Material(m_Material); m_OwnMaterial = true; }
                return m_Material;
            }
            set { m_Material = value; m_OwnMaterial = true; }
        }
    }

    public enum SpriteMaskInteraction { None }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public Vector2 size { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }
    }

    public sealed class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public sealed class LineRenderer : Renderer
    {
        internal Vector3[] positions = new Vector3[0];
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int positionCount { get => positions.Length; set => System.Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        /// <summary>
        /// Also sets positionCount to the array's length; in Unity positionCount must be set
        /// beforehand and SetPositions leaves it unchanged.
        /// </summary>
        public void SetPositions(Vector3[] positions) => this.positions = (Vector3[])positions.Clone();
    }

    public sealed class ParticleSystemRenderer : Renderer { }

    public class Material : Object
    {
        internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        internal readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        internal readonly Dictionary<string, Vector2> textureOffsets = new Dictionary<string, Vector2>();
        internal readonly HashSet<string> keywords = new HashSet<string>();
        internal Material() { }
        public Material(Material source)
        {
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
            textures = new Dictionary<string, Texture>(source.textures);
            textureOffsets = new Dictionary<string, Vector2>(source.textureOffsets);
            keywords = new HashSet<string>(source.keywords);
        }
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetColor(string name, Color value) => colors[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var t) ? t : null;
        public void SetTextureOffset(string name, Vector2 value) => textureOffsets[name] = value;
    }

    public class Texture : Object { }
    public class Texture2D : Texture { }
    public sealed class Sprite : Object { }
}
