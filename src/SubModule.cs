/*
 * Hooks the mod into the game. At module load, every Harmony patch class in the assembly is
 * applied, and at game start the shared behavior instance is added, but only for campaign games.
 * Failures at either step are reported in a message box.
 */
using HarmonyLib;
using System;
using System.Windows.Forms;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace BetterRaidingLoot
{
    public class SubModule : MBSubModuleBase
    {
        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
            try
            {
                var harmony = new Harmony("mod.betterraidingloot.bannerlord");
                harmony.PatchAll();
            }
            catch (Exception ex)
            {
                // A failed patch is reported and loading goes on.
                MessageBox.Show("Couldn't apply Harmony due to: " + ex.FlattenException());
            }
        }

        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            try
            {
                base.OnGameStart(game, gameStarterObject);
                // Other game types get no behavior, so no raid tracking runs there.
                if (!(game.GameType is Campaign))
                {
                    return;
                }
                if (gameStarterObject != null)
                {
                    (gameStarterObject as CampaignGameStarter).AddBehavior(BetterRaidingLootBehavior.Instance);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.FlattenException());
            }
        }
    }
}
