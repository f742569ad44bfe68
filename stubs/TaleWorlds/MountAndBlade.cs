// Stand-in for the game's TaleWorlds.MountAndBlade: only what the mod calls and the game's side needs to drive it.
using System.Runtime.CompilerServices;
using TaleWorlds.Core;

[assembly: InternalsVisibleTo("Example"), InternalsVisibleTo("Tests")]

namespace TaleWorlds.MountAndBlade
{
    /// <summary>The class a module names in SubModule.xml; the game calls it.</summary>
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad() { }
        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject) { }
    }
}
