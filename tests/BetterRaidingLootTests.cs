/*
 * Checks the mod against the stubbed game. A static constructor loads the module and registers its
 * behaviour once, and helpers build villages and start raids. Each test reads a settlement's
 * ItemRoster getter to see whether the real stock or a raid market comes back. Loot is taken off
 * the market, the raid ends by completion, by leaving the menu or by saving, and the real stock is
 * then checked.
 */
using System;
using System.Linq;
using BetterRaidingLoot;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using Xunit;

// The game's events are static: the module is loaded and its behaviour registered once per run.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BetterRaidingLootTests
{
    /// <summary>
    /// Static field initializers run before the static constructor, so these goods are already in
    /// AllTradeGoods when the module loads. Unlisted's category is not one of the
    /// DefaultItemCategories.
    /// </summary>
    static readonly ItemObject Grain = Good(DefaultItemCategories.Grain), Tools = Good(DefaultItemCategories.Tools),
        Wood = Good(DefaultItemCategories.Wood), Unlisted = Good(new ItemCategory("unlisted"));

    static BetterRaidingLootTests()
    {
        MBSubModuleBase module = new SubModule();
        module.OnSubModuleLoad();
        var starter = new CampaignGameStarter();
        module.OnGameStart(new Game { GameType = new Campaign() }, starter);
        starter.CampaignBehaviors.ForEach(behavior => behavior.RegisterEvents());
    }

    static ItemObject Good(ItemCategory category)
    {
        var good = new ItemObject { StringId = category.StringId, ItemCategory = category };
        ItemObject.AllTradeGoods.Add(good);
        return good;
    }

    static Settlement VillageWith(params (ItemObject item, int amount)[] stock)
    {
        var settlement = new Settlement();
        // Each village gets its own Town, so price factors set in one test do not reach another.
        settlement.Village = new Village { Settlement = settlement, MarketTown = new Town(), Hearth = 600 };
        foreach (var (item, amount) in stock) settlement.ItemRoster.AddToCounts(item, amount);
        return settlement;
    }

    static MapEvent Raid(Settlement settlement, bool announced = true)
    {
        // Mirrors Program's raid set-up without the player encounter. Passing announced as false
        // skips VillageBeingRaided.
        var raid = settlement.Party.MapEvent = new MapEvent { MapEventSettlement = settlement, BattleStartTime = CampaignTime.Now, IsRaid = true };
        settlement.Village.VillageState = Village.VillageStates.BeingRaided;
        if (announced) CampaignEvents.VillageBeingRaided.Invoke(settlement.Village);
        return raid;
    }

    class OtherGame : GameType { }

    [Fact]
    public void LoadingTheModulePatchesTheMarketWhileTheVillageIsBeingRaided()
    {
        Settlement village = VillageWith((Grain, 10));
        ItemRoster stock = village.ItemRoster;
        Raid(village);
        Assert.NotSame(stock, village.ItemRoster);
        // Once the village is Looted, the getter gives the real stock again.
        village.Village.VillageState = Village.VillageStates.Looted;
        Assert.Same(stock, village.ItemRoster);
    }

    [Fact]
    public void StartingAGameAddsTheBehaviourToACampaignOnly()
    {
        // RegisterEvents is never called on this module's behaviours, so the static events gain no
        // second listener.
        MBSubModuleBase module = new SubModule();
        CampaignGameStarter campaign = new CampaignGameStarter(), other = new CampaignGameStarter();
        module.OnGameStart(new Game { GameType = new Campaign() }, campaign);
        module.OnGameStart(new Game { GameType = new OtherGame() }, other);
        Assert.Single(campaign.CampaignBehaviors);
        Assert.Empty(other.CampaignBehaviors);
    }

    [Fact]
    public void ARaidStartingInflatesTheStockAndAddsUnstockedTradeGoods()
    {
        Settlement village = VillageWith((Grain, 10), (Tools, 3));
        village.Village.MarketTown.MarketData.PriceFactors[DefaultItemCategories.Wood] = 1.5f;
        Raid(village);
        // With Hearth 600, 10 grain reads as 15 and 3 tools as 4. Wood, unstocked but priced at
        // 1.5, appears with 5, and Unlisted stays at 0.
        Assert.Equal(new[] { 15, 4, 5, 0 }, new[] { Grain, Tools, Wood, Unlisted }.Select(village.ItemRoster.GetItemNumber));
    }

    [Fact]
    public void AMarketReadDuringARaidWithNoRosterBuildsOneAfterTheFirstTick()
    {
        Settlement village = VillageWith((Grain, 10));
        ItemRoster stock = village.ItemRoster;
        Raid(village, announced: false);
        // Unannounced and still on the raid's start tick, the getter returns the real stock.
        Assert.Same(stock, village.ItemRoster);
        CampaignTime.Now.Ticks++;
        ItemRoster market = village.ItemRoster;
        Assert.Equal(15, market.GetItemNumber(Grain));
        Assert.Same(market, village.ItemRoster);
    }

    [Fact]
    public void ACompletedRaidTakesTheLootOffTheRealStockAndDropsTheRoster()
    {
        Settlement village = VillageWith((Grain, 10), (Tools, 3));
        ItemRoster stock = village.ItemRoster;
        MapEvent raid = Raid(village);
        village.ItemRoster.AddToCounts(Grain, -9);
        village.ItemRoster.AddToCounts(Tools, -4);
        // While the map event is still on the party, completion takes nothing off, so grain stays
        // at 10.
        CampaignEvents.RaidCompletedEvent.Invoke(BattleSideEnum.Attacker, raid);
        Assert.Equal(10, stock.GetItemNumber(Grain));
        village.Party.MapEvent = null;
        CampaignEvents.RaidCompletedEvent.Invoke(BattleSideEnum.Attacker, raid);
        // After the map event is cleared, grain drops from 10 to 1, and tools drop to 0 even
        // though 4 were taken from a stock of 3.
        Assert.Equal(new[] { 1, 0 }, new[] { Grain, Tools }.Select(stock.GetItemNumber));
        Raid(village);
        // A new raid builds its market from the reduced stock, so it shows 1 grain.
        Assert.Equal(1, village.ItemRoster.GetItemNumber(Grain));
    }

    static int GrainLeftAfterLeaving(bool playerIsAttacker, Func<Settlement, PartyBase> encounteredParty)
    {
        Settlement village = VillageWith((Grain, 10));
        ItemRoster stock = village.ItemRoster;
        Raid(village);
        village.ItemRoster.AddToCounts(Grain, -9);
        PlayerEncounter.EncounterSettlement = village;
        PlayerEncounter.PlayerIsAttacker = playerIsAttacker;
        PlayerEncounter.EncounteredParty = encounteredParty(village);
        EncounterGameMenuBehavior.game_menu_encounter_leave_on_consequence();
        return stock.GetItemNumber(Grain);
    }

    [Fact]
    public void LeavingTheEncounterMenuAfterPillagingTakesTheLootOffTheRealStock()
    {
        // Loot comes off only when the player was the attacker and the encountered party is the
        // village's own party.
        Assert.Equal(1, GrainLeftAfterLeaving(true, village => village.Party));
        Assert.Equal(10, GrainLeftAfterLeaving(false, village => village.Party));
        Assert.Equal(10, GrainLeftAfterLeaving(true, village => new PartyBase()));
    }

    [Fact]
    public void SavingTakesTheLootOffTheRealStockOfEveryVillageWhoseRaidHasEnded()
    {
        Settlement[] villages = { VillageWith((Grain, 10)), VillageWith((Grain, 10)) };
        ItemRoster[] stocks = villages.Select(village => village.ItemRoster).ToArray();
        foreach (Settlement village in villages)
        {
            Raid(village);
            village.ItemRoster.AddToCounts(Grain, -9);
            village.Party.MapEvent = null;
        }
        CampaignEvents.OnBeforeSaveEvent.Invoke();
        CampaignEvents.OnBeforeSaveEvent.Invoke();
        // Two saves take each village's 9 grain off once: 10 becomes 1, not less.
        Assert.Equal(new[] { 1, 1 }, stocks.Select(stock => stock.GetItemNumber(Grain)));
        // A raid still running at a save leaves its market alone; its loot comes off once, when it ends.
        Settlement raided = VillageWith((Grain, 10));
        ItemRoster real = raided.ItemRoster;
        MapEvent raid = Raid(raided);
        raided.ItemRoster.AddToCounts(Grain, -9);
        CampaignEvents.OnBeforeSaveEvent.Invoke();
        Assert.Equal(new[] { 10, 6 }, new[] { real, raided.ItemRoster }.Select(roster => roster.GetItemNumber(Grain)));
        raided.Party.MapEvent = null;
        CampaignEvents.RaidCompletedEvent.Invoke(BattleSideEnum.Attacker, raid);
        Assert.Equal(1, real.GetItemNumber(Grain));
    }

    [Fact]
    public void FlattenExceptionListsEachMessageFromTheOutermostInward()
    {
        string text = new Exception("outer", new Exception("inner")).FlattenException();
        // Passes only with both messages present and outer first; if inner is missing, IndexOf
        // gives -1 and the range 0 to -2 holds nothing.
        Assert.InRange(text.IndexOf("outer"), 0, text.IndexOf("inner") - 1);
    }
}
