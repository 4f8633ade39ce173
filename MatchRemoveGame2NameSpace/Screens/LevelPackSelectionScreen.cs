#region File Description
//-----------------------------------------------------------------------------
// LevelPackSelectionScreen.cs
//
// Simple menu to select level pack
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using PurchaseManagement;
using GameStateManagement;
#endregion

using MatchRemoveGame2NameSpace;
using MatchRemoveGame2NameSpace.Screens.GamePlayScreen;

namespace MatchRemoveGame2NameSpace.Screens
{
    internal class LevelPackSelectionScreen : PhoneMenuScreen
    {
        /// <summary>
        /// Looked up from Game.Services on a fresh activation. All later calls (score list, pack
        /// data, names, scores, social status) go through it, so it must be set before the flag and
        /// button setup further down in Activate runs.
        /// </summary>
        ILevelHandler levelHandler;

        private Texture2D backgroundMenuTexture;
        private Texture2D wrappedBoxTexture;
        private Texture2D wrappedFBBoxTexture;

        /// <summary>
        /// Screen positions for the six match boxes, indexed by zero-based pack index and paired
        /// entry for entry with buttonRotation. Both are read only while creating buttons, so the
        /// pack list must not hold more than six entries.
        /// </summary>
        Vector2[] buttonPosition = { new Vector2(80, 80), new Vector2(280, 100), new Vector2(70, 330), new Vector2(310, 350), new Vector2(90, 590), new Vector2(300, 620) };
        /// <summary>
        /// Rotation for each box, passed unchanged to the LevelPackButton constructor at the same
        /// index as its position.
        /// </summary>
        int[] buttonRotation = { 10, 320, 340, 45, 340, 11 };

        /// <summary>
        /// Guards the one-time box opening animation in Update; Activate resets it so the animation
        /// plays again each time the screen comes back.
        /// </summary>
        private bool matchBoxesOpened = false;
        /// <summary>
        /// Per-pack flags indexed by zero-based pack number and sized for six packs. Activate only
        /// ever sets entries to true, so a flag set on an earlier activation of the same instance
        /// stays set.
        /// </summary>
        private bool[] levelPackAcquired = new bool[6];
        private bool[] levelPackUnlocked = new bool[6];
        private bool[] levelPackCompleted = new bool[6];
        /// <summary>
        /// Marks packs whose first level has no score yet; Update plays the shaking open animation
        /// for those instead of the plain one.
        /// </summary>
        private bool[] levelPackShake = new bool[6];
        private bool requestActive = false;

        private string fullGamePrice;

        /// <summary>
        /// Constructor.
        /// </summary>
        public LevelPackSelectionScreen()
            : base("")
        {
        }

        /// <summary>
        /// Leaving for the main menu undoes the multisampling that Activate switched on and applies
        /// it right away, then replaces the screen through the loading screen before the base
        /// cancel logic runs.
        /// </summary>
        protected override void OnCancel()
        {
            ScreenManager.graphicsDeviceManager.PreferMultiSampling = false;
            ScreenManager.graphicsDeviceManager.ApplyChanges();
            LoadingScreen.Load(ScreenManager, false, null, 0, 0, new PhoneMainMenuScreen());

            base.OnCancel();
        }

        /// <summary>
        /// Activate
        /// </summary>
        public override void Activate(bool instancePreserved)
        {
            base.Activate(instancePreserved);

            // Content, textures and the level handler are loaded only on a fresh activation and a
            // preserved instance keeps them. The music, multisampling, flags and buttons below are
            // redone on every activation.
            if (!instancePreserved)
            {
                if (content == null)
                    content = new ContentManager(ScreenManager.Game.Services, "Content");
                // The background comes from a stream rather than from the content manager, which
                // is why Unload disposes it by hand.
                backgroundMenuTexture = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "background_menu_lp.jpg");

                wrappedBoxTexture = content.Load<Texture2D>("graphics/matchbox_wrapping");
                wrappedFBBoxTexture = content.Load<Texture2D>("graphics/matchbox_wrapping_fb");

                // The social bonus is settled here. The social-media tap handler stores status 1,
                // and when a later fresh activation reads fb_like as 1 it passes 2 to setFBstatus.
                // The check further down looks for 2 to open the sixth box.
                levelHandler = ScreenManager.Game.Services.GetService(typeof(ILevelHandler)) as ILevelHandler;
                if (levelHandler == null)
                    throw new InvalidOperationException("Game.Services must contain an IScreenFactory in order to activate the ScreenManager.");

                // Check if player went to FB/Twitter/WeBlog to get the bonus. 
                int fb_flag = levelHandler.getScoreList().fb_like;
                // get free boxes...
                if (fb_flag == 1) levelHandler.setFBstatus(2);    // ...so the pack will be acquired...
            }

