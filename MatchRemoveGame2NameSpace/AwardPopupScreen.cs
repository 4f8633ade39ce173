/*
 * Shows a popup over the game for an earned award. Activate uses the type and medalID given to the
 * constructor to pick localized text lines and a badge image. It measures each line to get its
 * center, then sets fixed y-positions for the seven lines and the medal, with a layout chosen per
 * culture. Draw slides everything down from 200 units above its resting place as the transition
 * runs, and marks the screen visible once the slide has settled; HandleInput ignores touches until
 * then. Update starts the fanfare once, early on, and OnCancel restores the song volume and exits.
 */
using System;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using GameStateManagement;

namespace MatchRemoveGame2NameSpace
{
    /// <summary>
    /// The award popup comes up over the top of the game, showing the certificate or diploma of a deserved award.
    /// </summary>
    class AwardPopupScreen : PhoneMenuScreen
    {
        #region Fields
        /// <summary>
        /// Loaded through Global.LoadTextureStream rather than the content manager, which is why
        /// Unload disposes it on its own before unloading content.
        /// </summary>
        Texture2D backgroundTexture;	//!< background image loaded from file
        Texture2D medalTexture;			//!< image of deserved award loaded from file
        /// <summary>
        /// Drawn near the bottom of the page at a fixed scale; loaded through content, so
        /// content.Unload releases it.
        /// </summary>
        Texture2D signaturesTexture;	//!< image with signatures loaded from file

        /// <summary>
        /// titleFont is drawn at scale 1.0 for the title and at titleScale for every other line
        /// except the award line.
        /// </summary>
        SpriteFont titleFont;			//!< bold font for text loaded from file
        SpriteFont textFont;			//!< light font for text loaded from file

        /// <summary>
        /// The seven lines are drawn in the vertical order of their y-positions, which Activate
        /// chooses per culture and type, not in the order of these fields. Any of them may be an
        /// empty string.
        /// </summary>
        string titleString;				//!< first line of main text
        string initialString1;			//!< second line of main text
        string initialString2;			//!< third line of main text
        string awardString;				//!< fourth line of main text
        string achievementString1;		//!< fifth line of main text
        string achievementString2;		//!< sixth line of main text
        string achievementString3;		//!< seventh line of main text

        /// <summary>
        /// Half of each string's unscaled measured size, passed as the DrawString origin so each
        /// line is centered on x = 240. It is measured unscaled because SpriteBatch applies the
        /// origin before scaling.
        /// </summary>
        Vector2 titleStringCentroid;		//!< center of the first line of text
        Vector2 initialString1Centroid;		//!< center of the second line of text
        Vector2 initialString2Centroid;		//!< center of the third line of text
        Vector2 awardStringCentroid;		//!< center of the fourth line of text
        Vector2 achievementString1Centroid;	//!< center of the fifth line of text
        Vector2 achievementString2Centroid;	//!< center of the sixth line of text
        Vector2 achievementString3Centroid;	//!< center of the seventh line of text

        /// <summary>
        /// Scaled height of the third line plus 5. For example, a measured height of 50 gives 25 *
        /// 0.62 * 2 + 5 = 36.
        /// </summary>
        float textLineSpacing;			//!< spacing between lines
        float textScale;				//!< scaling of the light font
        float titleScale;				//!< scaling of the bold font

        /// <summary>
        /// Values 1 to 9 select a specific badge. Any other value shows the seal badge, and for
        /// types 2 and 3 it is also formatted into the award line.
        /// </summary>
        int medalID;					//!< ID of awarded achievement
        /// <summary>
        /// 0 and 1 select certificate texts, 2 and 3 select the dropped and played diploma texts,
        /// and anything else selects the completed diploma texts. In the seal branch, values above
        /// 10 and above 20 carry a level package number as an offset.
        /// </summary>
        int type;						//!< type of awarded achievement in terms of corresponding screen style

        /// <summary>
        /// Set by Draw once the slide-in offset is above -0.1, and checked by HandleInput before it
        /// reacts to a touch.
        /// </summary>
        bool visible;					//!< acronym for making screens visible
        /// <summary>
        /// Set when the last touch is released while visible; HandleInput then calls OnCancel.
        /// </summary>
        bool exitScreen;				//!< acronym for exiting this screen

