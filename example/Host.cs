// The host's part, which the game and its mod loader play: folders, loading the plug-ins, the
// game's content and loading events, the console and the crafting panel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the plug-ins outside the game as the loader and the game would. Start points the BepInEx
/// folders at the game folder, makes the game's content and creates the plug-ins found in Jotunn's
/// assembly and EltaTia.dll, each one after its dependencies. LoadGame raises the two Jotunn
/// loading events, and the first of them also resolves the item manager's recipes. PrintRegistered
/// and Craft read those recipes, so they belong after LoadGame, as in Program. Craft shows its
/// recipe in one panel kept in a static field.
/// </summary>
public static class Host
{
    static InventoryGui panel;

    /// <summary>Sets the game's folders, makes the game's content and loads every plug-in in
    /// Jotunn.dll and EltaTia.dll as the mod loader does.</summary>
    public static void Start(string gameDir)
    {
        // Both folders must be set and exist before any plug-in is created, because the plug-in
        // base class builds its config file path from Paths.ConfigPath; GetFullPath resolves a
        // relative game folder against the current directory.
        Paths.PluginPath = Path.Combine(Path.GetFullPath(gameDir), "BepInEx", "plugins");
        Paths.ConfigPath = Path.Combine(Path.GetFullPath(gameDir), "BepInEx", "config");
        Directory.CreateDirectory(Paths.PluginPath);
        Directory.CreateDirectory(Paths.ConfigPath);
        VanillaContent.Load();
        var types = new Dictionary<string, Type>();
        foreach (var dll in new[] { typeof(Jotunn.Main).Assembly.Location, Path.Combine(AppContext.BaseDirectory, "EltaTia.dll") })
            foreach (var t in Assembly.LoadFrom(dll).GetTypes().Where(t => t.IsSubclassOf(typeof(BaseUnityPlugin)) && !t.IsAbstract))
            {
                var meta = t.GetCustomAttribute<BepInPlugin>();
                types[meta.GUID] = t;
                // All entries are filled before any plug-in is created, because the plug-in base
                // class constructor looks its own entry up by GUID; a repeated GUID replaces the
                // earlier type here and in the types table.
                Chainloader.PluginInfos[meta.GUID] = new PluginInfo { Metadata = meta, Location = dll, Dependencies = t.GetCustomAttributes<BepInDependency>().ToArray() };
            }
        var loaded = new HashSet<string>();
        // Each pass creates one plug-in. A dependency is met when it is loaded, or when it is soft
        // and no found type has its GUID, so a soft dependency that is present still loads first;
        // with A hard on B and B on nothing, B loads in the first pass and A in the second.
        while (types.Keys.Except(loaded).Any())
        {
            // the next plugin whose dependencies are all loaded or are soft and absent
            var next = types.Keys.Except(loaded).FirstOrDefault(g => Chainloader.PluginInfos[g].Dependencies.All(d =>
                loaded.Contains(d.DependencyGUID) || (d.Flags & BepInDependency.DependencyFlags.HardDependency) == 0 && !types.ContainsKey(d.DependencyGUID)));
            // Nothing is ready, because a hard dependency is absent or plug-ins wait on each other
            // or on a stuck one; every remaining plug-in is reported and dropped, and its message
            // lists soft dependencies that are not loaded as well.
            if (next == null)
            {
                foreach (var g in types.Keys.Except(loaded).ToList())
                {
                    var missing = Chainloader.PluginInfos[g].Dependencies.Where(d => !loaded.Contains(d.DependencyGUID)).Select(d => d.DependencyGUID);
                    System.Console.Out.WriteLine($"[Error  :   BepInEx] Could not load [{Chainloader.PluginInfos[g].Metadata.Name}] because it has missing dependencies: {string.Join(", ", missing)}");
                    Chainloader.PluginInfos.Remove(g);
                    types.Remove(g);
                }
                break;
            }
            new GameObject(Chainloader.PluginInfos[next].Metadata.Name).AddComponent(types[next]);
            loaded.Add(next);
        }
    }

    /// <summary>The game has loaded its prefabs, then its zone vegetation.</summary>
    public static void LoadGame()
    {
        // The prefab event comes first: its invoker then resolves the recipes, which look items
        // and stations up among the game's prefabs.
        PrefabManager.InvokeOnVanillaPrefabsAvailable();
        ZoneManager.InvokeOnVanillaVegetationAvailable();
    }