            // Menu music is restarted on every activation, including preserved ones.
            int songID = audioPolicy.LoadSong("Matches_menu");
            audioPolicy.PlaySong(songID, true, false);

            // Multisampling is on while this screen is active. Cancel, Deactivate and the
            // selection, social and purchase handlers each turn it off again.
            ScreenManager.graphicsDeviceManager.PreferMultiSampling = true;
            ScreenManager.graphicsDeviceManager.ApplyChanges();

            // we always have to clear the Buttons. otherwise our collection 
            // will produce empty touch handlers (we just don't know what happens to them).
            MenuButtons.Clear();

            matchBoxesOpened = false;

            //First level pack is always acquired.
            levelPackAcquired[0] = true;
            // It is always unlocked, too.
            levelPackUnlocked[0] = true;
            // #2 is acquired always...
            levelPackAcquired[1] = true;
            // ...and unlocked, too.
            levelPackUnlocked[1] = true;
            // #5 (special) is unlocked if you clicked the three social buttons
            if (levelHandler.getScoreList().fb_like == 2)
            {
                // Index 5 is the sixth, special box; the social bonus both acquires and unlocks
                // it.
                levelPackAcquired[5] = true;
                levelPackUnlocked[5] = true;
            }


            // get all level pack information from the level handler
            List<GamePlayScreen.PackInfo> pack = levelHandler.packData();
            // The score list is read once for the unlock check in the loop; packscore is refilled
            // for each pack.
            LevelScoreList l = levelHandler.getScoreList();
            List<int> packscore= null;

            // loop all level packs and identify what we got
            for (int i = 0; i < pack.Count; i++)
            {
                // The level handler takes 1-based pack numbers, so index i asks for pack i + 1.
                // Example: if pack 3's scores start with 0, i = 2 gets the shake flag, and a list
                // of 20 scores whose last entry is 150 marks it completed. Because i is not 5,
                // that pack is acquired and unlocked whatever unlockedLevels holds, while i = 5
                // needs unlockedLevels of at least 100 unless the social bonus already opened it.
                pack[i].name = levelHandler.packName(i + 1);
                // get all level scores
                packscore = levelHandler.packScores(i + 1);

                // if 0 score -> highlight matchbox
                if (packscore.Count == 0 || packscore[0] == 0) levelPackShake[i] = true;

                // if last level has a score -> pack is completed
                if (packscore.Count >= 20 && packscore[19] > 0) levelPackCompleted[i] = true;

                // all packs but the special one are unlocked and acquired; the special one, too, once the player completed the game
                if (l.unlockedLevels >= 100 || i != 5) { levelPackAcquired[i] = true; levelPackUnlocked[i] = true; }
            }


            // create buttons
            for (int i = 0; i < pack.Count; i++)
            {
                // Box art comes from each pack's image name. The wrapping depends only on
                // position, and the sixth box gets the special wrapping.
                Texture2D boxTexture = content.Load<Texture2D>("graphics/" + pack[i].image);
                Texture2D wrapTexture = null;

                if (i == 5)
                    wrapTexture = content.Load<Texture2D>("graphics/matchbox_wrapping_fb");
                else   
                    wrapTexture = content.Load<Texture2D>("graphics/matchbox_wrapping");

                // The third argument is the negated unlocked flag and the fourth the acquired
                // flag, followed by the title and the 1-based pack number.
                LevelPackButton newbutton = new LevelPackButton(ScreenManager.Game, buttonPosition[i],
                    buttonRotation[i],
                    !levelPackUnlocked[i],
                    levelPackAcquired[i],
                    pack[i].name, i + 1,
                    boxTexture,
                    wrapTexture);
                // Unlocked boxes open the pack and the locked sixth box starts the social-media
                // unlock. Other locked boxes go to the empty locked handler if acquired, or to the
                // purchase handler if not. Since the flag loop unlocks every index other than 5,
                // only the sixth box can take the else branch.
                if (levelPackUnlocked[i])
                    newbutton.Tapped += new EventHandler<EventArgs>(levelPackButton_Selected);
                else
                {
                    if (i == 5)
                        newbutton.Tapped += new EventHandler<EventArgs>(levelPackButton_SocialMediaUnlock);
                    else
                        if (levelPackAcquired[i])
                            newbutton.Tapped += new EventHandler<EventArgs>(levelPackButton_Locked);
                        else
                            newbutton.Tapped += new EventHandler<EventArgs>(levelPackButton_Purchase);
                }
                // Buttons are added in pack order after the Clear above, so a button's index in
                // MenuButtons equals its zero-based pack index, which the selection handler relies
                // on.
                MenuButtons.Add(newbutton);
            }
        }