        /// <summary>
        /// Fetched from the game services only in the seal branch when type is above 10, to look up
        /// a package name.
        /// </summary>
        ILevelHandler levelHandler;		//!< interface to levelhandler for loading texts of level package names

        /// <summary>
        /// Y-positions are in the coordinates drawn under ScreenManager.Scale, and the slide offset
        /// is added to each one at draw time.
        /// </summary>
        float titlePositionY;			//!< y-position of the first line of text
        float initialPosition1Y;		//!< y-position of the second line of text
        float initialPosition2Y;		//!< y-position of the third line of text
        float awardPositionY;			//!< y-position of the fourth line of text
        float achievementPosition1Y;	//!< y-position of the fifth line of text
        float achievementPosition2Y;	//!< y-position of the sixth line of text
        float achievementPosition3Y;	//!< y-position of the seventh line of text
        /// <summary>
        /// Top edge of the medal, computed so that the medal's vertical center sits at 500 for
        /// Chinese cultures and at 520 otherwise.
        /// </summary>
        float medalPositionY;			//!< y-position of the medal

        int winSoundID;					//!< winnding fanfare
        /// <summary>
        /// Armed only when type is above zero, and cleared right after the first play so the
        /// fanfare starts once.
        /// </summary>
        bool playSound;					//!< acronym for playing winning fanfare

        /// <summary>
        /// Milliseconds counted down in Update; the fanfare can start only while this is still
        /// positive.
        /// </summary>
        int playSoundTimeOut = 1000;	//!< acronym for timeout for playing winning fanfare after certain amount of time
        #endregion

