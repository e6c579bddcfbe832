// The game as the start sets it up, once for all tests, and a weapon that the tests define.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using EltaTia;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Sets up the game once for every test in the static constructor, which runs when a test first
/// touches Game; calling the empty Init is enough to trigger it. It copies console output into an
/// in-memory log and starts the host in a fresh temporary folder. It hooks the vanilla-prefabs
/// event so the test weapon is added during the load, seeds two recolour tables and then loads the
/// game. Run, Call, Field and Prefab let tests reach console output, private plug-in methods and
/// fields, and prefab components. The assembly attribute keeps tests from running in parallel,
/// since they all share this one game.
/// </summary>
static class Game
{
    /// <summary>
    /// The GUID in the name gives each test run its own folder.
    /// </summary>
    public static readonly string Dir = Path.Combine(Path.GetTempPath(), "eltatia-tests-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Holds everything written to System.Console after the tee is installed; Log returns the whole
    /// text so far.
    /// </summary>
    static readonly StringWriter log = new StringWriter();
    public static string Log => log.ToString();
    public static AssetsPlugin Plugin => AssetsPlugin.Instance;

    static Game()
    {
        var tee = new Tee(System.Console.Out, log);
        System.Console.SetOut(tee);
        Host.Start(Dir);
        // Subscribed before LoadGame so the handler is in place when the load raises the event;
        // Weapon is only set once that happens.
        PrefabManager.OnVanillaPrefabsAvailable += () => Weapon = AddWeapon();
        // Seeded before the load; WeaponVariantFromModelTextureStatsAndSize expects the
        // GA_GreatAxe_iron entry to read iron three times afterwards.
        ArmoryRecolour.MaskParts["GreatAxe"] = new[] { "head", "tips", "spikes" };
        ArmoryRecolour.VariantMats["GA_GreatAxe_iron"] = new[] { "iron", "bronze", "wood" };
        Host.LoadGame();
    }

    public static void Init() { }

    /// <summary>Runs a console line through the start and returns what it printed.</summary>
    public static string Run(string line)
    {
        // Only the text written after this mark is returned, so earlier log lines never leak into
        // a command's output.
        int at = log.GetStringBuilder().Length;
        Host.Run(line, System.Console.Out);
        return log.ToString().Substring(at);
    }

    public static object Call(string method, params object[] args) =>
        AccessTools.Method(typeof(AssetsPlugin), method).Invoke(Plugin, args);

    /// <summary>
    /// Returns a reference to the private field, so a caller can assign into it in place, as
    /// AddWeapon does with _dmg.
    /// </summary>
    public static ref T Field<T>(string name) => ref AccessTools.FieldRefAccess<AssetsPlugin, T>(name)(Plugin);

    public static T Prefab<T>(string name) => PrefabManager.Instance.GetPrefab(name).GetComponent<T>();

    /// <summary>A game weapon to clone, a weapon definition of ours with its model, texture and
    /// size, bound and added the way Awake and AddAll do for the weapon tables, while the game loads.</summary>
    public static (WeaponDef W, Variant V, string Id) Weapon;

    static (WeaponDef, Variant, string) AddWeapon()
    {
        var sword = new GameObject("SwordBronze");
        var attach = new GameObject("attach");
        attach.transform.SetParent(sword.transform, false);
        new GameObject("model").transform.SetParent(attach.transform, false);
        attach.transform.GetChild(0).gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Custom/Creature"));
        var s = sword.AddComponent<ItemDrop>().m_itemData.m_shared;
        s.m_damages = new HitData.DamageTypes { m_slash = 40f, m_chop = 10f };
        s.m_weight = 0.8f;
        s.m_attack = new Attack { m_attackType = Attack.AttackType.Horizontal, m_attackAnimation = "swing", m_attackRange = 1.5f };
        ZNetScene.instance.m_prefabs.Add(sword);
        var v = new Variant { Id = "bronze", Display = "Test sword", Primary = "bronze", StatSource = "SwordBronze", Damage = 1.2f,
            FireShare = 0.1f, Station = "Forge", StationLevel = 1, PartsText = "bronze blade", Reqs = new[] { new Req("Bronze", 8, 4) } };
        var w = new WeaponDef { Key = "TestSword", Display = "Test sword", Class = "sword", Variants = new[] { v } };
        string id = AssetsPlugin.ItemId(w, v);
        // Copies a gem model and albedo under the names the weapon key and variant imply,
        // overwriting earlier copies; the test then expects a texture named
        // ga_TestSword_bronze_albedo.png.
        File.Copy(Path.Combine(AssetFiles.Root, "gem_solstein.obj"), Path.Combine(AssetFiles.Root, "TestSword.obj"), true);
        File.Copy(Path.Combine(AssetFiles.Root, "gem_solstein_albedo.png"), Path.Combine(AssetFiles.Root, "TestSword_bronze_albedo.png"), true);
        ArmoryPhysics.Weapons["TestSword"] = new PhysBase(0.8201f, 0.0013286f * 2.25f, 0.8f);
        var cfg = Plugin.Config;
        // The Fit entries for the sword class and the damage entry for this id are bound before
        // AddWeapon runs, as that method reads them.
        Plugin.FitRot["sword"] = cfg.Bind("Fit", "sword_RotationEuler", Vector3.zero, "");
        Plugin.FitOffset["sword"] = cfg.Bind("Fit", "sword_Offset", Vector3.zero, "");
        Plugin.FitScale["sword"] = cfg.Bind("Fit", "sword_Scale", 1f, "");
        Field<System.Collections.Generic.Dictionary<string, BepInEx.Configuration.ConfigEntry<float>>>("_dmg")[id] = cfg.Bind("Balance", id + "_Damage", v.Damage, "");
        // A false result fails this assertion inside the event handler while the game loads.
        Assert.True((bool)Call("AddWeapon", w, v));
        return (w, v, id);
    }

    /// <summary>
    /// Sends every character, string and line to both writers, so output still reaches the real
    /// console while the log keeps a copy.
    /// </summary>
    class Tee : TextWriter
    {
        readonly TextWriter a, b;
        public Tee(TextWriter a, TextWriter b) { this.a = a; this.b = b; }
        public override System.Text.Encoding Encoding => a.Encoding;
        public override void Write(char c) { a.Write(c); b.Write(c); }
        public override void Write(string s) { a.Write(s); b.Write(s); }
        public override void WriteLine(string s) { a.WriteLine(s); b.WriteLine(s); }
    }
}
