// Stand-in for the game's own content, as plain data with no art: the prefabs that the plug-in
// clones and reads (items with an icon and a model whose material names its texture, the armour
// pieces with their textures and set effect, creatures with their drops, ore veins with their drop
// tables and vegetation, crafting stations), the console and the crafting panel. Textures are
// blank, filled in memory.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ItemType = ItemDrop.ItemData.ItemType;

/// <summary>
/// Load fills the stub scene in a fixed order. It first creates the ZNetScene, ZoneSystem and
/// Console objects and the material items, because the armour, creature and vein steps then look
/// items up by name with GetPrefab. Each item gets an ItemDrop that is its own drop prefab, a
/// 64-pixel icon sprite, and a child "model" whose material's main texture carries the given
/// texture name. Armour also gets a worn player material for the first later texture not ending in
/// _e, and an emission map for a texture that does. Creatures, ore veins (with a ZoneVegetation
/// entry each) and crafting stations follow. CraftingPanel builds its four-slot row while the root
/// is inactive, forces the layout, then activates the root.
/// </summary>
public static class VanillaContent
{
    static readonly string[] Materials =
    {
        "Bronze", "Copper", "Tin", "Silver", "Iron", "BlackMetal", "FlametalNew", "Coal", "Gold", "Coins", "Stone",
        "CopperOre", "TinOre", "SilverOre", "GoldOre", "Ruby", "Crystal", "AskHide", "BoneFragments", "CharredBone",
        "Chitin", "DeerHide", "Eitr", "ElderBark", "LeatherScraps", "LinenThread", "LoxPelt", "Root", "ScaleHide",
        "TrollHide", "TrophyWolf", "WolfPelt",
    };

    /// <summary>Armour pieces: the first texture is on the item's model, the second on the
    /// material the player wears; a texture ending in _e is the model's emission map.</summary>
    static readonly (string Name, ItemType Type, float Armor, string[] Tex)[] Armour =
    {
        ("HelmetLeather", ItemType.Helmet, 2, new[] { "helmet_leather_d" }),
        ("ArmorLeatherChest", ItemType.Chest, 2, new[] { "LeatherArmourChest_d" }),
        ("ArmorLeatherLegs", ItemType.Legs, 2, new[] { "LeatherArmourPants_d" }),
        ("CapeDeerHide", ItemType.Shoulder, 1, new[] { "(Wood 26) tree bark seamless texture 2048x2048" }),
        ("HelmetTrollLeather", ItemType.Helmet, 6, new[] { "helmet_trollleather_d" }),
        ("ArmorTrollLeatherChest", ItemType.Chest, 6, new[] { "TrollLeatherArmorChest_d" }),
        ("ArmorTrollLeatherLegs", ItemType.Legs, 6, new[] { "TrollLeatherArmorLegs_d" }),
        ("CapeTrollHide", ItemType.Shoulder, 1, new[] { "troll_diffuse" }),
        ("HelmetBronze", ItemType.Helmet, 8, new[] { "helmet_bronze_d" }),
        ("ArmorBronzeChest", ItemType.Chest, 8, new[] { "BronzeArmor_Chest_meshes_chest_d", "BronzeArmorChest_d" }),
        ("ArmorBronzeLegs", ItemType.Legs, 8, new[] { "BronzeArmor_Chest_meshes_chest_d", "BronzeArmorLegs_d" }),
        ("HelmetIron", ItemType.Helmet, 14, new[] { "helmet_iron_d" }),
        ("ArmorIronChest", ItemType.Chest, 14, new[] { "IronArmorChest_d", "IronArmorChestPlayer_d" }),
        ("ArmorIronLegs", ItemType.Legs, 14, new[] { "IronArmorLegs_d" }),
        ("HelmetRoot", ItemType.Helmet, 10, new[] { "AbominationArmor_d" }),
        ("ArmorRootLegs", ItemType.Legs, 10, new[] { "AbominationArmor_d", "AbominationArmorLegs_d" }),
        ("HelmetDrake", ItemType.Helmet, 20, new[] { "SilverArmourChest_d" }),
        ("ArmorWolfChest", ItemType.Chest, 20, new[] { "SilverArmourChest_d" }),
        ("ArmorWolfLegs", ItemType.Legs, 20, new[] { "SilverArmourChest_d" }),
        ("HelmetPadded", ItemType.Helmet, 26, new[] { "paddedarmortest_d" }),
        ("ArmorPaddedCuirass", ItemType.Chest, 26, new[] { "paddedarmortest_d", "PaddedArmorChest_d" }),
        ("ArmorPaddedGreaves", ItemType.Legs, 26, new[] { "paddedarmortest_d", "Padded_Grieves_d" }),
        ("HelmetFlametal", ItemType.Helmet, 38, new[] { "FlametalArmor_d", "FlametalArmor_e" }),
        ("ArmorFlametalChest", ItemType.Chest, 38, new[] { "FlametalArmor_d", "FlametalArmorChest_d", "FlametalArmor_e" }),
        ("ArmorFlametalLegs", ItemType.Legs, 38, new[] { "FlametalArmor_d", "FlametalArmor_e" }),
        ("HelmetAshlandsMediumHood", ItemType.Helmet, 30, new[] { "ashlandsmediumarmor_d" }),
        ("ArmorAshlandsMediumlegs", ItemType.Legs, 30, new[] { "ashlandsmediumarmor_d", "AshlandsMediumArmorLegs_d" }),
    };

