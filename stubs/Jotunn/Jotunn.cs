// Stand-in for Jotunn, the modding library: the plugin itself, its configs and entities, and the
// managers, each keeping what it was given so that the host can show it.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn
{
    /// <summary>
    /// Keeps what plug-ins hand to the Jotunn managers so the host can print it; unlike Jotunn,
    /// whose Main plug-in sets up the managers and the game hooks, Main here does nothing of its
    /// own.
    /// </summary>
    [BepInPlugin(ModGuid, "Jotunn", "2.20.0")]
    public class Main : BaseUnityPlugin
    {
        public const string ModGuid = "com.jotunn.jotunn";
        internal static readonly ManualLogSource Log = new ManualLogSource("Jotunn");
    }
}

namespace Jotunn.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>The object, or a real null when the engine's object is gone.</summary>
        public static T OrNull<T>(this T obj) where T : UnityEngine.Object => obj ? obj : null;
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced, VersionCheckOnly, EveryoneMustHaveMod, ClientMustHaveMod, ServerMustHaveMod }
    public enum VersionStrictness { None, Major, Minor, Patch }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
            EnforceModOnClients = enforceModOnClients;
            EnforceSameVersion = enforceSameVersion;
        }

        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }
    }
}

namespace Jotunn.Configs
{
    public static class CraftingStations
    {
        public const string Workbench = "piece_workbench", Forge = "forge", BlackForge = "blackforge", GaldrTable = "piece_magetable";
    }

    public class RequirementConfig
    {
        public string Item;
        public int Amount, AmountPerLevel;
        public bool Recover;

        public RequirementConfig(string item, int amount, int amountPerLevel = 0, bool recover = false)
        {
            Item = item; Amount = amount; AmountPerLevel = amountPerLevel; Recover = recover;
        }
    }

    public class ItemConfig
    {
        public string Name, Description, CraftingStation;
        public int MinStationLevel = 1, Amount = 1;
        public Sprite Icon;
        public RequirementConfig[] Requirements = new RequirementConfig[0];
    }

    public class RecipeConfig
    {
        public string Name, Item, CraftingStation;
        public int Amount = 1, MinStationLevel = 1;
        public RequirementConfig[] Requirements = new RequirementConfig[0];
    }

    public class SmelterConversionConfig
    {
        public string Station = "smelter", FromItem, ToItem;
    }

    public class VegetationConfig
    {
        public float Min, Max = 10f;
        public int GroupSizeMin = 1, GroupSizeMax = 1;
        public Heightmap.Biome Biome;

        public VegetationConfig() { }

        /// <summary>Takes every setting of a vegetation entry of the game.</summary>
        public VegetationConfig(ZoneSystem.ZoneVegetation v)
        {
            // Only min, max, group sizes and biome are copied, while Jotunn's constructor also
            // takes the entry's other settings.
            Min = v.m_min; Max = v.m_max; GroupSizeMin = v.m_groupSizeMin; GroupSizeMax = v.m_groupSizeMax; Biome = v.m_biome;
        }
    }
}

namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public abstract void Run(string[] args);
    }

    /// <summary>An item cloned from a game prefab, with the config's texts, icon and recipe.</summary>
    public class CustomItem
    {
        public CustomItem(string name, string basePrefabName, ItemConfig config)
        {
            BasePrefabName = basePrefabName;
            ItemPrefab = PrefabManager.Instance.CreateClonedPrefab(name, basePrefabName);
            if (!ItemPrefab) return;
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            ItemDrop.m_itemData.m_dropPrefab = ItemPrefab;
            var shared = ItemDrop.m_itemData.m_shared;
            if (config.Name != null) shared.m_name = config.Name;
            if (config.Description != null) shared.m_description = config.Description;
            if (config.Icon) shared.m_icons = new[] { config.Icon };
            if (config.Requirements.Length > 0)
                Recipe = new CustomRecipe(new RecipeConfig
                {
                    Name = "Recipe_" + name, Item = name, Amount = config.Amount, CraftingStation = config.CraftingStation,
                    MinStationLevel = config.MinStationLevel, Requirements = config.Requirements
                });
        }

        public string BasePrefabName { get; }
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public CustomRecipe Recipe { get; }
    }

    public class CustomRecipe
    {
        public CustomRecipe(RecipeConfig config) { Config = config; }

        public RecipeConfig Config { get; }
        /// <summary>The game's recipe, made once the game's items are there.</summary>
        public Recipe Recipe { get; private set; }

        internal void Resolve()
        {
            var pm = PrefabManager.Instance;
            Recipe = ScriptableObject.CreateInstance<Recipe>();
            Recipe.name = Config.Name;
            Recipe.m_item = pm.GetPrefab(Config.Item)?.GetComponent<ItemDrop>();
            Recipe.m_amount = Config.Amount;
            Recipe.m_craftingStation = Config.CraftingStation == null ? null : pm.GetPrefab(Config.CraftingStation)?.GetComponent<CraftingStation>();
            Recipe.m_minStationLevel = Config.MinStationLevel;
            var reqs = new List<Piece.Requirement>();
            foreach (var r in Config.Requirements)
            {
                var item = pm.GetPrefab(r.Item)?.GetComponent<ItemDrop>();
                if (!item) { Main.Log.LogWarning($"{Config.Name}: requirement {r.Item} not found"); continue; }
                reqs.Add(new Piece.Requirement { m_resItem = item, m_amount = r.Amount, m_amountPerLevel = r.AmountPerLevel, m_recover = r.Recover });
            }
            Recipe.m_resources = reqs.ToArray();
        }
    }

    public class CustomItemConversion
    {
        public CustomItemConversion(SmelterConversionConfig config) { Config = config; }
        public SmelterConversionConfig Config { get; }
    }

    public class CustomStatusEffect
    {
        /// <summary>
        /// fixReference is ignored here; Jotunn uses it to swap mock references for the game's
        /// objects.
        /// </summary>
        public CustomStatusEffect(StatusEffect statusEffect, bool fixReference) { StatusEffect = statusEffect; }
        public StatusEffect StatusEffect { get; }
    }

    public class CustomVegetation
    {
        /// <summary>
        /// fixReference is ignored here as well.
        /// </summary>
        public CustomVegetation(GameObject prefab, bool fixReference, VegetationConfig config)
        {
            Prefab = prefab;
            Vegetation = new ZoneSystem.ZoneVegetation
            {
                m_name = prefab.name, m_prefab = prefab, m_min = config.Min, m_max = config.Max,
                m_groupSizeMin = config.GroupSizeMin, m_groupSizeMax = config.GroupSizeMax, m_biome = config.Biome
            };
        }

        public GameObject Prefab { get; }
        public ZoneSystem.ZoneVegetation Vegetation { get; }
    }

    public class CustomLocalization
    {
        internal readonly Dictionary<string, Dictionary<string, string>> Tables = new Dictionary<string, Dictionary<string, string>>();

        public void AddTranslation(ref string language, Dictionary<string, string> tokenValue)
        {
            if (!Tables.TryGetValue(language, out var table)) Tables[language] = table = new Dictionary<string, string>();
            foreach (var kv in tokenValue) table[kv.Key] = kv.Value;
        }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();
        public static event Action OnVanillaPrefabsAvailable;
        readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        GameObject container;

        /// <summary>Fired by the game's loading once its prefabs exist; then the added items and
        /// recipes go into the game.</summary>
        public static void InvokeOnVanillaPrefabsAvailable()
        {
            OnVanillaPrefabsAvailable?.Invoke();
            ItemManager.Instance.Register();
        }

        public GameObject GetPrefab(string name) =>
            prefabs.TryGetValue(name, out var go) && go ? go : ZNetScene.instance?.GetPrefab(name);

        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            var source = GetPrefab(baseName);
            if (!source) { Main.Log.LogError($"Failed to clone {baseName} as {name}: not found"); return null; }
            return CreateClonedPrefab(name, source);
        }

        /// <summary>A copy kept inactive out of the world, named and known by that name.</summary>
        public GameObject CreateClonedPrefab(string name, GameObject source)
        {
            if (!container) { container = new GameObject("Prefabs"); container.SetActive(false); }
            var clone = UnityEngine.Object.Instantiate(source, container.transform, false);
            clone.name = name;
            prefabs[name] = clone;
            return clone;
        }

        public static class Cache
        {
            /// <summary>
            /// Looks only among prefabs known by name, taking the object itself or its component of
            /// type T; Jotunn's cache searches all loaded objects of that type by name.
            /// </summary>
            public static T GetPrefab<T>(string name) where T : UnityEngine.Object
            {
                var go = Instance.GetPrefab(name).OrNull();
                return go as T ?? (go ? go.GetComponent<T>() : null);
            }
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();
        public readonly List<CustomItem> Items = new List<CustomItem>();
        public readonly List<CustomRecipe> Recipes = new List<CustomRecipe>();
        public readonly List<CustomItemConversion> ItemConversions = new List<CustomItemConversion>();
        public readonly List<CustomStatusEffect> StatusEffects = new List<CustomStatusEffect>();

        public bool AddItem(CustomItem item)
        {
            if (!item.ItemPrefab || Items.Any(i => i.ItemPrefab.name == item.ItemPrefab.name))
            { Main.Log.LogWarning("Item " + item.ItemPrefab?.name + " not added: missing or already there"); return false; }
            Items.Add(item);
            if (item.Recipe != null) AddRecipe(item.Recipe);
            return true;
        }

        /// <summary>
        /// Always adds the recipe and returns true, even for a repeat; Jotunn refuses a recipe that
        /// was already added.
        /// </summary>
        public bool AddRecipe(CustomRecipe recipe) { Recipes.Add(recipe); return true; }
        public bool AddItemConversion(CustomItemConversion conversion) { ItemConversions.Add(conversion); return true; }
        public bool AddStatusEffect(CustomStatusEffect effect) { StatusEffects.Add(effect); return true; }

        /// <summary>
        /// Only makes the recipe objects; unlike Jotunn, no item, recipe, conversion or status
        /// effect is added to the game's item database.
        /// </summary>
        internal void Register()
        {
            foreach (var r in Recipes) r.Resolve();
        }
    }

    public class ZoneManager
    {
        public static ZoneManager Instance { get; } = new ZoneManager();
        public static event Action OnVanillaVegetationAvailable;
        public readonly List<CustomVegetation> Vegetations = new List<CustomVegetation>();

        /// <summary>Fired by the game's loading once its zone vegetation exists.</summary>
        public static void InvokeOnVanillaVegetationAvailable() => OnVanillaVegetationAvailable?.Invoke();

        public ZoneSystem.ZoneVegetation GetZoneVegetation(string name) =>
            ZoneSystem.instance.m_vegetation.Find(v => v.m_prefab && v.m_prefab.name == name);

        public bool AddCustomVegetation(CustomVegetation vegetation)
        {
            Vegetations.Add(vegetation);
            // The entry goes into the zone system at once, so ZoneSystem.instance must exist here;
            // Jotunn only lists it and adds it when the game sets up its zone vegetation.
            ZoneSystem.instance.m_vegetation.Add(vegetation.Vegetation);
            return true;
        }
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();
        readonly CustomLocalization localization = new CustomLocalization();

        public CustomLocalization GetLocalization() => localization;

        /// <summary>The English text of a "$token", or the word itself when there is none.</summary>
        public string TryTranslate(string word) =>
            word != null && word.StartsWith("$") && localization.Tables.TryGetValue("English", out var en)
            && en.TryGetValue(word.Substring(1), out var text) ? text : word;
    }

    public class CommandManager
    {
        public static CommandManager Instance { get; } = new CommandManager();
        public readonly List<ConsoleCommand> CustomCommands = new List<ConsoleCommand>();

        public void AddConsoleCommand(ConsoleCommand cmd)
        {
            CustomCommands.Add(cmd);
            new Terminal.ConsoleCommand(cmd.Name, cmd.Help, cmd.Run);
        }
    }
}
