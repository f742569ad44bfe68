// Stand-in for the game's TaleWorlds.Core: only what the mod calls and the game's side needs to drive it.
using System.Collections.Generic;

namespace TaleWorlds.Core
{
    public enum BattleSideEnum { Defender, Attacker }

    public class ItemCategory
    {
        public readonly string StringId;
        public ItemCategory(string stringId) { StringId = stringId; }
    }

    public static class DefaultItemCategories
    {
        /// <summary>
        /// These are public static fields here, which Program finds with GetFields. The game
        /// exposes these categories as static properties, which GetFields does not return.
        /// </summary>
        public static readonly ItemCategory Tools = new ItemCategory("tools"), Jewelry = new ItemCategory("jewelry"),
            Velvet = new ItemCategory("velvet"), Leather = new ItemCategory("leather"), PackAnimal = new ItemCategory("pack_animal"),
            Horse = new ItemCategory("horse"), Salt = new ItemCategory("salt"), Cow = new ItemCategory("cow"),
            Sheep = new ItemCategory("sheep"), Meat = new ItemCategory("meat"), Hog = new ItemCategory("hog"),
            Hides = new ItemCategory("hides"), Fur = new ItemCategory("fur"), Cheese = new ItemCategory("cheese"),
            Linen = new ItemCategory("linen"), Oil = new ItemCategory("oil"), Wine = new ItemCategory("wine"),
            Beer = new ItemCategory("beer"), Grain = new ItemCategory("grain"), Wood = new ItemCategory("wood");
    }

    public class ItemObject
    {
        /// <summary>The game's trade goods; the game fills this list.</summary>
        public static List<ItemObject> AllTradeGoods { get; } = new List<ItemObject>();
        public string StringId;
        public ItemCategory ItemCategory;
    }

    public abstract class GameType { }

    public class Game
    {
        public GameType GameType;
    }

    public interface IGameStarter { }
}