    /// <summary>One line for each thing the plug-ins registered.</summary>
    public static void PrintRegistered(TextWriter o)
    {
        var loc = LocalizationManager.Instance;
        foreach (var ci in ItemManager.Instance.Items)
        {
            var s = ci.ItemDrop.m_itemData.m_shared;
            // Collects the names of textures in four slots of the materials of every enabled
            // renderer, inactive children included, plus the armor material; the Unity bool tests
            // drop missing materials and textures, and Distinct lists a shared texture once.
            var tex = ci.ItemPrefab.GetComponentsInChildren<Renderer>(true).Where(r => r.enabled).SelectMany(r => r.sharedMaterials)
                .Append(s.m_armorMaterial).Where(m => m).SelectMany(m => new[] { "_MainTex", "_ChestTex", "_LegsTex", "_EmissionMap" }.Select(m.GetTexture))
                .Where(t => t).Select(t => t.name).Distinct();
            o.WriteLine($"item {ci.ItemPrefab.name} \"{loc.TryTranslate(s.m_name)}\" from {ci.BasePrefabName}: weight {s.m_weight}, stack {s.m_maxStackSize}, armor {s.m_armor}+{s.m_armorPerLevel}/level"
                + (s.m_setStatusEffect ? $", set {s.m_setName} x{s.m_setSize} effect {s.m_setStatusEffect.name}" : "")
                + $", icon {s.m_icons.FirstOrDefault()?.name}, textures [{string.Join(", ", tex)}]");
        }
        // Recipe is null until LoadGame has resolved it; a missing item or station prints as
        // empty, and requirements whose item was not found were already left out by Resolve.
        foreach (var r in ItemManager.Instance.Recipes.Select(c => c.Recipe))
            o.WriteLine($"recipe {r.name}: {r.m_amount} x {r.m_item?.name} at {r.m_craftingStation?.name} level {r.m_minStationLevel}: "
                + string.Join(", ", r.m_resources.Select(q => $"{q.m_amount} {q.m_resItem.name} (+{q.m_amountPerLevel}/level)")));
        foreach (var c in ItemManager.Instance.ItemConversions)
            o.WriteLine($"conversion at {c.Config.Station}: {c.Config.FromItem} -> {c.Config.ToItem}");
        foreach (var se in ItemManager.Instance.StatusEffects.Select(e => e.StatusEffect).OfType<SE_Stats>())
            o.WriteLine($"status effect {se.name} \"{loc.TryTranslate(se.m_name)}\": {loc.TryTranslate(se.m_tooltip)} swim stamina {se.m_swimStaminaUseModifier}, swim speed {se.m_swimSpeedModifier}, "
                + $"block stamina {se.m_blockStaminaUseModifier}, stamina regen x{se.m_staminaRegenMultiplier}, {se.m_skillLevel} +{se.m_skillLevelModifier}, {se.m_skillLevel2} +{se.m_skillLevelModifier2}, "
                + $"mods [{string.Join(", ", se.m_mods.Select(m => m.m_type + " " + m.m_modifier))}], icon {se.m_icon?.name}");
        // Only drops whose prefab name starts with GA_ are written; P0 writes the chance as a
        // whole percent, for example 0.25 as 25%.
        foreach (var go in ZNetScene.instance.m_prefabs.Where(p => p.GetComponent<CharacterDrop>()))
            foreach (var d in go.GetComponent<CharacterDrop>().m_drops.Where(d => d.m_prefab.name.StartsWith("GA_")))
                o.WriteLine($"drop {go.name}: {d.m_prefab.name} {d.m_chance:P0} {d.m_amountMin}-{d.m_amountMax}");
        foreach (var v in ZoneSystem.instance.m_vegetation)
        {
            // Takes the drop tables of every MineRock5 in the prefab, inactive ones included; each
            // drop shows its weight as a share of the total weight of its own table.
            var tables = v.m_prefab.GetComponentsInChildren<MineRock5>(true).Select(m => m.m_dropItems).ToList();
            o.WriteLine($"vegetation {v.m_name} in {v.m_biome}: max {v.m_max:0.###} per zone (min {v.m_min}), groups {v.m_groupSizeMin}-{v.m_groupSizeMax}, drops "
                + string.Join(", ", tables.SelectMany(t => t.m_drops.Select(d => $"{d.m_item.name} {d.m_weight / t.m_drops.Sum(x => x.m_weight):P1} x{d.m_stackMin}-{d.m_stackMax}"))));
        }
    }

    /// <summary>A typed line: "craft &lt;item id&gt;" opens the crafting panel on that item's
    /// recipe, anything else goes to the game's console.</summary>
    public static void Run(string line, TextWriter o)
    {
        // Empty pieces are dropped, so extra spaces don't matter; craft is matched
        // case-sensitively, and craft with no item or with extra words goes to the console.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 2 && words[0] == "craft") Craft(words[1], o);
        else global::Console.instance.TryRunCommand(line);
    }

    /// <summary>Shows a recipe (or none) in the crafting panel on a new frame, the panel made
    /// and awake once.</summary>
    public static InventoryGui Open(Recipe recipe)
    {
        panel ??= VanillaContent.CraftingPanel();
        // The frame counter moves on before every update, so no two Open calls share a frame.
        Time.frameCount++;
        panel.m_selectedRecipe = recipe;
        panel.UpdateRecipe(null, 0.02f);
        return panel;
    }

    static void Craft(string item, TextWriter o)
    {
        // Takes the first recipe whose made item's prefab name equals the id exactly; recipes
        // whose item was not found fail the Unity bool test and are skipped.
        var recipe = ItemManager.Instance.Recipes.Select(r => r.Recipe).FirstOrDefault(r => r.m_item && r.m_item.name == item);
        if (!recipe) { o.WriteLine("no recipe makes " + item); return; }
        // Writes one line for each requirement slot, shown or hidden; each slot needs res_icon and
        // res_amount children.
        foreach (var slot in Open(recipe).m_recipeRequirementList)
            o.WriteLine($"slot {slot.name}: {(slot.activeSelf ? "shown" : "hidden")} at {slot.transform.localPosition} scale {slot.transform.localScale.x:0.##}, "
                + $"icon {slot.transform.Find("res_icon").GetComponent<Image>().sprite?.name}, amount {slot.transform.Find("res_amount").GetComponent<Text>().text}");
    }
}
