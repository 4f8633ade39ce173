/*
 * Shows a grid of nine achievement badges: each one the player has earned is drawn in full, and
 * each one not yet earned is drawn as its shadow image. Activate reads the stats from the
 * ILevelHandler service's score list and fills the texture and awarded arrays. Draw and
 * HandleInput then both rely on those arrays and on the shared position table. A tap on an earned
 * badge opens an AwardPopupScreen, and backing out goes to the main menu through LoadingScreen.
 * Unload releases the textures loaded from streams and empties the content manager, which owns the
 * badge textures.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using GameStateManagement;

namespace MatchRemoveGame2NameSpace.Screens
{
    class AwardScreen : PhoneMenuScreen
    {
        /// <summary>
        /// Drawn across the whole viewport behind everything else.
        /// </summary>
        Texture2D backgroundTexture;
        /// <summary>
        /// Inset panel drawn over the first background, with a 5% margin on every side.
        /// </summary>
        Texture2D backgroundTexture2;
        Texture2D awardSignTexture;
        /// <summary>
        /// Index order sets each badge's rule: 0–2 check matches dropped (500, 1000, 5000), 3–5
        /// check games played (100, 500, 1000), 6 checks matches burned, 7 checks diamonds dropped,
        /// and 8 uses the persistence flag.
        /// </summary>
        Texture2D[] medalTexture = new Texture2D[9];
        Texture2D[] medalShadowTexture = new Texture2D[9];
        /// <summary>
        /// Top-left corners in the scaled drawing space, in three rows of three. Draw uses them to
        /// place badges and HandleInput uses them for hit boxes, so moving an entry moves its tap
        /// area as well.
        /// </summary>
        Vector2[] medalPosition = new Vector2[9]{new Vector2(45f,170f), new Vector2(189f,170f), new Vector2(325f, 170f), 
                                 new Vector2(49f,349f), new Vector2(182f,349f), new Vector2(322f, 349f), 
                                 new Vector2(43f,559f), new Vector2(182f,544f), new Vector2(303f, 561f)};
        /// <summary>
        /// Written only by Activate and read by Draw and HandleInput.
        /// </summary>
        bool[] medalAwarded = new bool[9];

        /// <summary>
        /// The base gets an empty string; the visible heading is drawn by Draw instead.
        /// </summary>
        public AwardScreen() : base("")
        {            
        }

        /// <summary>
        /// Leaves through LoadingScreen to a new main menu screen before the base cancel handling
        /// runs.
        /// </summary>
        protected override void OnCancel()
        {
            LoadingScreen.Load(ScreenManager,false,null, 0, 0, new PhoneMainMenuScreen());
            base.OnCancel();
        }

       /// <summary>
       /// Textures and award flags are rebuilt only on a fresh activation; when the instance is
       /// preserved, the arrays filled earlier are kept as they are.
       /// </summary>
       public override void Activate(bool instancePreserved)
        {
            base.Activate(instancePreserved);
            if (!instancePreserved)
            {
                
                ILevelHandler levelHandler = ScreenManager.Game.Services.GetService(typeof(ILevelHandler)) as ILevelHandler;
                int numLevels = levelHandler.packData().Count;
                if (levelHandler == null)
                      throw new InvalidOperationException(
                      "Game.Services must contain an IScreenFactory in order to activate the ScreenManager.");
       
                // The content manager is created on first use and rooted at "Content". Badge
                // textures come through it, while backgrounds, the sign and the shadows are loaded
                // from streams.
                if (content == null)
                    content = new ContentManager(ScreenManager.Game.Services, "Content");
                awardSignTexture = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "award_sign.png"); 
                backgroundTexture = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "background_menu_lp.jpg");
                backgroundTexture2 = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "background_menu_awards.jpg");

                for (int i = 0; i < 9; i++)
                {
                    // Each flag starts false, so a stat below its threshold leaves the badge
                    // unearned. For example, matchesDropped = 1200 sets indices 0 and 1 but leaves
                    // index 2 false.
                    medalAwarded[i] = false;
                    switch (i)
                    {
                        case 0:
                            medalTexture[i] = content.Load<Texture2D>("graphics/badge_matches_500");
                            // All three dropped-matches badges name the same shadow file; each
                            // slot still holds its own loaded result.
                            medalShadowTexture[i] = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "badge_matches_shadow.png");
                            if (levelHandler.getScoreList().matchesDropped >= 500)
                                medalAwarded[i] = true;
                            break;
                        case 1:
                            medalTexture[i] = content.Load<Texture2D>("graphics/badge_matches_1000");
                            medalShadowTexture[i] = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "badge_matches_shadow.png");
                            if (levelHandler.getScoreList().matchesDropped >= 1000)
                                medalAwarded[i] = true;
                            break;
                        case 2:
                            medalTexture[i] = content.Load<Texture2D>("graphics/badge_matches_5000");
                            medalShadowTexture[i] = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "badge_matches_shadow.png");
                            if (levelHandler.getScoreList().matchesDropped >= 5000)
                                medalAwarded[i] = true;
                            break;
                        case 3:
                            medalTexture[i] = content.Load<Texture2D>("graphics/badge_games_100");
                            medalShadowTexture[i] = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice,"badge_games_shadow.png");
                            if (levelHandler.getScoreList().totalPlayed >= 100)
                                medalAwarded[i] = true;
                            break;
                        case 4:
                            medalTexture[i] = content.Load<Texture2D>("graphics/badge_games_500");
                            medalShadowTexture[i] = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "badge_games_shadow.png");
                            if (levelHandler.getScoreList().totalPlayed >= 500)
                                medalAwarded[i] = true;
                            break;
                        case 5:
                            medalTexture[i] = content.Load<Texture2D>("graphics/badge_games_1000");
                            medalShadowTexture[i] = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "badge_games_shadow.png");
                            if (levelHandler.getScoreList().totalPlayed >= 1000)
                                medalAwarded[i] = true;
                            break;
                        case 6:
                            medalTexture[i] = content.Load<Texture2D>("graphics/badge_burned_matches");
                            medalShadowTexture[i] = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "badge_burned_matches_shadow.png");
                            if (levelHandler.getScoreList().matchesBurned >= 100)
                                medalAwarded[i] = true;
                            break;
                        case 7:
                            medalTexture[i] = content.Load<Texture2D>("graphics/badge_dropped_diamonds");
                            medalShadowTexture[i] = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "badge_dropped_diamonds_shadow.png");
                            if (levelHandler.getScoreList().diamondsDropped >= 100)
                                medalAwarded[i] = true;
                            break;
                        case 8:
                            medalTexture[i] = content.Load<Texture2D>("graphics/badge_persistence");
                            medalShadowTexture[i] = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice,"badge_persistence_shadow.png");                                    
                            // This badge has no threshold; the stored flag is copied directly.
                            medalAwarded[i] = levelHandler.getScoreList().persistencyAward;
                            break;
                    }                    
                }
            }
        }
        /// <summary>
        /// Stream-loaded textures are disposed by hand here, and the badge textures are released
        /// through content.Unload.
        /// </summary>
        public override void Unload()
        {
            backgroundTexture.Dispose();
            if (backgroundTexture2 != null)
            {
                backgroundTexture2.Dispose();
                backgroundTexture2 = null;
            }
            if (awardSignTexture != null)
            {
                awardSignTexture.Dispose();
                awardSignTexture = null;
            }
            // Only shadow slots are disposed in this loop; medalTexture entries belong to the
            // content manager.
            for (int i = 0; i < medalShadowTexture.Length; i++)
            {            
                if (medalShadowTexture[i] != null)
                    medalShadowTexture[i].Dispose();
            }
            content.Unload();

            base.Unload();
        }

       
        #region Update and Draw


        /// <summary>
        /// Adds no behaviour of its own; transitions are handled by the base update.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {           

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }       

        public override void HandleInput(GameTime gameTime, InputState input)
        {
            foreach (GestureSample gesture in input.Gestures)
            {

                if (gesture.GestureType == GestureType.Tap)
                {
                    Point tappedPoint = new Point();
                    // Removes the input translation and then applies the input scale, so the tap
                    // lands in the same space as medalPosition. For example, with a translation of
                    // 0 and a scale of 0.5, a touch at X = 200 becomes X = 100.
                    tappedPoint.X = (int)((gesture.Position.X - ScreenManager.InputTranslate.X) * ScreenManager.SimpleInputScaleX());
                    tappedPoint.Y = (int)((gesture.Position.Y - ScreenManager.InputTranslate.Y) * ScreenManager.SimpleInputScaleY());
                    for (int i = 0; i < 9; i++)
                    {
                        // The hit box is the texture size plus 15 pixels to the right and below,
                        // anchored at the badge's top-left corner.
                        Rectangle medalRect = new Rectangle((int)medalPosition[i].X, (int)medalPosition[i].Y, medalTexture[i].Width + 15, medalTexture[i].Height + 15);
                        if (medalRect.Contains(tappedPoint))
                        {
                            if (medalAwarded[i])
                            {
                                // Popup ids run from 1 to 9, one above the array index. Unearned
                                // badges ignore taps.
                                ScreenManager.AddScreen(new AwardPopupScreen(i + 1, 0), ControllingPlayer);
                            }
                        }
                    }                    
                }
            }
            base.HandleInput(gameTime, input);
        }

        /// <summary>
        /// Backgrounds go through the back sprite batch with no transform, sized from the viewport.
        /// The foreground batch applies ScreenManager.Scale, so its fixed coordinates follow the
        /// scaled layout.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0,
                                                     viewport.Width, viewport.Height);
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteBatch spriteBatch_back = ScreenManager.SpriteBatch_back;

            spriteBatch_back.Begin();
            spriteBatch_back.Draw(backgroundTexture, fullscreen,
                                                             backgroundTexture.Bounds, new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha),
                                                             0f, Vector2.Zero, SpriteEffects.None, 1f);
            // For a 480×800 viewport this gives (24, 40, 432, 720).
            Rectangle fullscreen2 = new Rectangle((int)(0.05f * viewport.Width), (int)(0.05f * viewport.Height), (int)(0.9f * viewport.Width), (int)(0.9f * viewport.Height));
            spriteBatch_back.Draw(backgroundTexture2, fullscreen2,
                                                             backgroundTexture2.Bounds, new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha),
                                                             0f, Vector2.Zero, SpriteEffects.None, 1f);
            spriteBatch_back.End();
            // Immediate sorting draws each call in the order it is made. The layered title below
            // depends on this, because the last copy must land on top.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null, ScreenManager.Scale);
            // Subtracting the centroid centres the sign on (240, 108).
            spriteBatch.Draw(awardSignTexture, (new Vector2(240f,108f)) - Global.GetTextureCentroid(awardSignTexture), Color.White * TransitionAlpha);
            String msg = Localization.String_Button_Awards.ToUpper();
            float strscale = 0.6f;
            // The offset is scaled by 0.6, the same factor the text is drawn at, so the title
            // stays centred.
            Vector2 centroid = Global.GetStringDrawPosition(msg, ScreenManager.titleFont) * strscale;
            // Twelve copies of the title are drawn. The first six, 2–3 pixels around (240, 108) in
            // a light brown, form an outline. Darker and white copies 1 pixel off-centre add
            // shading, and the final centred copy is the face.
            spriteBatch.DrawString(ScreenManager.titleFont, msg, new Vector2(238f, 110f) + centroid, new Color(149,121,91) * TransitionAlpha, 0, Vector2.Zero, strscale, SpriteEffects.None, 1);
            spriteBatch.DrawString(ScreenManager.titleFont, msg, new Vector2(238f, 106f) + centroid, new Color(149,121,91) * TransitionAlpha, 0, Vector2.Zero, strscale, SpriteEffects.None, 1);
            spriteBatch.DrawString(ScreenManager.titleFont, msg, new Vector2(237f, 108f) + centroid, new Color(149,121,91) * TransitionAlpha, 0, Vector2.Zero, strscale, SpriteEffects.None, 1);
            spriteBatch.DrawString(ScreenManager.titleFont, msg, new Vector2(242f, 110f) + centroid, new Color(149,121,91) * TransitionAlpha, 0, Vector2.Zero, strscale, SpriteEffects.None, 1);
            spriteBatch.DrawString(ScreenManager.titleFont, msg, new Vector2(242f, 106f) + centroid, new Color(149,121,91) * TransitionAlpha, 0, Vector2.Zero, strscale, SpriteEffects.None, 1);
            spriteBatch.DrawString(ScreenManager.titleFont, msg, new Vector2(243f, 108f) + centroid, new Color(149,121,91) * TransitionAlpha, 0, Vector2.Zero, strscale, SpriteEffects.None, 1);
            spriteBatch.DrawString(ScreenManager.titleFont, msg, new Vector2(240f, 106f) + centroid, new Color(129,101,71) * TransitionAlpha, 0, Vector2.Zero, strscale, SpriteEffects.None, 1);
            spriteBatch.DrawString(ScreenManager.titleFont, msg, new Vector2(240f, 107f) + centroid, new Color(255,255,255) * TransitionAlpha, 0, Vector2.Zero, strscale, SpriteEffects.None, 1);
            spriteBatch.DrawString(ScreenManager.titleFont, msg, new Vector2(240f, 109f) + centroid, new Color(119,91,61) * TransitionAlpha, 0, Vector2.Zero, strscale, SpriteEffects.None, 1);
            spriteBatch.DrawString(ScreenManager.titleFont, msg, new Vector2(239f, 108f) + centroid, new Color(119,91,61) * TransitionAlpha, 0, Vector2.Zero, strscale, SpriteEffects.None, 1);
            spriteBatch.DrawString(ScreenManager.titleFont, msg, new Vector2(241f, 108f) + centroid, new Color(119,91,61) * TransitionAlpha, 0, Vector2.Zero, strscale, SpriteEffects.None, 1);
            spriteBatch.DrawString(ScreenManager.titleFont, msg, new Vector2(240f, 108f) + centroid, new Color(229,209,171) * TransitionAlpha, 0, Vector2.Zero, strscale, SpriteEffects.None, 1);
       
            // An earned badge draws its full texture in its slot; otherwise the shadow texture is
            // drawn in the same place.
            for (int i = 0; i < 9; i++)
            {
                if(medalAwarded[i])
                    spriteBatch.Draw(medalTexture[i], medalPosition[i], Color.White * TransitionAlpha);
                else if(medalShadowTexture != null)
                    spriteBatch.Draw(medalShadowTexture[i], medalPosition[i], Color.White * TransitionAlpha);
            }                      
            spriteBatch.End();
        }

        #endregion
    }
}
