/*
 * Grows the crafting window's requirement slots and serves the pack's files. After the inventory
 * window wakes, copies of its last requirement slot are appended to its slot array. Each
 * requirement-list setup then spreads and shrinks the shown slots across the span of the vanilla
 * ones, and recipe updates on other frames bring back the vanilla grid. Any exception in those
 * steps marks the feature broken and gives the window back its original slot array. Asset lookups
 * try one cached asset bundle by file stem and otherwise read the path under a root folder,
 * counting which source served each load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace EltaTia
{
    /// <summary>The asset-pack folder path.</summary>
    public static class AssetRoot
    {
        public static string Path;
        public static string PluginDir;              // the folder the plugin loaded from
        /// <summary>
        /// Null while Path is unset; otherwise a fixed subfolder of Path.
        /// </summary>
        public static string Standalone => Path == null ? null : System.IO.Path.Combine(Path, "RenvitroStandalone");
    }

    /// <summary>
    /// Adds cloned requirement slots to the crafting window, so a recipe with more materials
    /// than the vanilla slot count shows all of them.
    ///
    /// The extra slots are copies of the last vanilla slot. When a recipe needs more slots than
    /// vanilla has, the shown slots are spread evenly between the vanilla first and last
    /// positions and scaled down to fit; otherwise the vanilla layout is restored.
    /// </summary>
    internal static class ArmoryReqSlots
    {
        /// <summary>
        /// Total slot count after cloning; a window that already has this many slots or more gets
        /// no clones.
        /// </summary>
        internal const int Wanted = 6;

        /// <summary>
        /// Writing through this reference replaces the array the window itself holds, which is how
        /// the clones become part of its slot list.
        /// </summary>
        static readonly AccessTools.FieldRef<InventoryGui, GameObject[]> SlotsRef =
            AccessTools.FieldRefAccess<InventoryGui, GameObject[]>("m_recipeRequirementList");
        static readonly AccessTools.FieldRef<InventoryGui, List<Piece.Requirement>> ReqListRef =
            AccessTools.FieldRefAccess<InventoryGui, List<Piece.Requirement>>("m_reqList");

        /// <summary>
        /// Checked only in the Awake patch, so clearing it later does not remove slots that were
        /// already added.
        /// </summary>
        internal static bool Enabled = true;

        /// <summary>
        /// Nothing resets this, so once set, every patch returns early for the rest of the session.
        /// </summary>
        static bool _broken;             // layout not recognised -> leave vanilla alone
        /// <summary>
        /// Set only when cloning succeeds; the layout patches ignore any other window instance.
        /// </summary>
        static InventoryGui _gui;        // the one we patched
        static int _vanillaCount;
        static int _lastShown = -1;
        /// <summary>
        /// Lets the UpdateRecipe patch tell whether a setup already laid out the slots on the
        /// current frame.
        /// </summary>
        static int _lastSetupFrame = -1; // SetupRequirementList has just positioned the grid
        /// <summary>
        /// Positions and scales of the vanilla slots as the grid placed them, indexed like the slot
        /// array.
        /// </summary>
        static Vector3[] _homePos;
        static Vector3[] _homeScale;
        static bool _captured;

        // ----------------------------------------------------------------- clone the template slot

        static void AddSlots(InventoryGui gui)
        {
            GameObject[] slots = SlotsRef(gui);
            // Running twice on the same window sees the grown array and adds nothing.
            if (slots == null || slots.Length == 0 || slots.Length >= Wanted)
                return;

            // The last vanilla slot is the template, and it must have the icon and amount children
            // that the game fills.
            GameObject template = slots[slots.Length - 1];
            if (template == null || template.transform.Find("res_icon") == null ||
                template.transform.Find("res_amount") == null)
            {
                AssetsPlugin.Log.LogWarning("ExtraRequirementSlots: requirement slot layout not as expected, left vanilla.");
                return;
            }

            var list = new List<GameObject>(slots);
            for (int i = slots.Length; i < Wanted; i++)
            {
                // Parented beside the vanilla slots with local values kept, so each clone starts
                // on top of its template.
                GameObject clone = Object.Instantiate(template, template.transform.parent, false);
                clone.name = template.name + " GA" + i;
                // Clones stay hidden until Layout decides to show them.
                clone.SetActive(false);
                list.Add(clone);
            }

            _gui = gui;
            _vanillaCount = slots.Length;
            _captured = false;
            // The -1 sentinel matches no real count, so the first Layout call always runs.
            _lastShown = -1;                      // the list is brand new, nothing is shown yet
            SlotsRef(gui) = list.ToArray();

            AssetsPlugin.Log.LogInfo("ExtraRequirementSlots: crafting requirement slots " +
                                     slots.Length + " -> " + Wanted + ".");
        }

        // ----------------------------------------------------------------- layout

        /// <summary>
        /// Remembers where the vanilla slots sit, set the way the game's own grid wants them.
        /// The grid's LayoutGroup is rebuilt once and then shut off, so it no longer re-flows
        /// the cells that are positioned here.
        /// </summary>
        static bool Capture(GameObject[] slots)
        {
            // All slots share one parent; a parent that is not a RectTransform makes the caller
            // mark the feature broken.
            var rect = slots[0].transform.parent as RectTransform;
            if (rect == null)
                return false;

            var layout = rect.GetComponent<LayoutGroup>();
            if (layout != null && layout.enabled)
            {
                // The grid is rebuilt before it is disabled, so the captured positions are its
                // final layout and not stale values.
                LayoutRebuilder.ForceRebuildLayoutImmediate(rect);   // its last computed answer
                layout.enabled = false;
            }

            // Only the vanilla slots are recorded; clones take positions derived from these.
            _homePos = new Vector3[_vanillaCount];
            _homeScale = new Vector3[_vanillaCount];
            for (int u = 0; u < _vanillaCount; u++)
            {
                _homePos[u] = slots[u].transform.localPosition;
                _homeScale[u] = slots[u].transform.localScale;
            }
            _captured = true;
            return true;
        }

        static void Layout(int reqCount)
        {
            GameObject[] slots = SlotsRef(_gui);
            if (slots == null || slots.Length <= _vanillaCount)
                return;

            // With 4 vanilla slots: 3 requirements give 4 (vanilla layout), 5 give 5, and 9 are
            // capped at the array length of 6; the UpdateRecipe patch's 0 always means vanilla.
            int want = reqCount <= _vanillaCount ? _vanillaCount : Math.Min(reqCount, slots.Length);
            // The check runs before Capture, so a repeated count costs nothing.
            if (want == _lastShown)   // the board redraws several times a second; layout once
                return;

            if (!_captured && !Capture(slots))
            {
                _broken = true;       // no layout parent: leave it alone
                return;
            }

            if (want <= _vanillaCount)
            {
                // Back to the grid the game positioned: vanilla count and vanilla scale.
                for (int u = 0; u < _vanillaCount; u++)
                {
                    slots[u].transform.localPosition = _homePos[u];
                    slots[u].transform.localScale = _homeScale[u];
                }
                for (int u = _vanillaCount; u < slots.Length; u++)
                    slots[u].SetActive(false);
            }
            else
            {
                Vector3 first = _homePos[0];
                Vector3 last = _homePos[_vanillaCount - 1];
                // Cells shrink so that want cells fill the width of the vanilla count: 4 vanilla
                // and 6 wanted gives 3/5 = 0.6; 5 wanted gives 0.75.
                float sc = (float)(_vanillaCount - 1) / (want - 1);   // narrower cells

                // If the vanilla slots share one position there is no span to spread the
                // slots over: turn the extra slots off and leave the vanilla ones alone.
                if (_vanillaCount == 1 || (last - first).sqrMagnitude < 0.0001f)
                {
                    // Zero span or a single slot leaves nothing to lerp across and would divide
                    // scale by a zero step.
                    for (int u = _vanillaCount; u < slots.Length; u++)
                        slots[u].SetActive(false);
                    _broken = true;
                    AssetsPlugin.Log.LogWarning(
                        "ExtraRequirementSlots: vanilla slots share one position, extra slots off.");
                    return;
                }

                // Shown slots get Lerp fractions u/(want-1), so with 6 shown they sit at 0, 0.2,
                // 0.4, 0.6, 0.8 and 1 of the span from first to last.
                for (int u = 0; u < slots.Length; u++)
                {
                    bool shown = u < want;
                    slots[u].SetActive(shown);
                    if (!shown)
                        continue;

                    // Even steps between the vanilla first and last positions.
                    slots[u].transform.localPosition = Vector3.Lerp(first, last, u / (float)(want - 1));
                    // Every shown slot, vanilla or clone, uses the first slot's home scale so all
                    // cells are the same size.
                    slots[u].transform.localScale = _homeScale[0] * sc;
                }
            }
            // Recorded only after a finished layout, so an early return makes the next call try
            // again.
            _lastShown = want;
        }

        /// <summary>
        /// Called from every patch's catch; it puts the vanilla positions back and cuts the array
        /// to its vanilla length.
        /// </summary>
        static void Fail(string where, Exception e)
        {
            _broken = true;
            AssetsPlugin.Log.LogWarning("ExtraRequirementSlots off (" + where + "): " + e.Message);

            // Give the window back its vanilla grid, so the cloned slots leave nothing behind.
            try
            {
                if (_gui == null)
                    return;
                GameObject[] slots = SlotsRef(_gui);
                if (slots == null)
                    return;
                // Without a capture the vanilla slots were never moved, so only the clones need
                // hiding.
                if (_captured)
                {
                    for (int u = 0; u < _vanillaCount && u < slots.Length; u++)
                    {
                        slots[u].transform.localPosition = _homePos[u];
                        slots[u].transform.localScale = _homeScale[u];
                    }
                }
                for (int u = _vanillaCount; u < slots.Length; u++)
                    slots[u].SetActive(false);

                // The clones remain in the hierarchy but inactive; only the window's array forgets
                // them.
                var shrunk = new GameObject[_vanillaCount];
                Array.Copy(slots, shrunk, _vanillaCount);
                SlotsRef(_gui) = shrunk;
            }
            catch { /* window already gone: nothing to restore */ }
        }

        // ----------------------------------------------------------------- patches

        [HarmonyPatch(typeof(InventoryGui), "Awake")]
        static class AwakePatch
        {
            static void Postfix(InventoryGui __instance)
            {
                // Cloning must happen here, because it sets _gui, which the other two patches need
                // before they act.
                if (!Enabled || _broken)
                    return;
                try { AddSlots(__instance); }
                catch (Exception e) { Fail("Awake", e); }
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "SetupRequirementList")]
        static class SetupPatch
        {
            static void Postfix(InventoryGui __instance)
            {
                if (_broken || __instance != _gui)
                    return;
                try
                {
                    // Stamped before Layout, so a throw still stops the UpdateRecipe patch from
                    // acting this frame.
                    _lastSetupFrame = Time.frameCount;
                    var reqs = ReqListRef(__instance);
                    // A null requirement list counts as zero and gives the vanilla layout.
                    Layout(reqs == null ? 0 : reqs.Count);
                }
                catch (Exception e) { Fail("SetupRequirementList", e); }
            }
        }

        // On frames where SetupRequirementList did not run, fall back to the vanilla layout
        // (cheap no-op when unchanged).
        [HarmonyPatch(typeof(InventoryGui), "UpdateRecipe")]
        static class UpdateRecipePatch
        {
            static void Postfix(InventoryGui __instance)
            {
                // Runs only when no setup happened this frame; Layout(0) then restores vanilla or
                // returns at once if vanilla is already shown.
                if (_broken || __instance != _gui || _lastSetupFrame == Time.frameCount)
                    return;
                try { Layout(0); }
                catch (Exception e) { Fail("UpdateRecipe", e); }
            }
        }
    }


    /// <summary>Loads pack files from the asset bundle when it is there, else from disk.</summary>
    internal static class AssetFiles
    {
        /// <summary>
        /// Also the asset-bundle name matched among loaded bundles and the file name looked for on
        /// disk.
        /// </summary>
        internal const string BundleName = "renvitro_armory";
        internal static string Root;

        private static AssetBundle _bundle;
        private static bool _bundleChecked;

        /// <summary>
        /// Counts of loads served by the bundle and by loose files.
        /// </summary>
        internal static int FromBundle;
        internal static int FromFiles;

        private static AssetBundle Bundle
        {
            get
            {
                // The result is cached even when null, so a bundle that appears later is never
                // picked up.
                if (_bundleChecked) return _bundle;
                _bundleChecked = true;
                // An already loaded bundle of that name is reused before a file is loaded.
                _bundle = AssetBundle.GetAllLoadedAssetBundles()
                              .FirstOrDefault(b => b && b.name == BundleName);
                if (_bundle) return _bundle;
                foreach (string dir in BundleDirs())
                {
                    string path = Path.Combine(dir, BundleName);
                    if (!File.Exists(path))
                        continue;
                    _bundle = AssetBundle.LoadFromFile(path);
                    if (_bundle)
                    {
                        AssetsPlugin.Log.LogInfo("asset bundle " + path);
                        break;
                    }
                }
                return _bundle;
            }
        }

        /// <summary>Where to look for the asset bundle, in order: the Armory plugin's folder
        /// when that plugin is loaded, then this assembly's folder.</summary>
        private static string[] BundleDirs()
        {
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The named plugin's folder comes first when the chainloader knows that plugin and has
            // a location for it.
            string other = Chainloader.PluginInfos.TryGetValue("com.example.valheimarmory", out var info) && info?.Location != null
                ? Path.GetDirectoryName(info.Location) : null;
            return other != null ? new[] { other, dir } : new[] { dir };
        }

        /// <summary>
        /// Bundle assets are keyed by bare stem: "meshes\Sword.obj" becomes "Sword", so two paths
        /// that share a stem resolve to the same asset.
        /// </summary>
        private static string Stem(string rel) =>
            Path.GetFileNameWithoutExtension(rel.Replace('\\', '/'));

        /// <summary>The bundled asset for this pack-relative path, if it has one.</summary>
        private static bool InBundle<T>(string rel, out T asset) where T : UnityEngine.Object
        {
            asset = null;
            AssetBundle b = Bundle;
            if (!b) return false;
            asset = b.LoadAsset<T>(Stem(rel));
            return asset != null;
        }

        /// <summary>
        /// A rooted path is used as given; a relative one is joined to Root.
        /// </summary>
        internal static string Full(string rel) =>
            Path.IsPathRooted(rel) ? rel : Path.Combine(Root, rel);

        internal static bool Exists(string rel)
        {
            // The bundle is consulted only for .obj meshes and .png images; every other extension
            // is checked on disk.
            string ext = Path.GetExtension(rel).ToLowerInvariant();
            if (ext == ".obj" && InBundle<Mesh>(rel, out _)) return true;
            if (ext == ".png" && InBundle<Texture2D>(rel, out _)) return true;
            return File.Exists(Full(rel));
        }

        internal static byte[] Bytes(string rel)
        {
            // Any path is first tried as a bundled TextAsset by stem, whatever its extension.
            if (InBundle<TextAsset>(rel, out var text))
            {
                FromBundle++;
                return text.bytes;
            }
            string file = Full(rel);
            // A missing loose file returns null; the mesh and image loaders instead let
            // ReadAllBytes throw.
            if (!File.Exists(file))
                return null;
            FromFiles++;
            return File.ReadAllBytes(file);
        }

        internal static Mesh LoadMesh(string rel)
        {
            if (InBundle<Mesh>(rel, out var mesh))
            {
                FromBundle++;
                return mesh;
            }
            // Only the mesh output of ObjMesh.Load is returned; its other two outputs are
            // discarded.
            ObjMesh.Load(File.ReadAllBytes(Full(rel)),
                         out mesh, out _, out _);
            FromFiles++;
            return mesh;
        }

        /// <summary>Loads a pack image into <paramref name="tex"/>. Bundled images are
        /// addressed by their file name without extension.</summary>
        internal static bool LoadImage(Texture2D tex, string rel)
        {
            if (InBundle<Texture2D>(rel, out var bundled))
            {
                FromBundle++;
                // The bundled asset is already decoded; just spare a PNG round-trip.
                // Blit into a RenderTexture so any source colour format converts.
                RenderTexture target = RenderTexture.GetTemporary(
                    bundled.width, bundled.height, 0,
                    RenderTextureFormat.ARGB32,
                    tex.isDataSRGB ? RenderTextureReadWrite.sRGB : RenderTextureReadWrite.Linear);
                // The active render target is saved so the finally block can restore it even when
                // reading fails.
                RenderTexture active = RenderTexture.active;
                try
                {
                    Graphics.Blit(bundled, target);
                    RenderTexture.active = target;
                    // The destination takes the bundled size and RGBA32, and keeps mipmaps only if
                    // it already had more than one level.
                    tex.Reinitialize(bundled.width, bundled.height,
                                     TextureFormat.RGBA32, tex.mipmapCount > 1);
                    // ReadPixels copies from the active render target, which is why the blit
                    // target is made active first.
                    tex.ReadPixels(new Rect(0, 0, bundled.width, bundled.height), 0, 0, false);
                    tex.Apply(tex.mipmapCount > 1, false);
                }
                finally
                {
                    RenderTexture.active = active;
                    RenderTexture.ReleaseTemporary(target);
                }
                return true;
            }
            FromFiles++;
            // The loose-file path reads the PNG bytes and decodes them into the texture given by
            // the caller.
            return DecodePng(tex, File.ReadAllBytes(Full(rel)));
        }

        private static System.Reflection.MethodInfo _loadImage;

        /// <summary>ImageConversion lives in Unity's optional ImageConversionModule,
        /// which is not among this assembly's references, so it is resolved by
        /// reflection instead of called directly.</summary>
        private static bool DecodePng(Texture2D tex, byte[] data)
        {
            // Resolved on first use and cached; a missing module throws MissingMethodException
            // each call, since nothing is cached.
            if (_loadImage == null)
            {
                // Assembly-qualified, so Type.GetType finds it in the module.
                var icClass = Type.GetType(
                    "UnityEngine.ImageConversion, UnityEngine.ImageConversionModule");
                var method = icClass?.GetMethod("LoadImage",
                    new Type[] { typeof(Texture2D), typeof(byte[]), typeof(bool) });
                if (method == null)
                    throw new MissingMethodException("ImageConversion.LoadImage");
                _loadImage = method;
            }
            // The false argument keeps the texture readable; a failure inside LoadImage comes back
            // wrapped in TargetInvocationException.
            return (bool)_loadImage.Invoke(null, new object[] { tex, data, false });
        }
    }
}
