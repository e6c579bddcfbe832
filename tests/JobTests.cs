// One test a job, each through the plug-in as the start loads it.
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using EltaTia;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests the loaded plug-in against the shared game from Game. Each test either reads what the load
/// left behind (config file, log, registered items, recipes, conversions, vegetation and drop
/// tables) or runs a console command and checks its output. The constructor calls Game.Init so the
/// one-time setup has run before any test body. Tests that change shared state put it back: the
/// fallback test restores the BepInEx paths in finally, and the fit test resets the sword fit at
/// its end.
/// </summary>
public class JobTests
{
    public JobTests() => Game.Init();

    /// <summary>
    /// Single throws when no registered item, or more than one, has this prefab name, so every
    /// lookup also checks that the id is unique.
    /// </summary>
    static CustomItemOf Item(string id) => new CustomItemOf(ItemManager.Instance.Items.Single(i => i.ItemPrefab.name == id));
    record CustomItemOf(Jotunn.Entities.CustomItem Ci)
    {
        public ItemDrop.ItemData.SharedData Shared => Ci.ItemDrop.m_itemData.m_shared;
    }

    /// <summary>
    /// As with Item, exactly one registered recipe must carry the name.
    /// </summary>
    static Recipe RecipeOf(string name) => ItemManager.Instance.Recipes.Single(r => r.Recipe.name == name).Recipe;

    [Fact]
    public void LoadWritesConfigPatchesAndRegisters()
    {
        // The config file is named after the plug-in GUID; the test checks six section headers and
        // the default of GemDrops.
        string cfg = File.ReadAllText(Path.Combine(Paths.ConfigPath, AssetsPlugin.Guid + ".cfg"));
        foreach (var section in new[] { "Look", "World", "UI", "Physics", "Gold", "Armor" })
            Assert.Contains("[" + section + "]", cfg);
        Assert.Contains("GemDrops = true", cfg);
        Assert.Contains("0.14.0 loaded", Game.Log);
        // The plug-in GUID must be among the Harmony owners of the patch on InventoryGui.Awake.
        Assert.Contains(AssetsPlugin.Guid, Harmony.GetPatchInfo(AccessTools.Method(typeof(InventoryGui), "Awake")).Owners);
        Assert.Equal("Gold bar", LocalizationManager.Instance.TryTranslate("$ga_goldbar"));
        Assert.True(Terminal.commands.ContainsKey("ga_list") && Terminal.commands.ContainsKey("ga_fit"));
    }

    [Fact]
    public void FallbackMigrationAndOldDllWarning()
    {
        // Keeps the real paths so that finally can restore them for the tests that follow.
        string game = Path.Combine(Game.Dir, "legacy"), plugins = Paths.PluginPath, config = Paths.ConfigPath;
        try
        {
            Paths.PluginPath = Path.Combine(game, "plugins");
            Paths.ConfigPath = Path.Combine(game, "config");
            // Lays out an old install: an assets folder with one model, an empty GutterArmory.dll,
            // and an old config setting CoinsPerBar to 40.
            string old = Directory.CreateDirectory(Path.Combine(Paths.PluginPath, "GutterArmory", "assets")).FullName;
            File.WriteAllText(Path.Combine(old, "gem.obj"), "v 0 0 0\n");
            File.WriteAllText(Path.Combine(Paths.PluginPath, "GutterArmory", "GutterArmory.dll"), "");
            Directory.CreateDirectory(Paths.ConfigPath);
            File.WriteAllText(Path.Combine(Paths.ConfigPath, "ralsanix.gutterarmory.cfg"), "[Gold]\nCoinsPerBar = 40\n");

            // For a plug-in path in a folder the test never creates, the old assets folder is
            // expected back.
            Assert.Equal(old, CompatShim.ResolveAssets(Path.Combine(game, "new", "EltaTia.dll")));
            var file = new BepInEx.Configuration.ConfigFile(Path.Combine(Paths.ConfigPath, "new.cfg"), false);
            CompatShim.MigrateConfig(file);
            // The bound default is 25, so reading 40 shows that the migrated value was kept.
            Assert.Equal(40, file.Bind("Gold", "CoinsPerBar", 25, "").Value);
            CompatShim.WarnIfOldDllInstalled();
            Assert.Contains("GutterArmory.dll is still installed", Game.Log);
        }
        finally { Paths.PluginPath = plugins; Paths.ConfigPath = config; }
    }