    /// <summary>Pieces that carry the troll leather set effect.</summary>
    static readonly string[] TrollSet = { "HelmetTrollLeather", "ArmorTrollLeatherChest", "ArmorTrollLeatherLegs", "CapeTrollHide" };

    static readonly (string Name, string Drop)[] Creatures =
    {
        ("Troll", "TrollHide"), ("Greydwarf_Shaman", "Stone"), ("Draugr", "BoneFragments"), ("BlobElite", "Coal"),
        ("Abomination", "Root"), ("Hatchling", "Crystal"), ("StoneGolem", "Crystal"), ("GoblinShaman", "Coins"),
        ("GoblinBrute", "Coins"), ("Charred_Melee", "CharredBone"), ("Charred_Archer", "CharredBone"), ("Morgen", "Eitr"),
    };

    static readonly (string Name, string Ore, string Material, Heightmap.Biome Biome, float Max)[] Veins =
    {
        ("MineRock_Tin", "TinOre", "tin_ore", Heightmap.Biome.BlackForest, 2f),
        ("rock4_copper", "CopperOre", "copper_ore", Heightmap.Biome.BlackForest, 1f),
        ("silvervein", "SilverOre", "silver_ore", Heightmap.Biome.Mountain, 2f),
    };

    static readonly (string Name, string Token)[] Stations =
    {
        ("piece_workbench", "$piece_workbench"), ("forge", "$piece_forge"), ("blackforge", "$piece_blackforge"),
        ("piece_magetable", "$piece_magetable"), ("smelter", "$piece_smelter"),
    };

    static Shader creature, player;

    /// <summary>Creates the game's scene objects (prefab list, zones, console) and every prefab above.</summary>
    public static void Load()
    {
        creature = new Shader("Custom/Creature", "_Color", "_MainTex", "_BumpMap", "_MetallicGlossMap", "_Metallic", "_Glossiness", "_MetalColor", "_EmissionMap", "_EmissionColor", "_StyleTex");
        player = new Shader("Custom/Player", "_Color", "_MainTex", "_ChestTex", "_LegsTex", "_BumpMap");
        var scene = new GameObject("_ZNetScene").AddComponent<ZNetScene>();
        var zones = new GameObject("_ZoneSystem").AddComponent<ZoneSystem>();
        new GameObject("Console").AddComponent<Console>();
        foreach (var m in Materials) scene.m_prefabs.Add(Item(m, ItemType.Material, m.ToLowerInvariant() + "_d"));
        var trollEffect = ScriptableObject.CreateInstance<SE_Stats>();
        trollEffect.name = "SetEffect_TrollLeatherArmor";
        trollEffect.m_name = "$se_trollleatherset";
        trollEffect.m_skillLevel = Skills.SkillType.Sneak;
        trollEffect.m_skillLevelModifier = 15f;
        foreach (var a in Armour)
        {
            var go = Item(a.Name, a.Type, a.Tex[0]);
            var model = go.GetComponentInChildren<MeshRenderer>(true).sharedMaterial;
            var shared = go.GetComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_armor = a.Armor;
            var worn = a.Tex.Skip(1).FirstOrDefault(t => !t.EndsWith("_e"));
            if (worn != null)
            {
                shared.m_armorMaterial = new Material(player) { name = a.Name + "_mat" };
                shared.m_armorMaterial.SetTexture(a.Type == ItemType.Legs ? "_LegsTex" : "_ChestTex", Blank(worn, 32));
            }
            var glow = a.Tex.FirstOrDefault(t => t.EndsWith("_e"));
            if (glow != null) model.SetTexture("_EmissionMap", Blank(glow, 32));
            if (TrollSet.Contains(a.Name)) { shared.m_setName = "troll"; shared.m_setSize = 4; shared.m_setStatusEffect = trollEffect; }
            scene.m_prefabs.Add(go);
        }
        foreach (var c in Creatures)
        {
            var go = new GameObject(c.Name);
            go.AddComponent<Humanoid>();
            go.AddComponent<CharacterDrop>().m_drops.Add(new CharacterDrop.Drop { m_prefab = scene.GetPrefab(c.Drop) });
            scene.m_prefabs.Add(go);
        }
        foreach (var v in Veins)
        {
            var go = new GameObject(v.Name);
            var table = go.AddComponent<MineRock5>().m_dropItems;
            table.m_drops.Add(new DropTable.DropData { m_item = scene.GetPrefab(v.Ore), m_stackMin = 1, m_stackMax = 4, m_weight = 1f });
            table.m_drops.Add(new DropTable.DropData { m_item = scene.GetPrefab("Stone"), m_stackMin = 1, m_stackMax = 2, m_weight = 1f });
            Model(go, new Material(creature) { name = "rock" }, "rock_d");
            Model(go, new Material(creature) { name = v.Material }, v.Material + "_d");
            scene.m_prefabs.Add(go);
            zones.m_vegetation.Add(new ZoneSystem.ZoneVegetation { m_name = v.Name, m_prefab = go, m_biome = v.Biome, m_min = 0f, m_max = v.Max, m_groupSizeMin = 1, m_groupSizeMax = 2 });
        }
        foreach (var s in Stations)
        {
            var go = new GameObject(s.Name);
            go.AddComponent<CraftingStation>().m_name = s.Token;
            scene.m_prefabs.Add(go);
        }
    }

