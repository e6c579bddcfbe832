/*
 * Registers the mod's new items once the game's own prefabs are available: alloy bars, gems, gold
 * ore, nugget and bar, weapon variants and armour sets, each built as a clone of a vanilla item
 * that gets its own look, recipe and stats. Awake binds every config entry, applies the Harmony
 * patches, adds the English text and subscribes AddAll and AddGoldVeins to the Jotunn events that
 * fire when vanilla prefabs and vegetation are ready. AddAll builds items in a fixed order (gems,
 * gold, bars, weapons, armour) and wraps each one in its own try/catch, so one failing item is
 * logged and the rest still load. Textures, meshes and piece icons are cached in dictionaries
 * keyed by file or id, so variants that share a model or map reuse one instance. Weapon, bar and
 * gem names resolve through "$token" keys that AddLocalization fills before any item exists.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;

namespace EltaTia
{
    [BepInPlugin(Guid, ModName, Version)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class AssetsPlugin : BaseUnityPlugin
    {
        public const string Guid = "com.melsatix.renvitroarmory.assets";
        public const string LegacyGuid = "ralsanix.gutterarmory";
        public const string LegacyFolder = "GutterArmory";
        public const string ModName = "Renvitro Armory (weapon assets)";
        public const string Version = "0.14.0";

        internal static AssetsPlugin Instance;
        internal static ManualLogSource Log;

        string _assets;
        /// <summary>
        /// Armour set id to its on/off switch; AddArmor reads it, so a set switched off is skipped
        /// whole.
        /// </summary>
        readonly Dictionary<string, ConfigEntry<bool>> _armorSetOn = new Dictionary<string, ConfigEntry<bool>>();
        /// <summary>
        /// Cache for armour textures loaded straight from files, keyed by file name, kept apart
        /// from _tex because these load with other filter and compression settings.
        /// </summary>
        readonly Dictionary<string, Texture2D> _armorTex = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Gold master switch and vein switch: _goldOn gates the items, recipes and nugget drops,
        /// _goldVeins gates only the cloned world veins.
        /// </summary>
        ConfigEntry<bool> _goldOn, _goldVeins;
        ConfigEntry<int> _coinsPerBar, _coinsPerNugget, _nuggetsPerBar;
        /// <summary>
        /// Keyed by vein id (Veins.Id), while _nuggetChance is keyed by ore item name (Veins.Ore);
        /// AddGoldVeins looks each up with the matching field.
        /// </summary>
        readonly Dictionary<string, ConfigEntry<float>> _goldDensity = new Dictionary<string, ConfigEntry<float>>();
        readonly Dictionary<string, ConfigEntry<float>> _nuggetChance = new Dictionary<string, ConfigEntry<float>>();
        GameObject _goldOrePrefab, _nuggetPrefab;
        /// <summary>
        /// Each vein row gives the new prefab id, the vanilla vein it clones, the ore its drop
        /// tables are searched for, and default density and nugget share. Density 0.05 means the
        /// gold vein's spawn maximum is 5% of the vanilla vein's maximum in that zone.
        /// </summary>
        static readonly (string Id, string Clone, string Ore, float DefaultDensity, float DefaultNugget)[] Veins =
        {   // densities: fraction of the vanilla vein density, gold way rarer than the ores
            ("GA_MineRock_Gold_Tin", "MineRock_Tin", "TinOre", 0.05f, 0.020f),
            ("GA_MineRock_Gold_Copper", "rock4_copper", "CopperOre", 0.01f, 0.010f),
            ("GA_MineRock_Gold_Silver", "silvervein", "SilverOre", 0.04f, 0.030f)
        };
        /// <summary>
        /// One mesh per weapon or gem key, loaded from its .obj once and shared by every variant of
        /// that key.
        /// </summary>
        readonly Dictionary<string, Mesh> _meshes = new Dictionary<string, Mesh>();
        /// <summary>
        /// Every id this mod has registered, in registration order; each Add method appends only
        /// after ItemManager.AddItem succeeds.
        /// </summary>
        internal static readonly List<string> AddedIds = new List<string>();
        /// <summary>
        /// Per-variant enable switch keyed by ItemId; AddAll indexes it directly, so every variant
        /// in ArmoryData must have been bound in Awake.
        /// </summary>
        readonly Dictionary<string, ConfigEntry<bool>> _enabled = new Dictionary<string, ConfigEntry<bool>>();
        /// <summary>
        /// Per-variant damage multiplier keyed by ItemId, applied to the cloned vanilla damage in
        /// ApplyStats.
        /// </summary>
        readonly Dictionary<string, ConfigEntry<float>> _dmg = new Dictionary<string, ConfigEntry<float>>();
        // Per weapon-class fine-tuning (attach local space). OBJ models are
        // imported with different origins; tune per class, not per variant.
        internal readonly Dictionary<string, ConfigEntry<Vector3>> FitRot = new Dictionary<string, ConfigEntry<Vector3>>();
        /// <summary>
        /// Offset and scale below go with FitRot and are applied together by ApplyFit, one entry
        /// per weapon class.
        /// </summary>
        internal readonly Dictionary<string, ConfigEntry<Vector3>> FitOffset = new Dictionary<string, ConfigEntry<Vector3>>();
        internal readonly Dictionary<string, ConfigEntry<float>> FitScale = new Dictionary<string, ConfigEntry<float>>();
        /// <summary>
        /// Every spawned weapon model transform, grouped by class, so fit values can be reapplied
        /// to live models after their config changes.
        /// </summary>
        internal readonly Dictionary<string, List<Transform>> ModelsByClass = new Dictionary<string, List<Transform>>();
        /// <summary>
        /// Both texture switches are read when a texture is first loaded; a cached texture keeps
        /// the setting it was made with.
        /// </summary>
        ConfigEntry<bool> _pointFilter, _compress, _gemDrops;
        /// <summary>
        /// Texture cache keyed by file name only; the first call's linear flag decides the colour
        /// space for every later caller of that file.
        /// </summary>
        readonly Dictionary<string, Texture2D> _tex = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Prefab and config id, e.g. key "Sword" with variant "bronze" gives "GA_Sword_bronze";
        /// the "GA_" prefix is what ItemExists treats as one of this mod's items.
        /// </summary>
        internal static string ItemId(WeaponDef w, Variant v) { return "GA_" + w.Key + "_" + v.Id; }
        /// <summary>
        /// Localization key built from the same parts in lower case, e.g. "ga_sword_bronze";
        /// AddLocalization and AddWeapon must build it the same way.
        /// </summary>
        static string Token(WeaponDef w, Variant v) { return "ga_" + w.Key.ToLowerInvariant() + "_" + v.Id; }

        void Awake()
        {
            // Static handles are set first so helpers called later in Awake can log.
            Instance = this;
            Log = Logger;
            // The asset folder is resolved before anything reads files, and handed to the helper
            // classes that load from it.
            _assets = CompatShim.ResolveAssets(Info.Location);
            AssetRoot.Path = _assets;
            AssetFiles.Root = _assets;
            AssetRoot.PluginDir = Path.GetDirectoryName(Info.Location);
            // Config migration runs before any Bind below, so migrated values are in place when
            // the entries are created.
            CompatShim.MigrateConfig(Config);
            CompatShim.WarnIfOldDllInstalled();
            _pointFilter = Config.Bind("Look", "PointFilter", true,
                "Nearest-neighbour filtering on our textures (vanilla weapons use Point).");
            _compress = Config.Bind("Look", "CompressTextures", true,
                "Compress albedo/emission textures in memory (DXT). Normal/metal maps stay uncompressed.");
            ArmorLut.Bind(Config);
            _gemDrops = Config.Bind("World", "GemDrops", true,
                "Add the new gems/crystals to vanilla creatures' drop tables (DRAFT rates, METALS_AND_ALLOYS.md 'Gems and crystals'). Off = spawn/console only.");
            // Fit entries are bound once per distinct weapon class, not per variant, so all
            // variants of a class share one fit.
            foreach (var cls in ArmoryData.AllWeapons.Select(w => w.Class).Distinct())
            {
                FitRot[cls] = Config.Bind("Fit", cls + "_RotationEuler", Vector3.zero,
                    "Extra rotation (deg) of our model inside 'attach' for class " + cls);
                FitOffset[cls] = Config.Bind("Fit", cls + "_Offset", Vector3.zero,
                    "Extra offset (m, attach space) for class " + cls);
                FitScale[cls] = Config.Bind("Fit", cls + "_Scale", 1f,
                    "Extra uniform scale for class " + cls);
            }
            // Binding for every variant, enabled or not, fills _enabled and _dmg for all ids;
            // AddAll and AddWeapon index both without a check.
            foreach (var w in ArmoryData.AllWeapons)
                foreach (var v in w.Variants)
                {
                    string id = ItemId(w, v);
                    _enabled[id] = Config.Bind("Items", id, true, "Add " + id + " (" + v.PartsText + ")");
                    _dmg[id] = Config.Bind("Balance", id + "_Damage", v.Damage,
                        "Damage multiplier on vanilla " + v.StatSource + " (DRAFT, METALS_AND_ALLOYS.md)");
                }
            // Value is read once here, so changing this entry takes effect only after a restart.
            ArmoryReqSlots.Enabled = Config.Bind("UI", "ExtraRequirementSlots", true,
                "Crafting panel shows up to 6 requirement slots instead of vanilla's 4 " +
                "(gem + Gilded variants have 5-6 items; off = vanilla pages through them, 4 at a time). " +
                "ArmoryReqSlots.cs").Value;
            // Patches every Harmony class in this assembly.
            new Harmony(Guid).PatchAll(typeof(AssetsPlugin).Assembly);
            ArmoryPhysics.Bind(Config);
            BindGoldConfig();
            BindArmorConfig();
            // Text is registered now, before items exist, so the "$token" names resolve as soon as
            // the items appear.
            AddLocalization();
            // Item creation waits until vanilla prefabs can be cloned; AddAll unsubscribes itself
            // so it runs once.
            PrefabManager.OnVanillaPrefabsAvailable += AddAll;
            CommandManager.Instance.AddConsoleCommand(new ListCommand());
            CommandManager.Instance.AddConsoleCommand(new FitCommand());
            Log.LogInfo($"{ModName} {Version} loaded (unofficial mod, private test build). Assets: {_assets}");
        }

        void AddLocalization()
        {
            // Keys are localization tokens without the leading "$" that the item configs use.
            var en = new Dictionary<string, string>();
            foreach (var m in ArmoryData.Alloys.Values)
            {
                en["ga_bar_" + m.Id] = m.Display;
                en["ga_bar_" + m.Id + "_desc"] = m.Lore + " (Renvitro Armory, unofficial mod)";
            }
            foreach (var g in ArmoryData.Gems)
            {
                en["ga_" + g.Key] = g.Display;
                en["ga_" + g.Key + "_desc"] = g.Lore + " (Renvitro Armory, unofficial mod)";
            }
            foreach (var w in ArmoryData.AllWeapons)
                foreach (var v in w.Variants)
                {
                    en[Token(w, v)] = v.Display;
                    // A variant whose primary metal is a known alloy gets that alloy's lore
                    // appended; any other variant gets just its parts text.
                    string lore = ArmoryData.Alloys.TryGetValue(v.Primary, out var m) ? " " + m.Lore : "";
                    en[Token(w, v) + "_desc"] = v.PartsText + lore + " (Renvitro Armory, unofficial mod)";
                }
            AddGoldLocalization(en);
            AddArmorLocalization(en);
            var loc = LocalizationManager.Instance.GetLocalization();
            string lang = "English";
            // Everything goes into the English table only; lang is passed by ref as AddTranslation
            // requires.
            loc.AddTranslation(ref lang, en);
        }

        void AddAll()
        {
            // Unsubscribing first keeps a later repeat of the event from registering every item
            // twice.
            PrefabManager.OnVanillaPrefabsAvailable -= AddAll;
            ArmoryRecolour.ApplyOverrides();
            foreach (var l in ArmoryRecolour.PartFixLog) Log.LogInfo(l);
            // Counters count only items whose Add method returned true; skipped and failed items
            // are not counted.
            int bars = 0, ok = 0, gems = 0;
            // Gems and gold come before bars and weapons; recipes naming "GA_" items are accepted
            // by ItemExists whether or not those items exist yet.
            foreach (var g in ArmoryData.Gems)
                try { if (AddGem(g)) gems++; }
                catch (Exception e) { Log.LogError($"gem {g.Item} failed: {e}"); }
            try { AddGold(); } catch (Exception e) { Log.LogError($"gold failed: {e}"); }
            foreach (var m in ArmoryData.Alloys.Values)
                try { if (AddBar(m)) bars++; }
                catch (Exception e) { Log.LogError($"bar {m.Id} failed: {e}"); }
            foreach (var w in ArmoryData.AllWeapons)
                foreach (var v in w.Variants)
                {
                    // Variants switched off in config are skipped before any clone is made.
                    if (!_enabled[ItemId(w, v)].Value) continue;
                    try { if (AddWeapon(w, v)) ok++; }
                    catch (Exception e) { Log.LogError($"{ItemId(w, v)} failed: {e}"); }
                }
            Log.LogInfo($"EltaTia: runtime recolour made {ArmoryRecolour.Made} texture sets ({ArmoryRecolour.Shared} shared); size-based attack speed on {ArmoryPhysics.SpeedById.Count} items");
            Log.LogInfo($"EltaTia: added {bars} bars, {gems} gems/crystals and {ok} weapon variants. Console: ga_list");
            // Armour goes last, after the summary lines, so its own count is logged separately by
            // AddArmor.
            try { AddArmor(); } catch (Exception e) { Log.LogError($"armour failed: {e}"); }
        }

        // --- gold: ore/nugget/bar items, smelter bar recipe,
        // Forge coin recipes, and the new world vein
        GameObject AddGoldItem(string id, string token, string[] clones, string tex, float scale,
                               float weight, int stack)
        {
            // Uses the first clone candidate that exists as a vanilla prefab, so a fallback source
            // still gives a working item.
            var src = clones.FirstOrDefault(c => PrefabManager.Instance.GetPrefab(c));
            if (src == null) { Log.LogWarning($"{id}: none of {string.Join("/", clones)} found, skipped"); return null; }
            var ci = new CustomItem(id, src, new ItemConfig
            {
                Name = "$" + token, Description = "$" + token + "_desc",
                Icon = LoadSprite(token + ".png")
            });
            if (!ci.ItemPrefab) return null;
            // The first candidate is taken to already look right and keeps a white tint; a
            // fallback source is tinted gold so it still reads as gold.
            Recolour(ci.ItemPrefab, GoldTex(tex), src == clones[0] ? Color.white : new Color(1f, .82f, .30f));
            // Only direct children are scaled, not the root, e.g. the nugget's 0.5 halves each
            // child's size.
            if (scale != 1f) foreach (Transform t in ci.ItemPrefab.transform) t.localScale *= scale;
            var d = ci.ItemDrop.m_itemData.m_shared;
            // Zero or negative weight and stack mean keep the cloned item's value.
            if (weight > 0f) d.m_weight = weight;
            if (stack > 0) d.m_maxStackSize = stack;
            // Every gold item is marked not teleportable, whatever its source allowed.
            d.m_teleportable = false;
            ItemManager.Instance.AddItem(ci); AddedIds.Add(id);
            return ci.ItemPrefab;
        }

        void AddGold()
        {
            if (!_goldOn.Value) return;
            // Ore and nugget prefabs are kept in fields because AddGoldVeins and AddNuggetShare
            // need them; both do nothing while these are null.
            _goldOrePrefab = AddGoldItem("GA_GoldOre", "ga_goldore", new[] { "CopperOre", "TinOre" }, "ga_goldore_albedo.png", 1f, 0f, 0);
            _nuggetPrefab = AddGoldItem("GA_GoldNugget", "ga_goldnugget", new[] { "GoldOre", "CopperOre" }, "ga_goldnugget_albedo.png", .5f, 1f, 50);
            AddGoldItem("GA_GoldBar", "ga_goldbar", new[] { "Gold", "Bronze" }, "ga_goldbar_albedo.png", 1f, 0f, 0);
            // The smelter turns gold ore into gold bars, one for one.
            ItemManager.Instance.AddItemConversion(new CustomItemConversion(
                new SmelterConversionConfig { Station = "smelter", FromItem = "GA_GoldOre", ToItem = "GA_GoldBar" }));
            // The three Forge recipes use the configured amounts, e.g. with the defaults one bar
            // gives 25 coins, one nugget gives 5, and 5 nuggets make one bar.
            AddForgeRecipe("Recipe_GA_CoinsFromBar", "Coins", _coinsPerBar.Value, ("GA_GoldBar", 1));
            AddForgeRecipe("Recipe_GA_CoinsFromNugget", "Coins", _coinsPerNugget.Value, ("GA_GoldNugget", 1));
            AddForgeRecipe("Recipe_GA_GoldBarFromNuggets", "GA_GoldBar", 1, ("GA_GoldNugget", _nuggetsPerBar.Value));
            Log.LogInfo($"EltaTia, gold: items + smelter + coin recipes added (bar -> {_coinsPerBar.Value} coins, nugget -> {_coinsPerNugget.Value})");
        }

        // Only the ore-looking materials of a vein get the gold look
        static bool OreLooking(Material m)
        {
            // Material name and main texture name are joined and searched in lower case, so a
            // match in either one counts.
            string s = (m.name + " " + (m.mainTexture ? m.mainTexture.name : "")).ToLowerInvariant();
            // Any name containing "tin", "copper", "silver" or "ore" counts, so ore-named
            // materials of any metal get the gold look.
            return s.Contains("tin") || s.Contains("copper") || s.Contains("silver") || s.Contains("ore");
        }
        /// <summary>
        /// Collects every drop table on a vein, including inactive children, from the three
        /// component types a rock can carry.
        /// </summary>
        static List<DropTable> DropTables(GameObject go)
        {
            var r = new List<DropTable>();
            foreach (var mr in go.GetComponentsInChildren<MineRock5>(true)) if (mr.m_dropItems != null) r.Add(mr.m_dropItems);
            foreach (var mr in go.GetComponentsInChildren<MineRock>(true)) if (mr.m_dropItems != null) r.Add(mr.m_dropItems);
            foreach (var d in go.GetComponentsInChildren<DropOnDestroyed>(true)) if (d.m_dropWhenDestroyed != null) r.Add(d.m_dropWhenDestroyed);
            return r;
        }
        void AddNuggetShare(GameObject vein, string ore, float share)
        {
            // A nugget share of zero or less switches nuggets off for this ore; nothing is added
            // while the nugget prefab is missing.
            if (!_nuggetPrefab || share <= 0f) return;
            foreach (var dt in DropTables(vein))
            {
                if (!dt.m_drops.Any(d => d.m_item && d.m_item.name == ore)) continue;   // only tables that drop this ore
                if (dt.m_drops.Any(d => d.m_item == _nuggetPrefab)) continue;           // already in the table
                // Weight is set so the nugget gets the wanted share of the new total. With
                // existing weights summing to 10 and share 0.02 it gets 10 × 0.02 / 0.98 ≈ 0.204,
                // and 0.204 / 10.204 = 0.02. The formula only holds for shares below 1.
                float sum = dt.m_drops.Sum(d => d.m_weight);
                dt.m_drops.Add(new DropTable.DropData { m_item = _nuggetPrefab, m_stackMin = 1, m_stackMax = 1,
                    m_weight = sum * share / (1f - share) });                            // share of the chances after the add
            }
        }

        void AddGoldVeins()
        {
            // Runs once: it unsubscribes itself before anything else.
            ZoneManager.OnVanillaVegetationAvailable -= AddGoldVeins;
            if (!_goldOn.Value) return;
            // Null when the file is missing; Recolour then keeps each material's texture and only
            // tints it.
            var tex = GoldTex("ga_goldvein_albedo.png");
            foreach (var v in Veins) try
            {
                var veg = ZoneManager.Instance.GetZoneVegetation(v.Clone);
                var vanilla = veg != null ? veg.m_prefab : PrefabManager.Instance.GetPrefab(v.Clone);
                if (!vanilla) { Log.LogWarning("gold: vanilla vein " + v.Clone + " not found"); continue; }
                // Nuggets go into the vanilla vein's tables even when gold veins are off; only
                // _goldOn and the nugget share decide this.
                AddNuggetShare(vanilla, v.Ore, _nuggetChance[v.Ore].Value);
                // A vein is cloned only when veins are on, its density is positive, the vein is a
                // known vegetation entry and the gold ore item exists; a prefab found only through
                // PrefabManager gets nuggets but no gold vein.
                if (!_goldVeins.Value || _goldDensity[v.Id].Value <= 0f || veg == null || !_goldOrePrefab) continue;
                var vein = PrefabManager.Instance.CreateClonedPrefab(v.Id, vanilla);
                // Only ore-looking materials are recoloured, so the rock around the ore keeps its
                // vanilla look.
                Recolour(vein, tex, new Color(1f, .80f, .28f), OreLooking);
                foreach (var dt in DropTables(vein))
                    foreach (var d in dt.m_drops.ToList())
                        if (d.m_item && d.m_item.name == v.Ore) { dt.m_drops.Remove(d);
                            // Each ore drop becomes a gold ore drop with the same weight and half
                            // the maximum stack, at least 1, e.g. a max of 5 gives 2 and a max of
                            // 1 stays 1.
                            dt.m_drops.Add(new DropTable.DropData { m_item = _goldOrePrefab, m_stackMin = 1,
                                m_stackMax = Mathf.Max(1, d.m_stackMax / 2), m_weight = d.m_weight }); }
                // Max per zone is the vanilla max times the density, floored at 0.02, e.g. a
                // vanilla max of 2 at density 0.05 gives 0.1, while 1 at 0.01 gives 0.02. Min 0
                // and groups of one keep veins lone and sparse.
                var cfg = new VegetationConfig(veg) { Min = 0f, Max = Mathf.Max(.02f, veg.m_max * _goldDensity[v.Id].Value),
                    GroupSizeMin = 1, GroupSizeMax = 1 };
                // Only zones generated after this registration can contain the new vein.
                ZoneManager.Instance.AddCustomVegetation(new CustomVegetation(vein, false, cfg));
                Log.LogInfo($"gold: {v.Id} from {v.Clone}, max {cfg.Max:0.###} per zone (vanilla {veg.m_max})");
            } catch (Exception e) { Log.LogError($"gold vein {v.Id} failed: {e}"); }
        }

        static bool ItemExists(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            // Any "GA_" name is taken as present without a lookup, because this mod's items may
            // register after the recipe that needs them.
            if (name.StartsWith("GA_")) return true;   // our own items register after this check
            // Unity's bool conversion of the prefab: false when no vanilla prefab has this name.
            return PrefabManager.Instance.GetPrefab(name);
        }

        RequirementConfig[] Requirements(string id, Variant v)
        {
            var list = new List<RequirementConfig>();
            // A requirement whose item is missing switches to its fallback, or is dropped with a
            // warning when the fallback is missing too.
            foreach (var r in v.Reqs)
            {
                string item = r.Item;
                if (!ItemExists(item))
                {
                    if (!ItemExists(r.Fallback))
                    { Log.LogWarning($"{id}: requirement {item} not found and no fallback, dropped"); continue; }
                    Log.LogWarning($"{id}: requirement {item} not found, using {r.Fallback}");
                    item = r.Fallback;
                }
                // Requirements that resolve to the same item are merged, e.g. a fallback equal to
                // another listed item sums both amounts and per-level amounts into one slot.
                var dup = list.FirstOrDefault(x => x.Item == item);
                if (dup != null) { dup.Amount += r.Amount; dup.AmountPerLevel += r.PerLevel; }
                else list.Add(new RequirementConfig(item, r.Amount, r.PerLevel, true));
            }
            return list.ToArray();
        }

        bool AddWeapon(WeaponDef w, Variant v)
        {
            string id = ItemId(w, v);
            string texPrefix = w.Key + "_" + v.Id + "_";
            // A variant uses the runtime recolour path when it has a recolour entry and its weapon
            // ships a key texture; then its own albedo file is not required.
            bool recoloured = ArmoryRecolour.VariantMats.ContainsKey(id) && AssetFiles.Exists(w.Key + "_key.png");
            // The model .obj is always required; the variant albedo is required only outside the
            // recolour path.
            if (!AssetFiles.Exists(w.Key + ".obj") ||
                (!recoloured && !AssetFiles.Exists(texPrefix + "albedo.png")))
            {
                Log.LogWarning($"{id}: assets missing in {_assets}, skipped");
                return false;
            }
            var cfg = new ItemConfig
            {
                Name = "$" + Token(w, v),
                Description = "$" + Token(w, v) + "_desc",
                CraftingStation = ArmoryData.StationId(v.Station),
                MinStationLevel = v.StationLevel,
                Icon = LoadSprite(w.Key + "_" + v.Id + ".png"),
                Requirements = Requirements(id, v)
            };
            // The item is cloned from the vanilla stat source, so every stat not changed below is
            // inherited from it.
            var ci = new CustomItem(id, v.StatSource, cfg);
            if (!ci.ItemPrefab) { Log.LogWarning($"{id}: clone of {v.StatSource} failed"); return false; }
            // Visuals are swapped before stats; neither step depends on the other.
            SwapVisual(ci.ItemPrefab, w, texPrefix, id);
            ApplyStats(ci.ItemDrop.m_itemData.m_shared, v, _dmg[id].Value);
            try
            {
                // The class fit scale goes into the physics step, so a model drawn larger also
                // counts as larger there.
                ArmoryPhysics.Apply(id, w.Key, v.StatSource, v.Primary, ci.ItemDrop.m_itemData.m_shared, FitScale[w.Class].Value);
            }
            catch (Exception e) { Log.LogWarning($"{id}: physics skipped: {e.Message}"); }
            ItemManager.Instance.AddItem(ci);
            AddedIds.Add(id);
            return true;
        }

        /// <summary>
        /// Depth-first search by exact name, the transform itself first; returns the first match or
        /// null.
        /// </summary>
        static Transform FindDeep(Transform t, string name)
        {
            if (t.name == name) return t;
            foreach (Transform c in t)
            {
                var r = FindDeep(c, name);
                if (r) return r;
            }
            return null;
        }

        void SwapVisual(GameObject prefab, WeaponDef w, string texPrefix, string id = null)
        {
            // Models go under the "attach" child that the game moves with the hand, or under the
            // prefab root when there is none.
            var attach = FindDeep(prefab.transform, "attach") ?? prefab.transform;
            Material template = null;
            // Every vanilla renderer under attach is hidden, and the first material found becomes
            // the template for the new one.
            foreach (var mr in attach.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (!template && mr.sharedMaterial) template = mr.sharedMaterial;
                mr.enabled = false;
            }
            foreach (var smr in attach.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                if (!template && smr.sharedMaterial) template = smr.sharedMaterial;
                smr.enabled = false;
            }
            var go = new GameObject("ga_model");
            // The new model takes the attach layer so it renders and collides like the vanilla
            // model it replaces.
            go.layer = attach.gameObject.layer;
            go.transform.SetParent(attach, false);
            var mesh = GetMesh(w.Key);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial =
                MakeMaterial(template, texPrefix, w.Key, id);
            // Fit is applied right away so the prefab carries the class fit; the transform is also
            // recorded so the fit can be reapplied later.
            ApplyFit(go.transform, w.Class);
            if (!ModelsByClass.TryGetValue(w.Class, out var lst)) lst = ModelsByClass[w.Class] = new List<Transform>();
            lst.Add(go.transform);
            // Put the trail tip at the far end of our mesh bounds.
            var tip = FindDeep(attach, "tip");
            // The tip moves only when it sits directly under a "trail" parent and the mesh loaded;
            // its z becomes 95% of the mesh's largest z, while x and y stay as they were.
            if (tip && tip.parent && tip.parent.name == "trail" && mesh)
                tip.localPosition = new Vector3(tip.localPosition.x, tip.localPosition.y,
                                                mesh.bounds.max.z * 0.95f);
        }

        internal void ApplyFit(Transform t, string cls)
        {
            // All three values overwrite the transform rather than adding to it, so reapplying
            // after a config change gives the same result.
            t.localRotation = Quaternion.Euler(FitRot[cls].Value);
            t.localPosition = FitOffset[cls].Value;
            t.localScale = Vector3.one * FitScale[cls].Value;
        }

        Mesh GetMesh(string key)
        {
            // The mesh is built once per key; a later variant of the same key gets the same Mesh.
            if (_meshes.TryGetValue(key, out var m)) return m;
            m = AssetFiles.LoadMesh(key + ".obj");
            m.name = "ga_" + key;
            _meshes[key] = m;
            return m;
        }

        /// <summary>
        /// Runtime recolour comes first: when the variant has recolour entries and Make succeeds,
        /// the generated maps plus the weapon's shared normal map are used. Otherwise the
        /// per-variant albedo, normal and metal files load, and emission only if its file exists.
        /// </summary>
        Material MakeMaterial(Material template, string prefix, string key = null, string id = null)
        {
            if (key != null && id != null && ArmoryRecolour.VariantMats.TryGetValue(id, out var mats)
                && ArmoryRecolour.Make(_assets, key, mats, _pointFilter.Value, _compress.Value,
                                       out var alb, out var met, out var em))
                return Finish(template, prefix, alb, LoadTexture(key + "_normal.png", true), met, em);
            return Finish(template, prefix, LoadTexture(prefix + "albedo.png", false),
                LoadTexture(prefix + "normal.png", true), LoadTexture(prefix + "metal.png", true),
                AssetFiles.Exists(prefix + "emission.png") ? LoadTexture(prefix + "emission.png", false) : null);
        }

        Material Finish(Material template, string prefix, Texture2D alb, Texture2D nrm,
                        Texture2D metal, Texture2D em)
        {
            // The game shader is preferred; the template is cloned to keep its other settings, and
            // Standard is the shader only when neither a template nor the game shader exists.
            var shader = Shader.Find("Custom/Creature");
            var m = template ? new Material(template)
                             : new Material(shader ? shader : Shader.Find("Standard"));
            // A cloned template may use another shader, so it is forced onto the game shader when
            // that shader exists.
            if (shader && m.shader != shader) m.shader = shader;
            m.name = "ga_" + prefix.TrimEnd('_');
            // White colour leaves the albedo texture's colours as they are.
            m.color = Color.white;
            m.mainTexture = alb;
            SetTex(m, "_BumpMap", nrm, "_NORMALMAP");
            SetTex(m, "_MetallicGlossMap", metal, "_METALLICGLOSSMAP");
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 1f);
            if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", 0.25f);
            if (m.HasProperty("_MetalColor")) m.SetColor("_MetalColor", Color.white);
            if (m.HasProperty("_EmissionMap")) m.SetTexture("_EmissionMap", em);
            // Emission is switched on only when an emission texture exists; otherwise the colour
            // goes black and the keyword off, so a template's emission does not carry over.
            if (m.HasProperty("_EmissionColor")) m.SetColor("_EmissionColor", em ? Color.white : Color.black);
            if (em) m.EnableKeyword("_EMISSION"); else m.DisableKeyword("_EMISSION");
            // These template textures are cleared so vanilla detail or occlusion maps don't show
            // on the new model.
            string[] unused = { "_StyleTex", "_DetailAlbedoMap", "_DetailNormalMap", "_OcclusionMap" };
            foreach (var p in unused) if (m.HasProperty(p)) m.SetTexture(p, null);
            return m;
        }

        /// <summary>
        /// Does nothing on materials without the property; the keyword is enabled only for a
        /// non-null texture and is never disabled here.
        /// </summary>
        static void SetTex(Material m, string prop, Texture2D t, string keyword)
        {
            if (!m.HasProperty(prop)) return;
            m.SetTexture(prop, t);
            if (t) m.EnableKeyword(keyword);
        }

        /// <summary>
        /// Multiplies every damage channel by k, e.g. k = 1.2 turns 40 slash and 10 chop into 48
        /// and 12.
        /// </summary>
        static void Scale(ref HitData.DamageTypes d, float k)
        {
            d.m_damage *= k; d.m_blunt *= k; d.m_slash *= k; d.m_pierce *= k; d.m_chop *= k;
            d.m_pickaxe *= k; d.m_fire *= k; d.m_frost *= k; d.m_lightning *= k; d.m_poison *= k; d.m_spirit *= k;
        }

        // Move part of the vanilla slash+pierce+blunt to elements.
        // Keeps the per-hit total intact (HitData.GetTotalDamage sums all
        // channels), so a '+0.10 fire' variant hits at the same total.
        static void Share(ref HitData.DamageTypes d, float fire, float frost,
                          float poison = 0f, float lightning = 0f, float spirit = 0f)
        {
            // Elements are taken as fractions of the physical total and added, while each physical
            // channel is cut to keep. With 50 slash and fire 0.10, keep is 0.9, giving 45 slash
            // and 5 fire. Past a total share of 0.8 keep stays at 0.2, so the hit total grows:
            // shares of 1.0 on 50 slash give 10 slash plus 50 elemental.
            float phys = d.m_blunt + d.m_slash + d.m_pierce;
            float total = fire + frost + poison + lightning + spirit;
            // A weapon with no physical damage, or a variant with no element share, is left
            // unchanged.
            if (phys <= 0f || total <= 0f) return;
            float keep = Mathf.Max(0.2f, 1f - total);   // never strand the physical part near zero
            d.m_blunt *= keep; d.m_slash *= keep; d.m_pierce *= keep;
            d.m_fire += phys * fire; d.m_frost += phys * frost;
            d.m_poison += phys * poison; d.m_lightning += phys * lightning; d.m_spirit += phys * spirit;
        }

        static void ApplyStats(ItemDrop.ItemData.SharedData s, Variant v, float dmg)
        {
            // Head and per-level damages are structs, copied out, changed and written back
            // together below.
            var hdr = s.m_damages; Scale(ref hdr, dmg);
            var per = s.m_damagesPerLevel; Scale(ref per, dmg);
            // NoSpirit removes spirit damage that came from the vanilla source after scaling,
            // before any element is shared in.
            if (v.NoSpirit) { hdr.m_spirit = 0f; per.m_spirit = 0f; }
            float fire = v.FireShare, frost = v.FrostShare, poison = 0f, lightning = 0f, spirit = 0f;
            // The variant's named element adds to its fixed fire and frost shares; an unknown or
            // empty element adds nothing.
            switch (v.Element)
            {
                case "fire": fire += v.ElementShare; break;
                case "frost": frost += v.ElementShare; break;
                case "poison": poison += v.ElementShare; break;
                case "lightning": lightning += v.ElementShare; break;
                case "spirit": spirit += v.ElementShare; break;
            }
            // Sharing is applied to the per-level damages too, so upgrades keep the same elemental
            // split.
            Share(ref hdr, fire, frost, poison, lightning, spirit);
            Share(ref per, fire, frost, poison, lightning, spirit);
            s.m_damages = hdr; s.m_damagesPerLevel = per;
            // Durability and weight are multipliers on the cloned values, not absolute values.
            s.m_maxDurability *= v.Durability;
            s.m_durabilityPerLevel *= v.Durability;
            s.m_weight *= v.Weight;
            // A negative tool tier keeps the source's tier.
            if (v.ToolTier >= 0) s.m_toolTier = v.ToolTier;
            // Shields scale block power by the same damage multiplier.
            if (s.m_itemType == ItemDrop.ItemData.ItemType.Shield)
            {
                s.m_blockPower *= dmg;
                s.m_blockPowerPerLevel *= dmg;
            }
        }

        Texture2D LoadTexture(string file, bool linear)
        {
            if (_tex.TryGetValue(file, out var t)) return t;
            var path = Path.Combine(_assets, file);
            // A missing file logs and returns null without caching, so a later call checks again.
            if (!AssetFiles.Exists(path)) { Log.LogWarning($"missing {path}"); return null; }
            // Linear is for normal and metal maps, which hold data, not colour.
            t = new Texture2D(2, 2, TextureFormat.RGBA32, true, linear) { name = "ga_" + file };
            AssetFiles.LoadImage(t, path);
            t.filterMode = _pointFilter.Value ? FilterMode.Point
                                              : FilterMode.Bilinear;
            t.anisoLevel = 1;
            bool c = _compress.Value && !linear;   // keep normal maps at full quality
            if (c) t.Compress(true);               // DXT ~4x less memory
            // After compression, mipmaps are not rebuilt; the texture is then made non-readable,
            // which frees its CPU copy.
            t.Apply(!c, true);
            _tex[file] = t;
            return t;
        }

        Sprite LoadSprite(string file)
        {
            // Icons are not cached; each call loads a new texture without mipmaps and makes a
            // sprite with a centred pivot over the whole image.
            var path = Path.Combine(_assets, file);
            if (!AssetFiles.Exists(path)) { Log.LogWarning($"missing icon {path}"); return null; }
            var t = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = "ga_icon_" + file };
            AssetFiles.LoadImage(t, path);
            return Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
        }

        // Armour icon: recoloured from the vanilla icon when no <id>.png is shipped
        // or ArmorLut.RuntimeIcons is on; otherwise the shipped <id>.png.
        readonly Dictionary<string, Sprite> _pieceIcons = new Dictionary<string, Sprite>();
        /// <summary>
        /// Results are cached per piece id, null included, so a failed icon is not retried.
        /// </summary>
        Sprite PieceIcon(ArmorPieceDef p)
        {
            if (_pieceIcons.TryGetValue(p.Id, out var cached)) return cached;
            bool shipped = AssetFiles.Exists(p.Id + ".png");
            Sprite s = null;
            // A recolour is tried from the first icon of the vanilla base item; the shipped file
            // is used only when that gives no sprite.
            if (!shipped || ArmorLut.RuntimeIcons.Value)
            {
                var baseGo = PrefabManager.Cache.GetPrefab<GameObject>(p.Base);
                var sprites = baseGo ? baseGo.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_icons : null;
                if (sprites != null && sprites.Length > 0)
                    s = ArmorLut.Icon(sprites[0], p.Textures.Select(t => t.Item2), p.Id);
            }
            if (!s && shipped) s = LoadSprite(p.Id + ".png");
            _pieceIcons[p.Id] = s;
            return s;
        }

        /// <summary>
        /// Every material slot, or each one the filter accepts, is replaced by a tinted copy, so
        /// shared vanilla materials stay untouched.
        /// </summary>
        static void Recolour(GameObject root, Texture2D tex, Color tint,
                             Func<Material, bool> which = null)
        {
            foreach (var r in root.GetComponentsInChildren<Renderer>(true))
            {
                // The array is edited and assigned back, since changing the returned copy alone
                // would not reach the renderer.
                var ms = r.sharedMaterials;
                for (int i = 0; i < ms.Length; i++)
                {
                    if (!ms[i]) continue;                   // null slot -> left alone
                    if (which != null && !which(ms[i])) continue;
                    var m = new Material(ms[i]); m.name = ms[i].name + "_gagold";
                    if (tex) m.mainTexture = tex;
                    m.color = tint;
                    // Materials with a metal colour get the tint there too, so the metallic
                    // highlights match.
                    if (m.HasProperty("_MetalColor")) m.SetColor("_MetalColor", tint);
                    ms[i] = m;
                }
                r.sharedMaterials = ms;
            }
        }

        Texture2D GoldTex(string file)
            => AssetFiles.Exists(file) ? LoadTexture(file, false) : null;

        /// <summary>
        /// A gem needs its own .obj model; its icon is optional and only warns when missing.
        /// </summary>
        bool AddGem(GemDef g)
        {
            if (!AssetFiles.Exists(g.Key + ".obj")) { Log.LogWarning($"{g.Item}: assets missing, skipped"); return false; }
            var cfg = new ItemConfig { Name = "$ga_" + g.Key, Description = "$ga_" + g.Key + "_desc",
                Icon = LoadSprite(g.Key + ".png") };
            var ci = new CustomItem(g.Item, g.Clone, cfg);
            if (!ci.ItemPrefab) { Log.LogWarning($"{g.Item}: clone of {g.Clone} failed"); return false; }
            var s = ci.ItemDrop.m_itemData.m_shared;
            s.m_weight = g.Weight;
            s.m_maxStackSize = g.Stack;
            // Our model sits at the bounds centre of the first vanilla mesh
            Vector3 c = Vector3.zero; Material template = null; bool first = true;
            // Only the first mesh renderer sets the centre and template; every mesh renderer is
            // hidden.
            foreach (var r in ci.ItemPrefab.GetComponentsInChildren<Renderer>(true))
            {
                if (!(r is MeshRenderer || r is SkinnedMeshRenderer)) continue;
                if (first)
                {
                    // The mesh bounds centre is moved from renderer space into prefab space; a
                    // skinned renderer has no MeshFilter, so the centre stays at the origin.
                    if (r.GetComponent<MeshFilter>() is MeshFilter mf && mf.sharedMesh)
                        c = ci.ItemPrefab.transform.InverseTransformPoint(r.transform.TransformPoint(mf.sharedMesh.bounds.center));
                    template = r.sharedMaterial; first = false;
                }
                r.enabled = false;   // hide the vanilla renderers
            }
            var geo = new GameObject("ga_model"); geo.layer = ci.ItemPrefab.layer;
            geo.transform.SetParent(ci.ItemPrefab.transform, false);
            geo.transform.localPosition = c;
            geo.AddComponent<MeshFilter>().sharedMesh = GetMesh(g.Key);
            geo.AddComponent<MeshRenderer>().sharedMaterial = MakeMaterial(template, g.Key + "_");
            ItemManager.Instance.AddItem(ci); AddedIds.Add(g.Item);
            // Drops are added only after the item is registered, and only when gem drops are
            // switched on.
            if (_gemDrops.Value) AddDrops(g, ci.ItemPrefab);
            return true;
        }

        static void AddDrops(GemDef g, GameObject itemPrefab)
        {
            foreach (var dr in g.Drops)
            {
                // Missing creatures or creatures without a CharacterDrop are skipped with a
                // warning, not a failure.
                var go = PrefabManager.Instance.GetPrefab(dr.Creature);
                var cd = go ? go.GetComponent<CharacterDrop>() : null;
                if (!cd) { Log.LogWarning($"{g.Item}: creature {dr.Creature} (or its CharacterDrop) not found, drop not added"); continue; }
                // Matching is by prefab name, so a second run does not add the same gem twice to
                // one creature.
                if (cd.m_drops.Any(x => x.m_prefab && x.m_prefab.name == itemPrefab.name)) continue;   // already there
                // Drop amounts do not grow with creature level, and a drop is not limited to one
                // per player.
                cd.m_drops.Add(new CharacterDrop.Drop { m_prefab = itemPrefab, m_amountMin = dr.Min, m_amountMax = dr.Max,
                    m_chance = dr.Chance, m_onePerPlayer = false, m_levelMultiplier = false });
                Log.LogInfo($"{g.Item}: drop added to {dr.Creature} ({dr.Chance:P0}, {dr.Min}-{dr.Max})");
            }
        }

        bool AddBar(MetalDef m)
        {
            var cfg = new ItemConfig
            {
                Name = "$ga_bar_" + m.Id,
                Description = "$ga_bar_" + m.Id + "_desc",
                CraftingStation = ArmoryData.StationId(m.BarStation),
                MinStationLevel = m.BarStationLevel,
                Amount = m.BarAmount,
                Icon = LoadSprite("bar_" + m.Id + ".png"),
                Requirements = m.BarRecipe.Select(r => new RequirementConfig(r.Item, r.Amount, 0, true)).ToArray()
            };
            // Bars clone the vanilla bronze bar, so weight, stack and value come from it.
            var ci = new CustomItem(m.BarItem, "Bronze", cfg);
            if (!ci.ItemPrefab) { Log.LogWarning("clone of Bronze failed"); return false; }
            // Own Material instances, so the vanilla bronze bar keeps its look.
            foreach (var mr in ci.ItemPrefab.GetComponentsInChildren<MeshRenderer>(true))
            {
                var ms = mr.sharedMaterials;
                for (int i = 0; i < ms.Length; i++)
                    if (ms[i])
                    {
                        var m2 = new Material(ms[i]);
                        m2.name = "ga_bar_" + m.Id;
                        m2.color = m.Tint;
                        ms[i] = m2;
                    }
                mr.sharedMaterials = ms;
            }
            ItemManager.Instance.AddItem(ci);
            AddedIds.Add(m.BarItem);
            // Alternate recipes for the same bar.
            int altN = 0;
            // Each alternate recipe makes the same bar at the same station, with names numbered
            // from 1, e.g. "Recipe_X_alt1" and then "Recipe_X_alt2".
            foreach (var alt in m.AltRecipes ?? new (string Item, int Amount)[0][])
                ItemManager.Instance.AddRecipe(new CustomRecipe(new RecipeConfig
                {
                    Name = $"Recipe_{m.BarItem}_alt{++altN}", Item = m.BarItem, Amount = m.BarAmount,
                    CraftingStation = ArmoryData.StationId(m.BarStation), MinStationLevel = m.BarStationLevel,
                    Requirements = alt.Select(r => new RequirementConfig(r.Item, r.Amount, 0, true)).ToArray()
                }));
            return true;
        }

        void BindGoldConfig()
        {
            // These entries are bound in Awake but read only in AddGold and AddGoldVeins, so
            // changes apply after a restart.
            _goldOn = Config.Bind("Gold", "Enabled", true, "Add gold ore / nugget / bar, smelting and coin recipes (job 6 DRAFT).");
            _goldVeins = Config.Bind("Gold", "Veins", true, "Spawn super-rare gold veins in new world zones (clones of the tin, copper and silver veins). Only zones generated after this is on get them.");
            _coinsPerBar = Config.Bind("Gold", "CoinsPerBar", 25, "Coins from 1 gold bar (Forge).");
            _coinsPerNugget = Config.Bind("Gold", "CoinsPerNugget", 5, "Coins from 1 gold nugget (Forge).");
            _nuggetsPerBar = Config.Bind("Gold", "NuggetsPerBar", 5, "Gold nuggets for 1 gold bar (Forge).");
            foreach (var v in Veins)
            {
                _goldDensity[v.Id] = Config.Bind("Gold", v.Id + "_Density", v.DefaultDensity,
                    $"Gold vein density as a fraction of the vanilla {v.Clone} density in the same biome (0 = off).");
                _nuggetChance[v.Ore] = Config.Bind("Gold", "NuggetChance_" + v.Ore, v.DefaultNugget,
                    $"Share of the drops of a normal {v.Clone} that are a gold nugget (0 = off).");
            }
            // Veins are added only once vanilla vegetation exists, because each gold vein copies
            // its vanilla vein's spawn settings.
            ZoneManager.OnVanillaVegetationAvailable += AddGoldVeins;   // vanilla vegetation must be loaded first
        }

        void AddGoldLocalization(Dictionary<string, string> en)
        {
            en["ga_goldore"] = "Gold ore";
            en["ga_goldore_desc"] = "Heavy yellow ore from a rare gold vein. Smelt it. (Renvitro Armory, unofficial mod)";
            en["ga_goldnugget"] = "Gold nugget";
            en["ga_goldnugget_desc"] = "A small lump of gold, found now and then in tin, copper and silver. (Renvitro Armory, unofficial mod)";
            en["ga_goldbar"] = "Gold bar";
            en["ga_goldbar_desc"] = "Soft, bright and worth a lot. Coins, or a little gilding for a fine weapon. (Renvitro Armory, unofficial mod)";
            foreach (var v in Veins)
                en[v.Id.ToLowerInvariant()] = "Gold vein";
        }

        /// <summary>
        /// Registers a Forge recipe at level 1; each requirement tuple becomes a slot with no
        /// per-level cost.
        /// </summary>
        internal static void AddForgeRecipe(string name, string item, int amount, params (string Item, int Amount)[] req)
        {
            ItemManager.Instance.AddRecipe(new CustomRecipe(new RecipeConfig
            {
                Name = name, Item = item, Amount = amount,
                CraftingStation = "forge", MinStationLevel = 1,
                Requirements = req.Select(q => new RequirementConfig(q.Item, q.Amount, 0, true)).ToArray()
            }));
        }

        // --- armour sets ---
        void BindArmorConfig()
        {
            // One switch per set, bound before AddArmor runs; all pieces of a set go in or out
            // together.
            foreach (var s in ArmoryData.ArmorSets)
                _armorSetOn[s.Id] = Config.Bind("Armor", s.Id, true,
                    $"Add the {s.Name} armour set ({s.Pieces.Length} pieces, DRAFT)");
        }

        /// <summary>
        /// Set tokens get a prefix, while piece tokens are just the piece id in lower case.
        /// </summary>
        static string SetToken(ArmorSetDef s) { return "ga_armorset_" + s.Id.ToLowerInvariant(); }
        static string PieceToken(ArmorPieceDef p) { return p.Id.ToLowerInvariant(); }

        void AddArmorLocalization(Dictionary<string, string> en)
        {
            foreach (var s in ArmoryData.ArmorSets)
            {
                // A set without a bonus adds no lore; an inherited bonus says so; its own bonus
                // shows its name and tooltip.
                string setLore = s.Bonus == null ? ""
                    : s.Bonus.InheritFrom != null ? " Set bonus as the vanilla set it is made from."
                    : " Set: " + s.Bonus.Name + " (" + s.Bonus.Tooltip + ")";
                // The set token shows the bonus name, or the set name when there is no bonus.
                en[SetToken(s)] = s.Bonus?.Name ?? s.Name;
                en[SetToken(s) + "_tooltip"] = s.Bonus?.Tooltip ?? "";
                foreach (var p in s.Pieces)
                {
                    en[PieceToken(p)] = p.Display;
                    en[PieceToken(p) + "_desc"] = s.Lore + setLore + " (Renvitro Armory, unofficial mod)";
                }
            }
        }

        void AddArmor()
        {
            int sets = 0, pieces = 0;
            // Each set and each piece has its own try/catch, so one failing piece does not stop
            // the rest of its set.
            foreach (var s in ArmoryData.ArmorSets) if (_armorSetOn[s.Id].Value)
                try
                {
                    var se = MakeSetEffect(s);
                    int n = 0;
                    foreach (var p in s.Pieces)
                        try { if (AddArmorPiece(s, p, se)) { n++; pieces++; } }
                        catch (Exception e) { Log.LogError($"{p.Id} failed: {e}"); }
                    // A set counts as added when at least one of its pieces was added.
                    if (n > 0) sets++;
                }
                catch (Exception e) { Log.LogError($"armour set {s.Id} failed: {e}"); }
            Log.LogInfo($"EltaTia: added {pieces} armour pieces in {sets} sets.");
        }

        // All pieces of a set share one effect instance. A set that inherits
        // takes the effect of the vanilla item it names.
        StatusEffect MakeSetEffect(ArmorSetDef s)
        {
            // Returns null when the set has no bonus, or when the inherited item carries no set
            // effect; pieces then get no set at all.
            var b = s.Bonus;
            if (b == null) return null;
            if (b.InheritFrom != null)
            {
                var src = PrefabManager.Instance.GetPrefab(b.InheritFrom);
                var eff = src ? src.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_setStatusEffect : null;
                if (!eff) Log.LogWarning($"{s.Id}: no set effect on {b.InheritFrom}, set has no bonus");
                return eff;
            }
            // A new stat effect is built from the bonus fields, named by the set token so its name
            // and tooltip resolve.
            var se = ScriptableObject.CreateInstance<SE_Stats>();
            se.name = "GA_SetEffect_" + s.Id;
            se.m_name = "$" + SetToken(s);
            se.m_tooltip = "$" + SetToken(s) + "_tooltip";
            se.m_swimStaminaUseModifier = b.SwimStamina;
            se.m_swimSpeedModifier = b.SwimSpeed;
            se.m_blockStaminaUseModifier = b.BlockStamina;
            se.m_staminaRegenMultiplier = b.StaminaRegen;
            // Skills and damage modifiers are parsed from enum names; unknown skill names leave
            // that skill unset, and unknown modifier pairs are logged and skipped.
            if (b.Skill != null && Enum.TryParse(b.Skill, out Skills.SkillType sk))
            { se.m_skillLevel = sk; se.m_skillLevelModifier = b.SkillLevel; }
            if (b.Skill2 != null && Enum.TryParse(b.Skill2, out Skills.SkillType sk2))
            { se.m_skillLevel2 = sk2; se.m_skillLevelModifier2 = b.Skill2Level; }
            se.m_mods = new List<HitData.DamageModPair>();
            foreach (var (type, mod) in b.Mods ?? new (string, string)[0])
            {
                if (Enum.TryParse(type, out HitData.DamageType t) && Enum.TryParse(mod, out HitData.DamageModifier mm))
                    se.m_mods.Add(new HitData.DamageModPair { m_type = t, m_modifier = mm });
                else Log.LogWarning($"{s.Id}: unknown damage mod {type}/{mod}");
            }
            // The effect icon comes from the chest piece, or the set's first piece when there is
            // no chest.
            var icon = s.Pieces.FirstOrDefault(p => p.Slot == "chest") ?? s.Pieces[0];
            se.m_icon = PieceIcon(icon);
            // Registered once per set; every piece of the set gets this same instance.
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(se, false));
            return se;
        }

        bool AddArmorPiece(ArmorSetDef s, ArmorPieceDef p, StatusEffect se)
        {
            var cfg = new ItemConfig
            {
                Name = "$" + PieceToken(p), Description = "$" + PieceToken(p) + "_desc",
                CraftingStation = ArmoryData.StationId(p.Station), MinStationLevel = p.StationLevel,
                Icon = PieceIcon(p),
                Requirements = ArmorRequirements(p)
            };
            var ci = new CustomItem(p.Id, p.Base, cfg);
            if (!ci.ItemPrefab) { Log.LogWarning($"{p.Id}: clone of {p.Base} failed"); return false; }
            var sh = ci.ItemDrop.m_itemData.m_shared;
            sh.m_armor = p.Armor;
            sh.m_armorPerLevel = p.ArmorPerLevel;
            // Set name and size are filled only when there is an effect, so a set without a bonus
            // does not count as a set at all.
            sh.m_setName = se ? "ga_" + s.Id : "";
            sh.m_setSize = se ? s.Pieces.Length : 0;
            sh.m_setStatusEffect = se;
            // Retexture: each mapped vanilla texture is rebuilt through the metal LUT,
            // or loaded from our own file.
            var maps = new Dictionary<string, Texture2D>();   // original texture name -> our map
            // Each texture is rebuilt from the vanilla original through the metal LUT, or loaded
            // from a file named by the LUT kind when that gives null; maps are keyed by the
            // original texture's name.
            foreach (var (src, lutKind) in p.Textures)
            {
                var orig = FindTexture(ci.ItemPrefab, sh, src);
                var tex = ArmorLut.Build(orig, lutKind, _compress.Value) ?? LoadArmorTexture(lutKind);
                if (tex) maps[src] = tex;
            }
            // seen maps each source material to its result, so renderers sharing a material share
            // one clone within this piece.
            var seen = new Dictionary<Material, Material>();
            int swapped = 0;
            foreach (var r in ci.ItemPrefab.GetComponentsInChildren<Renderer>(true))
            {
                var ms = r.sharedMaterials; bool dirty = false;
                for (int i = 0; i < ms.Length; i++)
                {
                    var nm = SwapArmorMaterial(ms[i], maps, seen, s.Id);
                    if (nm != ms[i]) { ms[i] = nm; dirty = true; }
                }
                if (dirty) { r.sharedMaterials = ms; swapped++; }
            }
            // The armour material worn on the player gets the same swap as the item's own
            // renderers.
            var nma = SwapArmorMaterial(sh.m_armorMaterial, maps, seen, s.Id);
            if (nma != sh.m_armorMaterial) { sh.m_armorMaterial = nma; swapped++; }
            // Counts changed renderers plus the armour material; a piece with maps but no match is
            // still added, with a warning.
            if (maps.Count > 0 && swapped == 0)
                Log.LogWarning($"{p.Id}: none of our textures matched a texture on {p.Base}");
            ItemManager.Instance.AddItem(ci);
            AddedIds.Add(p.Id);
            return true;
        }

        /// <summary>
        /// Unlike weapon requirements there is no fallback and no merge; a missing item is dropped
        /// with a warning.
        /// </summary>
        RequirementConfig[] ArmorRequirements(ArmorPieceDef p)
        {
            var list = new List<RequirementConfig>();
            foreach (var r in p.Reqs)
            {
                if (!ItemExists(r.Item))
                { Log.LogWarning($"{p.Id}: requirement {r.Item} not found, dropped"); continue; }
                list.Add(new RequirementConfig(r.Item, r.Amount, r.PerLevel, true));
            }
            return list.ToArray();
        }

        /// <summary>
        /// Armour texture files always load as colour with bilinear filtering and are compressed
        /// whenever compression is on, whatever the point-filter setting.
        /// </summary>
        Texture2D LoadArmorTexture(string file)
        {
            if (_armorTex.TryGetValue(file, out var t)) return t;
            var path = Path.Combine(_assets, file);
            if (!AssetFiles.Exists(path)) { Log.LogWarning($"missing {path}"); return null; }
            t = new Texture2D(2, 2, TextureFormat.RGBA32, true, false) { name = "ga_" + file };
            AssetFiles.LoadImage(t, path);
            t.filterMode = FilterMode.Bilinear;
            bool c = _compress.Value;
            if (c) t.Compress(true);
            t.Apply(!c, true);
            _armorTex[file] = t;
            return t;
        }

        /// <summary>
        /// Texture slots searched for a match, both when finding originals and when swapping them.
        /// </summary>
        static readonly string[] SwapProps = { "_MainTex", "_ChestTex", "_LegsTex", "_EmissionMap" };

        // Clone-on-swap: vanilla materials are shared between items, so a swapped
        // texture always goes into a clone, one per set and source material.
        static Material SwapArmorMaterial(Material m, Dictionary<string, Texture2D> map,
                                          Dictionary<Material, Material> done, string setId)
        {
            // Null materials and empty maps return the input; each source material is resolved
            // once, and its result, clone or original, is reused.
            if (!m || map.Count == 0) return m;
            if (done.TryGetValue(m, out var r)) return r;
            Material clone = null;
            foreach (var prop in SwapProps)
            {
                if (!m.HasProperty(prop)) continue;
                var t = m.GetTexture(prop);
                // A slot is swapped when its current texture's name is a key in the map; the clone
                // is made on the first such match.
                if (t && map.TryGetValue(t.name, out var lut))
                {
                    if (!clone)
                        clone = new Material(m) { name = m.name + "_ga_" + setId };
                    clone.SetTexture(prop, lut);
                    // The main colour goes white when the main texture is swapped, so the new map
                    // isn't tinted by the vanilla colour.
                    if (prop == "_MainTex" && clone.HasProperty("_Color")) clone.SetColor("_Color", Color.white);
                }
            }
            done[m] = clone ? clone : m;
            return done[m];
        }

        // Original texture by name from the piece's own renderers, then its armour material.
        static Texture FindTexture(GameObject prefab, ItemDrop.ItemData.SharedData shared, string name)
        {
            // The piece's renderers are searched first, then its armour material; the first
            // texture with that exact name wins, or null when none has it.
            foreach (var r in prefab.GetComponentsInChildren<Renderer>(true))
                foreach (var m in r.sharedMaterials)
                    foreach (var prop in SwapProps)
                        if (m && m.HasProperty(prop))
                        {
                            var t = m.GetTexture(prop);
                            if (t && t.name == name) return t;
                        }
            if (shared.m_armorMaterial)
                foreach (var prop in SwapProps)
                    if (shared.m_armorMaterial.HasProperty(prop))
                    {
                        var t = shared.m_armorMaterial.GetTexture(prop);
                        if (t && t.name == name) return t;
                    }
            return null;
        }
    }
}
