/*
 * Swaps in the extra loot roster whenever a settlement's ItemRoster is read during a raid in
 * progress, so every reader of the property, including looting, sees the enlarged stock.
 */
using HarmonyLib;
using System;
using System.Windows.Forms;
using TaleWorlds.CampaignSystem;

namespace BetterRaidingLoot
{
    [HarmonyPatch(typeof(Settlement), "get_ItemRoster")]
    public class Settlement_get_ItemRoster_Patch
    {
        static void Postfix(Settlement __instance, ref ItemRoster __result)
        {
            if (__instance.IsUnderRaid && (!__instance.IsVillage || __instance.Village.VillageState == Village.VillageStates.BeingRaided))
            {
                if (BetterRaidingLootBehavior.village_rosters.ContainsKey(__instance))
                {
                    __result = BetterRaidingLootBehavior.village_rosters[__instance];
                }
                else if (__instance.Party.MapEvent.BattleStartTime != CampaignTime.Now)
                {
                    __result = BetterRaidingLootBehavior.Instance.CalculateExtraLoot(__instance.Village, __result);
                }
            }
        }

        static void Finalizer(Exception __exception)
        {
            if (__exception != null)
            {
                MessageBox.Show(__exception.FlattenException());
            }
        }
    }
}