        /// <summary>
        /// Deactivate
        /// </summary>
        public override void Deactivate()
        {
            // Multisampling is switched off whenever the screen stops being active, matching the
            // switch-on in Activate.
            ScreenManager.graphicsDeviceManager.PreferMultiSampling = false;
            ScreenManager.graphicsDeviceManager.ApplyChanges();
            base.Deactivate();
        }

        /// <summary>
        /// Unload everything we loaded.
        /// </summary>
        public override void Unload()
        {
            // The stream-loaded background is disposed directly; content.Unload releases the
            // textures loaded through the content manager.
            backgroundMenuTexture.Dispose();
            content.Unload();
            base.Unload();
        }

        #region EventHandler

        /// <summary>
        /// one of our LevelPackButtons was tapped
        /// </summary>
        void levelPackButton_Selected(object sender, EventArgs e)
        {
            ScreenManager.graphicsDeviceManager.PreferMultiSampling = false;
            ScreenManager.graphicsDeviceManager.ApplyChanges();
           
            // get the int of the clicked button
            LevelPackButton button = sender as LevelPackButton;
            // A button's position in MenuButtons gives the pack index, and adding 1 gives the pack
            // number. Tapping the third box (index 2) opens LevelSelectionScreen for pack 3.
            int selectedLevelPackIndex = MenuButtons.IndexOf(button);
            int levelPack = selectedLevelPackIndex + 1;

            LoadingScreen.Load(ScreenManager, false, PlayerIndex.One, levelPack, 0,
                new LevelSelectionScreen(levelPack));

        }

        void levelPackButton_SocialMediaUnlock(object sender, EventArgs e)
        {
            ScreenManager.graphicsDeviceManager.PreferMultiSampling = false;
            ScreenManager.graphicsDeviceManager.ApplyChanges();

            String link = "http://www.gamestudio.example/fb/follow_fb_tw_wb.php";

            // Records status 1 in the level handler before opening the page. A later fresh
            // activation that reads fb_like as 1 passes 2 to setFBstatus.
            levelHandler.setFBstatus(1);

            // LaunchURL belongs to the concrete game class, so the running Game is cast to
            // MatchRemoveGame2 to reach it.
            MatchRemoveGame2 game = (ScreenManager.Game as MatchRemoveGame2);
            game.LaunchURL(link);
        }


        void levelPackButton_Locked(object sender, EventArgs e)
        {
        }

        void levelPackButton_Purchase(object sender, EventArgs e)
        {
            ScreenManager.graphicsDeviceManager.PreferMultiSampling = false;
            ScreenManager.graphicsDeviceManager.ApplyChanges();
        }
        #endregion


        #region Update and Draw

        /// <summary>
        /// Allows the screen to run logic.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Runs once per activation after the transition ends. Each unlocked box, in list
            // order, gets an open animation delayed 400 more than the one before. With the first
            // three boxes unlocked, the delays are 0, 400 and 800.
            if (!matchBoxesOpened && (ScreenState == ScreenState.Active))
            {
                int delay = 0;
                // Any exception from the loop is swallowed, and matchBoxesOpened keeps whatever
                // value it had reached.
                try
                {
                    // Advances for every button, locked or not, so it stays equal to the button's
                    // pack index into levelPackShake.
                    int levelPack = 0;

                    // Fix for cases where exiting from exit dialog. Somehow causes array
                    // to be out of range
                    foreach (LevelPackButton button in MenuButtons)
                    {
                        if (!button.Locked)
                        {
                            // Set only when some box is unlocked; with none, this block runs again
                            // every frame.
                            matchBoxesOpened = true;
                            if (levelPackShake[levelPack])
                                button.ShakeOpenBox(delay);
                            else
                                button.OpenBox(delay);
                            delay += 400;
                        }
                        levelPack += 1;
                    }
                }
                catch { }

            }

            try
            {
                // Buttons are updated every frame, whether or not the screen has focus, and
                // exceptions are swallowed.
                foreach (LevelPackButton button in MenuButtons)
                    button.Update(gameTime);
            }
            catch { }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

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
                // The background uses a second sprite batch begun without the scale matrix, so it
                // stretches over the full viewport. Using TransitionAlpha for all three color
                // channels darkens it toward black during transitions instead of making it
                // transparent.
                spriteBatch_back.Begin();

                spriteBatch_back.Draw(backgroundMenuTexture, fullscreen,
                    backgroundMenuTexture.Bounds, new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha),
                    0f, Vector2.Zero, SpriteEffects.None, 1f);
                spriteBatch_back.End();
            }


            // Buttons are drawn in immediate mode with ScreenManager.Scale as the transform, so
            // their fixed positions are scaled to the screen.
            spriteBatch.Begin(SpriteSortMode.Immediate, null, null, null, null, null, ScreenManager.Scale);
            try
            {
                foreach (LevelPackButton button in MenuButtons) button.Draw(this);
            }
            catch { }
            spriteBatch.End();
        }
        #endregion
    }


}
