// Stand-in for the game's encounter menu behaviour: only what the mod patches and the game's side needs to drive it.
using System.Runtime.CompilerServices;

namespace TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors
{
    public class EncounterGameMenuBehavior
    {
        /// <summary>The game's part of leaving the encounter menu: ends the player's raid on the encounter settlement.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void game_menu_encounter_leave_on_consequence()
        {
            if (PlayerEncounter.EncounterSettlement != null) PlayerEncounter.EncounterSettlement.Party.MapEvent = null;
        }
    }
}
