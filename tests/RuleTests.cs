// The rules, branches and error paths that the jobs rest on.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using EltaTia;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

public class RuleTests
{
    /// <summary>
    /// xUnit builds a new instance for each fact, so Game.Init runs before every test here.
    /// </summary>
    public RuleTests() => Game.Init();

    [Fact]
    public void Requirements_WeaponsFallBackAndMerge_ArmourDropsMissingItems()
    {
        // Entries are (item, amount, amount per level, optional fallback): NoSuchItem should fall
        // back to Bronze, Gone and its fallback AlsoGone both fail, and GA_Later is not a prefab
        // here.
        var reqs = new[] { new Req("NoSuchItem", 2, 1, "Bronze"), new Req("Bronze", 3, 1), new Req("Gone", 1, 0, "AlsoGone"), new Req("GA_Later", 1, 0) };
        var weapon = (RequirementConfig[])Game.Call("Requirements", "W", new Variant { Reqs = reqs });
        // NoSuchItem's 2 and 1 merge into the Bronze entry's 3 and 1, giving 5 and 2; Gone is
        // dropped and GA_Later passes through untouched.
        Assert.Equal(new[] { ("Bronze", 5, 2), ("GA_Later", 1, 0) }, weapon.Select(r => (r.Item, r.Amount, r.AmountPerLevel)));
        // Only the item names are checked for armour, so the armour amounts are not pinned down by
        // this test.
        var armour = (RequirementConfig[])Game.Call("ArmorRequirements", new ArmorPieceDef { Id = "A", Reqs = reqs });
        Assert.Equal(new[] { "Bronze", "GA_Later" }, armour.Select(r => r.Item));
        // The log line names the variant id W and the requirement that had no usable fallback.
        Assert.Contains("W: requirement Gone not found and no fallback, dropped", Game.Log);
    }

    [Fact]
    public void Gold_SwitchedOffAddsNoItemsRecipesOrVeins()
    {
        // A ref to the private config entry lets the test switch gold off and restore it in the
        // finally block, so other facts still see gold on.
        ref var goldOn = ref Game.Field<ConfigEntry<bool>>("_goldOn");
        int items = ItemManager.Instance.Items.Count, recipes = ItemManager.Instance.Recipes.Count, veg = ZoneManager.Instance.Vegetations.Count;
        goldOn.Value = false;
        try
        {
            Game.Call("AddGold");
            Game.Call("AddGoldVeins");
        }
        finally { goldOn.Value = true; }
        // Equal tuples of counts mean neither call registered an item, a recipe or a vegetation
        // entry while gold was off.
        Assert.Equal((items, recipes, veg), (ItemManager.Instance.Items.Count, ItemManager.Instance.Recipes.Count, ZoneManager.Instance.Vegetations.Count));
    }

    [Fact]
    public void Veins_NuggetShareOfTheTableAndDensityFromTheVanillaMaximum()
    {
        var vein = new GameObject("vein");
        // The MineRock table starts at TinOre weight 4 and Stone weight 6, a total of 10.
        var table = vein.AddComponent<MineRock>().m_dropItems;
        table.m_drops.Add(new DropTable.DropData { m_item = PrefabManager.Instance.GetPrefab("TinOre"), m_weight = 4f });
        table.m_drops.Add(new DropTable.DropData { m_item = PrefabManager.Instance.GetPrefab("Stone"), m_weight = 6f });
        // A second table on a DropOnDestroyed component shows that only the MineRock drops receive
        // the nugget.
        var other = vein.AddComponent<DropOnDestroyed>().m_dropWhenDestroyed;
        other.m_drops.Add(new DropTable.DropData { m_item = PrefabManager.Instance.GetPrefab("Stone"), m_weight = 1f });
        // A share of zero adds nothing, so the table keeps its two entries.
        Game.Call("AddNuggetShare", vein, "TinOre", 0f);
        Assert.Equal(2, table.m_drops.Count);
        // The second identical call shows the nugget is not added twice and its weight does not
        // compound.
        Game.Call("AddNuggetShare", vein, "TinOre", 0.02f);
        Game.Call("AddNuggetShare", vein, "TinOre", 0.02f);
        // Single throws unless exactly one nugget entry exists; 10 × 0.02 / 0.98 ≈ 0.204, which is
        // 2% of the new total 10.204.
        Assert.Equal(10f * 0.02f / 0.98f, table.m_drops.Single(d => d.m_item.name == "GA_GoldNugget").m_weight, 5);
        Assert.Single(other.m_drops);
        // ToDictionary throws on a repeated prefab name, so this also requires each vein to be
        // registered once.
        var max = ZoneManager.Instance.Vegetations.ToDictionary(v => v.Prefab.name, v => v.Vegetation.m_max);
        Assert.Equal(0.02f, max["GA_MineRock_Gold_Copper"]);    // 1 x 0.01, floored
        Assert.Equal(0.08f, max["GA_MineRock_Gold_Silver"], 5); // 2 x 0.04
    }