        #region Initialization
        /// <summary>
        /// Constructor fills in the menu contents.
        /// </summary>
        public AwardPopupScreen(int medalID, int type)
            : base("")
        {
            // As a popup, the screens underneath stay in place and the game remains drawn behind
            // the paper.
            IsPopup = true;
            this.medalID = medalID;
            this.type = type;
            // Keeps this screen out of the saved screen stack, so it is not restored after the app
            // is reactivated.
            this.IsSerializable = false;
        }

        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void Activate(bool instancePreserved)
        {
            // When instancePreserved is true nothing below runs, and all texts, positions and
            // textures keep their earlier values.
            base.Activate(instancePreserved);
            CultureInfo ci = Localization.Culture;
            if (!instancePreserved)
            {
                // Reuses an existing content manager so that reactivation does not create a second
                // one.
                if (content == null)
                {
                    this.content = new ContentManager(ScreenManager.Game.Services, "Content");
                }

                this.backgroundTexture = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "background_award_paper.jpg");
                this.signaturesTexture = content.Load<Texture2D>("graphics/background_award_paper_01");

                // Lowers the song volume to 0.2 while the popup is shown; OnCancel sets it back to
                // 1.0.
                audioPolicy.SetSongVolume(0.2f, 0.05f);
                this.winSoundID = audioPolicy.LoadSound("Matches_award_fanfare");

                this.titleFont = ScreenManager.titleFont;

                // Chinese cultures (names starting with "zh") draw the award line with
                // ScreenManager.Font at full size. All other cultures use the title font at 0.62,
                // matching the other lines.
                this.titleScale = 0.62f;
                if (ci.Name.StartsWith("zh"))
                {
                    this.textFont = ScreenManager.Font;
                    this.textScale = 1.0f;
                }
                else
                {
                    this.textFont = ScreenManager.titleFont;
                    this.textScale = 0.62f;
                }

                // Picks the title and the first two lines. Types 0 and 1 give the same certificate
                // texts.
                switch (type)
                {
                    case 0:
                        this.titleString     = Localization.String_Award_CertificateTitle.ToUpper();
                        this.initialString1  = Localization.String_Award_CertificateLine1.ToUpper();
                        this.initialString2  = Localization.String_Award_CertificateLine2.ToUpper();
                        break;
                    case 1:
                        this.titleString     = Localization.String_Award_CertificateTitle.ToUpper();
                        this.initialString1  = Localization.String_Award_CertificateLine1.ToUpper();
                        this.initialString2  = Localization.String_Award_CertificateLine2.ToUpper();
                        break;
                    case 2:
                        this.titleString     = Localization.String_Award_DiplomaTitle.ToUpper();
                        this.initialString1  = Localization.String_Award_DroppedLine1.ToUpper();
                        this.initialString2  = Localization.String_Award_DroppedLine2.ToUpper();
                        break;
                    case 3:
                        this.titleString     = Localization.String_Award_DiplomaTitle.ToUpper();
                        this.initialString1  = Localization.String_Award_PlayedLine1.ToUpper();
                        this.initialString2  = Localization.String_Award_PlayedLine2.ToUpper();
                        break;
                    default:
                        this.titleString     = Localization.String_Award_DiplomaTitle.ToUpper();
                        this.initialString1  = Localization.String_Award_CompletedLine1.ToUpper();
                        this.initialString2  = Localization.String_Award_CompletedLine2.ToUpper();
                        break;
                }

                // Picks the badge, the award line and the three achievement lines. Values 1 to 9
                // map to fixed badges, and every other value falls through to the seal.
                switch (medalID)
                {
                    case 1:
                        this.medalTexture     = content.Load<Texture2D>("graphics/badge_matches_500");
                        this.awardString           = Localization.String_Award_BadgeBronzeCollapsticks.ToUpper();
                        this.achievementString1    = Localization.String_Award_Collapsticks500Line1.ToUpper();
                        this.achievementString2    = Localization.String_Award_Collapsticks500Line2.ToUpper();
                        this.achievementString3    = Localization.String_Award_Collapsticks500Line3.ToUpper();
                        break;
                    case 2:
                        this.medalTexture     = content.Load<Texture2D>("graphics/badge_matches_1000");
                        this.awardString           = Localization.String_Award_BadgeSilverCollapsticks.ToUpper();
                        this.achievementString1    = Localization.String_Award_Collapsticks1000Line1.ToUpper();
                        this.achievementString2    = Localization.String_Award_Collapsticks1000Line2.ToUpper();
                        this.achievementString3    = Localization.String_Award_Collapsticks1000Line3.ToUpper();
                        break;
                    case 3:
                        this.medalTexture     = content.Load<Texture2D>("graphics/badge_matches_5000");
                        this.awardString           = Localization.String_Award_BadgeGoldenCollapsticks.ToUpper();
                        this.achievementString1    = Localization.String_Award_Collapsticks5000Line1.ToUpper();
                        this.achievementString2    = Localization.String_Award_Collapsticks5000Line2.ToUpper();
                        this.achievementString3    = Localization.String_Award_Collapsticks5000Line3.ToUpper();
                        break;
                    case 4:
                        this.medalTexture     = content.Load<Texture2D>("graphics/badge_games_100");
                        this.awardString           = Localization.String_Award_BadgeDistinguishedService.ToUpper();
                        this.achievementString1    = Localization.String_Award_Service100Line1.ToUpper();
                        this.achievementString2    = Localization.String_Award_Service100Line2.ToUpper();
                        this.achievementString3    = Localization.String_Award_Service100Line3.ToUpper();
                        break;
                    case 5:
                        this.medalTexture     = content.Load<Texture2D>("graphics/badge_games_500");
                        this.awardString           = Localization.String_Award_BadgeImperialService.ToUpper();
                        this.achievementString1    = Localization.String_Award_Service500Line1.ToUpper();
                        this.achievementString2    = Localization.String_Award_Service500Line2.ToUpper();
                        this.achievementString3    = Localization.String_Award_Service500Line3.ToUpper();
                        break;
                    case 6:
                        this.medalTexture     = content.Load<Texture2D>("graphics/badge_games_1000");
                        this.awardString           = Localization.String_Award_BadgeSovereignService.ToUpper();
                        this.achievementString1    = Localization.String_Award_Service1000Line1.ToUpper();
                        this.achievementString2    = Localization.String_Award_Service1000Line2.ToUpper();
                        this.achievementString3    = Localization.String_Award_Service1000Line3.ToUpper();
                        break;
                    case 7:
                        this.medalTexture     = content.Load<Texture2D>("graphics/badge_burned_matches");
                        this.awardString           = Localization.String_Award_BadgeExtinguishedIgnition.ToUpper();
                        this.achievementString1    = Localization.String_Award_Burn100Line1.ToUpper();
                        this.achievementString2    = Localization.String_Award_Burn100Line2.ToUpper();
                        this.achievementString3    = Localization.String_Award_Burn100Line3.ToUpper();
                        break;
                    case 8:
                        this.medalTexture     = content.Load<Texture2D>("graphics/badge_dropped_diamonds");
                        this.awardString           = Localization.String_Award_BadgeRoyalePreciousStone.ToUpper();
                        this.achievementString1    = Localization.String_Award_Diamond100Line1.ToUpper();
                        this.achievementString2    = Localization.String_Award_Diamond100Line2.ToUpper();
                        this.achievementString3    = Localization.String_Award_Diamond100Line3.ToUpper();
                        break;
                    case 9:
                        this.medalTexture     = content.Load<Texture2D>("graphics/badge_persistence");
                        this.awardString           = Localization.String_Award_BadgeGrandmasterPersistence.ToUpper();
                        this.achievementString1    = Localization.String_Award_PersistenceLine1.ToUpper();
                        this.achievementString2    = Localization.String_Award_PersistenceLine2.ToUpper();
                        this.achievementString3    = Localization.String_Award_PersistenceLine3.ToUpper();
                        break;
                    default:
                        this.medalTexture     = content.Load<Texture2D>("graphics/badge_seal");
                        if (ci.Name.StartsWith("zh"))
                        {
                            this.achievementString2    = Localization.String_Award_CertificateLine1.ToUpper();
                        }
                        else
                        {
                            this.achievementString2    = "";
                        }
                        // For types 2 and 3, medalID is the single format argument of the award
                        // line, and the first achievement line is empty.
                        if (type == 2)
                        {
                            this.awardString = string.Format(Localization.String_Award_DroppedLine3.ToUpper(), medalID);
                            this.achievementString1 = "";
                            this.achievementString3 = Localization.String_Award_LineGoodWork.ToUpper();
                        }
                        else if (type == 3)
                        {
                            this.awardString = string.Format(Localization.String_Award_PlayedLine3.ToUpper(), medalID);
                            this.achievementString1 = "";
                            this.achievementString3 = Localization.String_Award_LineTrueHero.ToUpper();
                        }
                        else if (type > 10)
                        {
                            // Package number is type - 20 above 20, else type - 10. For example,
                            // type 23 gives package 3 with the three-LED texts, type 13 gives
                            // package 3 with the one-LED texts, and type 20 gives package 10 with
                            // the one-LED texts.
                            levelHandler = ScreenManager.Game.Services.GetService(typeof(ILevelHandler)) as ILevelHandler;
                            if (type > 20)
                            {
                                this.awardString = levelHandler.packName(type - 20).ToUpper();
                                this.achievementString1 = Localization.String_Award_CompletedLine3ThreeLeds.ToUpper();
                                this.achievementString3 = Localization.String_Award_LineWellDone.ToUpper();
                            }
                            else
                            {
                                this.awardString = levelHandler.packName(type - 10).ToUpper();
                                this.achievementString1 = Localization.String_Award_CompletedLine3OneLed.ToUpper();
                                this.achievementString3 = Localization.String_Award_LineGoForThreeLeds.ToUpper();
                            }
                        }
                        else
                        {
                            // Any other type, including 10 and values at or below 1, blanks every
                            // award line and clears medalTexture.
                            this.medalTexture     = null;
                            this.awardString           = "";
                            this.achievementString1    = "";
                            this.achievementString2    = "";
                            this.achievementString3    = "";
                        }
                        break;
                }

                // The award line is measured with textFont because it is drawn with textFont;
                // every other line uses titleFont.
                this.titleStringCentroid        = this.titleFont.MeasureString(titleString)    / 2;
                this.initialString1Centroid     = this.titleFont.MeasureString(initialString1) / 2;
                this.initialString2Centroid     = this.titleFont.MeasureString(initialString2) / 2;
                this.awardStringCentroid        = this.textFont.MeasureString(awardString)     / 2;
                this.achievementString1Centroid = this.titleFont.MeasureString(achievementString1) / 2;
                this.achievementString2Centroid = this.titleFont.MeasureString(achievementString2) / 2;
                this.achievementString3Centroid = this.titleFont.MeasureString(achievementString3) / 2;

                // Derived from the third line only, so the same spacing applies between all lines
                // whatever their length or content.
                this.textLineSpacing = this.initialString2Centroid.Y * this.titleScale * 2 + 5;

                // Layout is picked per culture and type. Distances between lines follow
                // textLineSpacing, with an extra 10 before and after the award line in most
                // branches, and fixed anchors at 120 for the title and 200 for the first body
                // line.
                if (ci.Name.StartsWith("zh"))
                {
                    if (type == 0 || type == 1)
                    {
                        this.titlePositionY          = 120;
                        this.achievementPosition1Y   = 200;
                        this.achievementPosition2Y   = this.achievementPosition1Y  + this.textLineSpacing;
                        this.achievementPosition3Y   = this.achievementPosition2Y  + this.textLineSpacing;
                        this.initialPosition2Y       = this.achievementPosition3Y + this.textLineSpacing;
                        this.awardPositionY          = this.initialPosition2Y + this.textLineSpacing + 10;
                        this.medalPositionY          = 500 - this.medalTexture.Height / 2;
                        this.initialPosition1Y       = 620;
                    }
                    else if (type == 2 || type == 3)
                    {
                        // For types 2 and 3, the middle achievement line goes to 620 below the
                        // medal, while the first and third achievement lines stack above it.
                        this.titlePositionY          = 120;
                        this.initialPosition1Y       = 200;
                        this.initialPosition2Y       = this.initialPosition1Y    + this.textLineSpacing;
                        this.awardPositionY          = this.initialPosition2Y    + this.textLineSpacing + 10;
                        this.achievementPosition1Y   = this.awardPositionY       + this.textLineSpacing + 10;
                        this.achievementPosition3Y   = this.achievementPosition1Y  + this.textLineSpacing;
                        this.medalPositionY          = 500 - this.medalTexture.Height / 2;
                        this.achievementPosition2Y   = 620;
                    }
                    else
                    {
                        this.titlePositionY          = 120;
                        this.initialPosition1Y       = 200;
                        this.awardPositionY          = this.initialPosition1Y    + this.textLineSpacing + 10;
                        this.initialPosition2Y       = this.awardPositionY       + this.textLineSpacing + 10;
                        this.achievementPosition1Y   = this.initialPosition2Y    + this.textLineSpacing;
                        this.achievementPosition3Y   = this.achievementPosition1Y  + this.textLineSpacing;
                        this.medalPositionY          = 500 - this.medalTexture.Height / 2;
                        this.achievementPosition2Y   = 620;
                    }
                }
                else if (ci.Name.StartsWith("de"))
                {
                    if (type == 2 || type == 3)
                    {
                        this.titlePositionY          = 120;
                        this.initialPosition1Y       = 200;
                        this.awardPositionY          = this.initialPosition1Y + this.textLineSpacing + 10;
                        this.initialPosition2Y       = this.awardPositionY + this.textLineSpacing + 10;
                        this.achievementPosition1Y   = this.initialPosition2Y + this.textLineSpacing + 10;
                        this.achievementPosition2Y   = this.achievementPosition1Y + this.textLineSpacing;
                        this.achievementPosition3Y   = this.achievementPosition2Y + this.textLineSpacing;
                        this.medalPositionY          = 520 - this.medalTexture.Height / 2;
                    }
                    else if (type >= 10)
                    {
                        this.titlePositionY          = 120;
                        this.initialPosition1Y       = 200;
                        this.awardPositionY          = this.initialPosition1Y + this.textLineSpacing + 10;
                        this.achievementPosition1Y   = this.awardPositionY + this.textLineSpacing + 10;
                        this.initialPosition2Y       = this.achievementPosition1Y + this.textLineSpacing;
                        this.achievementPosition2Y   = this.initialPosition2Y + this.textLineSpacing;
                        this.achievementPosition3Y   = this.achievementPosition2Y + this.textLineSpacing;
                        this.medalPositionY          = 520 - this.medalTexture.Height / 2;
                    }
                    else
                    {
                        this.titlePositionY          = 120;
                        this.initialPosition1Y       = 200;
                        this.initialPosition2Y       = this.initialPosition1Y + this.textLineSpacing;
                        this.awardPositionY          = this.initialPosition2Y + this.textLineSpacing + 10;
                        this.achievementPosition1Y   = this.awardPositionY + this.textLineSpacing + 10;
                        this.achievementPosition2Y   = this.achievementPosition1Y + this.textLineSpacing;
                        this.achievementPosition3Y   = this.achievementPosition2Y + this.textLineSpacing;
                        this.medalPositionY          = 520 - this.medalTexture.Height / 2;
                    }
                }
                else 
                {
                    // Default order from top to bottom. With spacing 36 the lines fall at 120,
                    // 200, 236, 282, 328, 364 and 400.
                    this.titlePositionY          = 120;
                    this.initialPosition1Y       = 200;
                    this.initialPosition2Y       = this.initialPosition1Y + this.textLineSpacing;
                    this.awardPositionY          = this.initialPosition2Y + this.textLineSpacing + 10;
                    this.achievementPosition1Y   = this.awardPositionY + this.textLineSpacing + 10;
                    this.achievementPosition2Y   = this.achievementPosition1Y + this.textLineSpacing;
                    this.achievementPosition3Y   = this.achievementPosition2Y + this.textLineSpacing;
                    this.medalPositionY          = 520 - this.medalTexture.Height / 2;
                }

                // Only types above zero arm the fanfare and call updateHighscores(0, 0, 0) on the
                // level handler service.
                if (type > 0)
                {
                    playSound = true;
                    ILevelHandler scoreHandler = ScreenManager.Game.Services.GetService(typeof(ILevelHandler)) as ILevelHandler;
                    scoreHandler.updateHighscores(0, 0, 0);
                }
            }
        }
        #endregion

