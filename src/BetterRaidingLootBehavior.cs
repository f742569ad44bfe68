/*
 * Gives raiders more to loot from villages while keeping each village's real stock consistent.
 * When a raid begins, a separate roster is built from the village stock scaled up, plus trade
 * goods the village lacks, and kept in a static dictionary by settlement. The patched ItemRoster
 * getter hands that roster out while the raid runs, so looting drains it. Once the raid is over,
 * or before a save, the amount taken is subtracted from the real stock and the entry is dropped.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace BetterRaidingLoot
{
    class BetterRaidingLootBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Single shared instance: SubModule registers it as the campaign behavior and the Harmony
        /// patches call into it, so all of them see the same state.
        /// </summary>
        public static readonly BetterRaidingLootBehavior Instance = new BetterRaidingLootBehavior();
        /// <summary>
        /// Scales how many of each missing trade good CalculateExtraLoot adds.
        /// </summary>
        public static float misc_loot_mult = 5.0f;
        /// <summary>
        /// The extra roster and the later settlement both use this factor, so changing it between a
        /// raid's start and end would skew the amount removed.
        /// </summary>
        public static float market_loot_mult = 1.5f;
        /// <summary>
        /// Extra rosters of raids in progress, keyed by village settlement; an entry lives until
        /// RaidStopped removes it and is never saved.
        /// </summary>
        public static Dictionary<Settlement, ItemRoster> village_rosters;

        public override void RegisterEvents()
        {
            CampaignEvents.RaidCompletedEvent.AddNonSerializedListener(this, RaidCompletedEvent);
            CampaignEvents.VillageBeingRaided.AddNonSerializedListener(this, VillageBeingRaided);
            CampaignEvents.OnBeforeSaveEvent.AddNonSerializedListener(this, OnBeforeSave);
            // A fresh dictionary on each registration, so entries from an earlier registration are
            // dropped.
            village_rosters = new Dictionary<Settlement, ItemRoster>();
        }

        /// <summary>
        /// The extra rosters are not saved, so the looted amounts of raids that have ended are
        /// applied to the real stock before each save. A raid still running is applied when it ends.
        /// </summary>
        private void OnBeforeSave()
        {
            // ToList copies the entries first because RaidStopped removes from the dictionary,
            // which would break a live enumeration.
            foreach (KeyValuePair<Settlement, ItemRoster> entry in village_rosters.ToList())
            {
                RaidStopped(entry.Key);
            }
        }

        public void RaidCompletedEvent(BattleSideEnum sideEnum, MapEvent mapEvent)
        {
            Settlement village = mapEvent.MapEventSettlement;
            RaidStopped(village);
        }

        public void RaidStopped(Settlement village)
        {
            try
            {
                // Acts only once the raid has ended; this also makes the patched getter return the
                // real stock to applyLootResultToMarket instead of the extra roster.
                if (!village.IsUnderRaid && village_rosters.ContainsKey(village))
                {
                    applyLootResultToMarket(village);
                    village_rosters.Remove(village);
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the player rather than thrown into the game.
                MessageBox.Show(ex.FlattenException());
            }
        }
        private void applyLootResultToMarket(Settlement village)
        {
            // Only slots of the real stock are settled, so looted goods the village never had cost
            // it nothing; walking down from the last slot keeps unvisited indices in place if a
            // slot drops out.
            for (int itemSlot = village.ItemRoster.Count - 1; itemSlot >= 0; itemSlot--)
            {
                ItemObject itemObject = village.ItemRoster.GetItemAtIndex(itemSlot);
                int roster_before = village.ItemRoster[itemSlot].Amount;
                // Looted amount is the scaled starting amount minus what is left in the extra
                // roster; for example, 10 grain gives 15 extra, and if 6 remain, 9 are removed and
                // 1 stays.
                int remove_amount = (int)(roster_before * market_loot_mult) - village_rosters[village].GetItemNumber(itemObject);
                // Capped at the real amount, so if all 15 were looted, only the 10 held are
                // removed.
                if (remove_amount > roster_before)
                {
                    remove_amount = roster_before;
                }
                village.ItemRoster.AddToCountsAtIndex(itemSlot, -remove_amount);
            }
        }
        private void VillageBeingRaided(Village village)
        {
            // Computes only once per raid, so loot already taken from an existing extra roster is
            // kept.
            if (!village_rosters.ContainsKey(village.Settlement))
            {
                CalculateExtraLoot(village);
            }
        }
        public ItemRoster CalculateExtraLoot(Village village, ItemRoster itemroster = null)
        {
            try
            {
                // Created on demand in case RegisterEvents has not set it up.
                if (village_rosters == null)
                {
                    village_rosters = new Dictionary<Settlement, ItemRoster>();
                }

                // A roster passed in is used as given; otherwise the settlement's ItemRoster
                // property, which goes through the patched getter.
                ItemRoster roster = itemroster ?? village.Settlement.ItemRoster;
                ItemRoster extra_roster = new ItemRoster();
                foreach (var itemRosterElement in roster)
                {
                    // Each stocked item is copied scaled and truncated, so 7 at 1.5 gives 10.
                    extra_roster.AddToCounts(itemRosterElement.EquipmentElement.Item, (int)(itemRosterElement.Amount * market_loot_mult));
                }

                (ItemCategory, int)[] categories =
                {
                    (DefaultItemCategories.Tools, 60),
                    (DefaultItemCategories.Jewelry, 150),
                    (DefaultItemCategories.Velvet, 200),
                    (DefaultItemCategories.Leather, 100),
                    (DefaultItemCategories.PackAnimal, 100),
                    (DefaultItemCategories.Horse, 150),
                    (DefaultItemCategories.Salt, 100),
                    (DefaultItemCategories.Cow, 100),
                    (DefaultItemCategories.Sheep, 100),
                    (DefaultItemCategories.Meat, 100),
                    (DefaultItemCategories.Hog, 100),
                    (DefaultItemCategories.Hides, 100),
                    (DefaultItemCategories.Fur, 100),
                    (DefaultItemCategories.Cheese, 100),
                    (DefaultItemCategories.Linen, 150),
                    (DefaultItemCategories.Oil, 150),
                    (DefaultItemCategories.Wine, 150),
                    (DefaultItemCategories.Beer, 100),
                    (DefaultItemCategories.Grain, 100),
                    (DefaultItemCategories.Wood, 400),
                };
                // Trade goods the village lacks are added when their category is in the table; the
                // table's number divides the hearth value, so a larger number yields fewer goods.
                foreach (var itemObject in ItemObject.AllTradeGoods)
                {
                    if (roster.GetItemNumber(itemObject) == 0)
                    {
                        for (int i = 0; i < categories.Length; i++)
                        {
                            if (itemObject.ItemCategory == categories[i].Item1)
                            {
                                float priceFactor = village.MarketTown.MarketData.GetPriceFactor(categories[i].Item1);
                                // Example: 600 hearth, Tools at 60, price factor 1.25 gives 600 /
                                // 60 * 5 / 1.25 = 40 tools; a higher price factor at the market
                                // town means fewer goods.
                                extra_roster.AddToCounts(itemObject, (int)((village.Hearth / categories[i].Item2 * misc_loot_mult) / priceFactor));
                                break;
                            }
                        }
                    }
                }
                village_rosters[village.Settlement] = extra_roster;
                return extra_roster;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.FlattenException());
                // On error the caller receives null.
                return null;
            }
        }

        /// <summary>
        /// Nothing is persisted, which is why OnBeforeSave settles finished raids into the real
        /// stock.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
            
        }
    }
}
