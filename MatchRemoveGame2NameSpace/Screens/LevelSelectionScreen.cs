#region File Description
//-----------------------------------------------------------------------------
// LevelSelectionScreen.cs
//
// Simple menu to select level of the selected level pack
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using GameStateManagement;
using MatchRemoveGame2NameSpace;
using MatchRemoveGame2NameSpace.Screens.GamePlayScreen;
using PurchaseManagement;
#endregion

namespace MatchRemoveGame2NameSpace.Screens
{
    internal class LevelSelectionScreen : PhoneMenuScreen
    {
        /// <summary>
        /// 1-based pack number from the constructor, used for every level handler call and to pick
        /// the label.
        /// </summary>
        int levelPack;
        string packName;
        /// <summary>
        /// Measured once in Activate so Draw can center the title.
        /// </summary>
        Vector2 packNameSize;
        private Texture2D backgroundMenuTexture;
        private Texture2D backgroundMenuTexture2;
        private Texture2D labelTexture;

        ILevelHandler levelHandler;
        /// <summary>
        /// Looked up on a fresh activation; its "unlockedlevels" status unlocks every level.
        /// </summary>
        private IPurchaseManager purchaseManager;

        /// <summary>
        /// Constructor.
        /// </summary>
        public LevelSelectionScreen(int pack)
            : base("")
        {
            levelPack = pack;

        }

        /// <summary>
        /// Activate
        /// </summary>
        public override void Activate(bool instancePreserved)
        {
            base.Activate(instancePreserved);

            // Services, textures, pack name and label load only on a fresh activation. The buttons
            // below are rebuilt on every activation, so the lock state follows the current scores.
            if (!instancePreserved)
            {
                if (content == null)
                    content = new ContentManager(ScreenManager.Game.Services, "Content");

                // get all the services we need
                levelHandler = ScreenManager.Game.Services.GetService(typeof(ILevelHandler)) as ILevelHandler;
                if (levelHandler == null)
                    throw new InvalidOperationException("Game.Services must contain an IScreenFactory in order to activate the ScreenManager.");

                // acquire the level pack name
                packName = levelHandler.packName(levelPack).ToUpper();

                // Get purchase manager as well
                purchaseManager = ScreenManager.Game.Services.GetService(typeof(IPurchaseManager)) as IPurchaseManager;

                backgroundMenuTexture = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "background_menu_lp.jpg");
                backgroundMenuTexture2 = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "background_menu.png");

                // Measured with the same title font that Draw uses, so subtracting half of it
                // centers the text at (210, 79).
                packNameSize = ScreenManager.titleFont.MeasureString(packName);

                // Packs 1 to 6 each have their own label; any other number leaves labelTexture
                // unset.
                switch (levelPack)
                {
                    case 1:
                        labelTexture = content.Load<Texture2D>("graphics/label_office");
                        break;
                    case 2:
                        labelTexture = content.Load<Texture2D>("graphics/label_lazy_lab");
                        break;
                    case 3:
                        labelTexture = content.Load<Texture2D>("graphics/label_staff_sergeant");
                        break;
                    case 4:
                        labelTexture = content.Load<Texture2D>("graphics/label_uranium_ut");
                        break;
                    case 5:
                        labelTexture = content.Load<Texture2D>("graphics/label_funny_forester");
                        break;
                    case 6:
                        labelTexture = content.Load<Texture2D>("graphics/label_royale");
                        break;
                    default:
                        break;
                }
            }

            List<GamePlayScreen.LevelInfo> levelInfo = levelHandler.levelNames(levelPack);
            // Scores come in level order. The list may be shorter than 20, and levels past its end
            // count as a score of 0.
            List<int> score = levelHandler.packScores(levelPack);
            List<GamePlayScreen.PackInfo> pack = levelHandler.packData();

            int packSize = levelInfo.Count;

            // we always have to clear the Buttons. otherwise our collection 
            // will produce empty touch handlers (we just don't know what happens to them).
            MenuButtons.Clear();

