/*
 * Builds albedo, metallic/smoothness and optional emission textures for an item from two PNGs. One
 * is a shade key: its red channel sets lightness, and its green, blue and alpha channels scale the
 * red, green and blue of the result. The other is a mask: its red channel gives a 1-based part id
 * per pixel. Load reads the source pixels once per key. Make maps each part id to the material at
 * that position in the caller's list, shades it with that material's Pal recipe, and hands the
 * pixels to Tex for upload. Finished texture sets are cached by key plus material list, and
 * before the weapons are added ApplyOverrides runs ApplyPartFixes, which rewrites entries of the
 * VariantMats arrays by part name and records the outcome in PartFixLog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace EltaTia
{
    /// <summary>
    /// Greyscale-mask recolouring for the Armory. Each piece ships a shade key
    /// image and a part mask image; the plugin builds the colour maps at load
    /// from the per-material palette recipes below.
    /// </summary>
    internal static class ArmoryRecolour
    {
        /// <summary>
        /// Key and Mask hold one entry per pixel in the same order, W*H long; each Mask byte is the
        /// mask image's red value, used as a 1-based part id.
        /// </summary>
        private class Src { public Color32[] Key; public byte[] Mask; public int W, H; }
        private static readonly Dictionary<string, Src> _src = new Dictionary<string, Src>();
        /// <summary>
        /// Keyed by "key|mat1,mat2,…"; every caller asking for the same key and material list gets
        /// the same three Texture2D instances back.
        /// </summary>
        private static readonly Dictionary<string, (Texture2D a, Texture2D m, Texture2D e)>
            _cache = new Dictionary<string, (Texture2D, Texture2D, Texture2D)>();
        /// <summary>
        /// Made counts texture sets built, Shared counts requests answered from _cache.
        /// </summary>
        internal static int Made, Shared;

        private static Src Load(string assets, string key)
        {
            // A null entry means a missing file or size mismatch, so the size warning below is
            // logged once per key and the files are not read again.
            if (_src.TryGetValue(key, out Src s)) return s;                // also caches misses
            s = null;
            string kp = Path.Combine(assets, key + "_key.png"), mp = Path.Combine(assets, key + "_mask.png");
            if (AssetFiles.Exists(kp) && AssetFiles.Exists(mp))
            {
                var a = new Texture2D(2, 2, TextureFormat.RGBA32, false, true);
                AssetFiles.LoadImage(a, kp);
                var mk = new Texture2D(2, 2, TextureFormat.RGBA32, false, true);
                AssetFiles.LoadImage(mk, mp);
                // Width and height are compared after both images are loaded, not at the 2x2
                // creation size; the per-pixel arrays are only valid when the two images match
                // exactly.
                if (a.width == mk.width && a.height == mk.height)
                {
                    Color32[] m32 = mk.GetPixels32();          // mask = red channel
                    byte[] mask = new byte[m32.Length];
                    // Only the red byte is kept, so a mask byte of 3 selects the third material in
                    // Make.
                    for (int i = 0; i < m32.Length; i++) mask[i] = m32[i].r;
                    s = new Src { Key = a.GetPixels32(), Mask = mask, W = a.width, H = a.height };
                }
                else AssetsPlugin.Log.LogWarning($"recolour {key}: key/mask size differ");
                // Both temporary textures are destroyed whether or not the sizes matched; only the
                // CPU-side arrays in Src survive.
                UnityEngine.Object.Destroy(a); UnityEngine.Object.Destroy(mk);
            }
            _src[key] = s;
            return s;
        }

        /// <summary>Albedo = mask-driven recolour (index as mask id, invalid ids grey); metal =
        /// metallic/smoothness map; emission = glow where a recipe owns one, else null.</summary>
        internal static bool Make(string assets, string key, string[] mats, bool point, bool compress,
                                  out Texture2D alb, out Texture2D met, out Texture2D em)
        {
            // All three outputs stay null whenever false is returned.
            alb = met = em = null;
            Src s = Load(assets, key);
            if (s == null || mats == null) return false;
            // Material order and count are part of the key: key "GreatAxe" with {"iron","wood"}
            // gives "GreatAxe|iron,wood", while {"wood","iron"} builds a separate set; a null
            // entry joins as an empty string.
            string ck = key + "|" + string.Join(",", mats);
            if (_cache.TryGetValue(ck, out var t)) { alb = t.a; met = t.m; em = t.e; Shared++; return true; }
            var pal = new Pal[mats.Length];
            bool any = false;
            for (int i = 0; i < mats.Length; i++)
            {
                // A null name is looked up as "", and any name not in Palette falls back to the
                // iron recipe, so an unknown material still renders as iron rather than grey.
                if (!Palette.TryGetValue(mats[i] ?? "", out pal[i])) Palette.TryGetValue("iron", out pal[i]);
                if (pal[i] != null && pal[i].Glow.HasValue) any = true;
            }
            int count = s.W * s.H;
            var aPx = new Color32[count];
            var mPx = new Color32[count];
            // The emission array exists only if at least one chosen recipe has a Glow colour;
            // otherwise em comes back null.
            var ePx = any ? new Color32[count] : null;
            for (int i = 0; i < count; i++)
            {
                // Mask byte 0 gives id -1, and any id at or beyond mats.Length also falls through
                // to the grey, non-metal, non-glowing branch.
                int id = s.Mask[i] - 1;
                if (id < 0 || id >= pal.Length || pal[id] == null)     // passthrough mask / 0: grey
                {
                    aPx[i] = new Color32(128, 128, 128, 255);
                    mPx[i] = new Color32(0, 0, 0, 0);
                    if (ePx != null) ePx[i] = new Color32(0, 0, 0, 255);
                    continue;
                }
                Pal p = pal[id];
                Color32 k = s.Key[i];
                float value = k.r / 255f * 2f - 1f;                    // -1..1, 0 = flat base
                // Piecewise linear remap so value -1 → 0, 0 → Base, 1 → 1; with Base 0.4, value
                // -0.5 gives 0.4 - 0.5*0.4 = 0.2 and value 0.5 gives 0.4 + 0.5*0.6 = 0.7.
                float v = p.Base + value * (value < 0f ? p.Base : 1f - p.Base);
                // Contrast scales the distance from Base: with Base 0.4 and Contrast 0.5, v 0.7
                // becomes 0.4 + 0.3*0.5 = 0.55; values pushed past 0 or 1 are clamped.
                v = Mathf.Clamp01(p.Base + (v - p.Base) * p.Contrast); // collapse the key's own spread
                Color col = p.Ramp(v);
                // Each factor is 2^((c-0.5)*2*Keep), where c is the key channel scaled to 0..1: c
                // 0.5 gives ×1, c 1 with Keep 0.5 gives ×1.41, c 0 gives ×0.71, and Keep 0 ignores
                // these channels.
                col.r = Mathf.Clamp01(col.r * Mathf.Pow(2f, (k.g / 255f - 0.5f) * 2f * p.Keep));
                col.g = Mathf.Clamp01(col.g * Mathf.Pow(2f, (k.b / 255f - 0.5f) * 2f * p.Keep));
                col.b = Mathf.Clamp01(col.b * Mathf.Pow(2f, (k.a / 255f - 0.5f) * 2f * p.Keep));
                // The albedo is always opaque, whatever the key's alpha was.
                col.a = 1f;
                aPx[i] = col;
                // Red holds metallic, green and blue are unused, and alpha holds smoothness scaled
                // by 0.7 at v=0 up to 1.15 at v=1, so Smooth 0.8 gives 0.56 in the darkest areas
                // and 0.92 (clamped to 1 at most) in the brightest.
                mPx[i] = new Color32((byte)Mathf.RoundToInt(p.Metallic * 255f), 0, 0,
                                     (byte)Mathf.RoundToInt(Mathf.Clamp01(p.Smooth * (0.7f + 0.45f * v)) * 255f));
                // When no recipe glows, pixels skip emission entirely.
                if (ePx == null) continue;
                // Pixels whose recipe has no Glow, or that is neither Gem nor Metal, stay black in
                // a glowing texture.
                Color e = Color.black;
                // Gem glow spans 0.25×Glow at v=0 to 0.75×Glow at v=1; Metal glow appears only
                // where v < 0.3, full at v=0, about 0.57× at v=0.15 (0.5^0.8) and zero from 0.3
                // up.
                if (p.Glow.HasValue)
                {
                    if (p.Gem) e = p.Glow.Value * (0.25f + 0.5f * v * v);          // owned energy
                    else if (p.Metal) e = p.Glow.Value *
                        Mathf.Pow(Mathf.Clamp01((0.3f - v) / 0.3f), 0.8f);         // vein lines only
                }
                // Emission alpha is forced to 1 even though the glow colour was scaled.
                e.a = 1f;
                ePx[i] = e;
            }
            // Albedo and emission are created as sRGB and may be compressed; the metal map is
            // linear and never compressed, so its stored values are kept as written.
            alb = Tex("ga_" + ck + "_albedo", s, aPx, false, point, compress);
            met = Tex("ga_" + ck + "_metal", s, mPx, true, point, false);
            em = ePx != null ? Tex("ga_" + ck + "_emission", s, ePx, false, point, compress) : null;
            // The set is cached even when em is null, so later hits also return no emission.
            _cache[ck] = (alb, met, em);
            Made++;
            return true;
        }

        /// <summary>
        /// Uploads one pixel array as a mipmapped texture with Point or Bilinear filtering,
        /// optionally block-compressed, and ends with the CPU copy released. The first Apply keeps
        /// the texture readable because Compress works on the CPU pixels. Compression is skipped
        /// unless both sides are multiples of 4, as the block formats require, so odd sizes stay
        /// RGBA32. The second Apply, without rebuilding mipmaps, frees the readable copy.
        /// </summary>
        private static Texture2D Tex(string name, Src s, Color32[] px, bool linear, bool point, bool compress)
        {
            var t = new Texture2D(s.W, s.H, TextureFormat.RGBA32, true, linear) { name = name };
            t.SetPixels32(px);
            t.filterMode = point ? FilterMode.Point : FilterMode.Bilinear;
            t.anisoLevel = 1;
            t.Apply(updateMipmaps: true, makeNoLongerReadable: false);
            if (compress && s.W % 4 == 0 && s.H % 4 == 0) t.Compress(true);
            t.Apply(updateMipmaps: false, makeNoLongerReadable: true);
            return t;
        }

        // ---------------- recipe vocabulary ----------------
        internal static readonly Dictionary<string, Pal> Palette = new Dictionary<string, Pal>
        {
            ["amber"] = new Pal("gem", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#624700", "#996F00", "#DA9E00", "#FFD76E", "#FFDB7D" }, 0.50f, 1.00f, 0.12f, 0f, 0.8f, null),
            ["antler"] = new Pal("horn", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#625B4A", "#8C8169", "#B3A587", "#C8BA9A", "#E0D1B1" }, 0.50f, 0.85f, 0.18f, 0f, .35f, null),
            ["askhide"] = new Pal("hide", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#272F1E", "#3B462D", "#4E5E3C", "#5D6F49", "#6F825A" }, 0.50f, 0.85f, 0.18f, 0f, .28f, null),
            ["blackcore"] = new Pal("gem", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#1C1C1F", "#2B2B30", "#3E3E44", "#4E4E55", "#5E5E66" }, 0.50f, 1.00f, 0.12f, 0f, .7f, "#FF2080"),
            ["blackmarble"] = new Pal("stone", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#1C1C1E", "#2A2A2C", "#3A3A3B", "#55544F", "#8C8A80" }, 0.50f, 0.85f, 0.18f, 0f, .6f, null),
            ["blackmetal"] = new Pal("metal", new[] { 0f, .36f, .62f, .86f, 1f }, new[] { "#0C1212", "#1C2626", "#2A3636", "#404E4C", "#667874" }, 0.42f, 0.90f, 0.18f, 0.8f, .4f, null),
            ["blackwood"] = new Pal("wood", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#201D1D", "#2D2929", "#3A3434", "#443E3E", "#504949" }, 0.50f, 0.85f, 0.18f, 0f, .12f, null),
            ["bone"] = new Pal("bone", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#746246", "#9B835D", "#C2A474", "#D5B684", "#E9CA99" }, 0.50f, 0.85f, 0.18f, 0f, .30f, null),
            ["brass"] = new Pal("metal", new[] { 0f, .36f, .62f, .86f, 1f }, new[] { "#62501E", "#B49846", "#D4BA62", "#EED890", "#FFF0BE" }, 0.42f, 0.90f, 0.18f, 0.95f, .75f, null),
            ["bronze"] = new Pal("metal", new[] { 0f, .36f, .62f, .86f, 1f }, new[] { "#45301A", "#87612F", "#AC8246", "#D0A868", "#EAD09C" }, 0.42f, 0.90f, 0.18f, 0.95f, .6f, null),
            ["carapace"] = new Pal("shell", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#151E1E", "#1F2D2D", "#2A3C3C", "#314545", "#3A4E4E" }, 0.50f, 0.85f, 0.18f, 0f, .55f, null),
            ["chitin"] = new Pal("shell", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#646159", "#979286", "#C9C2B2", "#E7E0CE", "#FFFAF0" }, 0.50f, 0.85f, 0.18f, 0f, .6f, null),
            ["copper"] = new Pal("metal", new[] { 0f, .36f, .62f, .86f, 1f }, new[] { "#4E1E0E", "#9A4622", "#C4683A", "#E89464", "#F6BE94" }, 0.42f, 0.90f, 0.18f, 0.95f, .6f, null),
            ["corewood"] = new Pal("wood", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#4C321D", "#6C4629", "#8A5A34", "#A36D42", "#BE865A" }, 0.50f, 0.85f, 0.18f, 0f, .1f, null),
            ["crystal"] = new Pal("gem", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#515A6C", "#7E8CA8", "#B4C8F0", "#DBE7FF", "#DEE9FF" }, 0.50f, 1.00f, 0.12f, 0f, .9f, "#8FA0FF"),
            ["deerhide"] = new Pal("hide", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#422910", "#633E18", "#845220", "#9C642C", "#B67C41" }, 0.50f, 0.85f, 0.18f, 0f, .20f, null),
            ["draumstein"] = new Pal("gem", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#540560", "#820896", "#BA0BD6", "#EE84FF", "#F2A1FF" }, 0.50f, 1.00f, 0.12f, 0f, .85f, "#DE0DFF"),
            ["draumsteincrystal"] = new Pal("gem", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#60226A", "#9534A4", "#D54BEB", "#F3A6FF", "#F6BBFF" }, 0.50f, 1.00f, 0.12f, 0f, .9f, "#DE0DFF"),
            ["eldbronze"] = new Pal("metal", new[] { 0f, .36f, .62f, .86f, 1f }, new[] { "#2C1C12", "#5A3A24", "#7A5232", "#9E724A", "#C69468" }, 0.42f, 0.90f, 0.18f, 0.9f, .6f, "#FF6A1F"),
            ["elderbark"] = new Pal("wood", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#372E24", "#4E4233", "#645441", "#76644F", "#8A7761" }, 0.50f, 0.85f, 0.18f, 0f, .08f, null),
            ["eldsilfr"] = new Pal("metal", new[] { 0f, .36f, .62f, .86f, 1f }, new[] { "#424E58", "#7A8C9C", "#9AAEBE", "#BED0DE", "#E2EEF8" }, 0.42f, 0.90f, 0.18f, 0.95f, .8f, "#7FD4FF"),
            ["eldstein"] = new Pal("gem", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#601F05", "#963108", "#D6460C", "#FFA784", "#FFBCA1" }, 0.50f, 1.00f, 0.12f, 0f, .85f, "#FF530E"),
            ["eldsteincrystal"] = new Pal("gem", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#6A3622", "#A45535", "#EB794C", "#FFC0A7", "#FFCFBC" }, 0.50f, 1.00f, 0.12f, 0f, .9f, "#FF530E"),
            ["finewood"] = new Pal("wood", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#594835", "#7E654B", "#A28260", "#BF9B75", "#E0BA92" }, 0.50f, 0.85f, 0.18f, 0f, .12f, null),
            ["flametal"] = new Pal("metal", new[] { 0f, .36f, .62f, .86f, 1f }, new[] { "#181414", "#2C2624", "#403734", "#584A44", "#8E6C58" }, 0.42f, 0.90f, 0.18f, 0.85f, .6f, "#FF6A1A"),
            ["flint"] = new Pal("stone", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#555248", "#6F6C5F", "#827F74", "#919188", "#A9AEA9" }, 0.50f, 0.85f, 0.18f, 0f, .35f, null),
            ["gold"] = new Pal("metal", new[] { 0f, .36f, .62f, .86f, 1f }, new[] { "#6A420C", "#C48E18", "#E6B62C", "#FFE074", "#FFF2AE" }, 0.42f, 0.90f, 0.18f, 1.00f, .85f, null),
            ["gramalm"] = new Pal("metal", new[] { 0f, .36f, .62f, .86f, 1f }, new[] { "#38404A", "#6C7884", "#8C98A4", "#AEBAC4", "#D0DAE2" }, 0.42f, 0.90f, 0.18f, 0.9f, .45f, null),
            ["granite"] = new Pal("stone", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#4A4542", "#625B56", "#7C746D", "#968C83", "#B5AAA0" }, 0.50f, 0.85f, 0.18f, 0f, .3f, null),
            ["grausten"] = new Pal("stone", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#3A3836", "#4C4A47", "#5E5B57", "#74706A", "#8E8A83" }, 0.50f, 0.85f, 0.18f, 0f, .15f, null),
            ["hvitbronze"] = new Pal("metal", new[] { 0f, .36f, .62f, .86f, 1f }, new[] { "#585040", "#A69878", "#C4B898", "#E0D6BA", "#F6EEDA" }, 0.42f, 0.90f, 0.18f, 0.95f, .7f, null),
            ["iron"] = new Pal("metal", new[] { 0f, .36f, .62f, .86f, 1f }, new[] { "#303436", "#5A6062", "#7A8082", "#9CA2A4", "#C0C4C4" }, 0.42f, 0.90f, 0.18f, 0.85f, .42f, null),
            ["isstein"] = new Pal("gem", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#054F60", "#087B96", "#0CB0D6", "#84E8FF", "#A1EDFF" }, 0.50f, 1.00f, 0.12f, 0f, .85f, "#0ED2FF"),
            ["issteincrystal"] = new Pal("gem", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#225C6A", "#3590A4", "#4CCDEB", "#A7EEFF", "#BCF2FF" }, 0.50f, 1.00f, 0.12f, 0f, .9f, "#0ED2FF"),
            ["leather"] = new Pal("hide", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#2E2015", "#442F1F", "#5B3F29", "#6B4C33", "#7E5D43" }, 0.50f, 0.85f, 0.18f, 0f, .22f, null),
            ["linen"] = new Pal("cloth", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#6E6855", "#938B72", "#B8AE8E", "#CEC3A1", "#E6DBB9" }, 0.50f, 0.85f, 0.18f, 0f, .08f, null),
            ["loxpelt"] = new Pal("fur", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#342418", "#4D3724", "#674930", "#76563A", "#866549" }, 0.50f, 0.85f, 0.18f, 0f, .10f, null),
            ["mosstein"] = new Pal("gem", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#1B6032", "#2B964E", "#3DD670", "#A2FFC1", "#B8FFD0" }, 0.50f, 1.00f, 0.12f, 0f, .85f, "#48FF86"),
            ["mossteincrystal"] = new Pal("gem", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#336A46", "#50A46C", "#72EB9B", "#BCFFD3", "#CCFFDD" }, 0.50f, 1.00f, 0.12f, 0f, .9f, "#48FF86"),
            ["obsidian"] = new Pal("stone", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#0E0C12", "#1A1720", "#2A2533", "#4A4258", "#8A80A0" }, 0.50f, 0.85f, 0.18f, 0f, .85f, null),
            ["scalehide"] = new Pal("hide", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#303736", "#475251", "#5F6E6C", "#718280", "#869895" }, 0.50f, 0.85f, 0.18f, 0f, .3f, null),
            ["silfrkopar"] = new Pal("metal", new[] { 0f, .36f, .62f, .86f, 1f }, new[] { "#5A3832", "#A66E66", "#C48C82", "#E0B0A4", "#F6D4CA" }, 0.42f, 0.90f, 0.18f, 0.95f, .75f, null),
            ["silver"] = new Pal("metal", new[] { 0f, .36f, .62f, .86f, 1f }, new[] { "#5A626C", "#A2AAB4", "#C8D0D8", "#ECF2F8", "#FFFFFF" }, 0.42f, 0.90f, 0.18f, 1.00f, .85f, null),
            ["solstein"] = new Pal("gem", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#604608", "#966D0D", "#D69C12", "#FFDC88", "#FFE4A4" }, 0.50f, 1.00f, 0.12f, 0f, .85f, "#FFBA15"),
            ["solsteincrystal"] = new Pal("gem", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#6A5524", "#A48439", "#EBBD51", "#FFE6AA", "#FFECBE" }, 0.50f, 1.00f, 0.12f, 0f, .9f, "#FFBA15"),
            ["stone"] = new Pal("stone", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#525047", "#67645A", "#767269", "#84847B", "#919692" }, 0.50f, 0.85f, 0.18f, 0f, .12f, null),
            ["surtling"] = new Pal("gem", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#291007", "#3F190B", "#5A2410", "#713019", "#874229" }, 0.50f, 1.00f, 0.12f, 0f, .6f, "#FF5A10"),
            ["tin"] = new Pal("metal", new[] { 0f, .36f, .62f, .86f, 1f }, new[] { "#4E5864", "#8C98A6", "#AEBAC6", "#D2DCE6", "#EEF4FA" }, 0.42f, 0.90f, 0.18f, 0.9f, .45f, null),
            ["trollhide"] = new Pal("hide", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#0F273C", "#173A5A", "#1E4E78", "#295F8E", "#3C74A6" }, 0.50f, 0.85f, 0.18f, 0f, .25f, null),
            ["wolffang"] = new Pal("bone", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#68614F", "#8A826A", "#ADA284", "#BEB393", "#D0C4A6" }, 0.50f, 0.85f, 0.18f, 0f, .4f, null),
            ["wolfpelt"] = new Pal("fur", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#565556", "#827F82", "#ADAAAD", "#C7C4C7", "#E1DEE1" }, 0.50f, 0.85f, 0.18f, 0f, .10f, null),
            ["wood"] = new Pal("wood", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#4F4234", "#705E49", "#8F785E", "#A98F72", "#C5AA8C" }, 0.50f, 0.85f, 0.18f, 0f, .10f, null),
            ["yggdrasil"] = new Pal("wood", new[] { 0f, .25f, .5f, .75f, 1f }, new[] { "#3F2E20", "#59412D", "#72533A", "#876448", "#9D795C" }, 0.50f, 0.85f, 0.18f, 0f, .15f, null),
        };

        /// <summary>Mask id (1-based) -> part name, per key. 0 = passthrough grey.</summary>
        internal static readonly Dictionary<string, string[]> MaskParts = new Dictionary<string, string[]>();
        /// <summary>Per-variant material selection (prefab's own order).</summary>
        internal static readonly Dictionary<string, string[]> VariantMats = new Dictionary<string, string[]>();

        /// <summary>
        /// Counts only array entries that Set actually changed to a different material.
        /// </summary>
        internal static int PartFixCount;
        /// <summary>
        /// Collects per-variant notes, a final summary line and any exception message from
        /// ApplyOverrides.
        /// </summary>
        internal static readonly List<string> PartFixLog = new List<string>();

        /// <summary>
        /// Maps the tier suffix of a variant id to the hide material used for hoe lashings and
        /// spear wraps; tiers not listed are logged and left unchanged.
        /// </summary>
        private static readonly Dictionary<string, string> TierHide = new Dictionary<string, string>
        {
            ["stone"] = "leather", ["bronze"] = "deerhide",
            ["iron"] = "trollhide", ["silver"] = "wolfpelt", ["gilded"] = "wolfpelt"
        };

        /// <summary>
        /// Runs once when AddAll starts, after other code has filled the dictionaries and before any
        /// weapon is added, so the overrides are applied before Make or the dictionaries are read.
        /// </summary>
        internal static void ApplyOverrides()
        {
            try
            {
                ApplyPartFixes();
            }
            catch (Exception ex)
            {
                // The exception is recorded instead of rethrown, so the items are still added
                // without the overrides.
                PartFixLog.Add("job 12 overrides failed: " + ex.Message);
            }
        }

        /// <summary>Longest mask key whose "GA_{key}_" prefix starts the variant id, else null.</summary>
        internal static string KeyOf(string id)
        {
            // Keys are matched with an underscore after them, and the longest match wins: with
            // keys "A" and "A_B", id "GA_A_B_iron" matches both and "A_B" is returned. A null id
            // throws.
            string best = null;
            foreach (string k in MaskParts.Keys)
            {
                if (id.StartsWith("GA_" + k + "_") && (best == null || k.Length > best.Length))
                    best = k;
            }
            return best;
        }

        /// <summary>Named part-material fixes on top of the mask data. Edges follow
        /// the blade (else the head); hoe lashings and spear wraps take the tier's hide; named
        /// rings follow the spikes; great axe tips and spikes follow the head.</summary>
        private static void ApplyPartFixes()
        {
            // Set writes into the same arrays stored in VariantMats, so changes are visible to
            // every later lookup through the dictionary.
            foreach (var kv in VariantMats)
            {
                string n = kv.Key;
                string[] m = kv.Value;
                string key = KeyOf(n);
                // Variants whose id matches no mask key are left untouched.
                if (key == null) continue;
                var a = new PartList { Parts = MaskParts[key] };
                // Everything after the matched prefix is the tier, e.g.
                // "GA_NAS_Stone_spear_bronze" gives "bronze", which TierHide maps to "deerhide".
                string tier = n.Substring(("GA_" + key + "_").Length);

                // PartIndex returns -1 when a part name is absent, and Set ignores negative indices, so
                // missing parts become no-ops.
                int edge = PartIndex("edge", ref a);
                if (edge >= 0)
                {
                    // The edge copies the blade's material, or the head's when there is no blade
                    // part.
                    int blade = PartIndex("blade", ref a); if (blade < 0) blade = PartIndex("head", ref a);
                    if (blade >= 0) Set(n, m, edge, m[blade]);     // else retain
                }

                // Only these four exact keys get part-specific fixes; the edge rule above applies
                // to every key.
                if (key == "NAS_Primitive_hoe")
                {
                    if (TierHide.TryGetValue(tier, out var h))
                    { Set(n, m, PartIndex("lashing", ref a), h); }
                    else PartFixLog.Add(n + ": no tier hide for '" + tier + "', lashing left");
                }
                else if (key == "NAS_Stone_spear")
                {
                    if (TierHide.TryGetValue(tier, out var h))
                    { Set(n, m, PartIndex("wrap", ref a), h); }
                    else PartFixLog.Add(n + ": no tier hide for '" + tier + "', wrap left");
                }
                else if (key == "HODA_Weapon_09")
                { Set(n, m, PartIndex("rings", ref a), m[PartIndex("spikes", ref a)]); }
                else if (key == "GreatAxe")
                {
                    // The head material is read once before either write, so tips and spikes both
                    // receive the head's value.
                    string h = m[PartIndex("head", ref a)];
                    Set(n, m, PartIndex("tips", ref a), h);
                    Set(n, m, PartIndex("spikes", ref a), h);
                }
            }

            // Renames part 2 of NAS_Wand_1 in MaskParts after the variant loop, so the loop above
            // still saw the name "wrap".
            if (MaskParts.TryGetValue("NAS_Wand_1", out var wand) && wand.Length > 1 && wand[1] == "wrap")
            { wand[1] = "haft"; }

            // The summary is added whether or not anything changed, so PartFixLog always ends with
            // the total.
            PartFixLog.Add($"job 12 material fixes: {PartFixCount} part materials changed");
        }

        /// <summary>
        /// Returns the position of the part name in the mask's part list, i.e. mask id minus one,
        /// or -1 when absent.
        /// </summary>
        private static int PartIndex(string p, ref PartList a) { return Array.IndexOf(a.Parts, p); }
        private struct PartList { public string[] Parts; }
        /// <summary>
        /// Writes one material into a variant's list by index and counts the change in
        /// PartFixCount.
        /// </summary>
        private static void Set(string id, string[] mats, int i, string mat)
        {
            // Out-of-range indices, including -1 from PartIndex, are ignored rather than thrown.
            if (i < 0 || i >= mats.Length) return;
            // Writing the same material again is skipped, so PartFixCount counts real changes
            // only.
            if (mats[i] == mat) return;
            mats[i] = mat; PartFixCount++;
        }
    }
}
