// Stand-in for the game's own assembly (assembly_valheim): items, recipes, damage types, status
// effects, drop tables, rocks, creatures and zone vegetation, as the plug-in uses them.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Imitates the game's item, recipe, damage, status-effect, drop-table, creature-drop, biome and
/// vegetation types as plain fields with defaults and no behaviour of their own. ZoneSystem and
/// ZNetScene each keep the last instance that woke in a static instance field. ZNetScene finds a
/// prefab by a linear search of its list by name, skipping destroyed or null entries, and gives
/// null when none matches.
/// </summary>
public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;

        public enum ItemType { None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo, Customization, Legs, Hands, Trophy, TwoHandedWeapon, Torch, Misc, Shoulder, Utility, Tool }

        public class SharedData
        {
            public string m_name = "", m_description = "";
            public Sprite[] m_icons = new Sprite[0];
            public ItemType m_itemType = ItemType.Misc;
            public float m_weight = 1f;
            public int m_maxStackSize = 1;
            public bool m_teleportable = true;
            public float m_maxDurability = 100f, m_durabilityPerLevel = 50f;
            public int m_toolTier;
            public float m_blockPower, m_blockPowerPerLevel;
            public float m_armor, m_armorPerLevel;
            public Material m_armorMaterial;
            public string m_setName = "";
            public int m_setSize;
            public StatusEffect m_setStatusEffect;
            public HitData.DamageTypes m_damages, m_damagesPerLevel;
            public Attack m_attack = new Attack(), m_secondaryAttack = new Attack();
        }
    }
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1, m_amountPerLevel = 1;
        public bool m_recover = true;

        /// <summary>The first level costs the amount, each upgrade the per-level amount.</summary>
        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class HitData
{
    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;
    }

    public enum DamageType { Damage = 1, Blunt = 2, Slash = 4, Pierce = 8, Chop = 16, Pickaxe = 32, Fire = 64, Frost = 128, Lightning = 256, Poison = 512, Spirit = 1024 }
    public enum DamageModifier { Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak, SlightlyResistant, SlightlyWeak }

    public struct DamageModPair
    {
        public DamageType m_type;
        public DamageModifier m_modifier;
    }
}

public class Skills
{
    public enum SkillType { None, Swords, Knives, Clubs, Polearms, Spears, Blocking, Axes, Bows, ElementalMagic, BloodMagic, Unarmed, Pickaxes, WoodCutting, Crossbows, Jump = 100, Sneak, Run, Swim, Fishing, Cooking, Farming, Crafting, Ride }
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "", m_tooltip = "";
    public Sprite m_icon;
}

public class SE_Stats : StatusEffect
{
    public float m_swimStaminaUseModifier, m_swimSpeedModifier, m_blockStaminaUseModifier;
    public float m_staminaRegenMultiplier = 1f;
    public Skills.SkillType m_skillLevel, m_skillLevel2;
    public float m_skillLevelModifier, m_skillLevelModifier2;
    public List<HitData.DamageModPair> m_mods = new List<HitData.DamageModPair>();
}

public class DropTable
{
    public List<DropData> m_drops = new List<DropData>();

    public struct DropData
    {
        public GameObject m_item;
        public int m_stackMin, m_stackMax;
        public float m_weight;
    }
}

public class MineRock5 : MonoBehaviour { public DropTable m_dropItems = new DropTable(); }
public class MineRock : MonoBehaviour { public DropTable m_dropItems = new DropTable(); }
public class DropOnDestroyed : MonoBehaviour { public DropTable m_dropWhenDestroyed = new DropTable(); }

public class CharacterDrop : MonoBehaviour
{
    public List<Drop> m_drops = new List<Drop>();

    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1, m_amountMax = 1;
        public float m_chance = 1f;
        public bool m_onePerPlayer, m_levelMultiplier = true;
    }
}

public class Heightmap
{
    [System.Flags]
    public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512 }
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public List<ZoneVegetation> m_vegetation = new List<ZoneVegetation>();

    void Awake() { instance = this; }

    public class ZoneVegetation
    {
        public string m_name = "";
        public GameObject m_prefab;
        public bool m_enable = true;
        public float m_min, m_max = 10f;
        public int m_groupSizeMin = 1, m_groupSizeMax = 1;
        public Heightmap.Biome m_biome;
    }
}

/// <summary>Every prefab of the game by name.</summary>
public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    void Awake() { instance = this; }

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p && p.name == name);
}