    [Fact]
    public void LegacyIdPluginLoadsAfterTheMainPlugin()
    {
        Assert.NotNull(Chainloader.PluginInfos[AssetsPlugin.LegacyGuid].Instance);
        string log = Game.Log;
        // The legacy-GUID line must come later in the log than the load line.
        Assert.True(log.IndexOf("legacy GUID ralsanix.gutterarmory -> " + AssetsPlugin.Guid) > log.IndexOf("0.14.0 loaded"));
    }

    [Fact]
    public void AlloyBarsAreTintedBronzeWithRecipes()
    {
        var brass = Item("GA_Bar_Brass");
        // The brass bar is cloned from Bronze but gets a material of its own tinted with the alloy
        // colour, so the vanilla bar keeps its look.
        Assert.Equal("Bronze", brass.Ci.BasePrefabName);
        var mat = brass.Ci.ItemPrefab.GetComponentInChildren<MeshRenderer>(true).sharedMaterial;
        Assert.Equal(ArmoryData.Alloys["brass"].Tint, mat.color);
        Assert.NotEqual(mat, PrefabManager.Instance.GetPrefab("Bronze").GetComponentInChildren<MeshRenderer>(true).sharedMaterial);
        var r = RecipeOf("Recipe_GA_Bar_Brass");
        // Station name, minimum station level and output amount are compared together as one
        // tuple: forge, level 2, two bars.
        Assert.Equal(("forge", 2, 2), (r.m_craftingStation.name, r.m_minStationLevel, r.m_amount));
        Assert.Equal(new[] { "Copper", "Tin", "Coal" }, r.m_resources.Select(q => q.m_resItem.name));
        // The alternative Eldsilfr recipe takes another alloy bar of the plug-in as an input.
        Assert.Equal(new[] { "GA_Bar_Silfrkopar", "FlametalNew" }, RecipeOf("Recipe_GA_Bar_Eldsilfr_alt1").m_resources.Select(q => q.m_resItem.name));
        Assert.Equal(6, ArmoryData.Bars.Count(b => AssetsPlugin.AddedIds.Contains(b.BarItem)));
    }