    [Fact]
    public void ObjMesh_MirrorsXReversesWindingAndSharesCorners()
    {
        // Covers a comment line, a double space, a blank line, full v/vt/vn corners, v//vn, bare
        // v, and a four-corner face.
        string obj = "# comment\nv 1 0 0\nv  0 1 0\nv 0 0 1\nv 1 1 1\nvt 0.5 0.25 0\nvn 0 0 1\n\nf 1/1/1 2//1 3\nf 1/1/1 3 4 2//1\n";
        ObjMesh.Load(Encoding.ASCII.GetBytes(obj), out var mesh, out var verts, out var normals);
        // Triangle 1 2 3 becomes 0 2 1 with its winding reversed; the quad 1 3 4 2 fans into (1 3
        // 4) and (1 4 2), reversed to 0 3 2 and 0 1 3.
        Assert.Equal(new[] { 0, 2, 1, 0, 3, 2, 0, 1, 3 }, mesh.triangles);
        // Corners that repeat the same v/vt/vn triple (1/1/1, 2//1, 3) are shared, so four
        // positions give four vertices.
        Assert.Equal(4, verts.Length);
        // The x coordinate is negated: v 1 0 0 becomes (-1, 0, 0).
        Assert.Equal(new Vector3(-1, 0, 0), verts[0]);
        Assert.Equal(new Vector2(0.5f, 0.25f), mesh.uv[0]);
        // Vertex 2 has no vt, so its uv stays zero.
        Assert.Equal(Vector2.zero, mesh.uv[1]);
        // Vertex 2 takes vn 0 0 1, while vertex 3 has no normal and gets Vector3.up.
        Assert.Equal((new Vector3(0, 0, 1), Vector3.up), (normals[1], normals[2]));
        // After mirroring, x spans -1 to 0 and y and z span 0 to 1, so the centre is (-0.5, 0.5,
        // 0.5).
        Assert.Equal(new Vector3(-0.5f, 0.5f, 0.5f), mesh.bounds.center);
        Assert.Throws<FormatException>(() => ObjMesh.Load(Encoding.ASCII.GetBytes("v 1 x 0\n"), out _, out _, out _));
        // The face refers to vertices 2 and 3 when only one exists, which surfaces as
        // ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => ObjMesh.Load(Encoding.ASCII.GetBytes("v 0 0 0\nf 1 2 3\n"), out _, out _, out _));
    }

