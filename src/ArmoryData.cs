/*
 * Holds the mod's static content tables and a few small lookups over them. Alloy definitions, 26
 * armour sets with their pieces and bonuses, gem items with enemy drop entries, and three weapon
 * arrays are static readonly fields filled by their initializers, in declaration order, before any
 * of them is first read. Alloys and AllWeapons are built lazily from those arrays on first read
 * and then cached, so they show the arrays as they stood at that moment. Recipes, piece costs and
 * gem links refer to one another only through item-name strings such as GA_Bar_Silfrkopar.
 * StationId maps the station names written in the tables (Workbench, Forge, BlackForge) to
 * Jotunn's CraftingStations identifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Jotunn.Configs;

namespace EltaTia
{
    /// <summary>
    /// Every member is static, and the field initializers run once, top to bottom, before the first
    /// read of any static field. Bars, ArmorSets and Gems are therefore complete before a caller
    /// can see them. Bars is initialized before ArmorSets, although BuildSets does not read Bars.
    /// The readonly modifier only stops the array fields from being reassigned. Elements inside the
    /// arrays can still be replaced. The caches behind Alloys and AllWeapons are not rebuilt when
    /// that happens, so edits made after their first read do not reach them.
    /// </summary>
    internal static class ArmoryData
    {
        /// <summary>
        /// Parses an HTML-style colour string with Unity's ColorUtility and returns the Color left
        /// in the out parameter. For the brass tint "#D8B456" the channels work out as 216/255 ≈
        /// 0.85 red, 180/255 ≈ 0.71 green and 86/255 ≈ 0.34 blue. Alpha is 1 because the six-digit
        /// form carries no alpha. Every Tint in Bars uses that #RRGGBB form, so every alloy colour
        /// here is fully opaque. Writing an eight-digit #RRGGBBAA string would set alpha as well.
        /// Hex is a static method, so calling it from the Bars initializer needs no other field to
        /// be ready.
        /// </summary>
        static Color Hex(string h) { Color c; ColorUtility.TryParseHtmlString(h, out c); return c; }

        // ===================== ALLOYS =====================
        public static readonly MetalDef[] Bars = {
            new MetalDef { Id="brass", Display="Brass", Tier=1, BarItem="GA_Bar_Brass", Tint=Hex("#D8B456"),
                BarStation="Forge", BarStationLevel=2, BarAmount=2,
                BarRecipe=new[]{("Copper",3),("Tin",1),("Coal",1)},
                AltRecipes=new (string,int)[][]{},
                Lore="Copper toughened with tin and charcoal. Warm gold, takes a fine edge. (Valheim has no zinc.)" },
            new MetalDef { Id="hvitbronze", Display="Hvítbronze", Tier=1, BarItem="GA_Bar_Hvitbronze", Tint=Hex("#DFCBAA"),
                BarStation="Forge", BarStationLevel=1, BarAmount=1,
                BarRecipe=new[]{("Copper",1),("Tin",2)},
                AltRecipes=new (string,int)[][]{},
                Lore="White bronze, heavy on tin. Pale as winter sun, and it does not chip." },
            new MetalDef { Id="gramalm", Display="Grámálm", Tier=3, BarItem="GA_Bar_Gramalm", Tint=Hex("#9CA6AC"),
                BarStation="Forge", BarStationLevel=3, BarAmount=2,
                BarRecipe=new[]{("Tin",2),("Silver",1)},
                AltRecipes=new (string,int)[][]{},
                Lore="Grey metal: tin stretched with a little silver. Light in the hand, dull to the eye." },
            new MetalDef { Id="silfrkopar", Display="Silfrkopar", Tier=3, BarItem="GA_Bar_Silfrkopar", Tint=Hex("#D19F8A"),
                BarStation="Forge", BarStationLevel=3, BarAmount=2,
                BarRecipe=new[]{("Copper",2),("Silver",1)},
                AltRecipes=new (string,int)[][]{},
                Lore="Silver-copper with a rose sheen. Bites harder than silver, wears faster." },
            new MetalDef { Id="eldbronze", Display="Eldbronze", Tier=5, BarItem="GA_Bar_Eldbronze", Tint=Hex("#9E7254"),
                BarStation="BlackForge", BarStationLevel=1, BarAmount=2,
                BarRecipe=new[]{("Copper",2),("Tin",1),("FlametalNew",1)},
                AltRecipes=new[]{ new (string,int)[]{("Bronze",2),("FlametalNew",1)} },
                Lore="Bronze quenched in flametal. Embers sleep in the edge." },
            new MetalDef { Id="eldsilfr", Display="Eldsilfr", Tier=5, BarItem="GA_Bar_Eldsilfr", Tint=Hex("#B3C5D4"),
                BarStation="BlackForge", BarStationLevel=2, BarAmount=2,
                BarRecipe=new[]{("Silver",2),("FlametalNew",1)},
                AltRecipes=new[]{ new (string,int)[]{("GA_Bar_Silfrkopar",2),("FlametalNew",1)} },
                Lore="Fire-silver. The flametal burns cold in it." },
        };
        /// <summary>
        /// Looks up alloy definitions by Id. There are six keys, one per Bars entry: brass,
        /// hvitbronze, gramalm, silfrkopar, eldbronze and eldsilfr. For example, Alloys["eldsilfr"]
        /// returns the Eldsilfr entry, whose BarItem is GA_Bar_Eldsilfr. The dictionary uses the
        /// default string comparer, so matching is exact and case-sensitive. "Brass", "Hvítbronze"
        /// and the bar item name "GA_Bar_Brass" are not keys. The indexer throws
        /// KeyNotFoundException for an absent key, while TryGetValue returns false. Every reader
        /// gets the same dictionary object, so any caller that adds or removes entries changes it
        /// for all later readers.
        /// </summary>
        public static Dictionary<string, MetalDef> Alloys
        {
            // On the first read, the getter creates the dictionary and fills it by walking Bars in
            // array order. It stores the result in _alloys, and every later read returns that
            // stored object without looping again. Entries are assigned through the indexer rather
            // than Add, so a repeated Id does not throw and the later entry wins. If two Bars
            // elements both had Id "brass", the second would be returned. The Id string is the
            // key, while the ids inside recipes (BarItem, AltRecipes entries such as
            // GA_Bar_Silfrkopar) are a separate naming scheme that this lookup does not index.
            get { if (_alloys == null) { _alloys = new Dictionary<string, MetalDef>(); foreach (var b in Bars) _alloys[b.Id] = b; } return _alloys; }
        }
        /// <summary>
        /// Backing cache for Alloys, where null means the dictionary has not been built yet.
        /// Nothing in this class sets it back to null. Once built, it keeps the same dictionary for
        /// the life of the process, including any entries a caller has added to it since.
        /// </summary>
        private static Dictionary<string, MetalDef> _alloys;

        // ===================== ARMOUR SETS =====================
        public static readonly ArmorSetDef[] ArmorSets = BuildSets();

        /// <summary>
        /// Called only by the ArmorSets field initializer, so in this class it runs once and
        /// ArmorSets holds the single shared copy. Every piece follows the pattern GA_Armor_&lt;set
        /// Id&gt;_&lt;Slot&gt; for its Id, with the slot capitalised, as in
        /// GA_Armor_TrollWolf_Cape. Each replacement texture file is named &lt;set
        /// Id&gt;__&lt;name&gt;.png. Each texture pair puts a name first and a file second, and the
        /// two need not share a stem: cape pairs use the bark name but the file
        /// LeatherTroll__vga_bark_d.png. Piece costs name items by string, so renaming a bar or gem
        /// means updating every Req that uses it. GA_Bar_Eldbronze, for example, appears in sets
        /// 13, 15 and 26.
        /// </summary>
        private static ArmorSetDef[] BuildSets()
        {
            // The 26 sets appear in the order of their numbered headings, with Tier running from 0
            // (Deerhide) to 6 (Asksvin, Gilded Flametal, Ashwalker). Within a set, the helmet,
            // chest and legs share one Armor value with ArmorPerLevel 2, while capes always have
            // Armor 1 and ArmorPerLevel 1. Sets 1 to 8 and 20 have four pieces, and the other 17
            // have three. Ten sets carry a Bonus. TrollWolf and TrollLox only set
            // InheritFrom="ArmorTrollLeatherChest", and the other eight give a Name, a Tooltip and
            // effects. Tooltips are plain text that nothing computes: SwimStamina -0.5 is shown as
            // "-50 %", but StaminaRegen 1.1 is shown as "+10 %". Changing a value means editing
            // its tooltip by hand, and keeping that field's own scale.
            return new[]
            {
                // -------- 1. Trollhide --------
                new ArmorSetDef { Id="LeatherTroll", Name="Trollhide Leathers", Tier=1,
                    Lore="The leather jerkin cut from troll hide: lighter than the troll set, a little tougher than deer.",
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_LeatherTroll_Helmet", Slot="helmet", Base="HelmetLeather", Display="Trollhide Leathers helmet", Armor=5, ArmorPerLevel=2, Station="Workbench", StationLevel=2,
                            Textures=new[]{("helmet_leather_d","LeatherTroll__helmet_leather_d.png")},
                            Reqs=new[]{ new Req("TrollHide",4,2), new Req("DeerHide",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_LeatherTroll_Chest", Slot="chest", Base="ArmorLeatherChest", Display="Trollhide Leathers armour", Armor=5, ArmorPerLevel=2, Station="Workbench", StationLevel=2,
                            Textures=new[]{("LeatherArmourChest_d","LeatherTroll__LeatherArmourChest_d.png")},
                            Reqs=new[]{ new Req("TrollHide",4,2), new Req("DeerHide",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_LeatherTroll_Legs", Slot="legs", Base="ArmorLeatherLegs", Display="Trollhide Leathers greaves", Armor=5, ArmorPerLevel=2, Station="Workbench", StationLevel=2,
                            Textures=new[]{("LeatherArmourPants_d","LeatherTroll__LeatherArmourPants_d.png")},
                            Reqs=new[]{ new Req("TrollHide",4,2), new Req("DeerHide",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_LeatherTroll_Cape", Slot="cape", Base="CapeDeerHide", Display="Trollhide Leathers cape", Armor=1, ArmorPerLevel=1, Station="Workbench", StationLevel=2,
                            Textures=new[]{("(Wood 26) tree bark seamless texture 2048x2048","LeatherTroll__vga_bark_d.png")},
                            Reqs=new[]{ new Req("TrollHide",6,3), new Req("BoneFragments",4,2) } },
                    }},
                // -------- 2. Wolfskin --------
                new ArmorSetDef { Id="LeatherWolf", Name="Wolfskin Leathers", Tier=3,
                    Lore="Leather set in grey wolf skin for the mountain cold.",
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_LeatherWolf_Helmet", Slot="helmet", Base="HelmetLeather", Display="Wolfskin Leathers helmet", Armor=10, ArmorPerLevel=2, Station="Workbench", StationLevel=3,
                            Textures=new[]{("helmet_leather_d","LeatherWolf__helmet_leather_d.png")},
                            Reqs=new[]{ new Req("WolfPelt",5,2), new Req("LeatherScraps",4,2) } },
                        new ArmorPieceDef{ Id="GA_Armor_LeatherWolf_Chest", Slot="chest", Base="ArmorLeatherChest", Display="Wolfskin Leathers armour", Armor=10, ArmorPerLevel=2, Station="Workbench", StationLevel=3,
                            Textures=new[]{("LeatherArmourChest_d","LeatherWolf__LeatherArmourChest_d.png")},
                            Reqs=new[]{ new Req("WolfPelt",5,2), new Req("LeatherScraps",4,2) } },
                        new ArmorPieceDef{ Id="GA_Armor_LeatherWolf_Legs", Slot="legs", Base="ArmorLeatherLegs", Display="Wolfskin Leathers greaves", Armor=10, ArmorPerLevel=2, Station="Workbench", StationLevel=3,
                            Textures=new[]{("LeatherArmourPants_d","LeatherWolf__LeatherArmourPants_d.png")},
                            Reqs=new[]{ new Req("WolfPelt",5,2), new Req("LeatherScraps",4,2) } },
                        new ArmorPieceDef{ Id="GA_Armor_LeatherWolf_Cape", Slot="cape", Base="CapeDeerHide", Display="Wolfskin Leathers cape", Armor=1, ArmorPerLevel=1, Station="Workbench", StationLevel=3,
                            Textures=new[]{("(Wood 26) tree bark seamless texture 2048x2048","LeatherWolf__vga_bark_d.png")},
                            Reqs=new[]{ new Req("WolfPelt",6,3), new Req("LeatherScraps",4,2) } },
                    }},
                // -------- 3. Loxhide --------
                new ArmorSetDef { Id="LeatherLox", Name="Loxhide Leathers", Tier=4,
                    Lore="Thick lox leather on the simple leather pattern.",
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_LeatherLox_Helmet", Slot="helmet", Base="HelmetLeather", Display="Loxhide Leathers helmet", Armor=14, ArmorPerLevel=2, Station="Workbench", StationLevel=4,
                            Textures=new[]{("helmet_leather_d","LeatherLox__helmet_leather_d.png")},
                            Reqs=new[]{ new Req("LoxPelt",4,2), new Req("LeatherScraps",4,2) } },
                        new ArmorPieceDef{ Id="GA_Armor_LeatherLox_Chest", Slot="chest", Base="ArmorLeatherChest", Display="Loxhide Leathers armour", Armor=14, ArmorPerLevel=2, Station="Workbench", StationLevel=4,
                            Textures=new[]{("LeatherArmourChest_d","LeatherLox__LeatherArmourChest_d.png")},
                            Reqs=new[]{ new Req("LoxPelt",4,2), new Req("LeatherScraps",4,2) } },
                        new ArmorPieceDef{ Id="GA_Armor_LeatherLox_Legs", Slot="legs", Base="ArmorLeatherLegs", Display="Loxhide Leathers greaves", Armor=14, ArmorPerLevel=2, Station="Workbench", StationLevel=4,
                            Textures=new[]{("LeatherArmourPants_d","LeatherLox__LeatherArmourPants_d.png")},
                            Reqs=new[]{ new Req("LoxPelt",4,2), new Req("LeatherScraps",4,2) } },
                        new ArmorPieceDef{ Id="GA_Armor_LeatherLox_Cape", Slot="cape", Base="CapeDeerHide", Display="Loxhide Leathers cape", Armor=1, ArmorPerLevel=1, Station="Workbench", StationLevel=4,
                            Textures=new[]{("(Wood 26) tree bark seamless texture 2048x2048","LeatherLox__vga_bark_d.png")},
                            Reqs=new[]{ new Req("LoxPelt",6,2), new Req("LeatherScraps",4,2) } },
                    }},
                // -------- 4. Asksvin --------
                new ArmorSetDef { Id="LeatherAsk", Name="Asksvin Leathers", Tier=6,
                    Lore="Green asksvin hide, cured against the ash.",
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_LeatherAsk_Helmet", Slot="helmet", Base="HelmetLeather", Display="Asksvin Leathers helmet", Armor=22, ArmorPerLevel=2, Station="BlackForge", StationLevel=1,
                            Textures=new[]{("helmet_leather_d","LeatherAsk__helmet_leather_d.png")},
                            Reqs=new[]{ new Req("AskHide",6,3), new Req("LinenThread",5,2) } },
                        new ArmorPieceDef{ Id="GA_Armor_LeatherAsk_Chest", Slot="chest", Base="ArmorLeatherChest", Display="Asksvin Leathers armour", Armor=22, ArmorPerLevel=2, Station="BlackForge", StationLevel=1,
                            Textures=new[]{("LeatherArmourChest_d","LeatherAsk__LeatherArmourChest_d.png")},
                            Reqs=new[]{ new Req("AskHide",6,3), new Req("LinenThread",5,2) } },
                        new ArmorPieceDef{ Id="GA_Armor_LeatherAsk_Legs", Slot="legs", Base="ArmorLeatherLegs", Display="Asksvin Leathers greaves", Armor=22, ArmorPerLevel=2, Station="BlackForge", StationLevel=1,
                            Textures=new[]{("LeatherArmourPants_d","LeatherAsk__LeatherArmourPants_d.png")},
                            Reqs=new[]{ new Req("AskHide",6,3), new Req("LinenThread",5,2) } },
                        new ArmorPieceDef{ Id="GA_Armor_LeatherAsk_Cape", Slot="cape", Base="CapeDeerHide", Display="Asksvin Leathers cape", Armor=1, ArmorPerLevel=1, Station="BlackForge", StationLevel=1,
                            Textures=new[]{("(Wood 26) tree bark seamless texture 2048x2048","LeatherAsk__vga_bark_d.png")},
                            Reqs=new[]{ new Req("AskHide",8,3), new Req("LinenThread",5,2) } },
                    }},
                // -------- 5. Troll-leather simple --------
                new ArmorSetDef { Id="TrollDeer", Name="Deerhide Hood and Jerkin", Tier=0,
                    Lore="The troll-leather pattern in plain deer hide: a Meadows hunter's first hood.",
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_TrollDeer_Helmet", Slot="helmet", Base="HelmetTrollLeather", Display="Deerhide Hood and Jerkin helmet", Armor=3, ArmorPerLevel=2, Station="Workbench", StationLevel=2,
                            Textures=new[]{("helmet_trollleather_d","TrollDeer__helmet_trollleather_d.png")},
                            Reqs=new[]{ new Req("DeerHide",5,2), new Req("LeatherScraps",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_TrollDeer_Chest", Slot="chest", Base="ArmorTrollLeatherChest", Display="Deerhide Hood and Jerkin armour", Armor=3, ArmorPerLevel=2, Station="Workbench", StationLevel=2,
                            Textures=new[]{("TrollLeatherArmorChest_d","TrollDeer__TrollLeatherArmorChest_d.png")},
                            Reqs=new[]{ new Req("DeerHide",5,2), new Req("LeatherScraps",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_TrollDeer_Legs", Slot="legs", Base="ArmorTrollLeatherLegs", Display="Deerhide Hood and Jerkin greaves", Armor=3, ArmorPerLevel=2, Station="Workbench", StationLevel=2,
                            Textures=new[]{("TrollLeatherArmorLegs_d","TrollDeer__TrollLeatherArmorLegs_d.png")},
                            Reqs=new[]{ new Req("DeerHide",5,2), new Req("LeatherScraps",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_TrollDeer_Cape", Slot="cape", Base="CapeTrollHide", Display="Deerhide Hood and Jerkin cape", Armor=1, ArmorPerLevel=1, Station="Workbench", StationLevel=2,
                            Textures=new[]{("troll_diffuse","TrollDeer__troll_diffuse.png")},
                            Reqs=new[]{ new Req("DeerHide",6,3), new Req("LeatherScraps",2,1) } },
                    }},
                // -------- 6. Troll-leather wolf --------
                new ArmorSetDef { Id="TrollWolf", Name="Wolfhide Stalker", Tier=3,
                    Lore="The troll stalker set re-made in wolf hide. Keeps the troll set's sneak bonus.",
                    Bonus=new ArmorBonus{ InheritFrom="ArmorTrollLeatherChest" },
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_TrollWolf_Helmet", Slot="helmet", Base="HelmetTrollLeather", Display="Wolfhide Stalker helmet", Armor=12, ArmorPerLevel=2, Station="Workbench", StationLevel=3,
                            Textures=new[]{("helmet_trollleather_d","TrollWolf__helmet_trollleather_d.png")},
                            Reqs=new[]{ new Req("WolfPelt",5,2), new Req("TrollHide",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_TrollWolf_Chest", Slot="chest", Base="ArmorTrollLeatherChest", Display="Wolfhide Stalker armour", Armor=12, ArmorPerLevel=2, Station="Workbench", StationLevel=3,
                            Textures=new[]{("TrollLeatherArmorChest_d","TrollWolf__TrollLeatherArmorChest_d.png")},
                            Reqs=new[]{ new Req("WolfPelt",5,2), new Req("TrollHide",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_TrollWolf_Legs", Slot="legs", Base="ArmorTrollLeatherLegs", Display="Wolfhide Stalker greaves", Armor=12, ArmorPerLevel=2, Station="Workbench", StationLevel=3,
                            Textures=new[]{("TrollLeatherArmorLegs_d","TrollWolf__TrollLeatherArmorLegs_d.png")},
                            Reqs=new[]{ new Req("WolfPelt",5,2), new Req("TrollHide",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_TrollWolf_Cape", Slot="cape", Base="CapeTrollHide", Display="Wolfhide Stalker cape", Armor=1, ArmorPerLevel=1, Station="Workbench", StationLevel=3,
                            Textures=new[]{("troll_diffuse","TrollWolf__troll_diffuse.png")},
                            Reqs=new[]{ new Req("WolfPelt",8,3), new Req("TrollHide",2,1) } },
                    }},
                // -------- 7. Troll-leather lox --------
                new ArmorSetDef { Id="TrollLox", Name="Loxhide Stalker", Tier=4,
                    Lore="The troll stalker set in lox hide. Keeps the troll set's sneak bonus.",
                    Bonus=new ArmorBonus{ InheritFrom="ArmorTrollLeatherChest" },
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_TrollLox_Helmet", Slot="helmet", Base="HelmetTrollLeather", Display="Loxhide Stalker helmet", Armor=17, ArmorPerLevel=2, Station="Workbench", StationLevel=4,
                            Textures=new[]{("helmet_trollleather_d","TrollLox__helmet_trollleather_d.png")},
                            Reqs=new[]{ new Req("LoxPelt",5,2), new Req("TrollHide",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_TrollLox_Chest", Slot="chest", Base="ArmorTrollLeatherChest", Display="Loxhide Stalker armour", Armor=17, ArmorPerLevel=2, Station="Workbench", StationLevel=4,
                            Textures=new[]{("TrollLeatherArmorChest_d","TrollLox__TrollLeatherArmorChest_d.png")},
                            Reqs=new[]{ new Req("LoxPelt",5,2), new Req("TrollHide",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_TrollLox_Legs", Slot="legs", Base="ArmorTrollLeatherLegs", Display="Loxhide Stalker greaves", Armor=17, ArmorPerLevel=2, Station="Workbench", StationLevel=4,
                            Textures=new[]{("TrollLeatherArmorLegs_d","TrollLox__TrollLeatherArmorLegs_d.png")},
                            Reqs=new[]{ new Req("LoxPelt",5,2), new Req("TrollHide",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_TrollLox_Cape", Slot="cape", Base="CapeTrollHide", Display="Loxhide Stalker cape", Armor=1, ArmorPerLevel=1, Station="Workbench", StationLevel=4,
                            Textures=new[]{("troll_diffuse","TrollLox__troll_diffuse.png")},
                            Reqs=new[]{ new Req("LoxPelt",8,3), new Req("TrollHide",2,1) } },
                    }},
                // -------- 8. Serpentscale --------
                new ArmorSetDef { Id="Serpent", Name="Serpentscale", Tier=3,
                    Lore="Sea-serpent scales quilted over a padded coat, with bronze plates and Silfrkopar rivets.",
                    Bonus=new ArmorBonus{ Name="Serpent's Grace", Tooltip="Swim stamina use -50 %, swim speed +30 %, slightly resistant to poison.",
                        SwimStamina=-0.5f, SwimSpeed=0.3f, Mods=new[]{("Poison","SlightlyResistant")} },
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_Serpent_Helmet", Slot="helmet", Base="HelmetPadded", Display="Serpentscale helmet", Armor=15, ArmorPerLevel=2, Station="Forge", StationLevel=2,
                            Textures=new[]{("paddedarmortest_d","Serpent__paddedarmortest_d.png")},
                            Reqs=new[]{ new Req("ScaleHide",6,3), new Req("Bronze",3,1), new Req("GA_Bar_Silfrkopar",1,1), new Req("LeatherScraps",4,2) } },
                        new ArmorPieceDef{ Id="GA_Armor_Serpent_Chest", Slot="chest", Base="ArmorPaddedCuirass", Display="Serpentscale armour", Armor=15, ArmorPerLevel=2, Station="Forge", StationLevel=2,
                            Textures=new[]{("paddedarmortest_d","Serpent__paddedarmortest_d.png"),("PaddedArmorChest_d","Serpent__PaddedArmorChest_d.png")},
                            Reqs=new[]{ new Req("ScaleHide",6,3), new Req("Bronze",3,1), new Req("GA_Bar_Silfrkopar",1,1), new Req("LeatherScraps",4,2) } },
                        new ArmorPieceDef{ Id="GA_Armor_Serpent_Legs", Slot="legs", Base="ArmorPaddedGreaves", Display="Serpentscale greaves", Armor=15, ArmorPerLevel=2, Station="Forge", StationLevel=2,
                            Textures=new[]{("paddedarmortest_d","Serpent__paddedarmortest_d.png"),("Padded_Grieves_d","Serpent__Padded_Grieves_d.png")},
                            Reqs=new[]{ new Req("ScaleHide",6,3), new Req("Bronze",3,1), new Req("GA_Bar_Silfrkopar",1,1), new Req("LeatherScraps",4,2) } },
                        new ArmorPieceDef{ Id="GA_Armor_Serpent_Cape", Slot="cape", Base="CapeTrollHide", Display="Serpentscale cape", Armor=1, ArmorPerLevel=1, Station="Forge", StationLevel=2,
                            Textures=new[]{("troll_diffuse","Serpent__troll_diffuse.png")},
                            Reqs=new[]{ new Req("ScaleHide",8,4), new Req("Chitin",4,2) } },
                    }},
                // -------- 9. Brass --------
                new ArmorSetDef { Id="BronzeBrass", Name="Brass", Tier=1,
                    Lore="The bronze set hammered in brass.",
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_BronzeBrass_Helmet", Slot="helmet", Base="HelmetBronze", Display="Brass helmet", Armor=8, ArmorPerLevel=2, Station="Forge", StationLevel=1,
                            Textures=new[]{("helmet_bronze_d","BronzeBrass__helmet_bronze_d.png")},
                            Reqs=new[]{ new Req("GA_Bar_Brass",5,3), new Req("DeerHide",2,0) } },
                        new ArmorPieceDef{ Id="GA_Armor_BronzeBrass_Chest", Slot="chest", Base="ArmorBronzeChest", Display="Brass armour", Armor=8, ArmorPerLevel=2, Station="Forge", StationLevel=1,
                            Textures=new[]{("BronzeArmor_Chest_meshes_chest_d","BronzeBrass__BronzeArmor_Chest_meshes_chest_d.png"),("BronzeArmorChest_d","BronzeBrass__BronzeArmorChest_d.png")},
                            Reqs=new[]{ new Req("GA_Bar_Brass",5,3), new Req("DeerHide",2,0) } },
                        new ArmorPieceDef{ Id="GA_Armor_BronzeBrass_Legs", Slot="legs", Base="ArmorBronzeLegs", Display="Brass greaves", Armor=8, ArmorPerLevel=2, Station="Forge", StationLevel=1,
                            Textures=new[]{("BronzeArmor_Chest_meshes_chest_d","BronzeBrass__BronzeArmor_Chest_meshes_chest_d.png"),("BronzeArmorLegs_d","BronzeBrass__BronzeArmorLegs_d.png")},
                            Reqs=new[]{ new Req("GA_Bar_Brass",5,3), new Req("DeerHide",2,0) } },
                    }},
                // -------- 10. Hvítbronze --------
                new ArmorSetDef { Id="BronzeHvit", Name="Hvitbronze", Tier=1,
                    Lore="The bronze set in pale white bronze.",
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_BronzeHvit_Helmet", Slot="helmet", Base="HelmetBronze", Display="Hvitbronze helmet", Armor=9, ArmorPerLevel=2, Station="Forge", StationLevel=1,
                            Textures=new[]{("helmet_bronze_d","BronzeHvit__helmet_bronze_d.png")},
                            Reqs=new[]{ new Req("GA_Bar_Hvitbronze",5,3), new Req("DeerHide",2,0) } },
                        new ArmorPieceDef{ Id="GA_Armor_BronzeHvit_Chest", Slot="chest", Base="ArmorBronzeChest", Display="Hvitbronze armour", Armor=9, ArmorPerLevel=2, Station="Forge", StationLevel=1,
                            Textures=new[]{("BronzeArmor_Chest_meshes_chest_d","BronzeHvit__BronzeArmor_Chest_meshes_chest_d.png"),("BronzeArmorChest_d","BronzeHvit__BronzeArmorChest_d.png")},
                            Reqs=new[]{ new Req("GA_Bar_Hvitbronze",5,3), new Req("DeerHide",2,0) } },
                        new ArmorPieceDef{ Id="GA_Armor_BronzeHvit_Legs", Slot="legs", Base="ArmorBronzeLegs", Display="Hvitbronze greaves", Armor=9, ArmorPerLevel=2, Station="Forge", StationLevel=1,
                            Textures=new[]{("BronzeArmor_Chest_meshes_chest_d","BronzeHvit__BronzeArmor_Chest_meshes_chest_d.png"),("BronzeArmorLegs_d","BronzeHvit__BronzeArmorLegs_d.png")},
                            Reqs=new[]{ new Req("GA_Bar_Hvitbronze",5,3), new Req("DeerHide",2,0) } },
                    }},
                // -------- 11. Grámálm --------
                new ArmorSetDef { Id="IronGramalm", Name="Gramalm", Tier=3,
                    Lore="The iron scale coat in blue-grey Gramalm.",
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_IronGramalm_Helmet", Slot="helmet", Base="HelmetIron", Display="Gramalm helmet", Armor=17, ArmorPerLevel=2, Station="Forge", StationLevel=3,
                            Textures=new[]{("helmet_iron_d","IronGramalm__helmet_iron_d.png")},
                            Reqs=new[]{ new Req("GA_Bar_Gramalm",18,5), new Req("WolfPelt",2,0) } },
                        new ArmorPieceDef{ Id="GA_Armor_IronGramalm_Chest", Slot="chest", Base="ArmorIronChest", Display="Gramalm armour", Armor=17, ArmorPerLevel=2, Station="Forge", StationLevel=3,
                            Textures=new[]{("IronArmorChest_d","IronGramalm__IronArmorChest_d.png"),("IronArmorChestPlayer_d","IronGramalm__IronArmorChestPlayer_d.png")},
                            Reqs=new[]{ new Req("GA_Bar_Gramalm",18,5), new Req("WolfPelt",2,0) } },
                        new ArmorPieceDef{ Id="GA_Armor_IronGramalm_Legs", Slot="legs", Base="ArmorIronLegs", Display="Gramalm greaves", Armor=17, ArmorPerLevel=2, Station="Forge", StationLevel=3,
                            Textures=new[]{("IronArmorLegs_d","IronGramalm__IronArmorLegs_d.png")},
                            Reqs=new[]{ new Req("GA_Bar_Gramalm",18,5), new Req("WolfPelt",2,0) } },
                    }},
                // -------- 12. Silfrkopar --------
                new ArmorSetDef { Id="IronSilfr", Name="Silfrkopar", Tier=3,
                    Lore="The iron scale coat in rose Silfrkopar.",
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_IronSilfr_Helmet", Slot="helmet", Base="HelmetIron", Display="Silfrkopar helmet", Armor=18, ArmorPerLevel=2, Station="Forge", StationLevel=3,
                            Textures=new[]{("helmet_iron_d","IronSilfr__helmet_iron_d.png")},
                            Reqs=new[]{ new Req("GA_Bar_Silfrkopar",18,5), new Req("WolfPelt",2,0) } },
                        new ArmorPieceDef{ Id="GA_Armor_IronSilfr_Chest", Slot="chest", Base="ArmorIronChest", Display="Silfrkopar armour", Armor=18, ArmorPerLevel=2, Station="Forge", StationLevel=3,
                            Textures=new[]{("IronArmorChest_d","IronSilfr__IronArmorChest_d.png"),("IronArmorChestPlayer_d","IronSilfr__IronArmorChestPlayer_d.png")},
                            Reqs=new[]{ new Req("GA_Bar_Silfrkopar",18,5), new Req("WolfPelt",2,0) } },
                        new ArmorPieceDef{ Id="GA_Armor_IronSilfr_Legs", Slot="legs", Base="ArmorIronLegs", Display="Silfrkopar greaves", Armor=18, ArmorPerLevel=2, Station="Forge", StationLevel=3,
                            Textures=new[]{("IronArmorLegs_d","IronSilfr__IronArmorLegs_d.png")},
                            Reqs=new[]{ new Req("GA_Bar_Silfrkopar",18,5), new Req("WolfPelt",2,0) } },
                    }},
                // -------- 13. Eldbronze Padded --------
                new ArmorSetDef { Id="PaddedEldbronze", Name="Eldbronze Padded", Tier=5,
                    Lore="The padded set with Eldbronze rings and plates.",
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_PaddedEldbronze_Helmet", Slot="helmet", Base="HelmetPadded", Display="Eldbronze Padded helmet", Armor=30, ArmorPerLevel=2, Station="BlackForge", StationLevel=1,
                            Textures=new[]{("paddedarmortest_d","PaddedEldbronze__paddedarmortest_d.png")},
                            Reqs=new[]{ new Req("GA_Bar_Eldbronze",10,3), new Req("LinenThread",20,10) } },
                        new ArmorPieceDef{ Id="GA_Armor_PaddedEldbronze_Chest", Slot="chest", Base="ArmorPaddedCuirass", Display="Eldbronze Padded armour", Armor=30, ArmorPerLevel=2, Station="BlackForge", StationLevel=1,
                            Textures=new[]{("paddedarmortest_d","PaddedEldbronze__paddedarmortest_d.png"),("PaddedArmorChest_d","PaddedEldbronze__PaddedArmorChest_d.png")},
                            Reqs=new[]{ new Req("GA_Bar_Eldbronze",10,3), new Req("LinenThread",20,10) } },
                        new ArmorPieceDef{ Id="GA_Armor_PaddedEldbronze_Legs", Slot="legs", Base="ArmorPaddedGreaves", Display="Eldbronze Padded greaves", Armor=30, ArmorPerLevel=2, Station="BlackForge", StationLevel=1,
                            Textures=new[]{("paddedarmortest_d","PaddedEldbronze__paddedarmortest_d.png"),("Padded_Grieves_d","PaddedEldbronze__Padded_Grieves_d.png")},
                            Reqs=new[]{ new Req("GA_Bar_Eldbronze",10,3), new Req("LinenThread",20,10) } },
                    }},
                // -------- 14. Eldsilfr Padded --------
                new ArmorSetDef { Id="PaddedEldsilfr", Name="Eldsilfr Padded", Tier=5,
                    Lore="The padded set with cold-glowing Eldsilfr.",
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_PaddedEldsilfr_Helmet", Slot="helmet", Base="HelmetPadded", Display="Eldsilfr Padded helmet", Armor=31, ArmorPerLevel=2, Station="BlackForge", StationLevel=2,
                            Textures=new[]{("paddedarmortest_d","PaddedEldsilfr__paddedarmortest_d.png")},
                            Reqs=new[]{ new Req("GA_Bar_Eldsilfr",10,3), new Req("LinenThread",20,10) } },
                        new ArmorPieceDef{ Id="GA_Armor_PaddedEldsilfr_Chest", Slot="chest", Base="ArmorPaddedCuirass", Display="Eldsilfr Padded armour", Armor=31, ArmorPerLevel=2, Station="BlackForge", StationLevel=2,
                            Textures=new[]{("paddedarmortest_d","PaddedEldsilfr__paddedarmortest_d.png"),("PaddedArmorChest_d","PaddedEldsilfr__PaddedArmorChest_d.png")},
                            Reqs=new[]{ new Req("GA_Bar_Eldsilfr",10,3), new Req("LinenThread",20,10) } },
                        new ArmorPieceDef{ Id="GA_Armor_PaddedEldsilfr_Legs", Slot="legs", Base="ArmorPaddedGreaves", Display="Eldsilfr Padded greaves", Armor=31, ArmorPerLevel=2, Station="BlackForge", StationLevel=2,
                            Textures=new[]{("paddedarmortest_d","PaddedEldsilfr__paddedarmortest_d.png"),("Padded_Grieves_d","PaddedEldsilfr__Padded_Grieves_d.png")},
                            Reqs=new[]{ new Req("GA_Bar_Eldsilfr",10,3), new Req("LinenThread",20,10) } },
                    }},
                // -------- 15. Eldbronze Flametal --------
                new ArmorSetDef { Id="FlametalEldbronze", Name="Eldbronze Plate", Tier=5,
                    Lore="The flametal plate shape in Eldbronze, a Mistlands smith's first fire-metal.",
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_FlametalEldbronze_Helmet", Slot="helmet", Base="HelmetFlametal", Display="Eldbronze Plate helmet", Armor=31, ArmorPerLevel=2, Station="BlackForge", StationLevel=1,
                            Textures=new[]{("FlametalArmor_d","FlametalEldbronze__FlametalArmor_d.png"),("FlametalArmor_e","FlametalEldbronze__FlametalArmor_e.png")},
                            Reqs=new[]{ new Req("GA_Bar_Eldbronze",16,8), new Req("ScaleHide",3,1), new Req("Eitr",4,2) } },
                        new ArmorPieceDef{ Id="GA_Armor_FlametalEldbronze_Chest", Slot="chest", Base="ArmorFlametalChest", Display="Eldbronze Plate armour", Armor=31, ArmorPerLevel=2, Station="BlackForge", StationLevel=1,
                            Textures=new[]{("FlametalArmor_d","FlametalEldbronze__FlametalArmor_d.png"),("FlametalArmor_e","FlametalEldbronze__FlametalArmor_e.png"),("FlametalArmorChest_d","FlametalEldbronze__FlametalArmorChest_d.png")},
                            Reqs=new[]{ new Req("GA_Bar_Eldbronze",16,8), new Req("ScaleHide",3,1), new Req("Eitr",4,2) } },
                        new ArmorPieceDef{ Id="GA_Armor_FlametalEldbronze_Legs", Slot="legs", Base="ArmorFlametalLegs", Display="Eldbronze Plate greaves", Armor=31, ArmorPerLevel=2, Station="BlackForge", StationLevel=1,
                            Textures=new[]{("FlametalArmor_d","FlametalEldbronze__FlametalArmor_d.png"),("FlametalArmor_e","FlametalEldbronze__FlametalArmor_e.png")},
                            Reqs=new[]{ new Req("GA_Bar_Eldbronze",16,8), new Req("ScaleHide",3,1), new Req("Eitr",4,2) } },
                    }},
                // -------- 16. Eldsilfr Flametal --------
                new ArmorSetDef { Id="FlametalEldsilfr", Name="Eldsilfr Plate", Tier=5,
                    Lore="The flametal plate shape in Eldsilfr, glowing ice-blue.",
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_FlametalEldsilfr_Helmet", Slot="helmet", Base="HelmetFlametal", Display="Eldsilfr Plate helmet", Armor=32, ArmorPerLevel=2, Station="BlackForge", StationLevel=2,
                            Textures=new[]{("FlametalArmor_d","FlametalEldsilfr__FlametalArmor_d.png"),("FlametalArmor_e","FlametalEldsilfr__FlametalArmor_e.png")},
                            Reqs=new[]{ new Req("GA_Bar_Eldsilfr",16,8), new Req("ScaleHide",3,1), new Req("Eitr",4,2) } },
                        new ArmorPieceDef{ Id="GA_Armor_FlametalEldsilfr_Chest", Slot="chest", Base="ArmorFlametalChest", Display="Eldsilfr Plate armour", Armor=32, ArmorPerLevel=2, Station="BlackForge", StationLevel=2,
                            Textures=new[]{("FlametalArmor_d","FlametalEldsilfr__FlametalArmor_d.png"),("FlametalArmor_e","FlametalEldsilfr__FlametalArmor_e.png"),("FlametalArmorChest_d","FlametalEldsilfr__FlametalArmorChest_d.png")},
                            Reqs=new[]{ new Req("GA_Bar_Eldsilfr",16,8), new Req("ScaleHide",3,1), new Req("Eitr",4,2) } },
                        new ArmorPieceDef{ Id="GA_Armor_FlametalEldsilfr_Legs", Slot="legs", Base="ArmorFlametalLegs", Display="Eldsilfr Plate greaves", Armor=32, ArmorPerLevel=2, Station="BlackForge", StationLevel=2,
                            Textures=new[]{("FlametalArmor_d","FlametalEldsilfr__FlametalArmor_d.png"),("FlametalArmor_e","FlametalEldsilfr__FlametalArmor_e.png")},
                            Reqs=new[]{ new Req("GA_Bar_Eldsilfr",16,8), new Req("ScaleHide",3,1), new Req("Eitr",4,2) } },
                    }},
                // -------- 17. Gilded Iron --------
                new ArmorSetDef { Id="IronGilded", Name="Gilded Iron", Tier=2,
                    Lore="Iron scale with gold rivets and trims.",
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_IronGilded_Helmet", Slot="helmet", Base="HelmetIron", Display="Gilded Iron helmet", Armor=15, ArmorPerLevel=2, Station="Forge", StationLevel=2,
                            Textures=new[]{("helmet_iron_d","IronGilded__helmet_iron_d.png")},
                            Reqs=new[]{ new Req("Iron",18,5), new Req("GA_GoldBar",2,1), new Req("DeerHide",2,0) } },
                        new ArmorPieceDef{ Id="GA_Armor_IronGilded_Chest", Slot="chest", Base="ArmorIronChest", Display="Gilded Iron armour", Armor=15, ArmorPerLevel=2, Station="Forge", StationLevel=2,
                            Textures=new[]{("IronArmorChest_d","IronGilded__IronArmorChest_d.png"),("IronArmorChestPlayer_d","IronGilded__IronArmorChestPlayer_d.png")},
                            Reqs=new[]{ new Req("Iron",18,5), new Req("GA_GoldBar",2,1), new Req("DeerHide",2,0) } },
                        new ArmorPieceDef{ Id="GA_Armor_IronGilded_Legs", Slot="legs", Base="ArmorIronLegs", Display="Gilded Iron greaves", Armor=15, ArmorPerLevel=2, Station="Forge", StationLevel=2,
                            Textures=new[]{("IronArmorLegs_d","IronGilded__IronArmorLegs_d.png")},
                            Reqs=new[]{ new Req("Iron",18,5), new Req("GA_GoldBar",2,1), new Req("DeerHide",2,0) } },
                    }},
                // -------- 18. Gilded Black Metal --------
                new ArmorSetDef { Id="PaddedGilded", Name="Gilded Black Padded", Tier=4,
                    Lore="Padded coat with black metal plates and gold trims.",
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_PaddedGilded_Helmet", Slot="helmet", Base="HelmetPadded", Display="Gilded Black Padded helmet", Armor=27, ArmorPerLevel=2, Station="Forge", StationLevel=4,
                            Textures=new[]{("paddedarmortest_d","PaddedGilded__paddedarmortest_d.png")},
                            Reqs=new[]{ new Req("BlackMetal",10,3), new Req("LinenThread",20,10), new Req("GA_GoldBar",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_PaddedGilded_Chest", Slot="chest", Base="ArmorPaddedCuirass", Display="Gilded Black Padded armour", Armor=27, ArmorPerLevel=2, Station="Forge", StationLevel=4,
                            Textures=new[]{("paddedarmortest_d","PaddedGilded__paddedarmortest_d.png"),("PaddedArmorChest_d","PaddedGilded__PaddedArmorChest_d.png")},
                            Reqs=new[]{ new Req("BlackMetal",10,3), new Req("LinenThread",20,10), new Req("GA_GoldBar",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_PaddedGilded_Legs", Slot="legs", Base="ArmorPaddedGreaves", Display="Gilded Black Padded greaves", Armor=27, ArmorPerLevel=2, Station="Forge", StationLevel=4,
                            Textures=new[]{("paddedarmortest_d","PaddedGilded__paddedarmortest_d.png"),("Padded_Grieves_d","PaddedGilded__Padded_Grieves_d.png")},
                            Reqs=new[]{ new Req("BlackMetal",10,3), new Req("LinenThread",20,10), new Req("GA_GoldBar",2,1) } },
                    }},
                // -------- 19. Gilded Flametal --------
                new ArmorSetDef { Id="FlametalGilded", Name="Gilded Flametal", Tier=6,
                    Lore="Flametal plate with gold trims, for a jarl of the Ashlands.",
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_FlametalGilded_Helmet", Slot="helmet", Base="HelmetFlametal", Display="Gilded Flametal helmet", Armor=40, ArmorPerLevel=2, Station="BlackForge", StationLevel=3,
                            Textures=new[]{("FlametalArmor_d","FlametalGilded__FlametalArmor_d.png")},
                            Reqs=new[]{ new Req("FlametalNew",16,8), new Req("AskHide",3,1), new Req("GA_GoldBar",4,2) } },
                        new ArmorPieceDef{ Id="GA_Armor_FlametalGilded_Chest", Slot="chest", Base="ArmorFlametalChest", Display="Gilded Flametal armour", Armor=40, ArmorPerLevel=2, Station="BlackForge", StationLevel=3,
                            Textures=new[]{("FlametalArmor_d","FlametalGilded__FlametalArmor_d.png"),("FlametalArmorChest_d","FlametalGilded__FlametalArmorChest_d.png")},
                            Reqs=new[]{ new Req("FlametalNew",16,8), new Req("AskHide",3,1), new Req("GA_GoldBar",4,2) } },
                        new ArmorPieceDef{ Id="GA_Armor_FlametalGilded_Legs", Slot="legs", Base="ArmorFlametalLegs", Display="Gilded Flametal greaves", Armor=40, ArmorPerLevel=2, Station="BlackForge", StationLevel=3,
                            Textures=new[]{("FlametalArmor_d","FlametalGilded__FlametalArmor_d.png")},
                            Reqs=new[]{ new Req("FlametalNew",16,8), new Req("AskHide",3,1), new Req("GA_GoldBar",4,2) } },
                    }},
                // -------- 20. Huntsman --------
                new ArmorSetDef { Id="Huntsman", Name="Huntsman", Tier=3,
                    Lore="Wolf-skin hood and cloak over a dark leather jerkin and deer-hide breeches.",
                    Bonus=new ArmorBonus{ Name="Huntsman's Eye", Tooltip="Bows +15, Sneak +10.", Skill="Bows", SkillLevel=15, Skill2="Sneak", Skill2Level=10 },
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_Huntsman_Helmet", Slot="helmet", Base="HelmetTrollLeather", Display="Huntsman helmet", Armor=11, ArmorPerLevel=2, Station="Workbench", StationLevel=3,
                            Textures=new[]{("helmet_trollleather_d","Huntsman__helmet_trollleather_d.png")},
                            Reqs=new[]{ new Req("WolfPelt",4,2), new Req("DeerHide",4,2), new Req("LeatherScraps",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_Huntsman_Chest", Slot="chest", Base="ArmorLeatherChest", Display="Huntsman armour", Armor=11, ArmorPerLevel=2, Station="Workbench", StationLevel=3,
                            Textures=new[]{("LeatherArmourChest_d","Huntsman__LeatherArmourChest_d.png")},
                            Reqs=new[]{ new Req("WolfPelt",4,2), new Req("DeerHide",4,2), new Req("LeatherScraps",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_Huntsman_Legs", Slot="legs", Base="ArmorTrollLeatherLegs", Display="Huntsman greaves", Armor=11, ArmorPerLevel=2, Station="Workbench", StationLevel=3,
                            Textures=new[]{("TrollLeatherArmorLegs_d","Huntsman__TrollLeatherArmorLegs_d.png")},
                            Reqs=new[]{ new Req("WolfPelt",4,2), new Req("DeerHide",4,2), new Req("LeatherScraps",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_Huntsman_Cape", Slot="cape", Base="CapeDeerHide", Display="Huntsman cape", Armor=1, ArmorPerLevel=1, Station="Workbench", StationLevel=3,
                            Textures=new[]{("(Wood 26) tree bark seamless texture 2048x2048","Huntsman__vga_bark_d.png")},
                            Reqs=new[]{ new Req("WolfPelt",6,3), new Req("TrophyWolf",1,0) } },
                    }},
                // -------- 21. Ironwood Warden --------
                new ArmorSetDef { Id="IronwoodWarden", Name="Ironwood Warden", Tier=2,
                    Lore="Ancient-bark root helm and greaves around an iron scale coat on bark-brown backing.",
                    Bonus=new ArmorBonus{ Name="Warden's Bark", Tooltip="Resistant to poison.", Mods=new[]{("Poison","Resistant")} },
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_IronwoodWarden_Helmet", Slot="helmet", Base="HelmetRoot", Display="Ironwood Warden helmet", Armor=12, ArmorPerLevel=2, Station="Forge", StationLevel=2,
                            Textures=new[]{("AbominationArmor_d","IronwoodWarden__AbominationArmor_d.png")},
                            Reqs=new[]{ new Req("ElderBark",10,5), new Req("Iron",6,2), new Req("Root",4,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_IronwoodWarden_Chest", Slot="chest", Base="ArmorIronChest", Display="Ironwood Warden armour", Armor=12, ArmorPerLevel=2, Station="Forge", StationLevel=2,
                            Textures=new[]{("IronArmorChest_d","IronwoodWarden__IronArmorChest_d.png"),("IronArmorChestPlayer_d","IronwoodWarden__IronArmorChestPlayer_d.png")},
                            Reqs=new[]{ new Req("ElderBark",10,5), new Req("Iron",6,2), new Req("Root",4,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_IronwoodWarden_Legs", Slot="legs", Base="ArmorRootLegs", Display="Ironwood Warden greaves", Armor=12, ArmorPerLevel=2, Station="Forge", StationLevel=2,
                            Textures=new[]{("AbominationArmor_d","IronwoodWarden__AbominationArmor_d.png"),("AbominationArmorLegs_d","IronwoodWarden__AbominationArmorLegs_d.png")},
                            Reqs=new[]{ new Req("ElderBark",10,5), new Req("Iron",6,2), new Req("Root",4,1) } },
                    }},
                // -------- 22. Shield-maiden --------
                new ArmorSetDef { Id="Shieldmaiden", Name="Shieldmaiden", Tier=1,
                    Lore="Brass helm, a deer-hide gambeson with bronze plates and brass studs, bronze greaves.",
                    Bonus=new ArmorBonus{ Name="Shieldmaiden's Guard", Tooltip="Blocking +15, block stamina use -15 %.", BlockStamina=-0.15f, Skill="Blocking", SkillLevel=15 },
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_Shieldmaiden_Helmet", Slot="helmet", Base="HelmetBronze", Display="Shieldmaiden helmet", Armor=9, ArmorPerLevel=2, Station="Forge", StationLevel=1,
                            Textures=new[]{("helmet_bronze_d","Shieldmaiden__helmet_bronze_d.png")},
                            Reqs=new[]{ new Req("Bronze",5,3), new Req("GA_Bar_Brass",2,1), new Req("DeerHide",4,2) } },
                        new ArmorPieceDef{ Id="GA_Armor_Shieldmaiden_Chest", Slot="chest", Base="ArmorPaddedCuirass", Display="Shieldmaiden armour", Armor=9, ArmorPerLevel=2, Station="Forge", StationLevel=1,
                            Textures=new[]{("paddedarmortest_d","Shieldmaiden__paddedarmortest_d.png"),("PaddedArmorChest_d","Shieldmaiden__PaddedArmorChest_d.png")},
                            Reqs=new[]{ new Req("Bronze",5,3), new Req("GA_Bar_Brass",2,1), new Req("DeerHide",4,2) } },
                        new ArmorPieceDef{ Id="GA_Armor_Shieldmaiden_Legs", Slot="legs", Base="ArmorBronzeLegs", Display="Shieldmaiden greaves", Armor=9, ArmorPerLevel=2, Station="Forge", StationLevel=1,
                            Textures=new[]{("BronzeArmor_Chest_meshes_chest_d","Shieldmaiden__BronzeArmor_Chest_meshes_chest_d.png"),("BronzeArmorLegs_d","Shieldmaiden__BronzeArmorLegs_d.png")},
                            Reqs=new[]{ new Req("Bronze",5,3), new Req("GA_Bar_Brass",2,1), new Req("DeerHide",4,2) } },
                    }},
                // -------- 23. Draugr-bane --------
                new ArmorSetDef { Id="Draugrbane", Name="Draugr-bane", Tier=3,
                    Lore="Iron scale on bone-white lacquered leather, edged in silver against the dead.",
                    Bonus=new ArmorBonus{ Name="Draugr-bane", Tooltip="Resistant to spirit, slightly resistant to poison.", Mods=new[]{("Spirit","Resistant"),("Poison","SlightlyResistant")} },
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_Draugrbane_Helmet", Slot="helmet", Base="HelmetIron", Display="Draugr-bane helmet", Armor=18, ArmorPerLevel=2, Station="Forge", StationLevel=3,
                            Textures=new[]{("helmet_iron_d","Draugrbane__helmet_iron_d.png")},
                            Reqs=new[]{ new Req("Iron",14,4), new Req("Silver",4,1), new Req("BoneFragments",8,4) } },
                        new ArmorPieceDef{ Id="GA_Armor_Draugrbane_Chest", Slot="chest", Base="ArmorIronChest", Display="Draugr-bane armour", Armor=18, ArmorPerLevel=2, Station="Forge", StationLevel=3,
                            Textures=new[]{("IronArmorChest_d","Draugrbane__IronArmorChest_d.png"),("IronArmorChestPlayer_d","Draugrbane__IronArmorChestPlayer_d.png")},
                            Reqs=new[]{ new Req("Iron",14,4), new Req("Silver",4,1), new Req("BoneFragments",8,4) } },
                        new ArmorPieceDef{ Id="GA_Armor_Draugrbane_Legs", Slot="legs", Base="ArmorIronLegs", Display="Draugr-bane greaves", Armor=18, ArmorPerLevel=2, Station="Forge", StationLevel=3,
                            Textures=new[]{("IronArmorLegs_d","Draugrbane__IronArmorLegs_d.png")},
                            Reqs=new[]{ new Req("Iron",14,4), new Req("Silver",4,1), new Req("BoneFragments",8,4) } },
                    }},
                // -------- 24. Isstein Wolf --------
                new ArmorSetDef { Id="IssteinWolf", Name="Isstein Warplate", Tier=3,
                    Lore="The wolf armour with its silver plates grown over in pale Isstein crystal.",
                    Bonus=new ArmorBonus{ Name="Isstein's Chill", Tooltip="Resistant to frost.", Mods=new[]{("Frost","Resistant")} },
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_IssteinWolf_Helmet", Slot="helmet", Base="HelmetDrake", Display="Isstein Warplate helmet", Armor=21, ArmorPerLevel=2, Station="Forge", StationLevel=3,
                            Textures=new[]{("SilverArmourChest_d","IssteinWolf__SilverArmourChest_d.png")},
                            Reqs=new[]{ new Req("Silver",18,5), new Req("WolfPelt",4,2), new Req("GA_Gem_Isstein",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_IssteinWolf_Chest", Slot="chest", Base="ArmorWolfChest", Display="Isstein Warplate armour", Armor=21, ArmorPerLevel=2, Station="Forge", StationLevel=3,
                            Textures=new[]{("SilverArmourChest_d","IssteinWolf__SilverArmourChest_d.png")},
                            Reqs=new[]{ new Req("Silver",18,5), new Req("WolfPelt",4,2), new Req("GA_Gem_Isstein",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_IssteinWolf_Legs", Slot="legs", Base="ArmorWolfLegs", Display="Isstein Warplate greaves", Armor=21, ArmorPerLevel=2, Station="Forge", StationLevel=3,
                            Textures=new[]{("SilverArmourChest_d","IssteinWolf__SilverArmourChest_d.png")},
                            Reqs=new[]{ new Req("Silver",18,5), new Req("WolfPelt",4,2), new Req("GA_Gem_Isstein",2,1) } },
                    }},
                // -------- 25. Draumstein Padded --------
                new ArmorSetDef { Id="DraumsteinPadded", Name="Draumstein Padded", Tier=4,
                    Lore="Pale linen padded coat with black metal plates studded with Draumstein.",
                    Bonus=new ArmorBonus{ Name="Dreamer's Rest", Tooltip="Stamina regen +10 %, slightly resistant to spirit.", StaminaRegen=1.1f, Mods=new[]{("Spirit","SlightlyResistant")} },
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_DraumsteinPadded_Helmet", Slot="helmet", Base="HelmetPadded", Display="Draumstein Padded helmet", Armor=27, ArmorPerLevel=2, Station="Forge", StationLevel=4,
                            Textures=new[]{("paddedarmortest_d","DraumsteinPadded__paddedarmortest_d.png")},
                            Reqs=new[]{ new Req("BlackMetal",10,3), new Req("LinenThread",20,10), new Req("GA_Gem_Draumstein",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_DraumsteinPadded_Chest", Slot="chest", Base="ArmorPaddedCuirass", Display="Draumstein Padded armour", Armor=27, ArmorPerLevel=2, Station="Forge", StationLevel=4,
                            Textures=new[]{("paddedarmortest_d","DraumsteinPadded__paddedarmortest_d.png"),("PaddedArmorChest_d","DraumsteinPadded__PaddedArmorChest_d.png")},
                            Reqs=new[]{ new Req("BlackMetal",10,3), new Req("LinenThread",20,10), new Req("GA_Gem_Draumstein",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_DraumsteinPadded_Legs", Slot="legs", Base="ArmorPaddedGreaves", Display="Draumstein Padded greaves", Armor=27, ArmorPerLevel=2, Station="Forge", StationLevel=4,
                            Textures=new[]{("paddedarmortest_d","DraumsteinPadded__paddedarmortest_d.png"),("Padded_Grieves_d","DraumsteinPadded__Padded_Grieves_d.png")},
                            Reqs=new[]{ new Req("BlackMetal",10,3), new Req("LinenThread",20,10), new Req("GA_Gem_Draumstein",2,1) } },
                    }},
                // -------- 26. Ashwalker --------
                new ArmorSetDef { Id="Ashwalker", Name="Ashwalker", Tier=6,
                    Lore="Asksvin hood and breeches with an Eldbronze breastplate over asksvin leather.",
                    Bonus=new ArmorBonus{ Name="Ashwalker", Tooltip="Resistant to fire.", Mods=new[]{("Fire","Resistant")} },
                    Pieces=new[]{
                        new ArmorPieceDef{ Id="GA_Armor_Ashwalker_Helmet", Slot="helmet", Base="HelmetAshlandsMediumHood", Display="Ashwalker helmet", Armor=34, ArmorPerLevel=2, Station="BlackForge", StationLevel=2,
                            Textures=new[]{("ashlandsmediumarmor_d","Ashwalker__ashlandsmediumarmor_d.png")},
                            Reqs=new[]{ new Req("AskHide",8,3), new Req("GA_Bar_Eldbronze",8,4), new Req("CharredBone",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_Ashwalker_Chest", Slot="chest", Base="ArmorFlametalChest", Display="Ashwalker armour", Armor=34, ArmorPerLevel=2, Station="BlackForge", StationLevel=2,
                            Textures=new[]{("FlametalArmor_d","Ashwalker__FlametalArmor_d.png"),("FlametalArmor_e","Ashwalker__FlametalArmor_e.png"),("FlametalArmorChest_d","Ashwalker__FlametalArmorChest_d.png")},
                            Reqs=new[]{ new Req("AskHide",8,3), new Req("GA_Bar_Eldbronze",8,4), new Req("CharredBone",2,1) } },
                        new ArmorPieceDef{ Id="GA_Armor_Ashwalker_Legs", Slot="legs", Base="ArmorAshlandsMediumlegs", Display="Ashwalker greaves", Armor=34, ArmorPerLevel=2, Station="BlackForge", StationLevel=2,
                            Textures=new[]{("ashlandsmediumarmor_d","Ashwalker__ashlandsmediumarmor_d.png"),("AshlandsMediumArmorLegs_d","Ashwalker__AshlandsMediumArmorLegs_d.png")},
                            Reqs=new[]{ new Req("AskHide",8,3), new Req("GA_Bar_Eldbronze",8,4), new Req("CharredBone",2,1) } },
                    }},
            };
        }

        // ===================== GEMS + DROPS =====================
        public static readonly GemDef[] Gems = {
            new GemDef { Key="gem_solstein", Item="GA_Gem_Solstein", Display="Sólstein", Clone="Ruby", Tier=1, Weight=0.1f, Stack=20,
                Lore="A sun-yellow stone the greydwarf shamans carry. Warm to the touch.",
                Drops=new[]{ new GemDrop("Greydwarf_Shaman",0.05f,1,1) } },
            new GemDef { Key="crystal_solstein", Item="GA_Crystal_Solstein", Display="Sólstein crystal", Clone="Crystal", Tier=1, Weight=1, Stack=50,
                Lore="Sun-crystal grown in a troll's gut. It hums in daylight.",
                Drops=new[]{ new GemDrop("Troll",0.25f,1,2) } },
            new GemDef { Key="gem_mosstein", Item="GA_Gem_Mosstein", Display="Mosstein", Clone="Ruby", Tier=2, Weight=0.1f, Stack=20,
                Lore="Bog-green stone, slick with swamp water. Draugr hoard them.",
                Drops=new[]{ new GemDrop("Draugr",0.03f,1,1), new GemDrop("BlobElite",0.10f,1,1) } },
            new GemDef { Key="crystal_mosstein", Item="GA_Crystal_Mosstein", Display="Mosstein crystal", Clone="Crystal", Tier=2, Weight=1, Stack=50,
                Lore="Green crystal from the roots of an abomination. Smells of rot and rain.",
                Drops=new[]{ new GemDrop("Abomination",0.50f,1,3) } },
            new GemDef { Key="gem_isstein", Item="GA_Gem_Isstein", Display="Isstein", Clone="Ruby", Tier=3, Weight=0.1f, Stack=20,
                Lore="Ice-blue stone from the drakes' nests. Never quite warm.",
                Drops=new[]{ new GemDrop("Hatchling",0.05f,1,1) } },
            new GemDef { Key="crystal_isstein", Item="GA_Crystal_Isstein", Display="Isstein crystal", Clone="Crystal", Tier=3, Weight=1, Stack=50,
                Lore="Frozen blue crystal broken from a stone golem's heart.",
                Drops=new[]{ new GemDrop("StoneGolem",0.50f,1,3) } },
            new GemDef { Key="gem_draumstein", Item="GA_Gem_Draumstein", Display="Draumstein", Clone="Ruby", Tier=4, Weight=0.1f, Stack=20,
                Lore="Dream-stone. Fuling shamans see visions in its purple depths.",
                Drops=new[]{ new GemDrop("GoblinShaman",0.10f,1,1) } },
            new GemDef { Key="crystal_draumstein", Item="GA_Crystal_Draumstein", Display="Draumstein crystal", Clone="Crystal", Tier=4, Weight=1, Stack=50,
                Lore="Purple crystal the fuling berserkers wear as a charm.",
                Drops=new[]{ new GemDrop("GoblinBrute",0.25f,1,2) } },
            new GemDef { Key="gem_eldstein", Item="GA_Gem_Eldstein", Display="Eldstein", Clone="Ruby", Tier=5, Weight=0.1f, Stack=20,
                Lore="Fire-stone. A coal that never goes out, cut by the charred dead.",
                Drops=new[]{ new GemDrop("Charred_Melee",0.04f,1,1), new GemDrop("Charred_Archer",0.04f,1,1) } },
            new GemDef { Key="crystal_eldstein", Item="GA_Crystal_Eldstein", Display="Eldstein crystal", Clone="Crystal", Tier=5, Weight=1, Stack=50,
                Lore="Ember crystal grown in the Ashlands' heat. Morgen guard them.",
                Drops=new[]{ new GemDrop("Morgen",0.40f,1,2) } },
        };

        // ===================== WEAPONS =====================
        public static readonly WeaponDef[] NewWeapons = new WeaponDef[0];
        /// <summary>
        /// Empty, like NewWeapons and Weapons, so AllWeapons currently comes out as an empty array.
        /// When BuildAll merges the three arrays, this one takes priority. Any entry here removes
        /// every entry with the same Key from Weapons and NewWeapons, and it appears after them in
        /// the result rather than in their place.
        /// </summary>
        public static readonly WeaponDef[] WeaponOverrides = new WeaponDef[0];
        /// <summary>
        /// The first block of BuildAll's output, followed by NewWeapons. An entry here and one in
        /// NewWeapons with the same Key are both kept, because only Keys found in WeaponOverrides are
        /// filtered out. Order inside each array is preserved through the merge.
        /// </summary>
        public static readonly WeaponDef[] Weapons = new WeaponDef[0];

        /// <summary>
        /// The merged weapon list that combines the three weapon arrays according to BuildAll's
        /// precedence. It is built on the first read and then returned as the same array object
        /// every time. Changes made to the element slots of the source arrays after that first read
        /// are not reflected in it.
        /// </summary>
        public static WeaponDef[] AllWeapons
        {
            // The ?? operator returns _all when it is already set. Otherwise, the assignment in
            // the parentheses stores BuildAll's result in _all and that stored value becomes the
            // getter's result. An empty result is still a non-null array, so even with all three
            // sources empty, BuildAll runs once and later reads reuse that empty array.
            get { return _all ?? (_all = BuildAll()); }
        }
        /// <summary>
        /// Cache for AllWeapons, where null means it has not been built yet. Nothing in this class
        /// clears it, so it holds the first merge result for the rest of the process.
        /// </summary>
        private static WeaponDef[] _all;
        /// <summary>
        /// Merges the three weapon arrays with WeaponOverrides overriding by Key. Take Weapons =
        /// [A(k1), B(k2)], NewWeapons = [C(k3), E(k1)] and WeaponOverrides = [D(k2)]. The result is [A,
        /// C, E, D]. B is dropped because k2 is in WeaponOverrides, and D goes at the end, not at B's
        /// old position. A and E both survive even though they share k1, because only WeaponOverrides'
        /// keys act as a filter. With all three arrays empty, the result is an empty array.
        /// </summary>
        private static WeaponDef[] BuildAll()
        {
            // Collects the override Keys into a HashSet, so the filter on the next line checks
            // each weapon in constant expected time instead of rescanning WeaponOverrides for every
            // one. It uses the default string comparer, so keys must match exactly and
            // case-sensitively: "Axe" in WeaponOverrides does not hide "axe" elsewhere. If WeaponOverrides
            // itself repeats a Key, the set holds it once, but both entries are still appended by
            // the next line.
            var overrideKeys = new HashSet<string>(WeaponOverrides.Select(w => w.Key));
            // Deferred LINQ steps run in this order: Weapons, then NewWeapons, then dropping any
            // element whose Key is in overrideKeys, then appending all of WeaponOverrides. ToArray runs the
            // whole chain once and produces a new array, which the caller caches. Because the
            // Where sits before the final Concat, WeaponOverrides' own entries are never filtered
            // against overrideKeys. Without that placement they would be removed by their own keys.
            return Weapons.Concat(NewWeapons).Where(w => !overrideKeys.Contains(w.Key)).Concat(WeaponOverrides).ToArray();
        }

        // ===================== STATION MAP =====================
        public static string StationId(string s)
        {
            // A C# switch on a string compares with exact, case-sensitive ordinal equality, and a
            // null argument matches no case label and falls to default without throwing. The table
            // entries in this class use only "Workbench", "Forge" and "BlackForge". Seven armour
            // sets name Workbench, twelve name Forge, and seven name BlackForge. Among alloys,
            // four name Forge and two name BlackForge.
            switch (s)
            {
                // Reached only by the exact string "Workbench". In the tables above, that means
                // armour sets 1 to 3, 5 to 7 and 20, the hide, stalker and Huntsman sets. A
                // lower-case "workbench" does not match and ends up at the Forge default instead.
                case "Workbench": return CraftingStations.Workbench;
                // Reached by the exact string "BlackForge". That covers the Eldbronze and Eldsilfr
                // bars and armour sets 4, 13 to 16, 19 and 26. Their StationLevel values of 1 to 3
                // are stored separately on each definition and are not part of this mapping.
                case "BlackForge": return CraftingStations.BlackForge;
                // No entry in Bars or ArmorSets names "GaldrTable", so this case is only reached
                // by a station string that does not come from those tables.
                case "GaldrTable": return CraftingStations.GaldrTable;
                // Catches "Forge" itself, since it has no case of its own, and also every
                // unmatched input, including null, misspellings and wrong casing. For example,
                // "forge", "blackforge" and "Smelter" all return CraftingStations.Forge. Adding a
                // new station name to the tables therefore needs its own case here, or its items
                // will quietly be assigned to the Forge.
                default: return CraftingStations.Forge;
            }
        }
    }
}