    static GameObject Item(string name, ItemType type, string texture)
    {
        var go = new GameObject(name);
        var shared = go.AddComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = "$item_" + name.ToLowerInvariant();
        shared.m_itemType = type;
        shared.m_maxStackSize = type == ItemType.Material ? 50 : 1;
        var icon = Blank(name + "_icon", 64);
        shared.m_icons = new[] { Sprite.Create(icon, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f)) };
        go.GetComponent<ItemDrop>().m_itemData.m_dropPrefab = go;
        Model(go, new Material(creature) { name = name.ToLowerInvariant() + "_mat" }, texture);
        return go;
    }

    /// <summary>A child "model" with a unit cube mesh and a material showing the named texture.</summary>
    static void Model(GameObject parent, Material material, string texture)
    {
        var go = new GameObject("model");
        go.transform.SetParent(parent.transform, false);
        var mesh = new Mesh { name = parent.name, bounds = new Bounds(Vector3.zero, Vector3.one) };
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        material.mainTexture = Blank(texture, 32);
        go.AddComponent<MeshRenderer>().sharedMaterial = material;
    }

    static Texture2D Blank(string name, int size)
    {
        var t = new Texture2D(size, size, TextureFormat.RGBA32, true) { name = name };
        t.SetPixels32(Enumerable.Range(0, size * size).Select(i => new Color32((byte)(i % size * 255 / size), (byte)(i / size * 255 / size), 128, 255)).ToArray());
        t.Apply(true, true);
        return t;
    }

    /// <summary>The crafting panel: four requirement slots in a row, each with its icon and amount.</summary>
    public static InventoryGui CraftingPanel()
    {
        var root = new GameObject("InventoryGui");
        root.SetActive(false);
        var list = new GameObject("Requirements", typeof(RectTransform), typeof(HorizontalLayoutGroup));
        list.transform.SetParent(root.transform, false);
        list.GetComponent<HorizontalLayoutGroup>().spacing = 60f;
        var slots = Enumerable.Range(0, 4).Select(i =>
        {
            var slot = new GameObject("res_" + i, typeof(RectTransform));
            slot.transform.SetParent(list.transform, false);
            new GameObject("res_icon", typeof(RectTransform), typeof(Image)).transform.SetParent(slot.transform, false);
            new GameObject("res_amount", typeof(RectTransform), typeof(Text)).transform.SetParent(slot.transform, false);
            return slot;
        }).ToArray();
        var gui = root.AddComponent<InventoryGui>();
        gui.m_recipeRequirementList = slots;
        LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)list.transform);
        root.SetActive(true);
        return gui;
    }
}