    [Fact]
    public void ArmorLut_TableFileLengthMaskAndMapping()
    {
        // One table is 17³ entries of three bytes, 14739 bytes, following a six-byte header.
        const int table = 17 * 17 * 17 * 3;
        string root = AssetFiles.Root;
        var files = new[] { "ZZ__bad.lut.bytes", "ZZ__two.lut.bytes", "ZZ__two.lutmask.png" };
        try
        {
            // One byte past a whole table makes the length invalid.
            File.WriteAllBytes(Path.Combine(root, files[0]), new byte[6 + table + 1]);
            var two = new byte[6 + 2 * table];
            two[3] = two[4] = two[5] = 255;
            // Table 0 holds 10 and table 1 holds 200 throughout, so the red channel of the output
            // shows which table a pixel used.
            Array.Fill(two, (byte)10, 6, table);
            Array.Fill(two, (byte)200, 6 + table, table);
            File.WriteAllBytes(Path.Combine(root, files[1]), two);
            // top row labels 1 1, bottom row 0 and 5 (past the last table: taken as 1)
            File.WriteAllBytes(Path.Combine(root, files[2]), Png(2, 2, new byte[] { 1, 1, 0, 5 }));
            // Load takes a texture name ending in .png and finds the .lut.bytes and .lutmask.png
            // files of the same base name in AssetFiles.Root.
            Assert.Null(ArmorLut.Load("ZZ__bad.png"));
            var lut = ArmorLut.Load("ZZ__two.png");
            Assert.Equal((2, 1), (lut.Tables.Count, lut.Main));
            // Labels run from the bottom row up: the bottom row gives 0 and 5 clamped to 1, then
            // the top row gives 1 and 1.
            Assert.Equal(new byte[] { 0, 1, 1, 1 }, lut.Labels);
            var vanilla = new Texture2D(2, 2) { name = "v" };
            var built = ArmorLut.Build(vanilla, "ZZ__two.png", false);
            // The label-0 pixel reads table 0's 10; the three label-1 pixels read 200.
            Assert.Equal(new byte[] { 10, 200, 200, 200 }, Pixels(built).Select(p => p.r));
            // A second Build for the same name, with the flag set to true, returns the same
            // texture instance.
            Assert.Same(built, ArmorLut.Build(vanilla, "ZZ__two.png", true));
            var colour = new Texture2D(1, 1) { name = "c" };
            colour.SetPixels32(new[] { new Color32(100, 50, 201, 7) });
            // A name with no table files yields the colour back byte for byte, alpha 7 included.
            var same = Pixels(ArmorLut.Build(colour, "LeatherTroll__helmet_leather_d.png", false))[0];
            Assert.Equal((100, 50, 201, 7), (same.r, same.g, same.b, same.a));
        }
        finally { foreach (var f in files) File.Delete(Path.Combine(root, f)); }
    }

    [Fact]
    public void Recolour_MaskPicksThePaletteAndSetsAreCached()
    {
        string dir = Directory.CreateDirectory(Path.Combine(Game.Dir, "recolour")).FullName;
        // Both key pixels are mid grey; the mask marks only the left pixel.
        File.WriteAllBytes(Path.Combine(dir, "K_key.png"), Png(2, 1, new byte[] { 128, 128 }));
        File.WriteAllBytes(Path.Combine(dir, "K_mask.png"), Png(2, 1, new byte[] { 1, 0 }));
        File.WriteAllBytes(Path.Combine(dir, "Odd_key.png"), Png(2, 1, new byte[] { 1, 1 }));
        File.WriteAllBytes(Path.Combine(dir, "Odd_mask.png"), Png(1, 1, new byte[] { 1 }));
        Assert.True(ArmoryRecolour.Make(dir, "K", new[] { "iron" }, true, false, out var alb, out var met, out var em));
        Assert.Null(em);
        var a = Pixels(alb);
        // Only the masked pixel takes the iron palette; the unmasked one keeps its grey.
        Assert.NotEqual(new Color32(128, 128, 128, 255), a[0]);
        Assert.Equal(new Color32(128, 128, 128, 255), a[1]);
        Assert.Equal(217, Pixels(met)[0].r);
        // Shared counts cache hits: the repeat call returns the same albedo and raises the count
        // by one.
        int shared = ArmoryRecolour.Shared;
        Assert.True(ArmoryRecolour.Make(dir, "K", new[] { "iron" }, true, false, out var alb2, out _, out _));
        Assert.Same(alb, alb2);
        Assert.Equal(shared + 1, ArmoryRecolour.Shared);
        // The crystal palette yields an emission texture, while iron leaves it null.
        Assert.True(ArmoryRecolour.Make(dir, "K", new[] { "crystal" }, true, false, out _, out _, out var glow));
        Assert.NotNull(glow);
        // The key is 2×1 and the mask 1×1, so Make fails, nulls its outputs and logs the mismatch.
        Assert.False(ArmoryRecolour.Make(dir, "Odd", new[] { "iron" }, true, false, out alb, out _, out _));
        Assert.Null(alb);
        Assert.Contains("recolour Odd: key/mask size differ", Game.Log);
        Assert.False(ArmoryRecolour.Make(dir, "Missing", new[] { "iron" }, true, false, out _, out _, out _));
    }

