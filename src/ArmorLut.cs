/*
 * Recolours armour textures and icons by running each texel of a vanilla texture through a
 * 17x17x17 colour table, picked per texel from an optional region mask, then blended with an
 * optional paint layer. Load parses and caches a stem's tables, mask and paint. Build and Icon
 * read the vanilla pixels back from the GPU through ReadPixels, map each one with Apply, and
 * upload a new texture. Tables and built maps are cached in static dictionaries, and Bind must run
 * first or Build and Icon return null.
 */
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace EltaTia;
// Armour colourways are produced at load from the player's own vanilla textures plus the colour
// tables the set ships:
//   <stem>.lut.bytes     3 bytes lo, 3 bytes hi, then one or more 17x17x17 RGB colour tables
//   <stem>.lutmask.png   region label per texel (R = table index), for split-variant sets
//   <stem>.paint.png     optional paint layer blended over the recoloured texels by alpha
internal static class ArmorLut
{
    /// <summary>
    /// Parsed data for one texture stem; Labels and Paint are only used when their size matches the
    /// vanilla texture exactly.
    /// </summary>
    internal sealed class Lut
    {
        public byte[] Labels;   // per texel a region index, only present for split-variant sets
        public int LabelW, LabelH;
        public Color32[] Paint; // optional paint layer
        public int PaintW, PaintH;
        public readonly byte[] Lo = new byte[3];
        public readonly byte[] Hi = new byte[3];
        public readonly List<byte[]> Tables = new List<byte[]>(); // 17x17x17 RGB entries, 0..255
        public int Main; // table the item icon is rendered from (most texels)
    }
    private const int N = 17;
    /// <summary>
    /// 17*17*17 entries of 3 bytes each, so 14739 bytes per table.
    /// </summary>
    private const int LutBytes = N * N * N * 3;
    /// <summary>
    /// Keyed by stem; a stem with no usable table is cached as null so its files are not read
    /// again.
    /// </summary>
    private static readonly Dictionary<string, Lut> Luts = new Dictionary<string, Lut>(StringComparer.Ordinal);
    /// <summary>
    /// Keyed by source texture and file name, so one vanilla texture can yield several maps.
    /// </summary>
    private static readonly Dictionary<(Texture, string), Texture2D> Built = new Dictionary<(Texture, string), Texture2D>();

    internal static ConfigEntry<bool> Enabled, RuntimeIcons;

    internal static void Bind(ConfigFile cfg)
    {
        Enabled = cfg.Bind("Look", "ArmorRecolourFromVanilla", true, "Build the recoloured armour maps at load from your own vanilla textures + our colour tables (no vanilla pixels ship). Off = read the old PNG files if present.");
        RuntimeIcons = cfg.Bind("Look", "ArmorIconsFromVanilla", false, "Armour icons: when no icon PNG is installed the vanilla icon goes through the set colour table. On = do that even when a PNG is installed.");
    }

    internal static string Stem(string file) => file.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? file.Substring(0, file.Length - 4) : file;

    internal static Lut Load(string file)
    {
        string s = Stem(file);
        if (Luts.TryGetValue(s, out Lut l)) return l;
        byte[] data = AssetFiles.Bytes(s + ".lut.bytes");
        // After the 6-byte header the payload must hold at least one table and a whole number of
        // them, e.g. 6 + 2*14739 bytes gives two tables.
        if (data == null || data.Length < 6 + LutBytes || (data.Length - 6) % LutBytes != 0) return Luts[s] = null;
        l = new Lut();
        Buffer.BlockCopy(data, 0, l.Lo, 0, 3);
        Buffer.BlockCopy(data, 3, l.Hi, 0, 3);
        for (int off = 6; off < data.Length; off += LutBytes) { var t = new byte[LutBytes]; Buffer.BlockCopy(data, off, t, 0, LutBytes); l.Tables.Add(t); }
        // A mask is only read when there are at least two tables to choose between.
        if (l.Tables.Count > 1 && AssetFiles.Exists(s + ".lutmask.png"))
        {
            var m = new Texture2D(2, 2, TextureFormat.RGBA32, false, true);
            AssetFiles.LoadImage(m, s + ".lutmask.png");
            var px = m.GetPixels32();
            l.LabelW = m.width; l.LabelH = m.height;
            // Out-of-range labels are clamped to the last table so Apply never indexes past the
            // list.
            l.Labels = px.Select(p => (byte)Math.Min(p.r, l.Tables.Count - 1)).ToArray();
            Object.Destroy(m);
            // which table drives the icon
            var votes = new int[l.Tables.Count]; foreach (var t in l.Labels) votes[t]++;
            // Counts texels per table; on a tie IndexOf returns the lowest index, e.g. votes {5,
            // 9, 9} picks table 1. Without a mask Main stays 0.
            l.Main = Array.IndexOf(votes, votes.Max());
        }
        // Paint layer (alpha = how much of the paint colour lands on the recoloured texel).
        if (AssetFiles.Exists(s + ".paint.png"))
        {
            var p = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            AssetFiles.LoadImage(p, s + ".paint.png");
            l.Paint = p.GetPixels32(); l.PaintW = p.width; l.PaintH = p.height;
            Object.Destroy(p);
        }
        return Luts[s] = l;
    }