        /// <summary>
        /// Responds to the user pressing the back button.
        /// </summary>
        protected override void OnCancel()
        {
            // Restores the song volume lowered in Activate before the screen leaves.
            audioPolicy.SetSongVolume(1.0f, 0.05f);
            this.ExitScreen();
            base.OnCancel();
        }

        /// <summary>
        /// Unloads content associated with the screen
        /// </summary>
        public override void Unload()
        {
            // The background is not owned by content, so it is disposed here; content.Unload
            // releases the badge and signatures textures.
            this.backgroundTexture.Dispose();
            this.content.Unload();
            base.Unload();
        }

        /// <summary>
        /// Updates the menu screen.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // caution on cancel of winning screen, due to long impact and winning sound!
            if (playSoundTimeOut > 0)
            {
                // Subtracts only the milliseconds part of the frame time. At about 16 ms per
                // frame, the window stays open for around 62 frames.
                playSoundTimeOut -= gameTime.ElapsedGameTime.Milliseconds;
                if (playSound)
                {
                    // Runs on the first Update while armed, then playSound is cleared so the call
                    // is not repeated.
                    audioPolicy.PlaySound(winSoundID, 1.0f, 0.0f, true, false);
                    playSound = false;
                }
            }
        }

        /// <summary>
        /// Closes the screen once the screen is fully visible and the last touch is released.
        /// </summary>
        public override void HandleInput(GameTime gameTime, InputState input)
        {
            // Only the last entry of the touch collection is checked, and the screen exits when
            // that touch is released, not when it is pressed.
            if (this.visible && input.TouchState.Count > 0)
            {
                int lastTouch = input.TouchState.Count - 1;
                if (input.TouchState[lastTouch].State == TouchLocationState.Released)
                {
                    this.exitScreen = true;
                }
            }

            if (this.exitScreen)
            {
                OnCancel();
            }

            base.HandleInput(gameTime, input);
        }

        /// <summary>
        /// Draws the screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice device = ScreenManager.GraphicsDevice;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // The offset is -200 * TransitionPosition squared. A position of 0.5 gives -50, and a
            // fully shown screen (position 0) gives 0.
            float slideOffsetY = (float)Math.Pow(this.TransitionPosition, 2);
            slideOffsetY *= -200.0f;
            // The screen counts as visible once the offset passes -0.1, which happens when
            // TransitionPosition drops below about 0.022.
            if (slideOffsetY > -0.1)
            {
                this.visible = true;
            }

            // The background uses its own batch without ScreenManager.Scale and is stretched to
            // the viewport. The offset is therefore converted from the 800-unit layout to pixels;
            // for example, -50 on a 1600-pixel-tall viewport becomes -100.
            this.ScreenManager.SpriteBatch_back.Begin();
            this.ScreenManager.SpriteBatch_back.Draw(
                this.backgroundTexture,
                new Rectangle(0, (int)(slideOffsetY / 800f * ScreenManager.GraphicsDevice.Viewport.Height), ScreenManager.GraphicsDevice.Viewport.Width, ScreenManager.GraphicsDevice.Viewport.Height),
                new Rectangle(0, 0, this.backgroundTexture.Bounds.Width, this.backgroundTexture.Bounds.Height),
                Color.White * this.TransitionAlpha,
                0.0f,
                Vector2.Zero,
                SpriteEffects.None,
                1.0f
                );
            this.ScreenManager.SpriteBatch_back.End();

            // Everything from here on is drawn in layout coordinates that are transformed by
            // ScreenManager.Scale.
            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, ScreenManager.Scale);
            // Because 0.78125 equals 1 / 1.28, half the scaled width is Width / 2.56, so x = 240 -
            // Width / 2.56 centers the signatures on 240.
            spriteBatch.Draw(
                this.signaturesTexture,
                    new Vector2((240 - this.signaturesTexture.Width / 2.56f),
                    650 + slideOffsetY),
                    new Rectangle(0, 0, this.signaturesTexture.Bounds.Width, this.signaturesTexture.Bounds.Height),
                    Color.White * this.TransitionAlpha,
                    0.0f,
                    Vector2.Zero,
                    0.78125f,
                    SpriteEffects.None,
                    1.0f
                    );

            // The title is drawn at scale 1.0, while the other titleFont lines use titleScale.
            spriteBatch.DrawString(this.titleFont, titleString, new Vector2(240, this.titlePositionY + slideOffsetY),
                                new Color(214, 133, 85) * TransitionAlpha, 0, titleStringCentroid, 1.0f, SpriteEffects.None, 0);
            spriteBatch.DrawString(this.titleFont, initialString1,    new Vector2(240, this.initialPosition1Y + slideOffsetY),
                                   new Color(214, 133, 85) * TransitionAlpha, 0, initialString1Centroid,    this.titleScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(this.titleFont, initialString2,    new Vector2(240, this.initialPosition2Y + slideOffsetY),
                                   new Color(214, 133, 85) * TransitionAlpha, 0, initialString2Centroid,    this.titleScale, SpriteEffects.None, 0);
            // The award line is the only one drawn in the darker color and with textFont at
            // textScale.
            spriteBatch.DrawString(textFont, awardString,             new Vector2(240, this.awardPositionY + slideOffsetY),
                                   new Color(106, 85, 35) * TransitionAlpha, 0, awardStringCentroid,             this.textScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(this.titleFont, achievementString1,new Vector2(240, this.achievementPosition1Y + slideOffsetY),
                                   new Color(214, 133, 85) * TransitionAlpha, 0, achievementString1Centroid,this.titleScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(this.titleFont, achievementString2,new Vector2(240, this.achievementPosition2Y + slideOffsetY),
                                   new Color(214, 133, 85) * TransitionAlpha, 0, achievementString2Centroid,this.titleScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(this.titleFont, achievementString3,new Vector2(240, this.achievementPosition3Y + slideOffsetY),
								   new Color(214, 133, 85) * TransitionAlpha, 0, achievementString3Centroid,this.titleScale, SpriteEffects.None, 0);
            // The medal is centered on x = 240 using integer half-width, and is drawn without an
            // origin, so medalPositionY is its top edge.
            spriteBatch.Draw(this.medalTexture, new Vector2(240 - this.medalTexture.Width / 2, this.medalPositionY + slideOffsetY),
                             Color.White * this.TransitionAlpha);
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
