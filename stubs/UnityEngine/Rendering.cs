// Stand-in for UnityEngine's renderer side, done on the CPU: meshes, shaders with their property
// lists, materials, textures holding real pixels (rows bottom-up), render textures, Blit and
// ReadPixels. Colour-space conversion and real block compression are not modelled.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public Vector3[] tangents = new Vector3[0];
        public Bounds bounds;

        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetNormals(List<Vector3> n) => normals = n.ToArray();
        /// <summary>
        /// The channel is ignored and every call fills uv, unlike Unity, where the channel selects
        /// uv, uv2 and onward.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> u) => uv = u.ToArray();
        /// <summary>
        /// The submesh index is ignored, so a mesh here holds a single triangle list.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh) => triangles = t.ToArray();

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var lo = vertices[0]; var hi = vertices[0];
            foreach (var v in vertices)
            {
                lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
                hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
            }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        /// <summary>Per-vertex tangent from the UV direction of the triangles that share it.</summary>
        public void RecalculateTangents()
        {
            var tan = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                Vector3 e1 = vertices[b] - vertices[a], e2 = vertices[c] - vertices[a];
                float du1 = uv[b].x - uv[a].x, dv1 = uv[b].y - uv[a].y, du2 = uv[c].x - uv[a].x, dv2 = uv[c].y - uv[a].y;
                float det = du1 * dv2 - du2 * dv1;
                if (Math.Abs(det) < 1e-12f) continue;
                var t = (e1 * dv2 - e2 * dv1) * (1f / det);
                tan[a] += t; tan[b] += t; tan[c] += t;
            }
            // Tangents are left as unnormalised three-component sums with no handedness, while
            // Unity stores normalised Vector4 tangents whose w gives the handedness.
            tangents = tan;
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> Known = new Dictionary<string, Shader>();
        internal readonly HashSet<string> properties;

        /// <summary>Makes a shader with its property names known to Find (the engine loads them
        /// from the game's files).</summary>
        public Shader(string name, params string[] properties)
        {
            this.name = name;
            this.properties = new HashSet<string>(properties);
            Known[name] = this;
        }

        static Shader() { new Shader("Standard", "_Color", "_MainTex", "_BumpMap", "_MetallicGlossMap", "_Metallic", "_Glossiness", "_EmissionMap", "_EmissionColor", "_OcclusionMap", "_DetailAlbedoMap", "_DetailNormalMap"); }

        public static Shader Find(string name) => Known.TryGetValue(name, out var s) ? s : null;
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; name = shader ? shader.name : ""; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            textures = new Dictionary<string, Texture>(source.textures);
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
            keywords = new HashSet<string>(source.keywords);
        }

        public bool HasProperty(string p) => shader != null && shader.properties.Contains(p);
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void SetTexture(string p, Texture t) => textures[p] = t;
        public Texture GetTexture(string p) => textures.TryGetValue(p, out var t) ? t : null;
        public void SetFloat(string p, float v) => floats[p] = v;
        public void SetColor(string p, Color c) => colors[p] = c;
        public Color GetColor(string p) => colors.TryGetValue(p, out var c) ? c : Color.white;
        public void EnableKeyword(string k) => keywords.Add(k);
        public void DisableKeyword(string k) => keywords.Remove(k);
    }

    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum RenderTextureFormat { ARGB32 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public class Texture : Object
    {
        /// <summary>Pixels row by row from the bottom row up, as the engine stores them.</summary>
        internal Color32[] pixels = new Color32[0];
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;
        public int anisoLevel = 1;

        internal void Resize(int w, int h) { width = w; height = h; pixels = new Color32[w * h]; }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format;
        public int mipmapCount;
        public bool isDataSRGB;
        public bool isReadable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height, format, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear)
        {
            isDataSRGB = !linear;
            Reinitialize(width, height, format, mipChain);
        }

        public bool Reinitialize(int w, int h, TextureFormat f, bool hasMipMap)
        {
            Resize(w, h);
            format = f;
            mipmapCount = hasMipMap ? 1 + (int)Math.Floor(Math.Log2(Math.Max(1, Math.Max(w, h)))) : 1;
            return true;
        }

        public Color32[] GetPixels32()
        {
            if (!isReadable) throw new InvalidOperationException("Texture '" + name + "' is not readable.");
            return (Color32[])pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            if (!isReadable) throw new InvalidOperationException("Texture '" + name + "' is not readable.");
            if (colors.Length != width * height) throw new ArgumentException("Texture '" + name + "': pixel count " + colors.Length + " is not " + width + "x" + height);
            pixels = (Color32[])colors.Clone();
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            if (makeNoLongerReadable) isReadable = false;
        }

        /// <summary>DXT1 without alpha, DXT5 with it; the pixels are kept as they are.</summary>
        public void Compress(bool highQuality)
        {
            format = pixels.Any(p => p.a != 255) ? TextureFormat.DXT5 : TextureFormat.DXT1;
        }

        /// <summary>Copies a rectangle of the active render texture into this texture.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            // With no active render texture, Unity reads from the screen instead of throwing.
            // Pixels outside either texture are skipped silently here.
            var rt = RenderTexture.active ?? throw new InvalidOperationException("ReadPixels: no active render texture");
            int sx = (int)source.x, sy = (int)source.y;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    if (sx + x < rt.width && sy + y < rt.height && destX + x < width && destY + y < height)
                        pixels[(destY + y) * width + destX + x] = rt.pixels[(sy + y) * rt.width + sx + x];
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        /// <summary>
        /// Every call makes a fresh texture, and depth, format and readWrite are ignored. Unity
        /// reuses pooled textures, and ReleaseTemporary here destroys the texture instead of
        /// returning it to a pool.
        /// </summary>
        public static RenderTexture GetTemporary(int w, int h, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            var rt = new RenderTexture { name = "TempBuffer" };
            rt.Resize(w, h);
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture rt) => Destroy(rt);
    }

    public static class Graphics
    {
        /// <summary>Draws the source over the whole target, sampling the nearest texel.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.pixels[y * dest.width + x] = source.pixels[(y * source.height / dest.height) * source.width + x * source.width / dest.width];
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        /// <summary>In pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) => new Sprite
        {
            texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit,
            pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture ? texture.name : ""
        };
    }
}

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : Behaviour { }

    /// <summary>Places the active children in a row, one spacing apart.</summary>
    public class HorizontalLayoutGroup : LayoutGroup
    {
        public float spacing = 1f;
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform rect)
        {
            var g = rect.GetComponent<HorizontalLayoutGroup>();
            if (g == null || !g.enabled) return;
            int i = 0;
            foreach (Transform child in rect)
                if (child.gameObject.activeSelf) child.localPosition = new Vector3(i++ * g.spacing, 0, 0);
        }
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class Text : Behaviour
    {
        public string text;
    }
}