    /// <summary>Build the recoloured map for one armour texture. Null when recolouring is off, there is
    /// no graphics device, or no table exists for this texture.</summary>
    internal static Texture2D Build(Texture vanilla, string file, bool compress)
    {
        // Needs Bind to have run; a destroyed or null vanilla texture also yields null.
        if (Enabled == null || !Enabled.Value || !vanilla) return null;
        if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null) return null; // batch mode: nothing to read back
        if (Built.TryGetValue((vanilla, file), out var cached)) return cached;
        Lut l = Load(file);
        if (l == null) return null;
        int w = vanilla.width, h = vanilla.height;
        var pixels = ReadPixels(vanilla, 0, 0, w, h, w, h);
        // A mask or paint layer whose size differs from the vanilla texture is ignored, and every
        // texel then uses table 0 with no paint.
        bool haveLabels = l.Labels != null && l.LabelW == w && l.LabelH == h;
        bool havePaint = l.Paint != null && l.PaintW == w && l.PaintH == h;
        for (int i = 0; i < pixels.Length; i++)
        {
            Color32 c = pixels[i];
            Color32 v = Apply(l, haveLabels ? l.Labels[i] : 0, c);
            if (havePaint && l.Paint[i].a > 0)
            {
                Color32 p = l.Paint[i];
                // Linear blend by paint alpha: with v.r 100, p.r 200 and alpha 128, f is about
                // 0.502 and red becomes 150; the recoloured alpha is kept.
                float f = p.a / 255f;
                v = new Color32((byte)(v.r + (p.r - v.r) * f), (byte)(v.g + (p.g - v.g) * f), (byte)(v.b + (p.b - v.b) * f), v.a);
            }
            pixels[i] = v;
        }
        var tex = new Texture2D(w, h, TextureFormat.RGBA32, true, false) { name = "ga_" + file, filterMode = FilterMode.Bilinear };
        tex.SetPixels32(pixels);
        // Mipmaps are generated while the texture is still readable; block compression needs both
        // sides to be multiples of 4, and the last Apply drops the CPU copy.
        tex.Apply(true, false);
        if (compress && w % 4 == 0 && h % 4 == 0) tex.Compress(true);
        tex.Apply(false, true);
        BuiltMaps++;
        return Built[(vanilla, file)] = tex;
    }

    // ---- icons ----

    internal static int BuiltMaps, BuiltIcons;

    /// <summary>Icon for an armour piece: the vanilla sprite region run through the set's main colour
    /// table. Null when recolouring is off or the set has no table.</summary>
    internal static Sprite Icon(Sprite vanilla, IEnumerable<string> files, string name)
    {
        if (Enabled == null || !Enabled.Value || !vanilla || SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null) return null;
        Lut l = null;
        // Files ending in _e.png are skipped; the first other file that has a table decides the
        // icon colours.
        foreach (var candidate in files) if (!candidate.EndsWith("_e.png", StringComparison.OrdinalIgnoreCase) && (l = Load(candidate)) != null) break;
        if (l == null) return null;
        var r = vanilla.textureRect;
        int w = Mathf.RoundToInt(r.width), h = Mathf.RoundToInt(r.height);
        // Blits the whole atlas texture, then reads back only the sprite's rectangle.
        var px = ReadPixels(vanilla.texture, Mathf.RoundToInt(r.x), Mathf.RoundToInt(r.y), w, h, vanilla.texture.width, vanilla.texture.height);
        for (int i = 0; i < px.Length; i++) px[i] = Apply(l, l.Main, px[i]);
        var tex = new Texture2D(w, h, TextureFormat.RGBA32, false) { name = "ga_icon_" + name, filterMode = vanilla.texture.filterMode, wrapMode = TextureWrapMode.Clamp };
        tex.SetPixels32(px);
        tex.Apply(false, false);
        BuiltIcons++;
        // The pivot is converted from pixels to the 0..1 range Sprite.Create expects, relative to
        // the original sprite rect.
        var s = Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(vanilla.pivot.x / vanilla.rect.width, vanilla.pivot.y / vanilla.rect.height), vanilla.pixelsPerUnit);
        s.name = tex.name;
        return s;
    }

    /// <summary>
    /// Trilinear lookup: each channel is normalised between Lo and Hi, scaled to 0..16, and the
    /// eight surrounding table entries are weighted by distance; alpha passes through unchanged.
    /// </summary>
    private static Color32 Apply(Lut l, int table, Color32 c)
    {
        var t = l.Tables[Math.Min(table, l.Tables.Count - 1)];
        float fr = Norm(c.r, l.Lo[0], l.Hi[0]) * 16, fg = Norm(c.g, l.Lo[1], l.Hi[1]) * 16, fb = Norm(c.b, l.Lo[2], l.Hi[2]) * 16;
        // Clamping the cell to 15 keeps the +1 corner within 16. Lo 20, Hi 220, value 120 gives
        // 8.0, cell 8 with fraction 0; a value at Hi gives 16, cell 15 with fraction 1, landing
        // wholly on the last entry.
        int r0 = Math.Min(15, (int)fr), g0 = Math.Min(15, (int)fg), b0 = Math.Min(15, (int)fb);
        float tr = fr - r0, tg = fg - g0, tb = fb - b0;
        float or = 0, og = 0, ob = 0;
        for (int i = 0; i < 8; i++)
        {
            int dr = i & 1, dg = (i >> 1) & 1, db = (i >> 2) & 1;
            float wgt = (dr == 1 ? tr : 1 - tr) * (dg == 1 ? tg : 1 - tg) * (db == 1 ? tb : 1 - tb);
            // Table layout has red varying fastest, then green, then blue.
            int o = ((r0 + dr) + N * (g0 + dg) + N * N * (b0 + db)) * 3;
            or += t[o] * wgt; og += t[o + 1] * wgt; ob += t[o + 2] * wgt;
        }
        return new Color32((byte)Mathf.Clamp(Mathf.RoundToInt(or), 0, 255), (byte)Mathf.Clamp(Mathf.RoundToInt(og), 0, 255), (byte)Mathf.Clamp(Mathf.RoundToInt(ob), 0, 255), c.a);
    }

    /// <summary>
    /// Values at or below lo map to 0 and at or above hi to 1; Max(1, ...) avoids dividing by zero
    /// when hi equals lo.
    /// </summary>
    private static float Norm(byte v, byte lo, byte hi) => Mathf.Clamp01((float)(v - lo) / Math.Max(1, hi - lo));

    // GPU blit + sRGB read-back.
    private static Color32[] ReadPixels(Texture tex, int x, int y, int w, int h, int fullW, int fullH)
    {
        // A temporary sRGB target the size of the whole texture, so the blit copies it at full
        // resolution.
        var rt = RenderTexture.GetTemporary(fullW, fullH, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
        var prev = RenderTexture.active;
        var read = new Texture2D(w, h, TextureFormat.RGBA32, false);
        try
        {
            Graphics.Blit(tex, rt);
            RenderTexture.active = rt;
            read.ReadPixels(new Rect(x, y, w, h), 0, 0, false);
            return read.GetPixels32();
        }
        finally
        {
            RenderTexture.active = prev;
            RenderTexture.ReleaseTemporary(rt);
            Object.Destroy(read);
        }
    }
}
