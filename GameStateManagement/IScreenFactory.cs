using System;
using Microsoft.Xna.Framework;

namespace GameStateManagement
{
    /// <summary>
    /// Builds the screens that ScreenManager.Activate restores after tombstoning.
    /// </summary>
    public interface IScreenFactory
    {
        GameScreen CreateScreen(Type screenType, Game game, int packNum, int levelNum);
    }
}
