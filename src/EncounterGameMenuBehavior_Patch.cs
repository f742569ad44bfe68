/*
 * Runs after the player leaves an encounter menu. If the player was attacking a village's own
 * party, it asks the shared behavior to settle the raid, and RaidStopped does nothing while the
 * raid is still running. Exceptions from the patched method are shown in a message box.
 */
using HarmonyLib;
using System;
using System.Windows.Forms;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;

namespace BetterRaidingLoot
{
    // we need call our code when player stop pillaging in a village

    [HarmonyPatch(typeof(EncounterGameMenuBehavior), "game_menu_encounter_leave_on_consequence")]
    public class EncounterGameMenuBehavior_Patch
    {
        static void Postfix()
        {
            if (PlayerEncounter.EncounterSettlement != null && 
                PlayerEncounter.EncounterSettlement.IsVillage && 
                PlayerEncounter.PlayerIsAttacker && 
                PlayerEncounter.EncounteredParty == PlayerEncounter.EncounterSettlement.Party)
            {
                BetterRaidingLootBehavior.Instance.RaidStopped(PlayerEncounter.EncounterSettlement);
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
