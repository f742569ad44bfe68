/*
 * Drives the mod outside the game. It loads the DLL and class that SubModule.xml names, then
 * builds a village with its stock and its market town's price factors. It starts a campaign so the
 * mod's behaviour registers its events, then stages a player raid. It prints the market read
 * during the raid, takes the looted amounts off that market, ends the raid the chosen way and
 * prints the stock read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

// Plays the game's part: loads the module that SubModule.xml names, starts a campaign and runs the
// player's raid on one village. Arguments: HEARTH STOCK PRICES TAKEN [complete|leave|save].
class Program
{
    /// <summary>
    /// Parses a list such as "grain=10,tools=3" into goods and numbers, or into nothing for "-".
    /// Each id must match a StringId in AllTradeGoods or First throws, so the goods must be added
    /// before any call. Numbers use the invariant culture, so "1.5" reads the same under any
    /// current culture.
    /// </summary>
    static IEnumerable<(ItemObject item, float value)> Pairs(string list) =>
        list == "-" ? Enumerable.Empty<(ItemObject, float)>() : list.Split(',').Select(pair => pair.Split('=')).Select(p =>
            (ItemObject.AllTradeGoods.First(item => item.StringId == p[0]), float.Parse(p[1], CultureInfo.InvariantCulture)));

    static void Print(ItemRoster roster) =>
        Console.WriteLine(string.Join(", ", roster.Select(e => e.EquipmentElement.Item.StringId + "=" + e.Amount)));

    static void Main(string[] args)
    {
        string folder = AppDomain.CurrentDomain.BaseDirectory;
        XElement subModule = XDocument.Load(Path.Combine(folder, "SubModule.xml")).Descendants("SubModule").First();
        Func<string, string> value = name => subModule.Element(name).Attribute("value").Value;
        // CreateInstance takes the full type name given in SubModuleClassType, and the cast
        // requires that type to derive from MBSubModuleBase.
        var module = (MBSubModuleBase)Assembly.LoadFrom(Path.Combine(folder, value("DLLName"))).CreateInstance(value("SubModuleClassType"));
        module.OnSubModuleLoad();
        // Adds one trade good per default category, each with the category's id as its own id, so
        // the arguments name goods by category id such as "grain".
        foreach (FieldInfo field in typeof(DefaultItemCategories).GetFields())
        {
            var category = (ItemCategory)field.GetValue(null);
            ItemObject.AllTradeGoods.Add(new ItemObject { StringId = category.StringId, ItemCategory = category });
        }

        var town = new Town();
        var settlement = new Settlement();
        var village = settlement.Village = new Village { Settlement = settlement, MarketTown = town, Hearth = float.Parse(args[0], CultureInfo.InvariantCulture) };
        foreach (var (item, amount) in Pairs(args[1])) settlement.ItemRoster.AddToCounts(item, (int)amount);
        foreach (var (item, factor) in Pairs(args[2])) town.MarketData.PriceFactors[item.ItemCategory] = factor;
        var starter = new CampaignGameStarter();
        module.OnGameStart(new Game { GameType = new Campaign() }, starter);
        foreach (CampaignBehaviorBase behavior in starter.CampaignBehaviors) behavior.RegisterEvents();

        // Stages the raid: a raid map event on the village's party starting now, the village
        // marked BeingRaided, and the player as attacker against that party, then
        // VillageBeingRaided is announced.
        var raid = settlement.Party.MapEvent = new MapEvent { MapEventSettlement = settlement, BattleStartTime = CampaignTime.Now, IsRaid = true };
        village.VillageState = Village.VillageStates.BeingRaided;
        PlayerEncounter.EncounterSettlement = settlement;
        PlayerEncounter.PlayerIsAttacker = true;
        PlayerEncounter.EncounteredParty = settlement.Party;
        CampaignEvents.VillageBeingRaided.Invoke(village);
        CampaignTime.Now.Ticks++;
        // This is read while the raid runs, so it is the roster the mod gives for the raid. The
        // taken amounts come off this roster as the player's looting.
        ItemRoster market = settlement.ItemRoster;
        Print(market);
        foreach (var (item, amount) in Pairs(args[3])) market.AddToCounts(item, -(int)amount);

        // The raid ends one of three ways, with "complete" as the default. "leave" runs the game's
        // leave-menu consequence, which clears the map event; the other two clear it directly.
        // "complete" then fires RaidCompletedEvent, and "save" fires OnBeforeSaveEvent.
        string end = args.Length > 4 ? args[4] : "complete";
        if (end == "leave") EncounterGameMenuBehavior.game_menu_encounter_leave_on_consequence();
        else settlement.Party.MapEvent = null;
        if (end == "complete") CampaignEvents.RaidCompletedEvent.Invoke(BattleSideEnum.Attacker, raid);
        if (end == "save") CampaignEvents.OnBeforeSaveEvent.Invoke();
        // With the map event gone this reads the settlement's real stock, which shows what the
        // loot took off.
        Print(settlement.ItemRoster);
    }
}