    [Fact]
    public void CraftingPanel_SpreadsAndScalesPastFourAndLeavesAnUnknownLayout()
    {
        // Host.Open gives the panel whose six requirement slots are reused by every Show call.
        var slots = Host.Open(null).m_recipeRequirementList;
        string[] items = { "Copper", "Tin", "Coal", "Silver", "Iron", "Bronze" };
        // Show opens the panel with the first n items as requirements, or with no recipe when n is
        // 0.
        void Show(int n)
        {
            var r = ScriptableObject.CreateInstance<Recipe>();
            r.m_resources = items.Take(n).Select(x => new Piece.Requirement { m_resItem = Game.Prefab<ItemDrop>(x) }).ToArray();
            Host.Open(n == 0 ? null : r);
        }
        Show(6);
        // Six slots are spaced 36 apart at scale 0.6, that is 60 × 0.6.
        Assert.Equal(new[] { 0f, 36f, 72f, 108f, 144f, 180f }, slots.Select(s => s.transform.localPosition.x), new Near());
        Assert.All(slots, s => Assert.True(s.activeSelf && Math.Abs(s.transform.localScale.x - 0.6f) < 1e-4));
        Show(0);   // a frame with no setup goes back to the vanilla grid
        Assert.Equal(new[] { 0f, 60f, 120f, 180f }, slots.Take(4).Select(s => s.transform.localPosition.x), new Near());
        Show(5);
        Assert.Equal(new[] { true, true, true, true, true, false }, slots.Select(s => s.activeSelf));
        // Five slots are spaced 45 apart at scale 0.75, again 60 × scale, and the sixth slot is
        // hidden.
        Assert.Equal(45f, slots[1].transform.localPosition.x, 3);
        Assert.Equal(0.75f, slots[4].transform.localScale.x, 3);
        Show(3);
        Assert.Equal(new[] { true, true, true, false, false, false }, slots.Select(s => s.activeSelf));
        // Three slots keep the vanilla spacing of 60 and scale 1.
        Assert.Equal((120f, 1f), (slots[2].transform.localPosition.x, slots[2].transform.localScale.x));

        var root = new GameObject("OtherGui");
        // The object is kept inactive until its slots are set, so the component's activation sees
        // the four plain slots.
        root.SetActive(false);
        var plain = Enumerable.Range(0, 4).Select(i => new GameObject("slot" + i)).ToArray();
        var other = root.AddComponent<InventoryGui>();
        other.m_recipeRequirementList = plain;
        root.SetActive(true);
        // The list still holds the same four objects, and the log shows the layout was left alone.
        Assert.Equal(plain, other.m_recipeRequirementList);
        Assert.Contains("requirement slot layout not as expected, left vanilla", Game.Log);
    }

