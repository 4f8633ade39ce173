/*
 * Creates the screen for a requested type: splash, level selection and gameplay screens get the
 * game or pack and level numbers they need. Any other type uses its parameterless constructor,
 * giving null if it is not a GameScreen.
 */
using System;
using Microsoft.Xna.Framework;
using GameStateManagement;
using MatchRemoveGame2NameSpace.Screens;

namespace MatchRemoveGame2NameSpace
{
    public class ScreenFactory : IScreenFactory
    {
        #region IScreenFactory Members

        public GameScreen CreateScreen(Type screenType, Game game, int packNum, int levelNum)
        {
            if (screenType == typeof(SplashScreen))
                return new SplashScreen(game);

            if (screenType == typeof(LevelSelectionScreen))
                return new LevelSelectionScreen(packNum);

            if (screenType == typeof(GameplayScreen))
                return new GameplayScreen(packNum, levelNum);

            return Activator.CreateInstance(screenType) as GameScreen;
        }

        #endregion
    }
}
