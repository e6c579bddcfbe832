/*
 * Plain data for armour sets: each set holds its tier, one bonus and the pieces that make it up,
 * and each piece lists its crafting station, armour values and texture files.
 */
using BepInEx;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace EltaTia;

internal class ArmorSetDef
{
    public string Id, Name, Lore;
    public int Tier;
    public ArmorBonus Bonus;
    public ArmorPieceDef[] Pieces;
}
internal class ArmorBonus
{
    public string InheritFrom;
    public string Name, Tooltip;
    public float SwimStamina, SwimSpeed, BlockStamina;
    public float SkillLevel = 0;
    public float Skill2Level = 0;
    public string Skill;
    public string Skill2;
    /// <summary>
    /// Defaults to 1, while the other numeric bonus values default to 0.
    /// </summary>
    public float StaminaRegen = 1f;
    public (string key, string val)[] Mods;
}
internal class ArmorPieceDef
{
    public string Id, Slot, Base, Display, Station;
    public int StationLevel;
    public float Armor, ArmorPerLevel;
    public (string tex, string file)[] Textures;
    public Req[] Reqs;
}
