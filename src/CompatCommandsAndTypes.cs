/*
 * Holds the mod's startup helpers, two console commands, an OBJ mesh reader, a colour-ramp palette
 * and plain data types. CompatShim picks the folder of OBJ models, copies a legacy config into the
 * new config path when none exists yet, and logs errors if the older DLL is installed or loaded.
 * ObjMesh turns raw OBJ bytes into a Unity mesh plus vertex and normal arrays, and Pal maps a
 * position value onto interpolated colours. Both commands read shared state from
 * AssetsPlugin.Instance or its static AddedIds: ga_list prints the ids, and ga_fit writes
 * rotation, scale and offset config entries, then reapplies them to the live models registered for
 * one weapon class.
 */
using BepInEx;
using BepInEx.Configuration;
using Jotunn.Entities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace EltaTia
{
    internal static class CompatShim
    {
        /// <summary>
        /// Returns the "assets" folder next to the DLL if it holds at least one .obj file,
        /// otherwise the older plugin's assets folder if that holds one. If neither does, it still
        /// returns the DLL-side path, even when that folder is missing or empty.
        /// </summary>
        internal static string ResolveAssets(string dllLocation)
        {
            string assets = Path.Combine(Path.GetDirectoryName(dllLocation), "assets");
            // A folder that exists but holds no .obj files counts as empty here and falls through
            // to the fallback.
            if (Directory.Exists(assets) && Directory.GetFiles(assets, "*.obj").Length != 0) return assets;
            // fallback: the assets folder of the old GutterArmory plugin
            string old = Path.Combine(Path.Combine(Paths.PluginPath, "GutterArmory"), "assets");
            if (Directory.Exists(old) && Directory.GetFiles(old, "*.obj").Length != 0)
            {
                AssetsPlugin.Log.LogWarning("no assets next to the DLL (" + assets + "); using the old folder " + old + ". Move assets\\ next to EltaTia.dll.");
                return old;
            }
            return assets;
        }

        // cfg migration from the old GUID, so identical recipe rolls survive the rename
        internal static void MigrateConfig(ConfigFile cfg)
        {
            try
            {
                string target = cfg.ConfigFilePath;
                string legacyCfg = Path.Combine(Paths.ConfigPath, "ralsanix.gutterarmory.cfg");
                // Copies only when the new config file does not exist yet, so an existing config
                // is never overwritten and the legacy file is left in place.
                if (!File.Exists(target) && File.Exists(legacyCfg))
                {
                    File.Copy(legacyCfg, target);
                    // Reload re-reads the freshly copied file, so entries bound on this ConfigFile
                    // take the migrated values.
                    cfg.Reload();
                    AssetsPlugin.Log.LogInfo("config migrated: " + legacyCfg + " -> " + target + " (old file kept; delete it once you are happy)");
                }
            }
            catch (Exception e)
            {
                AssetsPlugin.Log.LogWarning("config migration skipped: " + e.Message);
            }
        }

        internal static void WarnIfOldDllInstalled()
        {
            try
            {
                // Searches the whole plugins tree recursively and logs one error for each copy
                // found.
                foreach (string f in Directory.GetFiles(Paths.PluginPath, "GutterArmory.dll", SearchOption.AllDirectories))
                    AssetsPlugin.Log.LogError("old " + f + " is still installed: delete it (this DLL replaces it; BepInEx should skip it as an older version of ralsanix.gutterarmory).");
                // Catches the old assembly once it is loaded into the process, wherever it sits on
                // disk.
                if (AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "GutterArmory"))
                    AssetsPlugin.Log.LogError("the old GutterArmory assembly is loaded too: expect duplicate GA_ items. Remove BepInEx\\plugins\\GutterArmory\\GutterArmory.dll.");
            }
            catch (Exception e)
            {
                AssetsPlugin.Log.LogWarning("old-DLL check skipped: " + e.Message);
            }
        }
    }

    public class FitCommand : ConsoleCommand
    {
        public override string Name => "ga_fit";

        public override string Help => "EltaTia: ga_fit <sword|sword2h|battleaxe|mace|knife|staff|bow> rx ry rz [scale] [ox oy oz]";

        /// <summary>
        /// Needs a class key plus three rotation numbers. Only keys present in FitRot are accepted,
        /// whatever the Help text lists.
        /// </summary>
        public override void Run(string[] args)
        {
            AssetsPlugin plugin = AssetsPlugin.Instance;
            if (args.Length < 4 || !plugin.FitRot.ContainsKey(args[0]))
            {
                Console.instance.Print(Help);
                return;
            }
            // Invariant culture makes "1.5" parse the same under any system locale.
            CultureInfo inv = CultureInfo.InvariantCulture;
            string cls = args[0];
            plugin.FitRot[cls].Value = new Vector3(float.Parse(args[1], inv), float.Parse(args[2], inv), float.Parse(args[3], inv));
            // Scale is optional. The offset is set only when all three of its values are given, so
            // 6 or 7 arguments set the scale and ignore the rest. Example: "ga_fit mace 0 90 0
            // 1.2" sets rotation (0,90,0) and scale 1.2 and keeps the old offset.
            if (args.Length >= 5) plugin.FitScale[cls].Value = float.Parse(args[4], inv);
            if (args.Length >= 8) plugin.FitOffset[cls].Value = new Vector3(float.Parse(args[5], inv), float.Parse(args[6], inv), float.Parse(args[7], inv));
            int count = 0;
            List<Transform> models;
            if (plugin.ModelsByClass.TryGetValue(cls, out models))
            {
                // Unity's bool conversion on Transform skips models whose objects have been
                // destroyed.
                foreach (Transform model in models.Where(t => t))
                {
                    plugin.ApplyFit(model, cls);
                    count++;
                }
            }
            // The count is the number of live models the new fit was applied to.
            Console.instance.Print(string.Format("ga_fit {0}: rot={1} scale={2} offset={3} ({4} prefabs). Re-equip to see it.",
                cls, plugin.FitRot[cls].Value, plugin.FitScale[cls].Value, plugin.FitOffset[cls].Value, count));
        }
    }

    internal class GemDef
    {
        public string Key;
        public string Item;
        public string Display;
        public string Clone;
        public int Tier;
        public float Weight;
        public int Stack;
        public string Lore;
        public GemDrop[] Drops;
    }

    internal class GemDrop
    {
        public string Creature;
        public float Chance;
        public int Min;
        public int Max;

        public GemDrop(string creature, float chance, int min, int max)
        {
            Creature = creature;
            Chance = chance;
            Min = min;
            Max = max;
        }
    }

    /// <summary>
    /// A second plugin registered under the legacy GUID. Because the dependency is hard, BepInEx
    /// loads it only when the new plugin is present, and its Awake only logs the mapping.
    /// </summary>
    [BepInPlugin("ralsanix.gutterarmory", "Drabelias Armory (weapon assets), legacy id", "0.13.0")]
    [BepInDependency(AssetsPlugin.Guid, BepInDependency.DependencyFlags.HardDependency)]
    public class LegacyGuidShim : BaseUnityPlugin
    {
        private void Awake()
        {
            Logger.LogInfo("legacy GUID ralsanix.gutterarmory -> " + AssetsPlugin.Guid + " (" + Info.Location + ")");
        }
    }

    public class ListCommand : ConsoleCommand
    {
        public override string Name => "ga_list";

        public override string Help => "EltaTia: list added item ids (spawn them with: spawn <id>)";

        public override void Run(string[] args)
        {
            // Prints each added id on its own line, then the total.
            foreach (string id in AssetsPlugin.AddedIds)
                Console.instance.Print(id);
            Console.instance.Print(string.Format("{0} items", AssetsPlugin.AddedIds.Count));
        }
    }

    internal class MetalDef
    {
        public string Id;
        public string Display;
        public int Tier;
        public string BarItem;
        public Color Tint;
        public string BarStation;
        public int BarStationLevel;
        public int BarAmount;
        public (string Item, int Amount)[] BarRecipe;
        public (string Item, int Amount)[][] AltRecipes;
        public string Lore;
    }

    internal static class ObjMesh
    {
        // Wavefront OBJ reader: X is mirrored and the triangle winding reversed for Unity's handedness
        public static void Load(byte[] data, out Mesh mesh, out Vector3[] verts, out Vector3[] normals)
        {
            var positions = new List<Vector3>();
            var texCoords = new List<Vector2>();
            var objNormals = new List<Vector3>();
            var outVerts = new List<Vector3>();
            var outNormals = new List<Vector3>();
            var outUvs = new List<Vector2>();
            var tris = new List<int>();
            // Keyed by the raw face token such as "3/5/2". Repeated corners reuse one output
            // vertex, while the same position with a different UV or normal becomes a separate
            // vertex.
            var cache = new Dictionary<string, int>();
            CultureInfo inv = CultureInfo.InvariantCulture;
            using (var reader = new StreamReader(new MemoryStream(data), Encoding.ASCII))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Splitting on spaces with empty entries removed lets runs of spaces between
                    // values pass.
                    string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 0) continue;
                    switch (parts[0])
                    {
                        case "v":
                            positions.Add(new Vector3(-float.Parse(parts[1], inv), float.Parse(parts[2], inv), float.Parse(parts[3], inv)));
                            break;
                        case "vt":
                            // Only the first two texture coordinates are read; any third value is
                            // ignored.
                            texCoords.Add(new Vector2(float.Parse(parts[1], inv), float.Parse(parts[2], inv)));
                            break;
                        case "vn":
                            objNormals.Add(new Vector3(-float.Parse(parts[1], inv), float.Parse(parts[2], inv), float.Parse(parts[3], inv)));
                            break;
                        case "f":
                            int[] face = new int[parts.Length - 1];
                            for (int t = 1; t < parts.Length; t++)
                            {
                                int index;
                                if (!cache.TryGetValue(parts[t], out index))
                                {
                                    // OBJ indices are 1-based, hence the minus one on each lookup.
                                    string[] ids = parts[t].Split('/');
                                    index = outVerts.Count;
                                    outVerts.Add(positions[int.Parse(ids[0]) - 1]);
                                    // A corner with no UV index gets (0,0), and one with no normal
                                    // index gets Vector3.up.
                                    outUvs.Add(ids.Length > 1 && ids[1].Length > 0 ? texCoords[int.Parse(ids[1]) - 1] : Vector2.zero);
                                    outNormals.Add(ids.Length > 2 && ids[2].Length > 0 ? objNormals[int.Parse(ids[2]) - 1] : Vector3.up);
                                    cache[parts[t]] = index;
                                }
                                face[t - 1] = index;
                            }
                            // Fan triangulation with reversed winding. A quad a,b,c,d becomes
                            // triangles (a,c,b) and (a,d,c), and a triangle a,b,c becomes the
                            // single triangle (a,c,b).
                            for (int y = 1; y + 1 < face.Length; y++)
                            {
                                tris.Add(face[0]);
                                tris.Add(face[y + 1]);
                                tris.Add(face[y]);
                            }
                            break;
                    }
                }
            }
            mesh = new Mesh();
            mesh.SetVertices(outVerts);
            mesh.SetNormals(outNormals);
            mesh.SetUVs(0, outUvs);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
            // Tangents are derived from the normals and UVs, so they are computed only after both
            // are set.
            mesh.RecalculateTangents();
            // The arrays hold the same per-vertex data that was given to the mesh, in the same
            // order.
            verts = outVerts.ToArray();
            normals = outNormals.ToArray();
        }
    }

    internal class Pal
    {
        public bool Metal;
        public bool Gem;
        public float[] Knots;
        public Color[] Cols;
        public float Base;
        public float Contrast;
        public float Keep;
        public float Metallic;
        public float Smooth;
        public Color? Glow;

        /// <summary>
        /// Only the kind strings "metal" and "gem" set a flag; any other kind leaves both false.
        /// </summary>
        public Pal(string kind, float[] knots, string[] cols, float b, float contrast, float keep, float metallic, float smooth, string glow)
        {
            Metal = kind == "metal";
            Gem = kind == "gem";
            Knots = knots;
            Base = b;
            Contrast = contrast;
            Keep = keep;
            Metallic = metallic;
            Smooth = smooth;
            Cols = new Color[cols.Length];
            for (int i = 0; i < cols.Length; i++)
            {
                Color c;
                ColorUtility.TryParseHtmlString(cols[i], out c);
                Cols[i] = c;
            }
            Color g;
            // Glow stays null when the string is empty or fails to parse as an HTML colour.
            if (!string.IsNullOrEmpty(glow) && ColorUtility.TryParseHtmlString(glow, out g))
                Glow = g;
        }

        /// <summary>
        /// Piecewise-linear ramp over ascending knots, returning the first colour at or below the
        /// first knot and the last colour past the last knot. Cols needs at least as many entries
        /// as Knots. Example: knots {0, 0.5, 1} and u = 0.75 give i = 2 and f = 0.25 / 0.5 = 0.5,
        /// which is halfway between Cols[1] and Cols[2].
        /// </summary>
        public Color Ramp(float u)
        {
            if (u <= Knots[0]) return Cols[0];
            for (int i = 1; i < Knots.Length; i++)
            {
                if (u <= Knots[i])
                {
                    // The 1e-06 floor prevents division by zero when two neighbouring knots are
                    // equal.
                    float f = (u - Knots[i - 1]) / Mathf.Max(Knots[i] - Knots[i - 1], 1e-06f);
                    return Color.LerpUnclamped(Cols[i - 1], Cols[i], f);
                }
            }
            return Cols[Cols.Length - 1];
        }
    }

    internal class PhysBase
    {
        public float Zmax;
        public float Volume;
        public float Weight;

        public PhysBase(float z, float v, float w)
        {
            Zmax = z;
            Volume = v;
            Weight = w;
        }
    }

    internal class Req
    {
        public string Item;
        public int Amount;
        public int PerLevel;
        public string Fallback;

        public Req(string item, int amount, int perLevel, string fallback = null)
        {
            Item = item;
            Amount = amount;
            PerLevel = perLevel;
            Fallback = fallback;
        }
    }

    internal class Variant
    {
        public string Id;
        public string Display;
        public int Tier;
        public string Primary;
        public string StatSource;
        public float Damage;
        public float FireShare;
        public float FrostShare;
        public bool NoSpirit;
        public string Station;
        public int StationLevel;
        public string PartsText;
        public bool Glow;
        public float ElementShare;
        public Req[] Reqs;
        /// <summary>
        /// These defaults apply to any Variant whose initializer leaves the field unset.
        /// </summary>
        public float Durability = 1f;
        public float Weight = 1f;
        public string Element = "";
        public int ToolTier = -1;
    }

    internal class WeaponDef
    {
        public string Key;
        public string Display;
        public string Class;
        public string[] Parts;
        public Variant[] Variants;
    }
}
