/*
 * Swaps screens in two phases: Load tells every current screen to exit and pushes a LoadingScreen,
 * then Update waits for that screen to be alone in the stack before swapping in the queued
 * screens. Draw and Update share drawnAlone, so a slow load shows its text for one drawn frame
 * before the swap.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameStateManagement;

namespace MatchRemoveGame2NameSpace
{
    /// <summary>
    /// Replaces the whole screen stack: every screen transitions off, and once they are gone the
    /// loading screen removes itself and adds the new screens. A slow load shows a loading text
    /// for at least one frame first.
    /// </summary>
    class LoadingScreen : GameScreen
    {
        bool loadingIsSlow;
        /// <summary>
        /// Set by Draw and read by Update; it only turns true once the other screens have finished
        /// leaving.
        /// </summary>
        bool drawnAlone;
        int packNum;
        int levelNum;
        GameScreen[] screensToLoad;

        private LoadingScreen(bool loadingIsSlow, int packNum, int levelNum, GameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.packNum = packNum;
            this.levelNum = levelNum;
            this.screensToLoad = screensToLoad;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            IsSerializable = false;
        }

        /// <summary>
        /// The new screens get controllingPlayer and remember packNum and levelNum for tombstoning.
        /// </summary>
        public static void Load(ScreenManager screenManager, bool loadingIsSlow, PlayerIndex? controllingPlayer, int packNum, int levelNum, params GameScreen[] screensToLoad)
        {
            foreach (GameScreen screen in screenManager.GetScreens())
                screen.ExitScreen();

            screenManager.AddScreen(new LoadingScreen(loadingIsSlow, packNum, levelNum, screensToLoad), controllingPlayer);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Exiting screens stay in the stack until their transition ends, so the count reaches
            // 1 only when this screen is alone; a slow load also waits for a Draw in that state.
            if (ScreenManager.GetScreens().Length == 1 && (!loadingIsSlow || drawnAlone))
            {
                ScreenManager.RemoveScreen(this);
                // The loaded screens take this screen's controlling player.
                foreach (GameScreen screen in screensToLoad)
                {
                    screen.LoadedPack = packNum;
                    screen.LoadedLevel = levelNum;
                    ScreenManager.AddScreen(screen, ControllingPlayer);
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (ScreenManager.GetScreens().Length == 1)
                drawnAlone = true;

            if (loadingIsSlow)
            {
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
                SpriteFont font = ScreenManager.Font;
                string message = Localization.String_Text_Loading;
                // Centres the text on the 480x800 layout, which ScreenManager.Scale maps to the
                // real back buffer in Begin.
                Vector2 position = new Vector2(240, 400) - font.MeasureString(message) / 2;

                spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, ScreenManager.Scale);
                spriteBatch.DrawString(font, message, position, Color.White * TransitionAlpha);
                spriteBatch.End();
            }
        }
    }
}