            // create level buttons
            for (int i = 0; i < 20; i++)
            {
                // Twenty buttons fill two columns of ten rows, with a row spacing of 61 and a
                // column spacing of 230. Level 6 (i = 5) lands at x = 20 + 230 = 250 and y = 120 +
                // 2 * 61 = 242.
                int levelY = 120 + (i / 2) * 61;
                int levelX = 20 + (i % 2) * 230;

                // get score
                int levelscore = 0;
                if (i < score.Count) levelscore = score[i];

                // is this level locked?
                bool locked = true;
                // Level 1 is always open, and each later level opens once the level before it has
                // a score above zero, so a score on level 3 opens level 4.
                if (i == 0) locked = false;
                if (i > 0 && i - 1 < score.Count && score[i - 1] > 0) { locked = false; }

                // The "unlockedlevels" purchase overrides that chain and opens all twenty levels.
                if (purchaseManager.GetProductPurchaseStatus("unlockedlevels") == PurchaseStatus.Purchased) locked = false; 

                LevelButton button = new LevelButton(new Vector2(levelX, levelY), i + 1, levelscore, locked);
                // Locked buttons get no tap handler, so tapping them does nothing.
                if (!locked) button.Tapped += new EventHandler<EventArgs>(levelButton_Tapped);
                button.Size = new Vector2(88, 88);
                // Buttons are added in level order after the Clear above, so a button's index in
                // MenuButtons plus one is its level number.
                MenuButtons.Add(button);

            }


            // Menu music is restarted on every activation.
            int songID = audioPolicy.LoadSong("Matches_menu");
            audioPolicy.PlaySong(songID, true, false);

        }

        /// <summary>
        /// Unload everything we loaded.
        /// </summary>
        public override void Unload()
        {
            // Both backgrounds come from streams and are disposed by hand; content.Unload releases
            // the label.
            backgroundMenuTexture.Dispose();

            if (backgroundMenuTexture2 != null)
            {
                backgroundMenuTexture2.Dispose();
            }
            content.Unload();
            base.Unload();
        }

        #region EventHandler

        void levelButton_Tapped(object sender, EventArgs e)
        {
            // get the int of the clicked button
            LevelButton button = sender as LevelButton;
            int selectedLevelIndex = MenuButtons.IndexOf(button);
            // The tapped button's list index gives a 1-based level, so the third button in pack 2
            // starts GameplayScreen(2, 3).
            int level = selectedLevelIndex + 1;

            // play the GamePlayScreen with the selected pack/level
            LoadingScreen.Load(ScreenManager, true, PlayerIndex.One, levelPack, level, new GameplayScreen(levelPack, level));
        }

        protected override void OnCancel()
        {
            // Back returns to pack selection through the loading screen with a new instance, which
            // rebuilds its flags and boxes.
            LoadingScreen.Load(ScreenManager, false, null, 0, 0, new LevelPackSelectionScreen());
            base.OnCancel();
        }
        #endregion

        #region Update and Draw

        /// <summary>
        /// Draws the background screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            {
                // draw everything in the back without the scaling
                SpriteBatch spriteBatch_back = ScreenManager.SpriteBatch_back;
                spriteBatch_back.Begin();

                // The background is drawn unscaled across the whole viewport and darkened by
                // TransitionAlpha.
                spriteBatch_back.Draw(backgroundMenuTexture, fullscreen,
                    backgroundMenuTexture.Bounds, new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha),
                    0f, Vector2.Zero, SpriteEffects.None, 1f);
                spriteBatch_back.End();
            }


            spriteBatch.Begin(SpriteSortMode.Immediate, null, null, null, null, null, ScreenManager.Scale);

            // The panel and label sit at fixed positions in scaled coordinates. The pack name is
            // shifted by half its measured size so its center lands at (210, 79), in a gray faded
            // by TransitionAlpha.
            spriteBatch.Draw(backgroundMenuTexture2, new Vector2(16, 16), backgroundMenuTexture2.Bounds,
                new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha), 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
            spriteBatch.Draw(labelTexture, new Vector2(370, 44), labelTexture.Bounds, new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha));

            spriteBatch.DrawString(ScreenManager.titleFont, packName, new Vector2(210, 79) - packNameSize / 2,
              new Color(161, 162, 167) * TransitionAlpha);

            foreach (LevelButton button in MenuButtons)
            {                
                button.Draw(this);
            }

            spriteBatch.End();
        }
        #endregion
    }


}
