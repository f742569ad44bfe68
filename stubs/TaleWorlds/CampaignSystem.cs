// Stand-in for the game's TaleWorlds.CampaignSystem: only what the mod calls and the game's side needs to drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem
{
    public struct EquipmentElement { public ItemObject Item; }

    public struct ItemRosterElement
    {
        public EquipmentElement EquipmentElement;
        public int Amount;
    }

    /// <summary>One slot per item; a slot whose amount drops to zero is removed.</summary>
    public class ItemRoster : IEnumerable<ItemRosterElement>
    {
        private readonly List<ItemRosterElement> slots = new List<ItemRosterElement>();
        public int Count => slots.Count;
        public ItemRosterElement this[int index] => slots[index];
        public ItemObject GetItemAtIndex(int index) => slots[index].EquipmentElement.Item;
        private int IndexOf(ItemObject item) => slots.FindIndex(e => e.EquipmentElement.Item == item);
        public int GetItemNumber(ItemObject item)
        {
            int index = IndexOf(item);
            return index < 0 ? 0 : slots[index].Amount;
        }

        public void AddToCounts(ItemObject item, int number)
        {
            int index = IndexOf(item);
            if (index >= 0) AddToCountsAtIndex(index, number);
            else if (number != 0) slots.Add(new ItemRosterElement { EquipmentElement = new EquipmentElement { Item = item }, Amount = number });
        }

        public void AddToCountsAtIndex(int index, int number)
        {
            ItemRosterElement element = slots[index];
            element.Amount += number;
            if (element.Amount == 0) slots.RemoveAt(index);
            else slots[index] = element;
        }

        public IEnumerator<ItemRosterElement> GetEnumerator() => slots.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Settlement
    {
        private readonly ItemRoster itemRoster = new ItemRoster();
        public Village Village;
        public readonly PartyBase Party = new PartyBase();
        public bool IsVillage => Village != null;
        public bool IsUnderRaid => Party.MapEvent != null && Party.MapEvent.IsRaid;
        /// <summary>Not inlined, so that a Harmony patch of the getter is seen by every caller.</summary>
        public ItemRoster ItemRoster { [MethodImpl(MethodImplOptions.NoInlining)] get { return itemRoster; } }
    }

    public class PartyBase { public MapEvent MapEvent; }

    public class MapEvent
    {
        public Settlement MapEventSettlement;
        public CampaignTime BattleStartTime;
        public bool IsRaid;
    }

    public class Village
    {
        public enum VillageStates { Normal, BeingRaided, Looted }
        public Settlement Settlement;
        public Town MarketTown;
        public float Hearth;
        public VillageStates VillageState;
    }

    public class Town { public readonly TownMarketData MarketData = new TownMarketData(); }

    public class TownMarketData
    {
        /// <summary>Set by the game per category; a category left unset has the factor 1.</summary>
        public readonly Dictionary<ItemCategory, float> PriceFactors = new Dictionary<ItemCategory, float>();
        /// <summary>
        /// Returns whatever factor a caller stored, or 1 for a category that was never set. The
        /// game's TownMarketData instead works its factor out from the town's supply and demand.
        /// </summary>
        public float GetPriceFactor(ItemCategory category) => PriceFactors.TryGetValue(category, out float factor) ? factor : 1f;
    }

    public struct CampaignTime
    {
        /// <summary>The game moves this on as campaign time passes.</summary>
        public static CampaignTime Now;
        /// <summary>
        /// Now is a plain writable field here, so time moves only when a caller bumps Now.Ticks. In
        /// the game, Now is a read-only property that follows the campaign clock.
        /// </summary>
        public long Ticks;
        public static bool operator ==(CampaignTime a, CampaignTime b) => a.Ticks == b.Ticks;
        public static bool operator !=(CampaignTime a, CampaignTime b) => a.Ticks != b.Ticks;
        public override bool Equals(object obj) => obj is CampaignTime time && time == this;
        public override int GetHashCode() => Ticks.GetHashCode();
    }

    public static class PlayerEncounter
    {
        public static Settlement EncounterSettlement;
        public static bool PlayerIsAttacker;
        public static PartyBase EncounteredParty;
    }

    public interface IDataStore { }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();
        public abstract void SyncData(IDataStore dataStore);
    }

    public class Campaign : GameType { }

    public class CampaignGameStarter : IGameStarter
    {
        /// <summary>Kept for the game, which calls RegisterEvents on each.</summary>
        public readonly List<CampaignBehaviorBase> CampaignBehaviors = new List<CampaignBehaviorBase>();
        public void AddBehavior(CampaignBehaviorBase behavior) => CampaignBehaviors.Add(behavior);
    }

    /// <summary>An event whose listeners are delegates of type T; the game fires it with Invoke.</summary>
    public class MbEvent<T> where T : Delegate
    {
        private readonly List<T> listeners = new List<T>();
        /// <summary>
        /// The owner is dropped here, so listeners cannot be removed per owner as the game's events
        /// allow.
        /// </summary>
        public void AddNonSerializedListener(object owner, T action) => listeners.Add(action);
        public void Invoke(params object[] args) { foreach (T listener in listeners) listener.DynamicInvoke(args); }
    }

    public static class CampaignEvents
    {
        public static MbEvent<Action<BattleSideEnum, MapEvent>> RaidCompletedEvent { get; } = new MbEvent<Action<BattleSideEnum, MapEvent>>();
        public static MbEvent<Action<Village>> VillageBeingRaided { get; } = new MbEvent<Action<Village>>();
        public static MbEvent<Action> OnBeforeSaveEvent { get; } = new MbEvent<Action>();
    }
}