    [Fact]
    public void Compat_AssetsBesideTheDllWinAndAnExistingConfigIsKept()
    {
        // The global BepInEx paths are saved here and restored in finally, since later facts
        // depend on them.
        string game = Path.Combine(Game.Dir, "compat"), plugins = Paths.PluginPath, config = Paths.ConfigPath;
        try
        {
            Paths.PluginPath = Path.Combine(game, "plugins");
            Paths.ConfigPath = Directory.CreateDirectory(Path.Combine(game, "config")).FullName;
            string dll = Path.Combine(game, "new", "EltaTia.dll"), beside = Path.Combine(game, "new", "assets");
            Assert.Equal(beside, CompatShim.ResolveAssets(dll));   // nothing anywhere: the DLL side still
            // With assets in both the old plug-in folder and beside the DLL, the DLL side wins.
            Directory.CreateDirectory(Path.Combine(Paths.PluginPath, "GutterArmory", "assets"));
            File.WriteAllText(Path.Combine(Paths.PluginPath, "GutterArmory", "assets", "a.obj"), "");
            Directory.CreateDirectory(beside);
            File.WriteAllText(Path.Combine(beside, "b.obj"), "");
            Assert.Equal(beside, CompatShim.ResolveAssets(dll));

            // The old config sets 40 and kept.cfg sets 30; binding with a default of 25 returning
            // 30 shows the existing value is not overwritten.
            File.WriteAllText(Path.Combine(Paths.ConfigPath, "ralsanix.gutterarmory.cfg"), "[Gold]\nCoinsPerBar = 40\n");
            File.WriteAllText(Path.Combine(Paths.ConfigPath, "kept.cfg"), "[Gold]\nCoinsPerBar = 30\n");
            var file = new ConfigFile(Path.Combine(Paths.ConfigPath, "kept.cfg"), false);
            CompatShim.MigrateConfig(file);
            Assert.Equal(30, file.Bind("Gold", "CoinsPerBar", 25, "").Value);
        }
        finally { Paths.PluginPath = plugins; Paths.ConfigPath = config; }
    }

    [Fact]
    public void StationId_MapsTheTableNamesAndDefaultsToTheForge()
    {
        // Lowercase workbench and null both give the forge, so the match is case-sensitive and the
        // forge is the default.
        Assert.Equal(new[] { CraftingStations.Workbench, CraftingStations.BlackForge, CraftingStations.GaldrTable, CraftingStations.Forge, CraftingStations.Forge, CraftingStations.Forge },
            new[] { "Workbench", "BlackForge", "GaldrTable", "Forge", "workbench", null }.Select(ArmoryData.StationId));
    }

    [Fact]
    public void Fit_ScaleWithFiveArgumentsOffsetWithEight()
    {
        var model = Game.Plugin.ModelsByClass["sword"][0];
        // Eight arguments set the offset to (0.5, 0.25, 0).
        Game.Run("ga_fit sword 0 0 0 1 0.5 0.25 0");
        Assert.Equal(new Vector3(0.5f, 0.25f, 0), model.localPosition);
        // Five arguments change only the scale; the earlier offset stays.
        Game.Run("ga_fit sword 0 0 0 2");
        Assert.Equal((2f, new Vector3(0.5f, 0.25f, 0)), (model.localScale.x, model.localPosition));
        // Four arguments return the help text instead of applying anything.
        Assert.Contains(new FitCommand().Help, Game.Run("ga_fit axe 0 0 0"));
        // Puts the model back to scale 1 with no offset.
        Game.Run("ga_fit sword 0 0 0 1 0 0 0");
    }

    [Fact]
    public void Speed_OnlyForAStartedAttackOfAnAddedWeapon()
    {
        var weapon = PrefabManager.Instance.GetPrefab(Game.Weapon.Id).GetComponent<ItemDrop>().m_itemData;
        var vanilla = Game.Prefab<ItemDrop>("SwordBronze").m_itemData;
        var go = new GameObject("player");
        var player = go.AddComponent<Humanoid>();
        var animator = go.AddComponent<Animator>();
        var anim = go.AddComponent<CharacterAnimEvent>();
        // With no attack started, the requested speed is passed through.
        anim.Speed(1.2f);
        Assert.Equal(1.2f, animator.speed);                       // not attacking
        Assert.True(vanilla.m_shared.m_attack.Start(player, null, null, anim, null, vanilla));
        player.m_rightItem = vanilla;
        anim.Speed(1.1f);
        Assert.Equal(1.1f, animator.speed);                       // a weapon of the game
        // The added weapon's attack cannot start while the vanilla attack runs, so the speed stays
        // at 1.1.
        Assert.False(weapon.m_shared.m_attack.Start(player, null, null, anim, null, weapon));
        Assert.Equal(1.1f, animator.speed);                       // no start while attacking
    }

