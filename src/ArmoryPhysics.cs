/*
 * Resizes the stats of added weapons by comparing each weapon's mesh, after scaling, with the mesh
 * of the stock weapon whose stats it copies. Apply edits attack range, sweep angle and weight
 * directly on the item's shared data. It also stores a clamped animation speed factor per id in
 * SpeedById. Two Harmony postfixes read that table through SpeedOf during play: one sets the
 * animator speed when an attack starts, the other multiplies it after the game sets its own speed.
 * Bind must run before Apply, because Apply reads the config entries. Speed lookups match only
 * when the id passed to Apply equals the weapon's drop prefab name.
 */
using BepInEx.Configuration;
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace EltaTia
{
    /// Differentiated weapon physics, scaled from what each mesh measures compared with the
    /// vanilla weapon it takes its stats from.
    internal static class ArmoryPhysics
    {
        /// <summary>
        /// Null until Bind assigns them, so calling Apply first throws.
        /// </summary>
        internal static ConfigEntry<bool> Reach, WeightOn, SpeedOn;
        internal static ConfigEntry<float> WeightMul, SpeedMul, SpeedMin, SpeedMax, SweepAngle;

        /// <summary>
        /// All entries go under the "Physics" section, and each value is read when Apply runs.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            Reach = c.Bind("Physics", "ReachFromLength", true,
                "Attack range = vanilla range + (our weapon's tip reach - the vanilla weapon's), "
                + "every melee attack. No clamp.");
            WeightOn = c.Bind("Physics", "WeightFromSize", true,
                "Weight = vanilla weight x (our mesh volume / vanilla mesh volume) x material "
                + "density (natural materials).");
            SpeedOn = c.Bind("Physics", "SpeedFromSize", true,
                "Melee attack animation speed = 1 / sqrt(mass ratio).");
            WeightMul = c.Bind("Physics", "WeightMultiplier", 1f,
                "Global multiplier on the size-based weight.");
            SpeedMul = c.Bind("Physics", "SpeedMultiplier", 1f,
                "Global multiplier on the size-based attack speed.");
            // SpeedMin and SpeedMax bound the factor computed in Apply, so a weapon with a mass
            // ratio of 4 gets 0.6 rather than 0.5.
            SpeedMin = c.Bind("Physics", "SpeedMin", 0.6f,
                "Slowest attack speed factor (huge weapons).");
            SpeedMax = c.Bind("Physics", "SpeedMax", 1.4f,
                "Fastest attack speed factor (tiny weapons).");
            // This angle can only widen a weapon's primary swing. Apply keeps the larger of this
            // and the copied angle.
            SweepAngle = c.Bind("Physics", "SweepAngle", 40f,
                "Primary attack angle (deg) for polearms whose head sweeps (halberd, glaive, "
                + "poleaxe, double blade); vanilla atgeir 20.");
        }

        /// Melee attacks: horizontal, vertical and area swings with an animation.
        private static bool Melee(Attack a)
        {
            // A null attack, or an attack with no animation name, counts as non-melee. Any attack
            // type other than these three is excluded too, so those attacks keep their copied
            // range and speed.
            return a != null && !string.IsNullOrEmpty(a.m_attackAnimation)
                && (a.m_attackType == Attack.AttackType.Horizontal
                 || a.m_attackType == Attack.AttackType.Vertical
                 || a.m_attackType == Attack.AttackType.Area);
        }

        /// Applied once after the copy + dimensions:
        internal static void Apply(string id, string key, string statSource, string primary,
            ItemDrop.ItemData.SharedData s, float scale)
        {
            // If either measurement is missing, the weapon keeps the stats copied from the stock
            // item unchanged.
            if (!Weapons.TryGetValue(key, out PhysBase me) || !Bases.TryGetValue(statSource, out PhysBase vanilla)) return;
            // Measurements scaled exactly as the transform:
            float myZ = me.Zmax * scale, myVol = me.Volume * scale * scale * scale;

            if (Reach.Value)
            {
                // For example, a mesh tip at 1.0 with scale 1.5 gives myZ 1.5. Against SwordIron's
                // 1.1769, that adds 0.3231 to the range.
                float extra = myZ - vanilla.Zmax;     // may be negative (shorter than vanilla)
                if (Melee(s.m_attack)) s.m_attack.m_attackRange += extra;
                if (Melee(s.m_secondaryAttack)) s.m_secondaryAttack.m_attackRange += extra;
                // Widening sits inside the reach branch, so turning ReachFromLength off also
                // leaves sweep angles at their copied value.
                if (Sweep.Contains(key) && Melee(s.m_attack))
                    s.m_attack.m_attackAngle = Mathf.Max(s.m_attack.m_attackAngle, SweepAngle.Value);
            }

            // A null primary is looked up as the empty string. Any material not in the table,
            // metals included, gets density 1. The default comparer is case-sensitive, so names
            // must match the lowercase keys exactly.
            float density = Density.TryGetValue(primary ?? "", out float d) ? d : 1f;
            // The volume floor avoids dividing by zero, and the ratio floor keeps the later square
            // root positive. For example, volume 0.003 against SwordIron's 0.0016835 gives 1.782,
            // and wood's 0.5 makes that 0.891.
            float massRatio = Mathf.Max(0.001f, (myVol / Mathf.Max(vanilla.Volume, 1e-7f)) * density);
            // massRatio is computed whether or not this is on, so attack speed still follows size
            // when weight scaling is off.
            if (WeightOn.Value) s.m_weight = s.m_weight * massRatio * WeightMul.Value;

            if (SpeedOn.Value && Melee(s.m_attack))
            {
                // For example, with a multiplier of 1 and massRatio 0.891, 1 / sqrt(0.891) ≈
                // 1.059, which lies inside the default bounds.
                float speed = Mathf.Clamp(SpeedMul.Value / Mathf.Sqrt(massRatio), SpeedMin.Value, SpeedMax.Value);
                // Factors within 1% of 1 are not stored, so the patches treat the weapon as normal
                // speed.
                if (Mathf.Abs(speed - 1) > 0.01f) SpeedById[id] = speed;
            }
        }

        /// <summary>
        /// Keyed by the key passed to Apply. A key missing here makes Apply return without changes.
        /// </summary>
        internal static readonly Dictionary<string, PhysBase> Weapons = new Dictionary<string, PhysBase>();

        /// <summary>Mesh measurements of the vanilla weapons' own prefabs. These define the
        /// baseline each weapon is compared against.</summary>
        internal static readonly Dictionary<string, PhysBase> Bases = new Dictionary<string, PhysBase>
        {
            ["KnifeFlint"] = new PhysBase(0.288f,0.0003367f,0.3f),
            ["KnifeCopper"] = new PhysBase(0.2925f,0.0002461f,0.3f),
            ["KnifeSilver"] = new PhysBase(0.5484f,0.0004644f,0.3f),
            ["KnifeBlackMetal"] = new PhysBase(0.4779f,0.0002816f,0.3f),
            ["AxeBronze"] = new PhysBase(0.7198f,0.0011859f,2f),
            ["AxeIron"] = new PhysBase(0.7198f,0.0011859f,2f),
            ["AxeFlint"] = new PhysBase(0.8439f,0.0052125f,1.5f),
            ["Battleaxe"] = new PhysBase(1.4011f,0.0094336f,2.5f),
            ["AxeBlackMetal"] = new PhysBase(0.7805f,0.0025831f,2f),
            ["SwordBronze"] = new PhysBase(0.8201f,0.0013286f,0.8f),
            ["SwordIron"] = new PhysBase(1.1769f,0.0016835f,0.8f),
            ["SwordSilver"] = new PhysBase(1.1769f,0.0012701f,1f),
            ["SwordBlackmetal"] = new PhysBase(1.1467f,0.0015268f,0.8f),
            ["SwordNiedhogg"] = new PhysBase(1.2758f,0.0029878f,0.8f),
            ["BowHuntsman"] = new PhysBase(1.0315f,0.0032645f,1.5f),
            ["SpearFlint"] = new PhysBase(1.2739f,0.0041259f,1.5f),
            ["SpearBronze"] = new PhysBase(1.3509f,0.0042225f,1.5f),
            ["SpearWolfFang"] = new PhysBase(1.44f,0.0028935f,1.5f),
            ["SpearSplitner"] = new PhysBase(1.4802f,0.005984f,1.5f),
            ["SpearElderbark"] = new PhysBase(1.2509f,0.0033931f,1.5f),
            ["StaffIceShards"] = new PhysBase(1.1325f,0.0085788f,0.3f),
            ["StaffFireball"] = new PhysBase(1.1261f,0.0110667f,0.3f),
            ["PickaxeAntler"] = new PhysBase(0.8295f,0.0053335f,2f),
            ["PickaxeBronze"] = new PhysBase(0.7997f,0.0044166f,2f),
            ["PickaxeIron"] = new PhysBase(0.7035f,0.0047728f,2f),
            ["PickaxeBlackMetal"] = new PhysBase(0.7f,0.0035748f,2f),
            ["Hoe"] = new PhysBase(1.0416f,0.0038213f,2f),
            ["AtgeirBronze"] = new PhysBase(2.0943f,0.0064708f,2.5f),
            ["AtgeirIron"] = new PhysBase(2.0943f,0.0064708f,2.5f),
            ["BowDraugrFang"] = new PhysBase(0.8428f,0.003748f,1.5f),
            ["AtgeirBlackmetal"] = new PhysBase(1.9785f,0.0069643f,2.5f),
            ["BowFineWood"] = new PhysBase(0.7429f,0.0023449f,1.5f),
            ["MaceNeedle"] = new PhysBase(1.1113f,0.0073422f,2f),
            ["MaceSilver"] = new PhysBase(0.7838f,0.0122516f,2f),
            ["MaceEldner"] = new PhysBase(1.0466f,0.0102505f,2f),
            ["MaceIron"] = new PhysBase(0.8991f,0.0047048f,2f),
            ["MaceBronze"] = new PhysBase(0.7016f,0.0033333f,2f),
            ["SledgeIron"] = new PhysBase(0.9551f,0.025599f,4f),
            ["SledgeStagbreaker"] = new PhysBase(1.007f,0.0479928f,4f),
            ["SledgeDemolisher"] = new PhysBase(1.1645f,0.0948229f,4f),
            ["CrossbowArbalest"] = new PhysBase(0.744f,0.0195683f,1.5f),
            ["CrossbowRipper"] = new PhysBase(0.8811f,0.0305355f,1.5f),
            ["Club"] = new PhysBase(1.0391f,0.0070753f,2f),
            ["ShieldBanded"] = new PhysBase(0.5067f,0.0500315f,5f),
            ["ShieldSilver"] = new PhysBase(0.3821f,0.0175116f,5f),
            ["ShieldBlackmetal"] = new PhysBase(0.478f,0.0213291f,5f),
            ["BowAshlands"] = new PhysBase(0.8461f,0.0028352f,1.5f),
            ["ShieldBronzeBuckler"] = new PhysBase(0.2826f,0.0016232f,3f),
            ["ShieldFlametal"] = new PhysBase(0.571f,0.0376239f,5f),
            ["THSwordKrom"] = new PhysBase(1.5807f,0.0032475f,4f),
            ["THSwordSlayer"] = new PhysBase(1.6259f,0.0064787f,4f),
            ["BattleaxeCrystal"] = new PhysBase(1.4846f,0.0149586f,2.5f),
        };

        /// <summary>Natural material density factors.</summary>
        internal static readonly Dictionary<string, float> Density = new Dictionary<string, float>
        {
            ["stone"] = 1.15f, ["granite"] = 1.2f, ["blackmarble"] = 1.25f, ["obsidian"] = 1.1f,
            ["grausten"] = 1.2f, ["flint"] = 1f, ["bone"] = 0.7f, ["antler"] = 0.7f,
            ["chitin"] = 0.6f, ["carapace"] = 0.65f, ["crystal"] = 0.9f, ["wood"] = 0.5f,
            ["finewood"] = 0.5f, ["corewood"] = 0.55f, ["elderbark"] = 0.55f, ["yggdrasil"] = 0.55f,
            ["blackwood"] = 0.6f,};

        /// <summary>Weapons whose head sweeps; their primary attack angle is widened beyond the
        /// vanilla atgeir's 20deg.</summary>
        internal static readonly HashSet<string> Sweep = new HashSet<string>
        {
            "AGE_Halberd","CRU_Halberd_01","CRU_Halberd_02","FIN_Halberd","FIN_Glaive",
            "FIN_PoleAxe","FIN_Double_Blade","FORGE_Halberd",
            "CRU_Battle_Axe_01","DA_DoubleAxe_002",
        };

        /// <summary>
        /// Maps an item id to its animation speed factor. While it is empty, both patches return at
        /// once.
        /// </summary>
        internal static readonly Dictionary<string, float> SpeedById = new Dictionary<string, float>();
        internal static readonly List<string> Report = new List<string>();

        /// <summary>
        /// These field refs read the private animator, character and current attack fields directly
        /// on each call.
        /// </summary>
        private static readonly AccessTools.FieldRef<CharacterAnimEvent, Animator> AnimRef =
            AccessTools.FieldRefAccess<CharacterAnimEvent, Animator>("m_animator");
        private static readonly AccessTools.FieldRef<CharacterAnimEvent, Character> CharRef =
            AccessTools.FieldRefAccess<CharacterAnimEvent, Character>("m_character");
        private static readonly AccessTools.FieldRef<Humanoid, Attack> AttackRef =
            AccessTools.FieldRefAccess<Humanoid, Attack>("m_currentAttack");

        /// <summary>
        /// Runs after Attack.Start to apply the speed factor from the first frame of a melee
        /// attack.
        /// </summary>
        [HarmonyPatch(typeof(Attack), "Start")]
        private static class AttackStartPatch
        {
            /// <summary>
            /// The weapon and the anim event are taken by position from the argument array. Length
            /// checks and as-casts turn an unexpected signature into nulls. SpeedOf then returns 1
            /// and nothing is changed. An attack that failed to start is ignored.
            /// </summary>
            private static void Postfix(Attack __instance, bool __result, object[] __args)
            {
                if (!__result || SpeedById.Count == 0) return;
                // Any exception here clears SpeedById, which switches off both patches until Apply
                // adds entries again.
                try
                {
                    ItemDrop.ItemData w = __args.Length > 5 ? __args[5] as ItemDrop.ItemData : null;
                    CharacterAnimEvent anim = __args.Length > 3 ? __args[3] as CharacterAnimEvent : null;
                    float s = SpeedOf(w);
                    // The Unity object checks also reject destroyed components. Here the speed is
                    // assigned outright, not multiplied.
                    if (anim && s != 1f && Melee(__instance))
                    {
                        Animator an = AnimRef.Invoke(anim);
                        if (an) an.speed = s;
                    }
                }
                catch (System.Exception e) { AssetsPlugin.Log.LogWarning("speed patch (Start) off: " + e.Message); SpeedById.Clear(); }
            }
        }

        [HarmonyPatch(typeof(CharacterAnimEvent), "Speed")]                     // runs after the game's own speed set
        private static class AnimSpeedPatch
        {
            /// <summary>
            /// This multiplies the speed the game has just set rather than replacing it, so the
            /// game's own speed changes are kept.
            /// </summary>
            private static void Postfix(CharacterAnimEvent __instance)
            {
                if (SpeedById.Count == 0) return;
                try
                {
                    Humanoid h = CharRef.Invoke(__instance) as Humanoid;
                    // Non-humanoid characters, humanoids not currently attacking, and non-melee
                    // attacks are left at the game's speed.
                    if (h == null || !h.InAttack() || !Melee(AttackRef.Invoke(h))) return;
                    float s = SpeedOf(h.GetCurrentWeapon());
                    if (s == 1f) return;
                    Animator an = AnimRef.Invoke(__instance);
                    if (an) an.speed *= s;
                }
                catch (System.Exception e) { AssetsPlugin.Log.LogWarning("speed patch (Speed) off: " + e.Message); SpeedById.Clear(); }
            }
        }

        /// <summary>
        /// Returns 1, the neutral factor, for a null item or an item without a drop prefab. The
        /// lookup uses the prefab's name.
        /// </summary>
        internal static float SpeedOf(ItemDrop.ItemData item)
        {
            if (item == null || !item.m_dropPrefab) return 1f;
            return SpeedById.TryGetValue(item.m_dropPrefab.name, out float s) ? s : 1f;
        }
    }
}
