/*
 * Runs one level of a physics puzzle in which the player clears matches by boxing them, either by
 * dragging them onto a matchbox or by flicking them, or by letting them fall off the bottom of the
 * screen. Activate loads the shared textures and the set for the level's pack, fetches the level
 * and score list from the ILevelHandler service, then calls initializeLevel, which builds a fresh
 * Farseer World and initialises every floor, object, match and diamond in it; Reset clears those
 * and calls initializeLevel again. Each frame, Update steps the world, runs the per-pack effects
 * and counts matches that fall below Y 880. HandleInput selects, drags and boxes matches from the
 * last touch point, and Draw renders the background, the level, the drop counter and the tutorial
 * text. The counters removedMatches, droppedMatches, burnedMatches and flickedMatchesCount are
 * shared by all of these and the animation callbacks, and they decide when the level ends and
 * which tutorial message shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using GameStateManagement;
using Color = Microsoft.Xna.Framework.Color;

namespace MatchRemoveGame2NameSpace
{
    /// <summary>
    /// Derives from GameScreen, so the screen manager calls Activate, Update, HandleInput, Draw and
    /// Unload on it; popups, pause and result screens are pushed on top of it with
    /// ScreenManager.AddScreen.
    /// </summary>
    class GameplayScreen : GameScreen
    {
        /// <summary>
        /// Created on the first Activate with root "Content" and reused after that; Unload releases
        /// everything it loaded.
        /// </summary>
        ContentManager content;
        /// <summary>
        /// Static, so there is one copy of these fonts and textures for the whole process: each
        /// Activate overwrites them, and any code can read them without holding a reference to this
        /// screen.
        /// </summary>
        public static SpriteFont gameFont, numberFont;
        public static Texture2D matchNormalTexture, matchSelectedTexture, matchShadowTexture, diamondTexture, diamondBlingTexture,
                                diamondShadowTexture, floorTexture;
        /// <summary>
        /// The constructor allocates these arrays with fixed lengths. objectTexture and
        /// objectShadowTexture are indexed by a static object's type number, so each pack fills
        /// only the slots its own objects use and the other slots stay null.
        /// </summary>
        public static Texture2D[] objectTexture, objectShadowTexture, movingObjectTexture, snailTexture, burnTexture, uu_buttonTexture,
                                diceTexture, awardTexture;
        public static Texture2D slimeTexture, movingObjectShadowTexture, matchBoxTexture, matchBoxInsideTexture,
                    matchBoxShadowTexture, matchBoxInsideShadowTexture, matchBoxInsideShadowSmallTexture;
        /// <summary>
        /// displayShadowTexture, backgroundTexture and, in pack 4, both foreground filters are
        /// loaded through Global.LoadTextureStream and disposed by hand in Unload; the remaining
        /// textures here come from the ContentManager.
        /// </summary>
        Texture2D backgroundTexture, backgroundTexture2, backgroundTexture3, displayShadowTexture, foregroundTexture, foregroundTexture2,
                    instructionTexture, counterTopTexture, counterGreenTexture, counterLightTexture, counterTexture, lightOnTexture, lightOffTexture,
                    gaugeTexture, gaugeShadowTexture;
        public static Texture2D arrowTexture;
        /// <summary>
        /// Pack 3 uses the first instance for the explosion; pack 4 uses both for the two looping
        /// radiation alarms. Unload stops them, disposes them and sets them to null.
        /// </summary>
        public SoundEffectInstance specialSoundInstance, specialSoundInstance2;
        /// <summary>
        /// Shared generator, created in Activate; it drives the pin rotations, dice faces, pack 4
        /// button blinking, explosion pan, flick arcs and matchBox.AddMatch.
        /// </summary>
        public static Random random;
        public ILevelHandler levelHandler;
        public IAudioPolicy audioPolicy;
        /// <summary>
        /// Stays -1 until Activate loads the pack's song; creditExit and purchaseExit replay it by
        /// this id.
        /// </summary>
        int songID = -1;
        public Screens.GamePlayScreen.Level level;
        /// <summary>
        /// Set in initializeLevel; flicked matches fly to points computed from this position and
        /// rotation.
        /// </summary>
        Vector2 matchBoxPosition = Vector2.Zero;
        float matchBoxRotation;
        /// <summary>
        /// Either +1 or -1: the direction in which the pack 4 filter alpha uu_foreground is moving.
        /// </summary>
        int uu_direction = 1, counterPosition;
        public static World world;

        /// <summary>
        /// Per-attempt tallies, reset in initializeLevel. matchesToDrop starts at
        /// level.bronzeTarget and counts down with each dropped match; once it reaches zero,
        /// further drops go into bonusDrops. scorechanged is a short offset (25, then 5, then 0)
        /// that rolls the counter digits after a drop.
        /// </summary>
        int removedMatches, burnedMatches, droppedMatches, numberOfMatches, matchesToDrop, bonusDrops, numberOfFloors,
            numberOfObjects, numberOfMovingObjects, score, highScore, scorechanged;
        /// <summary>
        /// The match under the finger, or null. While it is held, Draw paints an extra sprite at
        /// selectedObjectPosition (the finger point) with selectedObjectRotation (the match's
        /// rotation when it was picked up).
        /// </summary>
        Screens.GamePlayScreen.Match selectedMatch;
        Vector2 selectedObjectPosition;
        float selectedObjectRotation;
        /// <summary>
        /// prepareFlickedCountdown is -1 when idle and 1 right after the box is pressed; Update
        /// subtracts elapsed milliseconds and flicks every match once it goes below zero.
        /// flickedMatchesCount is the number of matches still in flight, and the level cannot end
        /// while it is non-zero.
        /// </summary>
        int prepareFlickedCountdown, flickedMatchesCount;

        /// <summary>
        /// Public so the result, pause and purchase screens built from this screen can be handed
        /// the current pack and level; packLevel is packNum * 100 + levelNum.
        /// </summary>
        public int levelNum, packNum;
        int packLevel;
        /// <summary>
        /// pauseAlpha runs from 0 to 1 while a screen covers this one. gaugeRotation is the pack 4
        /// needle angle in radians; it starts at -0.9, and values above 0.95 fail the level.
        /// </summary>
        float pauseAlpha, gaugeRotation;
        /// <summary>
        /// arrowAnim scrolls the source window of the tutorial arrow. slowMotion divides the
        /// physics step and is set to 1 in initializeLevel.
        /// </summary>
        int arrowAnim, slowMotion;
        /// <summary>
        /// Set by the pack 3 explosion cycle in Update and read by Draw to jitter the view.
        /// </summary>
        bool shaking = false;
        /// <summary>
        /// elapsedMilliSeconds drives the pack 4 gauge. elapsedSpecialMillis drives the pack 3
        /// explosion cycle and is pushed negative after each blast.
        /// </summary>
        int elapsedMilliSeconds, elapsedSpecialMillis;
        /// <summary>
        /// Upper limit on frame rate used to cap the physics step at 1 / refreshRate seconds; it is
        /// 60, or 30 in pack 6 level 17.
        /// </summary>
        float refreshRate;
        MatchBox matchBox;
        Vector2 instructionArrowPosition = Vector2.Zero, instructionCoordinates = Vector2.Zero;
        Vector2 instructionSize = new Vector2(480, 0);
        /// <summary>
        /// Alpha of the pack 4 warning filter; it stays 0 until the gauge passes 0.3 and then
        /// pulses between about 0.44 and 0.95.
        /// </summary>
        float uu_foreground;
        /// <summary>
        /// instructionTimer counts down in milliseconds in Update. instructionState is 0 for no
        /// tutorial message, or 1 to 11 for one of them, and InstructionsDraw recomputes it every
        /// frame.
        /// </summary>
        int instructionTimer = 0, instructionState = 0;
        /// <summary>
        /// One fade alpha per tutorial state, index = state - 1, each clamped to 0..0.8.
        /// </summary>
        float[] instructionAlpha = new float[11];

        LevelScoreList scoreList;
        /// <summary>
        /// showAward holds an award id queued during initializeLevel; Update shows it on its next
        /// call and clears it. Values above 10 are raw play counts, not ids.
        /// </summary>
        int showAward = 0, pointSoundID, boxedSoundID;
        /// <summary>
        /// Recomputed in every Update: true when any match, or any diamond outside level 618, is
        /// awake. Draw pulses the hint glow only while it is false.
        /// </summary>
        public static bool dynamicObjectsAwake = false;
        /// <summary>
        /// 0 means no hint. Otherwise it is the type number of the match the hint asks for next; it
        /// advances by one each time a match of that type is boxed.
        /// </summary>
        public static int showHint = 0;
        /// <summary>
        /// Green and blue channel of the hint tint, falling by 2 per frame from 200 to below 100
        /// and then wrapping back to 200.
        /// </summary>
        int hintGlow = 200;
        /// <summary>
        /// Viewport height / 1024, used to size the backgrounds and pack overlays; Draw has a local
        /// Matrix of the same name and refers to this one as this.scale.
        /// </summary>
        float scale;

        /// <summary>
        /// Start or Back on a gamepad, or Escape on a keyboard, opens the pause screen.
        /// </summary>
        InputAction pauseAction;
        private Matrix _view;
        private Vector2 _cameraPosition;
        private Vector2 _screenCenter;

        #region Initialization
        /// <summary>
        /// Stores the level and pack and builds packLevel, e.g. pack 4 level 12 gives 412, which is
        /// the form used by the level-specific checks. It also reallocates the static texture
        /// arrays, so Activate fills fresh arrays for each new screen.
        /// </summary>
        public GameplayScreen(int levelPack, int gameLevel)
        {
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            // Adds Flick to the enabled gestures so that input.Gestures carries the flick samples
            // HandleInput turns into fast flicks.
            EnabledGestures |= GestureType.Flick;
            pauseAction = new InputAction(new Buttons [] { Buttons.Start, Buttons.Back}, new Keys[] { Keys.Escape }, true);
            levelNum = gameLevel;
            packNum = levelPack;
            packLevel = packNum * 100 + levelNum;
            // Eleven slots cover object types 0 to 10; type 10 is the die, type 7 the pack 4
            // buttons.
            objectTexture = new Texture2D[11];
            objectShadowTexture = new Texture2D[11];
            movingObjectTexture = new Texture2D[10];
            snailTexture = new Texture2D[6];
            burnTexture = new Texture2D[36];
            awardTexture = new Texture2D[10];
            diceTexture = new Texture2D[6];
        }

        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void Activate(bool instancePreserved)
        {
            // When instancePreserved is true, all loading is skipped and songString stays null, so
            // a preserved screen also does not restart its music. Otherwise the shared assets load
            // first, then the pack's own set in the switch, and then the level, with
            // initializeLevel last.
            string songString= null;
            if (!instancePreserved)
            {
                // Reuses an existing ContentManager, so a repeated Activate without an Unload in
                // between keeps loading into the same one.
                if (content == null)
                    content = new ContentManager(ScreenManager.Game.Services, "Content");
                // The sound ids returned by LoadSound are what PlaySound later receives in Update
                // and the flick callback.
                audioPolicy = ScreenManager.Game.Services.GetService(typeof(IAudioPolicy)) as IAudioPolicy;
                pointSoundID = audioPolicy.LoadSound("Matches_plus_one");
                boxedSoundID = audioPolicy.LoadSound("Matches_matchbox");
                _view = Matrix.Identity;
                _cameraPosition = Vector2.Zero;
                // Half the viewport in pixels.
                _screenCenter = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width / 2f, ScreenManager.GraphicsDevice.Viewport.Height / 2f);

                gameFont = ScreenManager.Font;
                matchNormalTexture = content.Load<Texture2D>("graphics/match_normal");
                matchSelectedTexture = content.Load<Texture2D>("graphics/match_selected");
                matchShadowTexture = content.Load<Texture2D>("graphics/match_shadow");
                counterTopTexture = content.Load<Texture2D>("graphics/reset_button");
                counterGreenTexture = content.Load<Texture2D>("graphics/reset_light_green");
                counterLightTexture = content.Load<Texture2D>("graphics/reset_light");
                counterTexture = content.Load<Texture2D>("graphics/counter_numbers");
                lightOnTexture = content.Load<Texture2D>("graphics/green_light_on");
                lightOffTexture = content.Load<Texture2D>("graphics/green_light_off");
                matchBoxShadowTexture = content.Load<Texture2D>("graphics/matchbox_shadow");
                matchBoxInsideTexture = content.Load<Texture2D>("graphics/matchbox_inside");
                matchBoxInsideShadowTexture = content.Load<Texture2D>("graphics/matchbox_inside_shadow");
                matchBoxInsideShadowSmallTexture = content.Load<Texture2D>("graphics/matchbox_inside_shadow_small");
                displayShadowTexture = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "display_shadow.png");

                // Pads the frame number to two digits: i = 7 gives "07" and the asset
                // "graphics/burning/burn_0007", stored in slot 6, so slots 0 to 35 hold frames 1
                // to 36 in order.
                for (int i = 1; i <= 36; i++)
                {
                    string frameNumber = i.ToString().PadLeft(2, '0');
                    burnTexture[i-1] = content.Load<Texture2D>("graphics/burning/burn_00" + frameNumber);
                }
                // Same padding: i = 10 gives "graphics/award/points_frame_010" in slot 9.
                for (int i = 1; i <= 10; i++)
                {
                    string frameNumber = i.ToString().PadLeft(2, '0');
                    awardTexture[i-1] = content.Load<Texture2D>("graphics/award/points_frame_0" + frameNumber);
                }

                // For an 800-pixel-high viewport this is 0.78125, so the backgrounds below are
                // loaded at 600 x 800 instead of 768 x 1024.
                scale = (ScreenManager.Game.GraphicsDevice.Viewport.Height / 1024f);
                // Each pack loads its song, matchbox, floor, background and the object textures in
                // the slots its levels use; a packNum outside 1 to 6 matches no case and leaves
                // songString null.
                switch (packNum)
                {
                    case 1:
                        songString = "Matches_gameplay_background_office";
                        matchBoxTexture = content.Load<Texture2D>("graphics/matchbox");
                        floorTexture = content.Load<Texture2D>("graphics/floor");
                        backgroundTexture = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "background_game.jpg", (int)(scale * 768), (int)(scale * 1024));

                        objectTexture[0] = content.Load<Texture2D>("graphics/eraser");
                        objectShadowTexture[0] = content.Load<Texture2D>("graphics/eraser_shadow");
                        objectTexture[1] = content.Load<Texture2D>("graphics/pencil");
                        objectShadowTexture[1] = content.Load<Texture2D>("graphics/pencil_shadow");
                        objectTexture[2] = content.Load<Texture2D>("graphics/pin");
                        // The arrow is loaded only in pack 1, the only pack whose levels show the
                        // tutorial arrows.
                        arrowTexture = content.Load<Texture2D>("graphics/arrow");
                        break;
                    case 2:
                        songString = "Matches_gameplay_background_lab";
                        matchBoxTexture = content.Load<Texture2D>("graphics/matchbox_lazy_lab");
                        floorTexture = content.Load<Texture2D>("graphics/floor_white");
                        backgroundTexture = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "background_game_lazy_lab.jpg", (int)(scale * 768), (int)(scale * 1024));

                        objectTexture[3] = content.Load<Texture2D>("graphics/test_tube_red");
                        objectTexture[4] = content.Load<Texture2D>("graphics/test_tube_cyan");
                        objectShadowTexture[3] = content.Load<Texture2D>("graphics/test_tube_shadow");
                        // Both test tube colours share one shadow texture.
                        objectShadowTexture[4] = objectShadowTexture[3];
                        objectTexture[5] = content.Load<Texture2D>("graphics/chemical");
                        break;
                    case 3:
                        songString = "Matches_gameplay_background_sergeant";
                        matchBoxTexture = content.Load<Texture2D>("graphics/matchbox_staff_sgt");
                        floorTexture = content.Load<Texture2D>("graphics/floor_fuse");
                        backgroundTexture = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "background_game_staff_sgt.jpg", (int)(scale * 768), (int)(scale * 1024));
                        backgroundTexture2 = content.Load<Texture2D>("graphics/background_game_staff_sgt_01");
                        backgroundTexture3 = content.Load<Texture2D>("graphics/background_game_staff_sgt_02");

                        movingObjectShadowTexture = content.Load<Texture2D>("graphics/pistol_bullet_shadow");
                        movingObjectTexture[0] = content.Load<Texture2D>("graphics/pistol_bullet");
                        movingObjectTexture[1] = content.Load<Texture2D>("graphics/pistol_bullet");
                        movingObjectTexture[2] = content.Load<Texture2D>("graphics/pistol_bullet");
                        // Packs 3 and 5 put their own texture into slot 2, and initializeLevel
                        // randomises the rotation of type 2 objects only in these two packs.
                        objectTexture[2] = content.Load<Texture2D>("graphics/5th_army_button");
                        objectShadowTexture[2] = content.Load<Texture2D>("graphics/5th_army_button_shadow");
                        int soundIndex = audioPolicy.LoadSound("Matches_explosion");
                        // The explosion instance is created only if none exists yet; Unload
                        // disposes it and sets it back to null.
                        if (specialSoundInstance == null)
                            specialSoundInstance = audioPolicy.CreateSoundInstance(soundIndex);
                        break;
                    case 4:
                        songString = "Matches_gameplay_background_uranium";
                        matchBoxTexture = content.Load<Texture2D>("graphics/matchbox_uranium_ut");
                        floorTexture = content.Load<Texture2D>("graphics/floor_wire");
                        backgroundTexture = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "background_game_uranium_ut.jpg", (int)(scale * 768), (int)(scale * 1024));
                        backgroundTexture2 = content.Load<Texture2D>("graphics/background_game_uranium_ut_01");

                        numberFont = content.Load<SpriteFont>("button");
                        int soundIndex1 = audioPolicy.LoadSound("Matches_radiation_warning");
                        int soundIndex2 = audioPolicy.LoadSound("Matches_radiation_emergency");
                        specialSoundInstance = audioPolicy.CreateSoundInstance(soundIndex1);
                        specialSoundInstance2 = audioPolicy.CreateSoundInstance(soundIndex2);
                        // Both alarms loop until Update or stopSpecialSounds stops them.
                        specialSoundInstance.IsLooped = true;
                        specialSoundInstance2.IsLooped = true;

                        objectTexture[6] = content.Load<Texture2D>("graphics/cigaret_stub");
                        objectShadowTexture[6] = content.Load<Texture2D>("graphics/cigaret_stub_shadow");
                        // The four button colours are passed as a whole array to every pack 4
                        // button object in initializeLevel.
                        uu_buttonTexture = new Texture2D[4];
                        uu_buttonTexture[0] = content.Load<Texture2D>("graphics/uranium_ut_button_white");
                        uu_buttonTexture[1] = content.Load<Texture2D>("graphics/uranium_ut_button_green");
                        uu_buttonTexture[2] = content.Load<Texture2D>("graphics/uranium_ut_button_yellow");
                        uu_buttonTexture[3] = content.Load<Texture2D>("graphics/uranium_ut_button_red");
                        gaugeTexture = content.Load<Texture2D>("graphics/gauge_needle");
                        gaugeShadowTexture = content.Load<Texture2D>("graphics/gauge_needle_shadow");
                        // These two filters come from Global.LoadTextureStream, which is why
                        // Unload disposes them in pack 4.
                        foregroundTexture = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "filter_black.png");
                        foregroundTexture2 = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "filter_red.png");
                        break;
                    case 5:
                        songString = "Matches_gameplay_background_forest";
                        matchBoxTexture = content.Load<Texture2D>("graphics/matchbox_forest");
                        floorTexture = content.Load<Texture2D>("graphics/floor_stick");
                        backgroundTexture = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "background_game_forest.jpg", (int)(scale * 768), (int)(scale * 1024));
                        // In pack 5 the foreground is a content texture drawn over the playfield,
                        // except in level 14.
                        foregroundTexture = content.Load<Texture2D>("graphics/leaves");

                        objectTexture[2] = content.Load<Texture2D>("graphics/forest_sapling");
                        objectShadowTexture[2] = content.Load<Texture2D>("graphics/forest_sapling_shadow");
                        movingObjectShadowTexture = content.Load<Texture2D>("graphics/bug/bug_shadow");
                        movingObjectTexture[0] = content.Load<Texture2D>("graphics/bug/bug_frame_001");
                        movingObjectTexture[1] = content.Load<Texture2D>("graphics/bug/bug_frame_002");
                        movingObjectTexture[2] = content.Load<Texture2D>("graphics/bug/bug_frame_003");
                        movingObjectTexture[3] = content.Load<Texture2D>("graphics/bug/bug_frame_004");
                        movingObjectTexture[4] = content.Load<Texture2D>("graphics/bug/bug_frame_005");
                        movingObjectTexture[5] = content.Load<Texture2D>("graphics/bug/bug_frame_006");
                        movingObjectTexture[6] = content.Load<Texture2D>("graphics/bug/bug_frame_007");
                        movingObjectTexture[7] = content.Load<Texture2D>("graphics/bug/bug_frame_008");
                        // Ten bug frames: eight frames in sequence and two variants of the fourth.
                        movingObjectTexture[8] = content.Load<Texture2D>("graphics/bug/bug_frame_004_p1");
                        movingObjectTexture[9] = content.Load<Texture2D>("graphics/bug/bug_frame_004_p2");
                        snailTexture[0] = content.Load<Texture2D>("graphics/snail/snail_frame_001");
                        snailTexture[1] = content.Load<Texture2D>("graphics/snail/snail_frame_002");
                        snailTexture[2] = content.Load<Texture2D>("graphics/snail/snail_frame_003");
                        snailTexture[3] = content.Load<Texture2D>("graphics/snail/snail_frame_004");
                        snailTexture[4] = content.Load<Texture2D>("graphics/snail/snail_frame_005");
                        snailTexture[5] = content.Load<Texture2D>("graphics/snail/snail_frame_006");
                        slimeTexture = content.Load<Texture2D>("graphics/snail/slime_track");
                        break;
                    case 6:
                        songString = "Matches_gameplay_background_royale";
                        matchBoxTexture = content.Load<Texture2D>("graphics/matchbox_royale");
                        floorTexture = content.Load<Texture2D>("graphics/floor_royal");
                        backgroundTexture = Global.LoadTextureStream(ScreenManager.Game.GraphicsDevice, "background_game_royale.jpg", (int)(scale * 768), (int)(scale * 1024));
                        backgroundTexture2 = content.Load<Texture2D>("graphics/background_game_royale_01");

                        objectTexture[8] = content.Load<Texture2D>("graphics/token_blue");
                        objectShadowTexture[8] = content.Load<Texture2D>("graphics/token_shadow");
                        objectTexture[9] = content.Load<Texture2D>("graphics/token_yellow");
                        objectShadowTexture[9] = content.Load<Texture2D>("graphics/token_shadow");
                        diamondTexture = content.Load<Texture2D>("graphics/diamond");
                        diamondShadowTexture = content.Load<Texture2D>("graphics/diamond_shadow");
                        diamondBlingTexture = content.Load<Texture2D>("graphics/diamond_bling");
                        for (int i = 1; i <= 6; i++)
                        {
                            diceTexture[i-1] = content.Load<Texture2D>("graphics/dice_" + i);
                        }
                        // Placeholder face for the die slot; initializeLevel swaps in a random
                        // face before each die object is initialised.
                        objectTexture[10] = diceTexture[4];
                        objectShadowTexture[10] = content.Load<Texture2D>("graphics/dice_shadow");
                        break;
                }                
                // Marks the first tutorial level; InstructionsDraw recomputes instructionState on
                // every frame.
                if (levelNum==1 && packNum == 1)
                    instructionState = 1;

                random = new Random();
                // The level handler supplies the level data, the score list, play counts and saved
                // scores.
                levelHandler = ScreenManager.Game.Services.GetService(typeof(ILevelHandler)) as ILevelHandler;
                level = levelHandler.loadLevel(packNum, levelNum);
                level.timer += 1500; // increase timer with the 1.5 second non-informative part.
                
                scoreList = levelHandler.getScoreList();
                // An empty list lets every foreach over diamonds run when a level defines none.
                if (level.diamonds == null)
                    level.diamonds = new List<Screens.GamePlayScreen.Diamond>();
                // The game clock is reset after the long load, so the first Update does not
                // receive the whole loading time as one elapsed frame.
                initializeLevel();
                ScreenManager.Game.ResetElapsedTime();
            }
            if (songString != null)
            {
                // The song is played with a true first flag; the meaning of the flags is defined
                // by IAudioPolicy.
                songID = audioPolicy.LoadSong(songString);
                audioPolicy.PlaySong(songID, true, false);
            }
        }
        #endregion

        /// <summary>
        /// Sets the static hint target; initializeLevel passes showHint &gt; 0 to each match, so a
        /// new hint affects the match visuals only from the next initialisation or Reset.
        /// </summary>
        public void setHint(int hint)
        {
            showHint = hint;
        }

        public override void Deactivate()
        {
            base.Deactivate();
        }

        public override void Unload()
        {
            // Moving objects are freed before the content they draw with is unloaded below.
            for (int i = 0; i < numberOfMovingObjects; i++)
            {
                level.movingObjects[i].FreeObject();
            }
            // Stopped before disposal so a playing alarm or explosion does not keep sounding.
            if (specialSoundInstance != null)
            {
                specialSoundInstance.Stop();
                audioPolicy.DisposeSoundInstance(specialSoundInstance);
                specialSoundInstance = null;
            }
            if (specialSoundInstance2 != null)
            {
                specialSoundInstance2.Stop();
                audioPolicy.DisposeSoundInstance(specialSoundInstance2);
                specialSoundInstance2 = null;
            }
            if (backgroundTexture != null)
            {
                backgroundTexture.Dispose();
                backgroundTexture = null;
            }
            if (displayShadowTexture != null)
            {
                displayShadowTexture.Dispose();
                displayShadowTexture = null;
            }
            // In pack 4 both filters came from Global.LoadTextureStream; in pack 5
            // foregroundTexture comes from content, which content.Unload covers.
            if (packNum == 4)
            {
                foregroundTexture.Dispose();
                foregroundTexture2.Dispose();
            }
            // Restore the default frame rate in case a 30 fps level changed it.
            refreshRate = 60f;
            ScreenManager.Game.TargetElapsedTime = (ScreenManager.Game as MatchRemoveGame2).defaultTimeSpan;
            // Runs after the by-hand disposals, and base.Unload runs last.
            content.Unload();
            base.Unload();
        }

        /// <summary>
        /// Restarts the current level in place; the hint argument turns the hint on at step 1 or
        /// clears it before the matches are rebuilt.
        /// </summary>
        public void Reset(bool hint)
        {
            matchBox.EmptyBox();
            if (hint)
                showHint = 1;
            else
                showHint = 0;
            // initializeLevel appends 27 pack 4 buttons after the numberOfObjects level objects,
            // and numberOfObjects still holds that earlier count, so this removes exactly the
            // buttons and the next initializeLevel does not add a second set.
            if (packNum == 4 && (level.objects.Count > 26))
            {
                level.objects.RemoveRange(numberOfObjects, 27);
            }
            // Remove is called on every match and diamond before initializeLevel creates a new
            // World and re-initialises them.
            foreach (Screens.GamePlayScreen.Match match in level.matches)
                match.Remove();
            foreach (Screens.GamePlayScreen.Diamond diamond in level.diamonds)
                diamond.Remove();
            initializeLevel();
        }

        /// <summary>
        /// Builds one attempt: it caches the list counts, resets the timers and effects, creates a
        /// new World, initialises floors, objects, moving objects, matches and diamonds in that
        /// order, resets the score and queues any play-count award. Activate and Reset call it.
        /// </summary>
        public void initializeLevel()
        {
            // The object count is taken before the pack 4 buttons are appended, so numberOfObjects
            // excludes them and the buttons sit at indexes numberOfObjects to numberOfObjects +
            // 26.
            numberOfMatches = level.matches.Count;
            numberOfFloors = level.floors.Count;
            numberOfObjects = level.objects.Count;
            numberOfMovingObjects = level.movingObjects.Count;
            // The needle starts at -0.9 rad; in pack 4, Update moves it towards +0.9 as the level
            // timer runs out.
            gaugeRotation = -0.9f;
            arrowAnim = 66;
            slowMotion = 1;
            elapsedMilliSeconds = 0;
            elapsedSpecialMillis = 0;
            uu_foreground = 0.0f;
            counterPosition = -500;

            droppedMatches = 0;
            burnedMatches = 0;
            prepareFlickedCountdown = -1;
            flickedMatchesCount = 0;
            // 333333 ticks is 33.3 ms per frame, i.e. 30 frames per second, and refreshRate 30
            // raises the physics step cap to 1/30 s to match; Unload restores the default.
            if (packNum == 6 && levelNum == 17)
            {
                refreshRate = 30f;
                ScreenManager.Game.TargetElapsedTime = TimeSpan.FromTicks(333333); // 30 FPS
            }
            else
                refreshRate = 60f;

            // A new World on every initialisation, with gravity of 20 along +Y (screen down); the
            // static field is replaced, so bodies from the previous attempt are not in it.
            world = new World(Vector2.UnitY * 20f);

            // The box sits at (420, 70), turned to 340 degrees; Update and HandleInput compute the
            // flight targets from these values.
            matchBoxPosition = new Vector2(420, 70);
            matchBoxRotation = Global.DegreesToRadians(340);
            matchBox = new MatchBox(matchBoxTexture, matchBoxShadowTexture, matchBoxInsideTexture,
                    matchBoxInsideShadowTexture, matchBoxInsideShadowSmallTexture, matchNormalTexture, matchShadowTexture,
                    world, matchBoxPosition, matchBoxRotation);

            for (int i = 0; i < numberOfFloors; i++)
                level.floors[i].initFloor(world, floorTexture);

            // Disable floors for avalanch in Ghost levels.. otherwise it's too easy..
            if (packNum == 6 && levelNum == 17)
            {
                for (int i = 0; i < numberOfFloors; i++)
                {
                    if (level.floors[i].GetPosition().Y < 300)
                        level.floors[i].Enable(false);
                }
            }

            // Need to create random positioning of the pins in some levels.
            for (int i = 0; i < numberOfObjects; i++)
            {
                // random.Next(0, 314) / 100 gives 0.00 to 3.13 rad; only type 2 objects whose
                // level data had rotation 0 are randomised.
                if (level.objects[i].type == 2 && level.objects[i].rotation == 0)
                    if (packNum == 3 || packNum == 5)
                        level.objects[i].rotation = random.Next(0, 314) / 100f;
                // Each die gets a random face (index 0 to 5) placed in slot 10 right before its
                // initObject call.
                if (level.objects[i].type == 10)
                    objectTexture[10] = diceTexture[random.Next(0, 6)];
                level.objects[i].initObject(world, objectTexture, objectShadowTexture, content);

            }
            if (packNum == 4)
            {
                // Builds a 9 x 3 grid of buttons 56 px apart: for k = i - numberOfObjects, x = 22
                // + (k % 9) * 56 and y = 675 + floor(k / 9) * 56, so k = 10 lands at (78, 731).
                for (int i = numberOfObjects; i < 27 + numberOfObjects; i++)
                {
                    // Buttons are type 7 objects with width 56 and bounce 0.4; they get the
                    // uu_buttonTexture set and a null shadow array.
                    level.objects.Add(new Screens.GamePlayScreen.StaticObject());
                    level.objects[i].type = 7;
                    level.objects[i].width = 56;
                    level.objects[i].rotation = 0;
                    level.objects[i].bounce = 0.4f;
                    level.objects[i].x = 22 + ((i - numberOfObjects) % 9) * 56;
                    level.objects[i].y = (float)(675 + (Math.Floor((float)(i - numberOfObjects) / 9)) * 56);
                    level.objects[i].initObject(world, uu_buttonTexture, null, content);
                }
            }
            for (int i = 0; i < numberOfMovingObjects; i++)
            {
                // FreeObject runs before initObject, so the resources from a previous attempt are
                // released before the object is rebuilt in the new world.
                level.movingObjects[i].FreeObject();
                level.movingObjects[i].initObject(ScreenManager.Game, world);
            }

            for (int i = 0; i < numberOfMatches; i++)
                level.matches[i].initMatch(ScreenManager.Game, world, packNum, matchNormalTexture, matchSelectedTexture,
                                            matchShadowTexture, burnTexture, burnMatchAnim_Completed, showHint > 0);

            if (level.diamonds == null)
                level.diamonds = new List<Screens.GamePlayScreen.Diamond>();
            foreach (Screens.GamePlayScreen.Diamond diamond in level.diamonds)
            {
                diamond.initDiamond(ScreenManager.Game, world, diamondTexture, diamondBlingTexture, diamondShadowTexture);
                // In pack 6 level 20, diamonds below Y 100 and right of X 50 start asleep.
                if (packNum == 6 && levelNum == 20 && diamond.GetPosition().Y > 100 && diamond.GetPosition().X > 50)
                    diamond.Sleep();
            }

            score = 0;
            scorechanged = 0;
            bonusDrops = 0;
            removedMatches = 0;
            matchBox.EmptyBox();
            // The counter starts at the bronze target; every drop counts it down.
            matchesToDrop = level.bronzeTarget;

            // addPlayTime returns this level's play count. The persistency award 9 is queued when
            // that count is exactly 100 and the flag is not yet set, and the flag in scoreList
            // then stays set.
            int timesPlayed = levelHandler.addPlayTime(packNum, levelNum);
            if (timesPlayed == 100 && !scoreList.persistencyAward)
            {
                scoreList.persistencyAward = true;
                showAward = 9;
            }

            // Total plays of 100, 500 and 1000 queue awards 4, 5 and 6; any other multiple of
            // 1000, e.g. 2000, queues the count itself, which Update shows as award type 3.
            if (scoreList.totalPlayed == 100)
                showAward = 4;
            else if (scoreList.totalPlayed == 500)
                showAward = 5;
            else if (scoreList.totalPlayed == 1000)
                showAward = 6;
            else if (scoreList.totalPlayed % 1000 == 0)
                showAward = scoreList.totalPlayed;

        }

        // Only generic way to awake sleeping dynamics so far 
        public void Awake()
        {
            // Wakes every match and diamond regardless of distance; HandleInput calls this after
            // boxing a match in every level not listed in its switch.
            foreach (Screens.GamePlayScreen.Match match in level.matches)
                match.Awake();
            foreach (Screens.GamePlayScreen.Diamond diamond in level.diamonds)
                diamond.Awake();
        }

        /// <summary>
        /// Wakes matches within 120 px of position that are still in play or burned (removed,
        /// unburned matches are skipped), and diamonds within 100 px, so bodies far from the boxed
        /// match keep sleeping.
        /// </summary>
        public void AwakeAroundPosition(Vector2 position)
        {
            foreach (Screens.GamePlayScreen.Match match in level.matches)
            {
                if (!match.IsRemoved() || match.IsBurned())
                {
                    Vector2 other = match.GetPosition();
                    if (Vector2.Distance(position, other) < 120f)
                        match.Awake();
                }
            }
            foreach (Screens.GamePlayScreen.Diamond diamond in level.diamonds)
            {
                Vector2 other = diamond.GetPosition();
                if (Vector2.Distance(position, other) < 100f)
                    diamond.Awake();
            }
        }

        /// <summary>
        /// Resumes the song and pushes the level-cleared screen with the score, bonusDrops and
        /// highScore kept from when the level finished, then clears highScore.
        /// </summary>
        public void creditExit()
        {
            audioPolicy.PlaySong(songID, true, false);
            ScreenManager.AddScreen(new Screens.LevelClearedScreen(this, levelNum, packNum, score, bonusDrops, highScore), ControllingPlayer);                
            highScore = 0;
        }

        /// <summary>
        /// Handler passed to PurchaseScreen at level end. PurchaseStarted and PurchaseSucceeded
        /// leave through a loading screen to pack selection and return early; every other reason
        /// falls through to the same level-cleared path as creditExit.
        /// </summary>
        public void purchaseExit(object sender, Screens.PurchaseEventArgs e)
        {
            switch (e.exitReason)
            {
                case Screens.PurchaseEventArgs.ExitReason.PurchaseStarted:
                    LoadingScreen.Load(ScreenManager, false, PlayerIndex.One, 0, 0, new Screens.LevelPackSelectionScreen());
                    return;
                case Screens.PurchaseEventArgs.ExitReason.PurchaseSucceeded:
                    LoadingScreen.Load(ScreenManager, false, PlayerIndex.One, 0, 0, new Screens.LevelPackSelectionScreen());
                    return;
                case Screens.PurchaseEventArgs.ExitReason.PurchaseFailed: 
                    break;
                case Screens.PurchaseEventArgs.ExitReason.Exit: 
                    break;
                case Screens.PurchaseEventArgs.ExitReason.AlreadyPurchased:
                    break;
                case Screens.PurchaseEventArgs.ExitReason.CanNotMakePurchases:
                    break;
            }
            audioPolicy.PlaySong(songID, true, false);
            ScreenManager.AddScreen(new Screens.LevelClearedScreen(this, levelNum, packNum, score, bonusDrops, highScore), ControllingPlayer);
            highScore = 0;
        }

        /// <summary>
        /// Stops without disposing, so the instances can play again; it is called before pause,
        /// level end and failure.
        /// </summary>
        public void stopSpecialSounds()
        {
            if (specialSoundInstance != null)
                specialSoundInstance.Stop();
            if (specialSoundInstance2 != null)
                specialSoundInstance2.Stop();
        }

        #region Update and Draw
#region UPDATE

        /// <summary>
        /// Calls base.Update with coveredByOtherScreen forced to false so that popups do not make
        /// the base class move this screen off; the real flag is used only for pauseAlpha. Physics
        /// and game rules run only while the screen is active, but the matchbox and the matches
        /// update on every call.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, false);
            // Cleared here and set again below by any awake match or diamond.
            dynamicObjectsAwake = false;
            if (showAward > 0)
            {
                ushort awardType = 1;
                if (showAward > 10)
                    awardType = 3;
                ScreenManager.AddScreen(new AwardPopupScreen(showAward, awardType), ControllingPlayer);
                showAward = 0;
            }
            // Steps of 1/32 per update, so a full pause fade takes 32 updates.
            if (coveredByOtherScreen)
                pauseAlpha = Math.Min(pauseAlpha + 1f / 32, 1);
            else
                pauseAlpha = Math.Max(pauseAlpha - 1f / 32, 0);
            if (IsActive)
            {
                // Converts the frame time to seconds and caps it at one refresh interval: a 50 ms
                // frame at 60 Hz steps only 0.0167 s, so a long frame slows the simulation instead
                // of making bodies jump.
                float timeStep = Math.Min((float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.001f, 1f/ refreshRate);
                world.Step(timeStep / slowMotion);
                elapsedMilliSeconds += gameTime.ElapsedGameTime.Milliseconds;
                elapsedSpecialMillis += gameTime.ElapsedGameTime.Milliseconds;
                // Counts down the 1.5 s in which the tutorial arrow stays visible after a match is
                // released.
                if (instructionTimer > 0)
                    instructionTimer -= gameTime.ElapsedGameTime.Milliseconds;
                // Set to 1 when the box is pressed, so the first active update with any elapsed
                // time drives it below zero and flicks every match, unless a release first resets
                // it to -1.
                if (prepareFlickedCountdown > 0)
                {
                    prepareFlickedCountdown -= gameTime.ElapsedGameTime.Milliseconds;
                    if (prepareFlickedCountdown < 0)
                    {
                        matchBox.ResetTouchState();
                        foreach (Screens.GamePlayScreen.Match match in level.matches)
                        {
                            Texture2D[] dTexture = null;
                            Vector2 from = match.GetPosition();
                            // Each flight arcs through a point 100 to 199 px above the match and
                            // ends 130 and 100 px along the box's axis, turned by the box
                            // rotation; duration is 2 ms per pixel, e.g. 300 px away takes 600 ms.
                            Vector2 mid = match.GetPosition() + new Vector2(0f, -(100 + random.Next(0, 100)));
                            Vector2 endPositionToSleeping = matchBoxPosition + Global.RotateVector(new Vector2(0, 130), Vector2.Zero, matchBoxRotation);
                            Vector2 endPositionToBox = matchBoxPosition + Global.RotateVector(new Vector2(0, 100), Vector2.Zero, matchBoxRotation);
                            float endRotation = matchBoxRotation - MathHelper.Pi;
                            int duration = (int)(from - endPositionToBox).Length() * 2;
                            // Burned matches are only woken, removed matches are skipped, and
                            // every other match is flicked and counted in flight until
                            // flickMatchAnim_Completed.
                            if (match.IsBurned())
                                match.Awake();
                            else if (!match.IsRemoved())
                            {
                                match.Flicked(from, mid, endPositionToSleeping, endPositionToBox, 0, duration, match.GetRotation(), endRotation, flickMatchAnim_Completed, dTexture);
                                flickedMatchesCount++;
                            }
                        }
                        foreach (Screens.GamePlayScreen.Diamond diamond in level.diamonds)
                            diamond.Awake();

                    }
                }
                if (packNum == 4)
                {
                    // With a 1 in 20 chance per update, one of seven fixed buttons in the
                    // 27-button grid is chosen, offset by numberOfObjects to reach the appended
                    // buttons.
                    if (random.Next(0, 20) == 0)
                    {
                        int step = random.Next(0, 7);
                        int but = 0;
                        switch (step)
                        {
                            case 0:
                                but = 0;
                                break;
                            case 1:
                                but = 5;
                                break;
                            case 2:
                                but = 7;
                                break;
                            case 3:
                                but = 12;
                                break;
                            case 4:
                                but = 19;
                                break;
                            case 5:
                                but = 23;
                                break;
                            case 6:
                                but = 26;
                                break;
                        }
                        // When uu_ChangeState returns 0, every match still in play below Y 500 is
                        // woken.
                        if (level.objects[but + numberOfObjects].uu_ChangeState() == 0)
                        {
                            foreach (Screens.GamePlayScreen.Match match in level.matches)
                                if (!match.IsRemoved() && match.GetPosition().Y > 500)
                                {
                                    match.Awake();
                                }
                        }
                    }
                }
                // Taken before this frame's drops and score; matches in flight count only once
                // their flight callback has added them to removedMatches.
                bool emptyLevel = (removedMatches + droppedMatches + burnedMatches) >= level.matches.Count;

                if (packNum == 3)
                {
                    // Runs only when the level has a timer. Once elapsedSpecialMillis passes it
                    // and the explosion is not playing, the sound plays with pan -1, 0 or 1 and
                    // the counter drops to -2000. During those 2 s the pan fades by 0.99 per
                    // frame; between 0 and 600 ms the screen shakes and moving objects turn at
                    // random, and after that shaking stops.
                    if (level.timer != 0)
                        if (elapsedSpecialMillis > level.timer && specialSoundInstance.State != SoundState.Playing)
                        {
                            specialSoundInstance.Pan = random.Next(-1, 2);
                            // Volume is set to 0 when GetSoundState returns false, so the timing
                            // still runs while sound is off.
                            if (!audioPolicy.GetSoundState()) specialSoundInstance.Volume = 0;
                            specialSoundInstance.Play();
                            elapsedSpecialMillis = -2000;
                        }
                        else if (elapsedSpecialMillis <= 0)
                            specialSoundInstance.Pan *= 0.99f;
                        else if (elapsedSpecialMillis > 0 && elapsedSpecialMillis < 600)
                        {
                            shaking = true;
                            foreach (Screens.GamePlayScreen.MovingObject movingObject in level.movingObjects)
                                movingObject.randomTurn();
                        }
                        else
                            shaking = false;
                }
                if (packNum == 4 && level.timer > 0)
                {
                    // Maps elapsed time linearly from -0.9 at 0 to +0.9 at level.timer: with a
                    // 60000 ms timer, 40000 ms gives 0.3, and 0.95 is reached just past the timer.
                    gaugeRotation = (float)elapsedMilliSeconds / level.timer * 1.8f - 0.9f;
                    // Jitter of random.Next(-10, 10) / 350, roughly -0.029 to +0.026 rad, makes
                    // the needle tremble.
                    gaugeRotation += random.Next(-10, 10) / 350f;
                    // Above 0.3 (two thirds of the timer) the warning alarm starts and the filter
                    // pulse begins at 0.5; the uu_foreground < 0.5 test keeps this from restarting
                    // the pulse while it is already running.
                    if (gaugeRotation > 0.3f && uu_foreground < 0.5f)
                    {
                        if (specialSoundInstance.State == SoundState.Stopped)
                        {
                            if (!audioPolicy.GetSoundState()) specialSoundInstance.Volume = 0;
                            specialSoundInstance.Play();
                        }
                        uu_foreground = 0.5f;
                        uu_direction = 1;
                    }
                    // Above 0.6 (five sixths of the timer) the warning stops and the emergency
                    // alarm takes over.
                    if (gaugeRotation > 0.6f)
                    {
                        if (specialSoundInstance.State == SoundState.Playing) specialSoundInstance.Stop();
                        if (!audioPolicy.GetSoundState()) specialSoundInstance2.Volume = 0;
                        if (specialSoundInstance2.State == SoundState.Stopped)
                            specialSoundInstance2.Play();
                    }
                    // Reverses the pulse above 0.95; on the way down, the 0.3 check above resets
                    // it to 0.5 once it falls under 0.5.
                    if (uu_foreground > 0.95f)
                        uu_direction = -1;
                    if (uu_foreground > 0.44f)
                        uu_foreground += 0.015f * uu_direction;
                }
                foreach (Screens.GamePlayScreen.MovingObject movingObject in level.movingObjects)
                    movingObject.Update(true);

                // With bronze 5, silver 6 and gold 7: five drops reach matchesToDrop 0 and give
                // score 1 once a match has been boxed, one bonus drop gives 2, and two give 3. A
                // bronze target of 0 allows only score 1.
                if (bonusDrops >= level.goldTarget - level.bronzeTarget && level.bronzeTarget != 0 && matchesToDrop == 0)
                    score = 3;
                else if (bonusDrops >= level.silverTarget - level.bronzeTarget && level.bronzeTarget != 0 && matchesToDrop == 0)
                    score = 2;
                else if (matchesToDrop == 0 && removedMatches > 0)
                    score = 1;

                // The level ends when every match is boxed, dropped or burned and none is in
                // flight; in pack 1 levels 1 and 2 it also waits for a released touch on the
                // matchbox.
                if (emptyLevel && flickedMatchesCount == 0 && (((packNum != 1 || levelNum != 1) && (packNum != 1 || levelNum != 2)) || matchBox.GetTouchState() == TouchLocationState.Released))
                {
                    matchBox.ResetTouchState();
                    stopSpecialSounds();
                    // Matches still owed to the counter mean failure.
                    if (matchesToDrop > 0)
                    {
                        matchBox.CloseBox(true);
                        ScreenManager.AddScreen(new Screens.LevelFailedScreen(this, packNum, levelNum), ControllingPlayer); //    matches remaining in the box
                    }
                    else
                    {
                        matchBox.CloseBox(true);

                        // Flat index into the score list: pack 3 level 5 gives 2 * 20 + 4 = 44.
                        int levelIndex = (packNum - 1) * 20 + (levelNum - 1);
                        bool playCredits = false, nagScreen = false;
                        // Checked before setScore, so scores[levelIndex].score is the value saved
                        // before this clear.
                        if (scoreList.unlockedLevels == 119 && scoreList.scores[levelIndex].score == 0)
                            playCredits = true;
                        else if (levelNum == 20 && scoreList.unlockedLevels == 120 && score == 3)
                            playCredits = true;

                        if (levelNum == 10 || levelNum == 19) // Check if player is trying to cheat on level pack unlock limitation
                        {
                            if (scoreList.scores[levelIndex].score == 0 || score == 3)
                                nagScreen = true;
                        }
                        // setScore stores this clear; its return value is kept for the
                        // level-cleared screen.
                        highScore = levelHandler.setScore(packNum, levelNum, score);
                        // Credits take precedence over the purchase screen, which takes precedence
                        // over the plain level-cleared screen.
                        if (playCredits)
                            ScreenManager.AddScreen(new CreditsScreen(ScreenManager.Game, this), ControllingPlayer);
                        else if (nagScreen)
                        {
                            ScreenManager.AddScreen(new Screens.PurchaseScreen
                                            (new EventHandler<Screens.PurchaseEventArgs>(purchaseExit),
                                            true,
                                           Screens.PurchaseScreen.PurchaseType.FullGame
                                            | Screens.PurchaseScreen.PurchaseType.UnlimitedHints
                                            | Screens.PurchaseScreen.PurchaseType.UnlockedLevels
                                            | Screens.PurchaseScreen.PurchaseType.Facebook)
                                          , ControllingPlayer);                            
                        }
                        else
                        {
                            ScreenManager.AddScreen(new Screens.LevelClearedScreen(this, levelNum, packNum, score, bonusDrops, highScore), ControllingPlayer);                
                            highScore = 0;
                        }
                    }
                    showHint = 0;
                }
                // gaugeRotation changes only in pack 4, so only that pack can fail here.
                if (gaugeRotation > 0.95f)
                {
                    stopSpecialSounds();
                    selectedMatch = null;
                    showHint = 0;
                    ScreenManager.AddScreen(new Screens.LevelFailedScreen(this, packNum, levelNum), ControllingPlayer);
                }
                foreach (Screens.GamePlayScreen.Diamond diamond in level.diamonds)
                {
                    diamond.Update(gameTime);
                    // Diamonds in level 618 do not count as awake.
                    if ((packLevel != 618) && diamond.IsAwake())
                        dynamicObjectsAwake = true;
                    // A diamond below Y 880 has left the screen. Normally it is removed and the
                    // level fails; when the drop count in the score list is 99, the award popup 8
                    // is shown in that branch instead. The count is increased in both cases.
                    if (diamond.GetPosition().Y > 880)
                    {
                        if (scoreList.diamondsDropped == 99)
                            ScreenManager.AddScreen(new AwardPopupScreen(8, 1), ControllingPlayer);
                        else
                        {
                            diamond.Remove();
                            matchBox.CloseBox(true);
                            selectedMatch = null;
                            showHint = 0;
                            ScreenManager.AddScreen(new Screens.LevelFailedScreen(this, packNum, levelNum), ControllingPlayer);
                        }
                        scoreList.diamondsDropped++;
                    }
                }
            }
            else
            {
                foreach (Screens.GamePlayScreen.MovingObject movingObject in level.movingObjects)
                    movingObject.Update(false);
                shaking = false;
            }
            matchBox.Update(gameTime);

            // Runs even while the screen is inactive, so matches keep moving and can still drop
            // behind a popup.
            foreach (Screens.GamePlayScreen.Match match in level.matches)
            {
                if (match.IsAwake())
                    dynamicObjectsAwake = true;
                match.Update(gameTime);
                // A match below Y 880 that is still in play has fallen out of the level.
                if (match.GetPosition().Y > 880 && !match.IsRemoved())
                {
                    // Pans with the X position around the centre at 240, clamped to ±0.3: X = 480
                    // gives 1, clamped to 0.3.
                    float soundPan = MathHelper.Clamp(((match.GetPosition().X - 240) / 240f), -0.3f, 0.3f);
                    audioPolicy.PlaySound(pointSoundID, 0.8f, soundPan, false, true);
                    if (selectedMatch == match)
                        selectedMatch = null;
                    // Burned matches play the sound but do not count as drops.
                    if (!match.IsBurned())
                    {
                        scorechanged = 25;
                        droppedMatches++; // Matches falling out of the level
                        match.Dropped(ScreenManager.xOffset, ScreenManager.yOffset);
                        // Each drop first pays off matchesToDrop; once it is 0, drops count as
                        // bonus.
                        if (matchesToDrop <= 0)
                            bonusDrops++;
                        if (matchesToDrop > 0)
                            matchesToDrop--;
                        scoreList.matchesDropped++;
                        // Awards at 500, 1000 and 5000 dropped matches, and then at each further
                        // multiple of 5000 with the count as the id.
                        if (scoreList.matchesDropped == 500)
                            ScreenManager.AddScreen(new AwardPopupScreen(1, 1), ControllingPlayer);
                        else if (scoreList.matchesDropped == 1000)
                            ScreenManager.AddScreen(new AwardPopupScreen(2, 1), ControllingPlayer);
                        else if (scoreList.matchesDropped == 5000)
                            ScreenManager.AddScreen(new AwardPopupScreen(3, 1), ControllingPlayer);
                        else if (scoreList.matchesDropped % 5000 == 0)
                            ScreenManager.AddScreen(new AwardPopupScreen(scoreList.matchesDropped, 2), ControllingPlayer);
                    }
                }
            }
            // These four levels never count as having awake bodies, so the hint glow keeps pulsing
            // in them.
            if (packLevel == 319 || packLevel == 605 || packLevel == 601 || packLevel == 609)
                dynamicObjectsAwake = false;
        }

        void burnMatchAnim_Completed(object sender, EventArgs e)
        {
            // Feeds emptyLevel in Update; the 100th burned match overall shows award 7.
            burnedMatches++;
            scoreList.matchesBurned++;
            if (scoreList.matchesBurned == 100)
                ScreenManager.AddScreen(new AwardPopupScreen(7, 1), ControllingPlayer);
        }

        void dropMatchAnim_Completed(object sender, EventArgs e)
        {
        }

        void flickMatchAnim_Completed(object sender, EventArgs e)
        {
            // Runs when a flight lands: the match goes into the box, the box sound plays, and the
            // match moves from the in-flight count to removedMatches, which can then end the
            // level.
            matchBox.AddMatch(random);
            audioPolicy.PlaySound(boxedSoundID, 1f, 0f, false, true);
            flickedMatchesCount--;
            removedMatches++;
        }
        #endregion

        /// <summary>
        /// Handles pause first, then works from the last touch point only: the matchbox sees the
        /// touch first, then the held match is boxed, the box press flicks everything, or a match
        /// is selected, dragged or released.
        /// </summary>
        public override void HandleInput(GameTime gameTime, InputState input)
        {
            base.HandleInput(gameTime, input);

            if (input == null)
                throw new ArgumentNullException("input");
            // Look up inputs for the active player profile.
            int playerIndex = (int)ControllingPlayer.Value;

            KeyboardState keyboardState = input.CurrentKeyboardStates[playerIndex];
            GamePadState gamePadState = input.CurrentGamePadStates[playerIndex];
            bool gamePadDisconnected = !gamePadState.IsConnected && input.GamePadWasConnected[playerIndex];

            PlayerIndex player;
            bool fastFlick = false;
            Vector2 delta = Vector2.Zero;

            // Pause returns early, so no touch is processed in that frame.
            if (pauseAction.Evaluate(input, ControllingPlayer, out player))
            {
                stopSpecialSounds();
                ScreenManager.AddScreen(new PhonePauseScreen(this, packNum, levelNum), ControllingPlayer);
                return;
            }

            // fastFlick is set if any flick in this frame's samples exceeds 300 px/s, while delta
            // keeps only the last sample's value, or zero if that sample is not a flick.
            foreach (GestureSample gesture in input.Gestures)
            {
                if (gesture.GestureType == GestureType.Flick)
                {
                    delta = gesture.Delta;
                    if (delta.Length() > 300)
                    {
                        fastFlick = true;
                    }
                }
                else
                {
                    delta = Vector2.Zero;
                }
            }

            if (input.TouchState.Count > 0)
            {
                // Only the last touch location is used.
                int index = input.TouchState.Count - 1;
                TouchLocationState state = input.TouchState[index].State;
                // Removes the screen translation and rescales into game coordinates, so positions
                // compare directly with match positions.
                Vector2 position = new Vector2(input.TouchState[index].Position.X - ScreenManager.InputTranslate.X, input.TouchState[index].Position.Y - ScreenManager.InputTranslate.Y);
                position.X *= ScreenManager.SimpleInputScaleX();
                position.Y *= ScreenManager.SimpleInputScaleY();

                    // The box sees the touch before selection; a touch outside the box returns
                    // Invalid.
                    TouchLocationState boxTouch = matchBox.TouchEvent(position, state);
                    if (selectedMatch != null)
                    {
                        // The held match is boxed by a fast flick, or by a touch on the box being
                        // released.
                        if (fastFlick || boxTouch == TouchLocationState.Released)
                        {
                            // Position is captured before the match is removed so
                            // AwakeAroundPosition can use it.
                            Vector2 pos = selectedMatch.GetPosition();
                            // Flick the match into the box
                            if (fastFlick)
                            {
                                Texture2D[] dTexture = null;
                                Vector2 from = position;
                                // The flight bends towards the finger point plus one fifth of the
                                // flick velocity: delta (1000, -500) puts the waypoint 200 px
                                // right and 100 px up.
                                Vector2 flickWayPoint = selectedObjectPosition + delta / 5;
                                Vector2 endPositionToSleeping = matchBoxPosition + Global.RotateVector(new Vector2(0, 130), Vector2.Zero, matchBoxRotation);
                                Vector2 endPositionToBox = matchBoxPosition + Global.RotateVector(new Vector2(0, 100), Vector2.Zero, matchBoxRotation);
                                float endRotation = matchBoxRotation - MathHelper.Pi;
                                // Fixed 1000 ms flight; flickMatchAnim_Completed boxes the match
                                // when it lands.
                                selectedMatch.Flicked(from, flickWayPoint, endPositionToSleeping, endPositionToBox, 0, 1000, selectedObjectRotation, endRotation, flickMatchAnim_Completed, dTexture);
                                flickedMatchesCount++;
                            }
                            // Put the match into the box immediately
                            else
                            {
                                // A box release places the match at once, with no flight.
                                selectedMatch.Remove();
                                matchBox.AddMatch(random);
                                audioPolicy.PlaySound(boxedSoundID, 1f, 0f, false, true);
                                removedMatches++;
                            }
                            // Boxing the hinted type moves the hint to the next type; boxing any
                            // other type turns the hint off.
                            if (showHint > 0 && selectedMatch.type != showHint)
                                showHint = 0;
                            else if (showHint > 0 && selectedMatch.type == showHint)
                                showHint++;
                            selectedMatch = null;
                            // These levels wake only bodies near the boxed match instead of
                            // everything.
                            switch (packLevel)
                            {
                                case 217: 
                                case 312: 
                                case 410: 
                                case 412: 
                                case 413:
                                case 417:
                                case 516: 
                                case 620:
                                    AwakeAroundPosition(pos);
                                    break;
                                default:
                                    Awake();
                                    break;
                            }
                            matchBox.ResetTouchState();
                        }
                    }
                    else if (boxTouch == TouchLocationState.Pressed)
                    {
                        // Holding the box opens it and marks every match; Update flicks them all
                        // on the next active frame.
                        matchBox.OpenBox(true);
                        foreach (Screens.GamePlayScreen.Match match in level.matches)
                            match.PrepareFlicked(true);
                        prepareFlickedCountdown = 1;
                    }
                    else if (boxTouch == TouchLocationState.Released)
                    {
                        // Releasing the box cancels the pending flick and closes the box if
                        // nothing was boxed or is in flight.
                        foreach (Screens.GamePlayScreen.Match match in level.matches)
                            match.PrepareFlicked(false);
                        prepareFlickedCountdown = -1;
                        if (removedMatches == 0 && flickedMatchesCount == 0)
                            matchBox.CloseBox(true);
                    }
                    // A fresh press outside the box selects a match.
                    if (state == TouchLocationState.Pressed && boxTouch == TouchLocationState.Invalid)
                    {
                        if (selectedMatch == null)
                        {
                            // Picks the nearest match still in play within 54 px: with matches 30
                            // and 40 px away, the 30 px one wins.
                            float lastLength = 54f;
                            // Select the closest match to the position of the finger/touch.
                            foreach (Screens.GamePlayScreen.Match match in level.matches)
                            {
                                if (!match.IsRemoved())
                                {
                                    float length = Vector2.Distance(position, match.GetPosition());
                                    if (length < lastLength)
                                    {
                                        lastLength = length;
                                        selectedMatch = match;
                                    }
                                }
                            }
                            if (selectedMatch != null)
                            {
                                selectedMatch.Select(true);
                                selectedObjectPosition = position;
                                selectedObjectRotation = selectedMatch.GetRotation();
                                // The box opens on the first pick of an attempt; after that it
                                // stays open once anything is boxed.
                                if (removedMatches == 0)
                                    matchBox.OpenBox(true);
                                matchBox.ResetTouchState();
                            }
                        }
                    }
                    else if (state == TouchLocationState.Released)
                    {
                        if (selectedMatch != null)
                        {
                            // Resets the tutorial arrow animation for the next pick.
                            arrowAnim = 66;
                            selectedMatch.Select(false);
                            // Closes the box again if nothing was boxed or is in flight.
                            if (removedMatches == 0 && flickedMatchesCount == 0)
                                matchBox.CloseBox(true);
                        }
                        selectedMatch = null;
                    }
                    else if (state == TouchLocationState.Moved && selectedMatch != null)
                    {
                        // Dragging moves only the drawn copy; flicks start from here.
                        selectedObjectPosition = position;
                    }
            }
        }
        #endregion

        #region Draw

        /// <summary>
        /// Draws the background in its own batch without the scaling matrix, then the level in a
        /// BackToFront batch where a smaller layer depth is drawn nearer the front: filters at
        /// 0.05, forest leaves 0.1, held match 0.30, counter 0.35 to 0.40, gauge 0.94 to 0.96,
        /// tutorial text 0.99.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Viewport view = ScreenManager.GraphicsDevice.Viewport;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteBatch sb_back = ScreenManager.SpriteBatch_back;
            Matrix scale = ScreenManager.Scale;

            int xOffset = 0, yOffset = 0;
            // random.Next gives -5 to 4 on X and -8 to 7 on Y; both shift the scaling matrix
            // translation and the background crop.
            if (shaking)
            {
                xOffset = random.Next(-5, 5);
                yOffset = random.Next(-8, 8);
                scale.M41 += xOffset;
                scale.M42 += yOffset;

            }
            float darkShadowFactor = 1f;
            // Pack 1 draws the display shadow at 65% strength.
            if (packNum == 1)
                darkShadowFactor = .65f;

            // The background is cropped horizontally to the screen's aspect ratio. For a 480x800
            // view and a 768x1024 image, scaleBG = 480 * 1024 / (800 * 768) = 0.8, cropWidth =
            // 614 and the crop starts 77 px in. Shake offsets shift the crop window.
            float scaleBG = ((float)view.Width * backgroundTexture.Height) / ((float)view.Height * backgroundTexture.Width);
            int cropWidth = (int)(backgroundTexture.Width * scaleBG);
            int left = (int)((backgroundTexture.Width - cropWidth) / 2f);
            Rectangle bgRectangle = new Rectangle(left - xOffset, 0 - yOffset, backgroundTexture.Width - left, backgroundTexture.Height); // top left button

            Vector2 visibleCenter = new Vector2(view.Width / 2f, view.Height / 2f);
            Vector2 bgtOrigin = new Vector2(backgroundTexture.Bounds.Center.X, backgroundTexture.Bounds.Center.Y);
            Vector2 shOrigin = new Vector2(displayShadowTexture.Bounds.Center.X, displayShadowTexture.Bounds.Center.Y);

            // Height fit: an 800 px view and a 1024 px texture give 0.78125.
            float bgScale = (float)view.Height / backgroundTexture.Height;
            Vector2 shScale = new Vector2((float)view.Width / backgroundTexture.Width, (float)view.Height / backgroundTexture.Height);
            sb_back.Begin(SpriteSortMode.Deferred, null, null, null, null, null, null);

            sb_back.Draw(backgroundTexture, visibleCenter, bgRectangle, Color.White, 0, bgtOrigin, bgScale, SpriteEffects.None, 1);
            sb_back.Draw(displayShadowTexture, visibleCenter, displayShadowTexture.Bounds, Color.White * darkShadowFactor, 0, shOrigin, shScale, SpriteEffects.None, 1);
            // Pack 3 adds corner overlays that shake with the view; pack 6 adds one fixed at the
            // top right.
            switch (packNum)
            {
                case 3:
                    sb_back.Draw(backgroundTexture2, new Vector2(view.Width + xOffset - backgroundTexture2.Width * this.scale, view.Height + yOffset - ((backgroundTexture2.Height - 15) * this.scale)),
                         backgroundTexture2.Bounds, Color.White, 0, Vector2.Zero, this.scale, SpriteEffects.None, 1);
                    sb_back.Draw(backgroundTexture3, new Vector2(xOffset, yOffset),
                        backgroundTexture3.Bounds, Color.White, 0, Vector2.Zero, this.scale, SpriteEffects.None, 1);
                    break;
                case 6:
                        sb_back.Draw(backgroundTexture2, new Vector2(view.Width - backgroundTexture2.Width * this.scale, 0),
                        backgroundTexture2.Bounds, Color.White, 0, Vector2.Zero, this.scale, SpriteEffects.None, 1);
                    break;
            }
            sb_back.End();
            spriteBatch.Begin(SpriteSortMode.BackToFront, null, null, null, null, null, scale);

            // Show gauge on Uranium planet
            if (packNum == 4)
            {
                // Shadow offset by (-5, 2) behind the needle; both pivot at (1, 90) in the texture
                // at game point (63, 190).
                spriteBatch.Draw(gaugeShadowTexture, new Vector2(63f, 190f) + new Vector2(-5, 2), gaugeTexture.Bounds, Color.White, gaugeRotation,
                     new Vector2(1, 90), 1f, SpriteEffects.None, .95f);
                spriteBatch.Draw(gaugeTexture, new Vector2(63f, 190f), gaugeTexture.Bounds, Color.White, gaugeRotation,
                      new Vector2(1, 90), 1f, SpriteEffects.None, .94f);
                spriteBatch.Draw(backgroundTexture2, new Vector2(-42f, 53f), backgroundTexture2.Bounds, Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, .96f);
                // Anchors the filter at the top left of the full device area, which extends beyond
                // the game area by the manager's offsets.
                Vector2 uu_origin = Vector2.Zero - new Vector2(ScreenManager.xOffset, ScreenManager.yOffset);
                float scaleFG = (float)ScreenManager.virtualHeight / foregroundTexture.Height;
                Vector2 filterScale = new Vector2(foregroundTexture.Width * scaleFG, scaleFG);
                // Below 0.6 the dark filter is tinted grey, up to 0.89 the red filter is shown,
                // and above that both are drawn; all fade with uu_foreground.
                if (gaugeRotation < .6f)
                    spriteBatch.Draw(foregroundTexture, uu_origin, foregroundTexture.Bounds, new Color(170, 170, 170) * uu_foreground, 0, Vector2.Zero, filterScale, SpriteEffects.None, 0.05f);
                else if (gaugeRotation < .89f)
                    spriteBatch.Draw(foregroundTexture2, uu_origin, foregroundTexture2.Bounds, new Color(255, 255, 255) * uu_foreground, 0, Vector2.Zero, filterScale, SpriteEffects.None, 0.05f);
                else
                {
                    spriteBatch.Draw(foregroundTexture, uu_origin, foregroundTexture.Bounds, new Color(255, 255, 255) * uu_foreground, 0, Vector2.Zero, filterScale, SpriteEffects.None, 0.05f);
                    spriteBatch.Draw(foregroundTexture2, uu_origin, foregroundTexture2.Bounds, new Color(255, 255, 255) * uu_foreground, 0, Vector2.Zero, filterScale, SpriteEffects.None, 0.05f);
                }
            }
            foreach (Screens.GamePlayScreen.Floor floor in level.floors)
                floor.Draw(spriteBatch);
            foreach (Screens.GamePlayScreen.StaticObject staticObject in level.objects)
                staticObject.Draw(spriteBatch);

            foreach (Screens.GamePlayScreen.MovingObject movingObject in level.movingObjects)
                movingObject.Draw(spriteBatch, IsActive);

            // Slides counterPosition up by 25 per frame from -500 after the first drop.
            if ((droppedMatches > 0) && (counterPosition < 0))
                counterPosition += 25;

            int bounceStep = 0;
            // On a roll to a 9 (e.g. 10 to 9) the tens digit is also offset so both digits roll
            // together.
            if ((matchesToDrop % 10 == 9) && scorechanged > 0)
                bounceStep = 1;
            // Digit strips are 30 px per digit counted up from Y 302: with matchesToDrop 3, ones
            // uses Y 212. After a drop to 2 with scorechanged 25 it shows 217, then 237, then 242,
            // a roll over three frames.
            Rectangle counterTens = new Rectangle(0, 302 - ((30 * (matchesToDrop / 10)) + (bounceStep * scorechanged)), 33, 33);
            Rectangle counterOnes = new Rectangle(0, 302 - ((30 * (matchesToDrop % 10)) + scorechanged), 33, 33);
            // With bonus drops the tens cell shows the row at 332 and the ones digit counts
            // bonusDrops, rolling the other way: 1 bonus gives 297, 277 and then 272.
            if (bonusDrops > 0)
            {
                counterTens = new Rectangle(0, 332, 33, 33);
                counterOnes = new Rectangle(0, 302 - ((30 * bonusDrops) - scorechanged), 33, 33);
            }
            if ((bonusDrops == 1) && (scorechanged != 0))
                counterTens = new Rectangle(0, 322, 33, 33);
            // scorechanged goes 25 to 5 to 0 over two draws; the order of these two checks keeps
            // 25 from going straight to 0.
            if (scorechanged == 5)
                scorechanged = 0;
            if (scorechanged == 25)
                scorechanged = 5;

            Texture2D counterGreen;
            // The counter light turns green once a star score is earned and at least one match has
            // dropped.
            if ((score > 0) && (droppedMatches > 0))
                counterGreen = counterGreenTexture;
            else
                counterGreen = counterLightTexture;

            {
                spriteBatch.Draw(counterGreen, new Vector2(172 - ScreenManager.xOffset, 718 + ScreenManager.yOffset), counterGreen.Bounds, Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 0.40f);
                spriteBatch.Draw(counterTexture, new Vector2(85 - ScreenManager.xOffset, 726 + ScreenManager.yOffset), counterTens, Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 0.40f);
                spriteBatch.Draw(counterTexture, new Vector2(123 - ScreenManager.xOffset, 726 + ScreenManager.yOffset), counterOnes, Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 0.40f);
                spriteBatch.Draw(counterTopTexture, new Vector2(0f - ScreenManager.xOffset, 696 + ScreenManager.yOffset), counterTopTexture.Bounds, Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 0.35f);
            }
            matchBox.Draw(spriteBatch);

            // The held match copy is drawn at the finger with its shadow offset by (-5, 8).
            if (selectedMatch != null)
            {
                int color = 255;
                // While the held match is the hinted type and nothing is moving, green and blue
                // fall with hintGlow, giving a red pulse over 50 frames.
                if (showHint>0 && selectedMatch.type == showHint && !dynamicObjectsAwake)
                {
                    hintGlow-=2;
                    if (hintGlow < 100) 
                        hintGlow = 200;
                    color = hintGlow;
                }
                spriteBatch.Draw(matchShadowTexture, selectedObjectPosition + new Vector2(-5, 8), null, Color.White, selectedObjectRotation,
                                Global.GetTextureCentroid(matchShadowTexture), 1.0f, SpriteEffects.None, 0.31f);
                spriteBatch.Draw(matchNormalTexture, selectedObjectPosition, null, new Color(255, color, color), selectedObjectRotation,
                                Global.GetTextureCentroid(matchNormalTexture), 1.0f, SpriteEffects.None, 0.30f);
            }
            InstructionsDraw(spriteBatch);
            /* 
             * Forest Foreground.
             */
            if (packNum == 5 && levelNum != 14)
            {
                // The leaves cover the game area plus the manager offsets on every side: width 480
                // + 2 * xOffset, height 800 + 2 * yOffset.
                Rectangle fgRect = new Rectangle(-(int)ScreenManager.xOffset, -(int)ScreenManager.yOffset, 480 + (int)(ScreenManager.xOffset * 2), 800 + (int)(ScreenManager.yOffset * 2));
                spriteBatch.Draw(foregroundTexture, fgRect, null, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            }
            foreach (Screens.GamePlayScreen.Match match in level.matches)
                match.Draw(spriteBatch);            
            foreach (Screens.GamePlayScreen.Diamond diamond in level.diamonds)
                diamond.Draw(spriteBatch);
            spriteBatch.End();

            // If the game is transitioning on or off, fade it out to black.
            if ((TransitionPosition > 0) || (pauseAlpha > 0))
            {
                // Fades to black from the transition, and a full pause adds half: with
                // TransitionAlpha 1 and pauseAlpha 1 the result is Lerp(0, 1, 0.5) = 0.5.
                float alpha = MathHelper.Lerp(1f - TransitionAlpha, 1f, pauseAlpha / 2);
                try
                {
                    ScreenManager.FadeBackBufferToBlack(alpha);
                }
                catch (Exception)
                {
                }
            }
        }

        // Runs every frame because of the alpha fading.
        private void InstructionsDraw(SpriteBatch spriteBatch)
        {
            // tempArrow stays zero unless state 1 or 2 sets it, and state 2 draws its arrow only
            // when it is non-zero.
            Vector2 tempArrow = Vector2.Zero;
            // Cleared every frame, so outside the two tutorial levels all messages fade out.
            instructionState = 0;
            if (packNum == 1 && levelNum == 1)
            {
                // Level 1 tutorial: before anything is boxed or in flight, a held match shows
                // state 2 with an arrow from the finger, the 1.5 s timer keeps that arrow after
                // release, and otherwise state 1 shows. Later states follow the counts of boxed,
                // dropped and in-flight matches.
                if (removedMatches == 0 && flickedMatchesCount == 0)
                {
                    if (selectedMatch != null)
                    {
                        instructionArrowPosition = selectedMatch.GetPosition();
                        tempArrow = selectedObjectPosition;
                        instructionState = 2;
                        // Refreshed each frame while the match is held; Update counts it down
                        // after release.
                        instructionTimer = 1500;
                    }
                    else if (instructionTimer > 0)
                    {
                        tempArrow = instructionArrowPosition;
                        instructionState = 2;
                    }
                    else
                    {
                        tempArrow = instructionArrowPosition;
                        instructionState = 1;
                    }
                }
                else if ((removedMatches + flickedMatchesCount > 0) && ((droppedMatches + removedMatches + flickedMatchesCount) < 5))
                    instructionState = 3;
                else if (removedMatches > 1 && (droppedMatches + removedMatches) == 5) // run out of matches
                    instructionState = 4;
                else if (removedMatches == 1 && droppedMatches == 4) // fallen into the box 
                    instructionState = 5;
            }
            else if (packNum == 1 && levelNum == 2)
            {
                // Level 2 tutorial: one message for each combination of boxed and dropped counts
                // shown here.
                if (removedMatches == 0 && selectedMatch == null && flickedMatchesCount == 0)
                    instructionState = 6;
                else if (removedMatches == 2 && droppedMatches == 1)
                    instructionState = 7;
                else if (removedMatches == 3 && droppedMatches == 1)
                    instructionState = 8;
                else if (removedMatches == 1 && droppedMatches == 2)
                    instructionState = 9;
                else if (removedMatches == 2 && droppedMatches == 2)
                    instructionState = 10;
                else if (removedMatches == 4)
                    instructionState = 11;
            }
            // Each message fades in or out by 0.05 per frame, so reaching the 0.8 cap takes 16
            // frames, and several messages can be cross-fading at once.
            for (int i = 0; i < 11; i++)
            {
                instructionAlpha[i] += instructionState == (i + 1) ? 0.05f : -0.05f;
                instructionAlpha[i] = MathHelper.Clamp(instructionAlpha[i], 0, 0.8f);
            }
            if (instructionAlpha[0] > 0)
            {
                float alpha = instructionAlpha[0];
                // pos is a per-string offset from Global.GetStringDrawPosition; its Y also
                // lengthens the arrow drawn under the text.
                Vector2 pos = Global.GetStringDrawPosition(Localization.String_Help_Collect4Points, gameFont);
                spriteBatch.DrawString(gameFont, Localization.String_Help_Collect4Points, new Vector2(200 - ScreenManager.xOffset, 520) + pos, new Color(60, 60, 60) * alpha, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.99f);
                // The arrow is drawn from a 20-px-wide strip of the arrow texture starting at Y
                // 500, stretched by the string offset and rotated 3.3 rad.
                spriteBatch.Draw(arrowTexture, new Vector2(130 - ScreenManager.xOffset, 700), new Rectangle(0, 500, 20, 180 + (int)pos.Y), Color.White * alpha, 3.3f, Vector2.Zero, 1, SpriteEffects.None, 0.99f);
                
                pos = Global.GetStringDrawPosition(Localization.String_Help_PointForMatch, gameFont);
                spriteBatch.DrawString(gameFont, Localization.String_Help_PointForMatch, new Vector2(320, 640) + pos, new Color(60, 60, 60) * alpha, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.99f);
                spriteBatch.Draw(arrowTexture, new Vector2(330, 790), new Rectangle(0, 500, 20, 150 + (int)pos.Y), Color.White * alpha, 3.14f, Vector2.Zero, 1, SpriteEffects.None, 0.99f);
            }
            if (instructionAlpha[1] > 0)
            {
                float alpha = instructionAlpha[1];
                Vector2 pos = Global.GetStringDrawPosition(Localization.String_Help_RemoveMatch, gameFont);
                spriteBatch.DrawString(gameFont, Localization.String_Help_RemoveMatch, new Vector2(180, 100) + pos, new Color(60, 60, 60) * alpha, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.99f);
                // Each frame shrinks arrowAnim by 4 from 66 until it is 15 or less, moving the
                // source strip from Y 236 down to Y 444.
                if (arrowAnim > 15)
                    arrowAnim -= 4;
                if (!tempArrow.Equals(Vector2.Zero))
                {
                    // Points the arrow from (400, 115) towards the finger: Atan2 of the difference
                    // plus a quarter turn, with the strip length equal to the distance.
                    Vector2 a = new Vector2(400 - (tempArrow.X), 115 - (tempArrow.Y));
                    float angle = (float)Math.Atan2(a.Y, a.X) + MathHelper.PiOver2;
                    Rectangle anim = new Rectangle(0, 500 - (arrowAnim * 4), 20, (int)a.Length());
                    spriteBatch.Draw(arrowTexture, new Vector2(400, 115), anim, Color.White * alpha, angle, Vector2.Zero, 1, SpriteEffects.None, 0.99f);
                }
            }
            if (instructionAlpha[2] > 0)
            {
                float alpha = instructionAlpha[2];
                Vector2 pos = Global.GetStringDrawPosition(Localization.String_Help_FallingFalling, gameFont);
                spriteBatch.DrawString(gameFont, Localization.String_Help_FallingFalling, new Vector2(240, 525) + pos, new Color(60, 60, 60) * alpha, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.99f);

            }
            if (instructionAlpha[3] > 0)
            {
                float alpha = instructionAlpha[3];
                Vector2 pos = Global.GetStringDrawPosition(Localization.String_Help_TapRetry, gameFont);
                spriteBatch.DrawString(gameFont, Localization.String_Help_TapRetry, new Vector2(230, 315) + pos, new Color(60, 60, 60) * alpha, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.99f);
                spriteBatch.Draw(arrowTexture, new Vector2(360, 100), new Rectangle(0, 500, 20, 220 + (int)pos.Y), Color.White * alpha, 0.5f, Vector2.Zero, 1, SpriteEffects.None, 0.99f);

                // Uses the singular word when two matches are boxed; the number passed is
                // removedMatches - 1.
                String pointWord = removedMatches == 2 ? Localization.String_Help_Point : Localization.String_Help_Points;
                String showDist = String.Format(Localization.String_Help_YouNeedMorePoints, removedMatches - 1, pointWord);
                pos = Global.GetStringDrawPosition(showDist, gameFont);
                spriteBatch.DrawString(gameFont, showDist, new Vector2(240 - ScreenManager.xOffset, 545) + pos, new Color(60, 60, 60) * alpha, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.99f);
                spriteBatch.Draw(arrowTexture, new Vector2(150 - ScreenManager.xOffset, 700), new Rectangle(0, 500, 20, 150 + (int)pos.Y), Color.White * alpha, 3.5f, Vector2.Zero, 1, SpriteEffects.None, 0.99f);
            }
            if (instructionAlpha[4] > 0)
            {
                float alpha = instructionAlpha[4];
                // State 5 pairs a proceed prompt with a second line and arrow placed by its own
                // offset, distpos.
                Vector2 distpos, pos = Global.GetStringDrawPosition(Localization.String_Help_TapProceedSeeScore, gameFont);
                spriteBatch.DrawString(gameFont, Localization.String_Help_TapProceedSeeScore, new Vector2(250, 315) + pos, new Color(60, 60, 60) * alpha, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.99f);
                spriteBatch.Draw(arrowTexture, new Vector2(360, 100), new Rectangle(0, 500, 20, 220 + (int)pos.Y), Color.White * alpha, 0.5f, Vector2.Zero, 1, SpriteEffects.None, 0.99f);

                distpos = Global.GetStringDrawPosition(Localization.String_Help_GreatAllPoints, gameFont);
                spriteBatch.DrawString(gameFont, Localization.String_Help_GreatAllPoints, new Vector2(245 - ScreenManager.xOffset, 555) + distpos, new Color(60, 60, 60) * alpha, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.99f);
                spriteBatch.Draw(arrowTexture, new Vector2(150 - ScreenManager.xOffset, 700), new Rectangle(0, 500, 20, 150 + (int)distpos.Y), Color.White * alpha, 3.5f, Vector2.Zero, 1, SpriteEffects.None, 0.99f);
            }
            if (instructionAlpha[5] > 0)
            {
                float alpha = instructionAlpha[5];
                Vector2 pos = Global.GetStringDrawPosition(Localization.String_Help_Need1PointGetExtra, gameFont);
                spriteBatch.DrawString(gameFont, Localization.String_Help_Need1PointGetExtra, new Vector2(230 - ScreenManager.xOffset, 595) + pos, new Color(60, 60, 60) * alpha, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.99f);
                spriteBatch.Draw(arrowTexture, new Vector2(150 - ScreenManager.xOffset, 700), new Rectangle(0, 500, 20, 120 + (int)pos.Y), Color.White * alpha, 3.5f, Vector2.Zero, 1, SpriteEffects.None, 0.99f);
            }
            if (instructionAlpha[6] > 0)
            {
                float alpha = instructionAlpha[6];
                // States 7 and 8 share the well-done line and arrow but differ in the upper prompt
                // and its arrow length.
                Vector2 posdist, pos = Global.GetStringDrawPosition(Localization.String_Help_LastRemainingMatchTapProceed, gameFont);
                spriteBatch.DrawString(gameFont, Localization.String_Help_LastRemainingMatchTapProceed, new Vector2(215f, 245) + pos, new Color(60, 60, 60) * alpha, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.99f);
                spriteBatch.Draw(arrowTexture, new Vector2(360, 100), new Rectangle(0, 500, 20, 165 + (int)pos.Y), Color.White * alpha, 1f, Vector2.Zero, 1, SpriteEffects.None, 0.99f);

                posdist = Global.GetStringDrawPosition(Localization.String_Help_WellDoneNoExtraPoint, gameFont);
                spriteBatch.DrawString(gameFont, Localization.String_Help_WellDoneNoExtraPoint, new Vector2(240 - ScreenManager.xOffset, 595) + posdist, new Color(60, 60, 60) * alpha, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.99f);
                spriteBatch.Draw(arrowTexture, new Vector2(150 - ScreenManager.xOffset, 700), new Rectangle(0, 500, 20, 120 + (int)posdist.Y), Color.White * alpha, 3.5f, Vector2.Zero, 1, SpriteEffects.None, 0.99f);
            }
            if (instructionAlpha[7] > 0)
            {
                float alpha = instructionAlpha[7];
                Vector2 posdist, pos = Global.GetStringDrawPosition(Localization.String_Help_TapProceedRetry, gameFont);
                spriteBatch.DrawString(gameFont, Localization.String_Help_TapProceedRetry, new Vector2(215f, 225f) + pos, new Color(60, 60, 60) * alpha, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.99f);
                spriteBatch.Draw(arrowTexture, new Vector2(360, 100), new Rectangle(0, 500, 20, 165 + (int)pos.Y), Color.White * alpha, 1f, Vector2.Zero, 1, SpriteEffects.None, 0.99f);

                posdist = Global.GetStringDrawPosition(Localization.String_Help_WellDoneNoExtraPoint, gameFont);
                spriteBatch.DrawString(gameFont, Localization.String_Help_WellDoneNoExtraPoint, new Vector2(240 - ScreenManager.xOffset, 595) + posdist, new Color(60, 60, 60) * alpha, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.99f);
                spriteBatch.Draw(arrowTexture, new Vector2(150 - ScreenManager.xOffset, 700), new Rectangle(0, 500, 20, 120 + (int)posdist.Y), Color.White * alpha, 3.5f, Vector2.Zero, 1, SpriteEffects.None, 0.99f);

            }
            if (instructionAlpha[8] > 0)
            {
                float alpha = instructionAlpha[8];
                // States 9 and 10 share the extra-point line and differ in the upper prompt and
                // arrow lengths.
                Vector2 posdist, pos = Global.GetStringDrawPosition(Localization.String_Help_LastRemainingMatchTapProceed, gameFont);
                spriteBatch.DrawString(gameFont, Localization.String_Help_LastRemainingMatchTapProceed, new Vector2(215f, 245f) + pos, new Color(60, 60, 60) * alpha, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.99f);
                spriteBatch.Draw(arrowTexture, new Vector2(360, 100), new Rectangle(0, 500, 20, 145 + (int)pos.Y), Color.White * alpha, 1f, Vector2.Zero, 1, SpriteEffects.None, 0.99f);

                posdist = Global.GetStringDrawPosition(Localization.String_Help_ExcellentExtraPoint, gameFont);
                spriteBatch.DrawString(gameFont, Localization.String_Help_ExcellentExtraPoint, new Vector2(235 - ScreenManager.xOffset, 580) + posdist, new Color(60, 60, 60) * alpha, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.99f);
                spriteBatch.Draw(arrowTexture, new Vector2(150 - ScreenManager.xOffset, 700), new Rectangle(0, 500, 20, 105 + (int)posdist.Y), Color.White * alpha, 3.5f, Vector2.Zero, 1, SpriteEffects.None, 0.99f);
            }
            if (instructionAlpha[9] > 0)
            {
                float alpha = instructionAlpha[9];
                Vector2 posdist, pos = Global.GetStringDrawPosition(Localization.String_Help_TapProceed, gameFont);
                spriteBatch.DrawString(gameFont, Localization.String_Help_TapProceed, new Vector2(245, 290) + pos, new Color(60, 60, 60) * alpha, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.99f);
                spriteBatch.Draw(arrowTexture, new Vector2(360, 100), new Rectangle(0, 500, 20, 195 + (int)pos.Y), Color.White * alpha, 0.5f, Vector2.Zero, 1, SpriteEffects.None, 0.99f);

                posdist = Global.GetStringDrawPosition(Localization.String_Help_ExcellentExtraPoint, gameFont);
                spriteBatch.DrawString(gameFont, Localization.String_Help_ExcellentExtraPoint, new Vector2(235 - ScreenManager.xOffset, 580) + posdist, new Color(60, 60, 60) * alpha, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.99f);
                spriteBatch.Draw(arrowTexture, new Vector2(150 - ScreenManager.xOffset, 700), new Rectangle(0, 500, 20, 130 + (int)posdist.Y), Color.White * alpha, 3.5f, Vector2.Zero, 1, SpriteEffects.None, 0.99f);
            }
            if (instructionAlpha[10] > 0)
            {
                float alpha = instructionAlpha[10];
                // State 11 shows a single line and arrow.
                Vector2 pos = Global.GetStringDrawPosition(Localization.String_Help_HmmNoPointsForBoxing, gameFont);
                spriteBatch.DrawString(gameFont, Localization.String_Help_HmmNoPointsForBoxing, new Vector2(235, 225) + pos, new Color(60, 60, 60) * alpha, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.99f);
                spriteBatch.Draw(arrowTexture, new Vector2(350, 100), new Rectangle(0, 500, 20, 185 + (int)pos.Y), Color.White * alpha, 1f, Vector2.Zero, 1, SpriteEffects.None, 0.99f);
            }
        }
        #endregion
    }
}