    [Fact]
    public void Physics_ReachSweepWeightAndClampedSpeed()
    {
        var s = new ItemDrop.ItemData.SharedData { m_weight = 1f };
        s.m_attack = new Attack { m_attackType = Attack.AttackType.Vertical, m_attackAnimation = "a", m_attackRange = 2f, m_attackAngle = 20f };
        s.m_secondaryAttack = new Attack { m_attackType = Attack.AttackType.Projectile, m_attackAnimation = "b", m_attackRange = 2f };
        // The halberd base values are registered first so that Apply can find them by this key.
        ArmoryPhysics.Weapons["FIN_Halberd"] = new PhysBase(0.8201f, 0.0013286f * 2.25f, 1f);
        ArmoryPhysics.Apply("GA_P", "FIN_Halberd", "SwordBronze", "wood", s, 2f);
        // The melee range gains the first base value, 2 + 0.8201.
        Assert.Equal(2f + 0.8201f, s.m_attack.m_attackRange, 4);
        // The projectile range stays 2, and the melee angle doubles from 20 to 40.
        Assert.Equal((2f, 40f), (s.m_secondaryAttack.m_attackRange, s.m_attack.m_attackAngle));
        Assert.Equal(2.25f * 8 * 0.5f, s.m_weight, 3);
        Assert.Equal(0.6f, ArmoryPhysics.SpeedById["GA_P"]);
        // An unknown base records no speed for its id.
        ArmoryPhysics.Apply("GA_Q", "Unknown", "SwordBronze", null, s, 1f);
        Assert.False(ArmoryPhysics.SpeedById.ContainsKey("GA_Q"));
    }

    /// <summary>Pixels of any texture, read back as the plug-in does.</summary>
    static Color32[] Pixels(Texture t)
    {
        // The texture is blitted into an sRGB ARGB32 render target and read back, so the result
        // works for non-readable textures as well.
        var rt = RenderTexture.GetTemporary(t.width, t.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
        Graphics.Blit(t, rt);
        RenderTexture.active = rt;
        var read = new Texture2D(t.width, t.height);
        read.ReadPixels(new Rect(0, 0, t.width, t.height), 0, 0, false);
        // Clearing the active target keeps later rendering from using this temporary one.
        RenderTexture.active = null;
        return read.GetPixels32();
    }

    /// <summary>A PNG whose red, green and blue are the given values row by row from the top, alpha 255.</summary>
    static byte[] Png(int w, int h, byte[] values)
    {
        var raw = new MemoryStream();
        // leaveOpen keeps raw usable after disposing the zlib stream flushes the compressed rows.
        using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            for (int y = 0; y < h; y++)
            {
                // Each row starts with PNG filter byte 0, no filtering.
                z.WriteByte(0);
                for (int x = 0; x < w; x++) { byte v = values[y * w + x]; z.Write(new byte[] { v, v, v, 255 }); }
            }
        var png = new MemoryStream();
        // The standard eight-byte PNG signature.
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        void Chunk(string type, byte[] data)
        {
            // BitConverter output is reversed to get PNG's big-endian length on a little-endian
            // machine.
            png.Write(BitConverter.GetBytes(data.Length).Reverse().ToArray());
            png.Write(Encoding.ASCII.GetBytes(type));
            png.Write(data);
            png.Write(new byte[4]);   // the decoder does not check the CRC
        }
        // Width and height are big-endian, followed by bit depth 8, colour type 6 (RGBA), and no
        // compression variant, filter method or interlace.
        Chunk("IHDR", BitConverter.GetBytes(w).Reverse().Concat(BitConverter.GetBytes(h).Reverse()).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
        Chunk("IDAT", raw.ToArray());
        Chunk("IEND", new byte[0]);
        return png.ToArray();
    }

    class Near : IEqualityComparer<float>
    {
        /// <summary>
        /// A tolerance of 0.001 absorbs float error in the slot positions.
        /// </summary>
        public bool Equals(float a, float b) => Math.Abs(a - b) < 1e-3;
        /// <summary>
        /// A constant hash keeps values that compare equal from hashing apart.
        /// </summary>
        public int GetHashCode(float v) => 0;
    }
}
