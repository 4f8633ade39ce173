/*
 * Builds and runs the game's main menu. On activation it clears and rebuilds the play, awards,
 * store and sound buttons, loads the menu backgrounds and the social and rating icons, starts the
 * menu song, and locks the store button when the purchase service reports no store. Taps are
 * tested against the four icon buttons here before the base class routes them to the list buttons.
 * Each icon tries an app link first and falls back to a web page. Activate must run before Update,
 * HandleInput and Draw, since those use the icon buttons and textures it creates without null
 * checks, and Unload disposes the streamed backgrounds and detaches the purchase callback.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

using GameStateManagement;

using PurchaseManagement;

namespace MatchRemoveGame2NameSpace
{
    class PhoneMainMenuScreen : PhoneMenuScreen
    {
        /// <summary>
        /// Full-screen backdrop drawn through the unscaled back sprite batch; it is loaded from a
        /// stream rather than the ContentManager, so Unload disposes it explicitly.
        /// </summary>
        Texture2D backgroundTexture;
        /// <summary>
        /// Title panel drawn in the scaled batch; showStoreButton decides whether the larger image
        /// or the small variant is loaded.
        /// </summary>
        Texture2D backgroundTexture2;

        Texture2D facebookTexture;
        Texture2D twitterTexture;
        Texture2D weiboTexture;
        Texture2D ratingTexture;
        /// <summary>
        /// The icon buttons are not in MenuButtons, so this class sets their alpha, tests their
        /// taps and draws them itself.
        /// </summary>
        TinyButton facebookButton, twitterButton, weiboButton, ratingButton;

        ILevelHandler levelhandler;

        LabelButton sfxButton;
        LabelButton storeButton;

        LevelScoreList scoreList;

        /// <summary>
        /// Set to true on every Activate; it decides whether the store button is added and which
        /// title panel is loaded.
        /// </summary>
        bool showStoreButton;
        /// <summary>
        /// Vertical shift that makes room for the store button: the play and awards buttons, title
        /// and panel move up by it, the sound button, icon row and version text move down by it.
        /// </summary>
        float storeButtonOffset;

        IPurchaseManager purchaseManager;

        /// <summary>
        /// Drawn at half scale under the icon row in Draw.
        /// </summary>
        string versionString = "V1.3.0";

        public PhoneMainMenuScreen() : base("Main Menu")
        {
            
        }

        public override void Activate(bool instancePreserved)
        {
            // Runs first so the base class has fetched audioPolicy and loaded the click sounds
            // before the sound button and menu song below use them.
            base.Activate(instancePreserved);

            if (purchaseManager == null)
            {
                purchaseManager = ScreenManager.Game.Services.GetService(typeof(IPurchaseManager)) as IPurchaseManager;
            }

            // Cleared because Activate can run again on the same instance; without this the
            // buttons would be added a second time.
            MenuButtons.Clear();

            showStoreButton = true;

            storeButtonOffset = 35;
                                    
            // With the offset of 35 the list buttons land at y 245 (play), 315 (awards), 385
            // (store) and 475 (sound).
            LabelButton playButton = new LabelButton(new Vector2(108, 280 - storeButtonOffset), Localization.String_Button_Play, LabelButton.LabelButtonType.PressButton, 15);
            playButton.Tapped += new EventHandler<EventArgs>(playButton_Tapped);
            MenuButtons.Add(playButton);

            LabelButton awardsButton = new LabelButton(new Vector2(108, 350 - storeButtonOffset), Localization.String_Button_Awards, LabelButton.LabelButtonType.PressButton, 15);
            awardsButton.Tapped += new EventHandler<EventArgs>(awardsButton_Tapped);
            MenuButtons.Add(awardsButton);

            if (showStoreButton)
            {
                storeButton = new LabelButton(new Vector2(108, 385), Localization.String_Button_Store, LabelButton.LabelButtonType.PressButton, 15);
                storeButton.Tapped += new EventHandler<EventArgs>(storeButton_Tapped);
                MenuButtons.Add(storeButton);
            }
                        
            // sfx button
            sfxButton = new LabelButton(new Vector2(108, 440 + storeButtonOffset), Localization.String_Button_Sounds, LabelButton.LabelButtonType.OnOffButton, 0);
            sfxButton.Tapped += new EventHandler<EventArgs>(sfxButton_Tapped);            
            MenuButtons.Add(sfxButton);
            // The on/off display is set from the stored sound state on each activation, so it
            // matches the current setting after returning from other screens.
            if (audioPolicy.GetSoundState())
            {
                sfxButton.SetOnOffValue(LabelButton.OnOffValue.On);
            }
            else
            {
                sfxButton.SetOnOffValue(LabelButton.OnOffValue.Off);
            }
            
            // Assets, icon buttons and the score list are created only on a fresh activation; a
            // preserved instance keeps the ones it already holds.
            if (!instancePreserved)
            {
                if (content == null)
                    content = new ContentManager(ScreenManager.Game.Services, "Content");

                if (levelhandler == null)
                {
                    levelhandler = ScreenManager.Game.Services.GetService(typeof(ILevelHandler)) as ILevelHandler;
                }

                // Cached here and read by playButton_Tapped to decide whether the purchase screen
                // is shown.
                scoreList = levelhandler.getScoreList();

                if (showStoreButton)
                {
                    backgroundTexture = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "background_menu_lp.jpg");
                    backgroundTexture2 = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "background_menu_start_screen.png");
                }
                else
                {
                    backgroundTexture = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "background_menu_lp.jpg");
                    backgroundTexture2 = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "background_menu_start_screen_small.png");
                }
                                
                twitterTexture = content.Load<Texture2D>("graphics/twitter");
                weiboTexture = content.Load<Texture2D>("graphics/weibo");
                facebookTexture = content.Load<Texture2D>("graphics/facebook");
                ratingTexture = content.Load<Texture2D>("graphics/rating");

                // The icon row sits at y 561 with x positions 104, 176, 247 and 320, roughly 72
                // apart.
                facebookButton = new TinyButton(new Vector2(104, 526 + storeButtonOffset), facebookTexture);
                facebookButton.Tapped += new EventHandler<EventArgs>(facebookButton_Tapped);

                twitterButton = new TinyButton(new Vector2(104 + 72, 526 + storeButtonOffset), twitterTexture);
                twitterButton.Tapped += new EventHandler<EventArgs>(twitterButton_Tapped);

                weiboButton = new TinyButton(new Vector2(247, 526 + storeButtonOffset), weiboTexture);
                weiboButton.Tapped += new EventHandler<EventArgs>(weiboButton_Tapped);

                ratingButton = new TinyButton(new Vector2(104 + 3 * 72, 526 + storeButtonOffset), ratingTexture);
                ratingButton.Tapped += new EventHandler<EventArgs>(ratingButton_Tapped);
            }

            // The menu song is loaded and started on every activation, preserved or not.
            int songID = audioPolicy.LoadSong("Matches_menu");
            audioPolicy.PlaySong(songID, true, false);

            // When no store is reachable the button is locked and a callback is registered, so a
            // later restored event can unlock it; if the store is available no callback is set.
            if (!purchaseManager.IsStoreAvailable() && storeButton != null)
            {
                storeButton.Locked = true;
                purchaseManager.SetupClientEvent(new EventHandler<PurchaseProductData>(PurchaseManagerCallback));
            }
        }

        /// <summary>
        /// Icon textures come from the ContentManager and are freed by content.Unload; the two
        /// backgrounds were streamed outside it, so they are disposed by hand and set to null.
        /// </summary>
        public override void Unload()
        {
            if (backgroundTexture != null)
            {
                backgroundTexture.Dispose();
                backgroundTexture = null;
            }
            if (backgroundTexture2 != null)
            {
                backgroundTexture2.Dispose();
                backgroundTexture2 = null;
            }

            // Zero out the delegate to avoid memory leaks
            if (purchaseManager != null)
            {
                purchaseManager.SetupClientEvent(null);
            }
            content.Unload();

            base.Unload();
        }
        
        /// <summary>
        /// Passed to the purchase screen as its exit handler; whatever happens there, the player
        /// continues to level pack selection.
        /// </summary>
        public void purchaseExit(object sender, Screens.PurchaseEventArgs e)
        {
            LoadingScreen.Load(ScreenManager, false, null, 0, 0, new Screens.LevelPackSelectionScreen());
        }

        /// <summary>
        /// Registered only while the store button is locked; only the restored event is acted on,
        /// unlocking the button, while null data or any other event is ignored.
        /// </summary>
        public void PurchaseManagerCallback(object sender, PurchaseProductData productData)
        {
            if (productData != null)
            {
                PurchaseEvent evt = productData.purchaseEvent;

                switch(evt)
                {
                    case PurchaseEvent.PURCHASE_EVENT_RESTORED:
                        if (storeButton != null)
                        {
                            storeButton.Locked = false;
                        }
                        break;
                }
            }
        }
        
        /// <summary>
        /// Players with ten or more unlocked levels go through the purchase screen, offered all
        /// four purchase types combined as flags; others go straight to pack selection. For
        /// example, 9 unlocked levels opens pack selection and 10 opens the purchase screen.
        /// </summary>
        void playButton_Tapped(object sender, EventArgs e)
        {
            bool show_purchase_screen = false;
            
            if (scoreList.unlockedLevels >= 10)
                show_purchase_screen = true;

            if (show_purchase_screen)
                LoadingScreen.Load(ScreenManager, false, null, 0, 0, new Screens.PurchaseScreen(this.purchaseExit, false, Screens.PurchaseScreen.PurchaseType.FullGame | 
                                                                                                                        Screens.PurchaseScreen.PurchaseType.UnlimitedHints | 
                                                                                                                        Screens.PurchaseScreen.PurchaseType.UnlockedLevels |
                                                                                                                        Screens.PurchaseScreen.PurchaseType.Facebook));
            else                        
                LoadingScreen.Load(ScreenManager, false, null, 0, 0, new Screens.LevelPackSelectionScreen());
        }

        void awardsButton_Tapped(object sender, EventArgs e)
        {
            LoadingScreen.Load(ScreenManager, false, null, 0, 0, new Screens.AwardScreen());
        }

        /// <summary>
        /// Taps on a locked store button do nothing, so the store screen opens only after the
        /// button has been unlocked.
        /// </summary>
        void storeButton_Tapped(object sender, EventArgs e)
        {
            if (!storeButton.Locked)
                LoadingScreen.Load(ScreenManager, false, null, 0, 0, new Screens.StoreScreen());
        }

        /// <summary>
        /// Reads the button's on/off setting when the event fires: Off turns sound effects off
        /// after playing the switch sound, On turns them back on.
        /// </summary>
        void sfxButton_Tapped(object sender, EventArgs e)
        {
            if ((sender as LabelButton).OnOffSetting == LabelButton.OnOffValue.Off)
            {
                int soundid = audioPolicy.LoadSound("Matches_rocker_switch");
                audioPolicy.PlaySound(soundid, 1.0f, 0.0f);
                audioPolicy.SetSoundState(false);
            }
            else
            {
                audioPolicy.SetSoundState(true);
            }
        }

        /// <summary>
        /// Tries the app link first and opens the web page only if LaunchURL returns false.
        /// </summary>
        void facebookButton_Tapped(object sender, EventArgs e)
        {
            if (!((MatchRemoveGame2)ScreenManager.Game).LaunchURL("fb://profile/FACEBOOK_PAGE_ID"))
            {
                ((MatchRemoveGame2)ScreenManager.Game).LaunchURL("http://www.facebook.com/RenlevanDesign");
            }
        }

        void twitterButton_Tapped(object sender, EventArgs e)
        {
            
            // Same order as the Facebook button: app link first, web page only on failure.
            if (!((MatchRemoveGame2)ScreenManager.Game).LaunchURL("twitter://user?screen_name=RenlevanDesign"))
            {
                ((MatchRemoveGame2)ScreenManager.Game).LaunchURL("http://www.twitter.com/RenlevanDesign");
            }            
        }

        /// <summary>
        /// Only a web page is opened for this button, with no app link attempt.
        /// </summary>
        void weiboButton_Tapped(object sender, EventArgs e)
        {
            ((MatchRemoveGame2)ScreenManager.Game).LaunchURL("http://www.weibo.com/renlevandesign");
        }

        void ratingButton_Tapped(object sender, EventArgs e)
        {
            // Tries the store app link first and falls back to the store's web page when LaunchURL
            // returns false.
            if (!((MatchRemoveGame2)ScreenManager.Game).LaunchURL("market://details?id=com.renlevandesign.collapsticks"))
            {
                ((MatchRemoveGame2)ScreenManager.Game).LaunchURL("http://play.google.com/store/apps/details?id=com.renlevandesign.collapsticks");
            }
        }

        /// <summary>
        /// Back on the main menu quits the game, after media player settings are restored.
        /// </summary>
        protected override void OnCancel()
        {
            audioPolicy.ResumeMediaPlayerSettings();

            base.OnCancel();
            ScreenManager.Game.Exit();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The icon buttons fade with the screen transition; the list buttons get the same
            // alpha in the base Update.
            facebookButton.Alpha = TransitionAlpha;
            twitterButton.Alpha = TransitionAlpha;
            weiboButton.Alpha = TransitionAlpha;
            ratingButton.Alpha = TransitionAlpha;
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        
        public override void HandleInput(GameTime gameTime, InputState input)
        {
            foreach (GestureSample gesturesSample in input.Gestures)
            {
                if (gesturesSample.GestureType == GestureType.Tap)
                {
                    Point point;

                    // Same mapping of the raw touch position into layout coordinates as the base
                    // class uses for the list buttons.
                    point.X = (int)((gesturesSample.Position.X - ScreenManager.InputTranslate.X) * ScreenManager.SimpleInputScaleX());
                    point.Y = (int)((gesturesSample.Position.Y - ScreenManager.InputTranslate.Y) * ScreenManager.SimpleInputScaleY());

                    if (facebookButton.HandleTap(point))
                    {
                        audioPolicy.PlaySound(buttonSoundID, 0.5f, 0.0f);
                        // Break leaves the gesture loop, so later gestures in this frame are not
                        // tested against the icons; the base call below still sees every gesture.
                        break;
                    }

                    if (twitterButton.HandleTap(point))
                    {
                        audioPolicy.PlaySound(buttonSoundID, 0.5f, 0.0f);
                        break;
                    }

                    if (weiboButton.HandleTap(point))
                    {
                        audioPolicy.PlaySound(buttonSoundID, 0.5f, 0.0f);
                        break;
                    }
                    if (ratingButton.HandleTap(point))
                    {
                        audioPolicy.PlaySound(buttonSoundID, 0.5f, 0.0f);
                        break;
                    }
                }
            }
            // Runs afterward so the Back button and list buttons are still handled.
            base.HandleInput(gameTime, input);
        }

        public override void Draw(GameTime gameTime)
        {            
            Viewport viewport = this.ScreenManager.GraphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            SpriteBatch spriteBatch_back = ScreenManager.SpriteBatch_back;
            spriteBatch_back.Begin();
            // Tinting all three channels with TransitionAlpha fades the image from black: at 0 it
            // draws black, at 1 unchanged.
            spriteBatch_back.Draw(backgroundTexture, fullscreen, backgroundTexture.Bounds, new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha), 0.0f, Vector2.Zero, SpriteEffects.None, 1.0f);
            
            spriteBatch_back.End();

            // ScreenManager.Scale maps layout coordinates to the screen, and BackToFront orders
            // sprites by the layer depth passed with each draw.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, null, null, null, null, ScreenManager.Scale);            
            spriteBatch.Draw(backgroundTexture2, new Vector2(65, 160 - storeButtonOffset), backgroundTexture2.Bounds, new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha), 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);

            string titleString = Localization.String_GameName.ToUpper();
            // With the offset of 35 the title is placed around x 240, y 185, adjusted by
            // Global.GetStringDrawPosition for this string and font.
            spriteBatch.DrawString(ScreenManager.titleFont, titleString, new Vector2(240, 220 - storeButtonOffset) + Global.GetStringDrawPosition(titleString, ScreenManager.titleFont),
                                                                                    new Color(161, 162, 167) * TransitionAlpha);

            // Version text near y 661 at half scale, using only the Y part of the position
            // adjustment.
            spriteBatch.DrawString(ScreenManager.titleFont, versionString, new Vector2(112, 626 + storeButtonOffset + Global.GetStringDrawPosition(versionString, ScreenManager.titleFont).Y),
                                        new Color(48, 48, 48) * TransitionAlpha, 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f);

            // The cast holds because Activate adds only LabelButtons to MenuButtons.
            foreach (Button menuButton in this.MenuButtons)
            {
                ((LabelButton)menuButton).Draw(this, 0.0f);
            }
            
            facebookButton.Draw(this);
            twitterButton.Draw(this);
            weiboButton.Draw(this);
            ratingButton.Draw(this);
            
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