    [Fact]
    public void GemsFromTheirModelsWithCreatureDrops()
    {
        // Ten gems from ArmoryData must be among the added ids.
        Assert.Equal(10, ArmoryData.Gems.Count(g => AssetsPlugin.AddedIds.Contains(g.Item)));
        var gem = Item("GA_Gem_Isstein");
        Assert.Equal(0.1f, gem.Shared.m_weight);
        var model = gem.Ci.ItemPrefab.transform.Find("ga_model");
        Assert.Equal("ga_gem_isstein", model.GetComponent<MeshFilter>().sharedMesh.name);
        // The mesh takes its name and its three vertices from the gem's model file.
        Assert.Equal(3, model.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
        var drop = Game.Prefab<CharacterDrop>("StoneGolem").m_drops.Single(d => d.m_prefab.name == "GA_Crystal_Isstein");
        // The Stone Golem gets an extra crystal drop with a chance of 0.5 and 1 to 3 pieces.
        Assert.Equal((0.5f, 1, 3), (drop.m_chance, drop.m_amountMin, drop.m_amountMax));
    }

    [Fact]
    public void GoldItemsSmeltingAndCoinRecipes()
    {
        Assert.False(Item("GA_GoldOre").Shared.m_teleportable);
        Assert.Equal(0.5f, Item("GA_GoldNugget").Ci.ItemPrefab.transform.GetChild(0).localScale.x);
        // Single also checks that exactly one smelter conversion was registered.
        var c = ItemManager.Instance.ItemConversions.Single().Config;
        Assert.Equal(("smelter", "GA_GoldOre", "GA_GoldBar"), (c.Station, c.FromItem, c.ToItem));
        // The coin and bar recipes fix 25 coins per bar, 5 coins per nugget and 5 nuggets per bar.
        Assert.Equal(25, RecipeOf("Recipe_GA_CoinsFromBar").m_amount);
        Assert.Equal(5, RecipeOf("Recipe_GA_CoinsFromNugget").m_amount);
        Assert.Equal(5, RecipeOf("Recipe_GA_GoldBarFromNuggets").m_resources.Single().m_amount);
    }

    [Fact]
    public void NuggetsInVanillaVeinsAndGoldVeins()
    {
        var drops = Game.Prefab<MineRock5>("MineRock_Tin").m_dropItems.m_drops;
        var nugget = drops.Single(d => d.m_item.name == "GA_GoldNugget");
        // The nugget's share of the tin vein's total weight must round to 0.02. If the stub's two
        // weight-1 drops (ore and stone) were the only others, that means a nugget weight of about
        // 0.04 / 0.98 ≈ 0.0408.
        Assert.Equal(0.02f, nugget.m_weight / drops.Sum(d => d.m_weight), 4);
        // The gold vein for Black Forest tin is placed at most 0.1 per zone in groups of one. Its
        // own drop table has gold ore in stacks up to 2 and no tin ore.
        var veg = ZoneManager.Instance.Vegetations.Single(v => v.Prefab.name == "GA_MineRock_Gold_Tin").Vegetation;
        Assert.Equal((0.1f, Heightmap.Biome.BlackForest, 1), (veg.m_max, veg.m_biome, veg.m_groupSizeMax));
        var gold = veg.m_prefab.GetComponent<MineRock5>().m_dropItems.m_drops;
        Assert.DoesNotContain(gold, d => d.m_item.name == "TinOre");
        Assert.Equal(2, gold.Single(d => d.m_item.name == "GA_GoldOre").m_stackMax);
    }

    [Fact]
    public void WeaponVariantFromModelTextureStatsAndSize()
    {
        var (_, _, id) = Game.Weapon;
        var item = Item(id);
        var model = item.Ci.ItemPrefab.transform.Find("attach/ga_model");
        // The added model shows the copied albedo under a ga_ name, while the cloned sword's own
        // model renderer is switched off.
        Assert.Equal("ga_TestSword_bronze_albedo.png", model.GetComponent<MeshRenderer>().sharedMaterial.mainTexture.name);
        Assert.False(item.Ci.ItemPrefab.transform.Find("attach/model").GetComponent<MeshRenderer>().enabled);
        var d = item.Shared.m_damages;
        // With damage 1.2 and fire share 0.1, slash 40 becomes 40 × 1.2 × 0.9 = 43.2 and fire 40 ×
        // 1.2 × 0.1 = 4.8, while chop is only scaled: 10 × 1.2 = 12.
        Assert.Equal((43.2f, 12f, 4.8f), (d.m_slash, d.m_chop, d.m_fire), new Close());
        // The weight 0.8 scaled by 2.25 gives 1.8.
        Assert.Equal(0.8f * 2.25f, item.Shared.m_weight, 3);
        Assert.Equal(1f / 1.5f, ArmoryPhysics.SpeedById[id], 3);
        Assert.Equal("Bronze", RecipeOf("Recipe_" + id).m_resources.Single().m_resItem.name);
        Assert.Equal(new[] { "iron", "iron", "iron" }, ArmoryRecolour.VariantMats["GA_GreatAxe_iron"]);   // set before the load
    }

    [Fact]
    public void ArmourSetsRecolouredWithSetEffects()
    {
        // The load reports its armour total in the log.
        Assert.Contains("added 87 armour pieces in 26 sets", Game.Log);
        var chest = Item("GA_Armor_Serpent_Chest");
        // The Serpent chest has armour 15, 2 per level, and a four-piece set named ga_Serpent
        // whose effect is registered with Jotunn.
        Assert.Equal((15f, 2f, "ga_Serpent", 4), (chest.Shared.m_armor, chest.Shared.m_armorPerLevel, chest.Shared.m_setName, chest.Shared.m_setSize));
        Assert.Contains(ItemManager.Instance.StatusEffects, e => e.StatusEffect == chest.Shared.m_setStatusEffect);
        // Recoloured textures are named ga_, the set, two underscores and the vanilla padded
        // texture name, for both the worn material and the model.
        Assert.Equal("ga_Serpent__PaddedArmorChest_d.png", chest.Shared.m_armorMaterial.GetTexture("_ChestTex").name);
        var tex = (Texture2D)chest.Ci.ItemPrefab.GetComponentInChildren<MeshRenderer>(true).sharedMaterial.mainTexture;
        Assert.Equal("ga_Serpent__paddedarmortest_d.png", tex.name);
        Assert.Equal("ga_icon_GA_Armor_Serpent_Chest", chest.Shared.m_icons[0].name);
        // The TrollWolf set reuses the vanilla troll leather set effect.
        Assert.Equal("SetEffect_TrollLeatherArmor", Item("GA_Armor_TrollWolf_Legs").Shared.m_setStatusEffect.name);
        // Cloning leaves the vanilla helmet's drop prefab pointing at itself.
        Assert.Equal("HelmetLeather", PrefabManager.Instance.GetPrefab("HelmetLeather").GetComponent<ItemDrop>().m_itemData.m_dropPrefab.name);
    }

    [Fact]
    public void ListPrintsEveryAddedIdThenTheCount()
    {
        string output = Game.Run("ga_list");
        // Each line is trimmed; every line but the last must equal AddedIds in order, and the last
        // gives the count followed by "items".
        var lines = output.Trim().Split('\n').Select(l => l.Trim()).ToArray();
        Assert.Equal(AssetsPlugin.AddedIds, lines.Take(lines.Length - 1));
        Assert.Equal(AssetsPlugin.AddedIds.Count + " items", lines.Last());
    }

    [Fact]
    public void FitSetsTheClassAndReappliesToLiveModels()
    {
        var (_, _, id) = Game.Weapon;
        // Rotation 0 90 0 and scale 1.5 are set for the sword class and reapplied to the live
        // model; the output counts one prefab.
        string output = Game.Run("ga_fit sword 0 90 0 1.5");
        Assert.Contains("(1 prefabs)", output);
        var model = Item(id).Ci.ItemPrefab.transform.Find("attach/ga_model");
        Assert.Equal(1.5f, model.localScale.x);
        Assert.Equal(new Vector3(0, 90, 0), Game.Plugin.FitRot["sword"].Value);
        // Without arguments the command prints its help text.
        Assert.Contains(new FitCommand().Help, Game.Run("ga_fit"));
        // Puts back zero rotation and scale 1 so later tests see the unfitted sword.
        Game.Run("ga_fit sword 0 0 0 1");
    }

    [Fact]
    public void CraftingPanelHasSixSlots()
    {
        string output = Game.Run("craft GA_Armor_Serpent_Helmet");
        // The stub panel has four slots, so six slot lines show that two more slots exist, such as
        // the hidden res_3 GA5.
        Assert.Equal(6, output.Split('\n').Count(l => l.StartsWith("slot ")));
        Assert.Contains("slot res_3: shown at (180.00, 0.00, 0.00) scale 1, icon LeatherScraps_icon, amount 4", output);
        Assert.Contains("slot res_3 GA5: hidden", output);
    }

    [Fact]
    public void AttackSpeedFollowsSize()
    {
        var (_, _, id) = Game.Weapon;
        var weapon = Item(id).Ci.ItemDrop.m_itemData;
        var go = new GameObject("player");
        var player = go.AddComponent<Humanoid>();
        var animator = go.AddComponent<Animator>();
        var anim = go.AddComponent<CharacterAnimEvent>();
        player.m_rightItem = weapon;
        // Starting the melee attack sets the animator to 1 / 1.5 ≈ 0.667, the id's speed factor,
        // and a later Speed(1.2) is scaled the same way to 0.8.
        Assert.True(weapon.m_shared.m_attack.Start(player, null, null, anim, null, weapon));
        Assert.Equal(1f / 1.5f, animator.speed, 3);
        anim.Speed(1.2f);
        Assert.Equal(1.2f / 1.5f, animator.speed, 3);
        // Clears the running attack so that the thrown attack can start.
        player.m_currentAttack = null;
        var thrown = new Attack { m_attackType = Attack.AttackType.Projectile, m_attackAnimation = "throw" };
        Assert.True(thrown.Start(player, null, null, anim, null, weapon));
        anim.Speed(1.2f);
        Assert.Equal(1.2f, animator.speed);                       // not a melee attack
    }

    [Fact]
    public void AssetsFromLooseFiles()
    {
        // The counter counts loads served from loose files; the mesh and the image add two, and
        // the missing file gives null without counting.
        int files = AssetFiles.FromFiles;
        var mesh = AssetFiles.LoadMesh("gem_eldstein.obj");
        Assert.Equal(new[] { 0, 2, 1 }, mesh.triangles);
        var tex = new Texture2D(2, 2);
        Assert.True(AssetFiles.LoadImage(tex, "gem_eldstein_normal.png"));
        Assert.Equal((4, 4), (tex.width, tex.height));
        Assert.Equal(new Color32(128, 128, 255, 255), tex.GetPixels32()[0]);
        Assert.Null(AssetFiles.Bytes("none.lut.bytes"));
        Assert.Equal(files + 2, AssetFiles.FromFiles);
    }

    /// <summary>
    /// Compares each tuple component within 1e-3; the constant hash code leaves every decision to
    /// Equals.
    /// </summary>
    class Close : System.Collections.Generic.IEqualityComparer<(float, float, float)>
    {
        public bool Equals((float, float, float) a, (float, float, float) b) =>
            System.Math.Abs(a.Item1 - b.Item1) < 1e-3 && System.Math.Abs(a.Item2 - b.Item2) < 1e-3 && System.Math.Abs(a.Item3 - b.Item3) < 1e-3;
        public int GetHashCode((float, float, float) v) => 0;
    }
}
