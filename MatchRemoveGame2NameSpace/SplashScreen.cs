/*
 * Plays a timed credits animation driven by a script table. Each entry, ordered by time, adds
 * falling physics bodies (sticks, letters, a floor), swaps banner images, starts music, slows or
 * resumes the physics clock, or ends the screen. Update adds up elapsed milliseconds and fires
 * every entry whose time has passed by moving a cursor through the table. It also steps a Farseer
 * world by a scaled time, so the scene can slow down to a full freeze. Draw paints the background
 * with one sprite batch and the bodies, floor and banner with a second, scaled batch. HandleInput
 * goes to the main menu after a touch or the script's Exit event, and the Back button quits the
 * game.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System.Collections.Generic;

using FarseerPhysics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;

using GameStateManagement;

using MatchRemoveGame2NameSpace.Screens.SplashScreen;


namespace MatchRemoveGame2NameSpace
{
    /// <summary>
    /// Activate has to run before the first Update. The time-0 events use audioPolicy, musicID and
    /// the textures it loads.
    /// </summary>
    internal class SplashScreen: GameScreen
    {
        // time [ms] | event | type | size | parameter 1 | parameter 2 | parameter 3 | parameter 4 | text
        private SplashEvent[] SplashEventList = {
             new SplashEvent(0, SplashEventType.AddBottom, CreditsObject.Type.None, CreditsObject.Size.None, 240, 774, 0, 0, null),
             new SplashEvent(0, SplashEventType.ShowBannerCopyright, CreditsObject.Type.None, CreditsObject.Size.None, 240, 774, 0, 0, null),
             new SplashEvent(0, SplashEventType.AddObject, CreditsObject.Type.Match, CreditsObject.Size.Big, 300, -190, Global.DegreesToRadians(90), 0, null),
             new SplashEvent(0, SplashEventType.AddObject, CreditsObject.Type.Match, CreditsObject.Size.Big, 150, -170, Global.DegreesToRadians(270), 0, null),
             new SplashEvent(0, SplashEventType.AddObject, CreditsObject.Type.Match, CreditsObject.Size.Big, 300, -150, Global.DegreesToRadians(310), 0, null),
             new SplashEvent(0, SplashEventType.AddString, CreditsObject.Type.None, CreditsObject.Size.Big, 240, -410, 0, 0, Localization.String_Credits_Collapsticks),
             new SplashEvent(0, SplashEventType.AddObject, CreditsObject.Type.Match, CreditsObject.Size.Big, 300, -630, Global.DegreesToRadians(120), 0, null),
             new SplashEvent(0, SplashEventType.AddObject, CreditsObject.Type.Match, CreditsObject.Size.Big, 180, -630, Global.DegreesToRadians(220), 0, null),
             new SplashEvent(0, SplashEventType.PlayMusic, CreditsObject.Type.None, CreditsObject.Size.None, 0, 0, 0, 0, null),

             new SplashEvent(1100, SplashEventType.SlowDown, CreditsObject.Type.None, CreditsObject.Size.None, 0, 0, 0, 0, null),
             
             new SplashEvent(2800, SplashEventType.AddString, CreditsObject.Type.None, CreditsObject.Size.Medium, 240, -240, 0, 0, Localization.String_Credits_RenlevanDesign),
             new SplashEvent(2900, SplashEventType.AddObject, CreditsObject.Type.Renlevan, CreditsObject.Size.None, 240, -100, 0, 0, null),

             new SplashEvent(3100, SplashEventType.SpeedUp, CreditsObject.Type.None, CreditsObject.Size.None, 0, 0, 0, 0, null),

             new SplashEvent(3450, SplashEventType.ClearBanner, CreditsObject.Type.None, CreditsObject.Size.None, 240, 774, 0, 0, null),

             new SplashEvent(3900, SplashEventType.SlowDown, CreditsObject.Type.None, CreditsObject.Size.None, 0, 0, 0, 0, null),

             new SplashEvent(5000, SplashEventType.ShowBannerWWW, CreditsObject.Type.None, CreditsObject.Size.None, 240, 774, 0, 0, null),

             new SplashEvent(5900, SplashEventType.SpeedUp, CreditsObject.Type.None, CreditsObject.Size.None, 0, 0, 0, 0, null),

             new SplashEvent(10000, SplashEventType.Exit, CreditsObject.Type.None, CreditsObject.Size.None, 0, 0, 0, 0, null)
        };
        

        private Game game;
        private ContentManager content;

        /// <summary>
        /// Read from the game's services in Activate and used to load and start the splash music.
        /// </summary>
        private IAudioPolicy audioPolicy;
        private int musicID;

        private InputAction menuCancel;

        /// <summary>
        /// Set by the Exit event or by a touch press, and acted on in HandleInput.
        /// </summary>
        private bool exitScreen;

        Texture2D backgroundTexture;
        Texture2D bottomTexture;
        Texture2D renlevanWWWTexture;
        Texture2D copyrightTexture;

        /// <summary>
        /// Total milliseconds since the script started. Event times are compared against it, and
        /// Rewind can move it.
        /// </summary>
        int elapsedGameTime;
        /// <summary>
        /// Holds only this frame's milliseconds scaled by slowMotionCurve, not a running total.
        /// </summary>
        int elapsedPhysicsTime;

        bool slowMotion;
        /// <summary>
        /// Falls linearly from 1 to 0 while slow motion is on. slowMotionCurve is its square, which
        /// is the factor that actually scales physics time.
        /// </summary>
        float slowMotionModifier;
        float slowMotionCurve;

        /// <summary>
        /// Index of the next script entry still to fire.
        /// </summary>
        int nextEventIndex;

        /// <summary>
        /// Centre of the floor body. The banner is drawn centred on it as well.
        /// </summary>
        private Vector2 bottomPosition = Vector2.Zero;

        private System.Random random;

        Texture2D bannerTexture;
        Bottom bottom;

        /// <summary>
        /// Every live credits body and glyph. Update removes those out of sight, and
        /// ExitSplashScreen removes the rest.
        /// </summary>
        List<CreditsObject> creditsObjectList;

        World world;


        public SplashScreen(Game game)
        {
            this.game = game;

            slowMotion = false;
            slowMotionModifier = 1.0f;
            slowMotionCurve = slowMotionModifier;

            exitScreen = false;

            elapsedGameTime = 0;
            elapsedPhysicsTime = 0;

            nextEventIndex = 0;

            bannerTexture = null;

            random = new System.Random();

            // Positive y points down on screen, so this gravity makes spawned objects fall toward
            // the floor.
            world = new World(Vector2.UnitY * 20);

            creditsObjectList = new List<CreditsObject>();

            // Reacts to the gamepad Back button. There are no keyboard keys, and the final
            // argument asks for a new press rather than a held button.
            menuCancel = new InputAction(
                new Buttons[] { Buttons.Back },
                null, true);
        }

        public override void Activate(bool instancePreserved)
        {
            // When the instance was preserved, its assets are still loaded, so loading is skipped.
            if (!instancePreserved)
            {
                if (content == null)
                {
                    content = new ContentManager(ScreenManager.Game.Services, "Content");
                }

                audioPolicy = (IAudioPolicy)game.Services.GetService(typeof(IAudioPolicy));
                musicID = audioPolicy.LoadSong("Matches_splash_screen_long");

                // These two textures are built directly from streams, so the content manager does
                // not own them and Unload disposes them itself. The other two are released by
                // content.Unload.
                backgroundTexture = Global.LoadTextureStream(game.GraphicsDevice, "splashscreen_background.jpg");
                bottomTexture = Global.LoadTextureStream(game.GraphicsDevice, "splashscreen_bottom.png");

                renlevanWWWTexture = content.Load<Texture2D>("graphics/renlevandesign_text");
                copyrightTexture = content.Load<Texture2D>("graphics/copyright_text");
            }

            base.Activate(instancePreserved);
        }

        public override void Deactivate()
        {
            base.Deactivate();
        }

        public override void Unload()
        {
            // Disposes the stream-loaded textures, then lets the content manager free what it
            // loaded.
            backgroundTexture.Dispose();
            bottomTexture.Dispose();

            content.Unload();

            base.Unload();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (IsActive)
            {
                // Milliseconds is the whole-millisecond part of the frame time, which for normal
                // frames is the truncated frame length.
                elapsedGameTime += gameTime.ElapsedGameTime.Milliseconds;
                // Uses the fractional frame time times the curve, then truncates. For example,
                // 16.67 ms × 0.25 gives 4 ms of physics.
                elapsedPhysicsTime = (int) (((float)gameTime.ElapsedGameTime.TotalMilliseconds) * slowMotionCurve);
                int elapsedTime = gameTime.ElapsedGameTime.Milliseconds;

                if (slowMotion)
                {
                    if (slowMotionModifier > 0)
                    {
                        // The modifier drops by one over 1500 ms of real time. After 750 ms it is
                        // 0.5, so the curve is 0.25 and physics runs at a quarter of real speed.
                        slowMotionModifier -= elapsedTime / 1500.0f;
                        slowMotionModifier = MathHelper.Clamp(slowMotionModifier, 0, 1);
                        slowMotionCurve = (float)System.Math.Pow(slowMotionModifier, 2);
                    }                    
                }
                else
                {
                    // SpeedUp returns to full speed at once, with no ramp back up.
                    if (slowMotionModifier < 1)
                    {
                        slowMotionModifier = 1;
                        slowMotionCurve = slowMotionModifier;
                    }
                }

                float elapsedPhysicsSeconds = elapsedPhysicsTime * 0.001f;

                // Once the curve reaches 0 the world is not stepped at all, so every body freezes
                // where it is.
                if (slowMotionCurve > 0)
                {
                    world.Step(elapsedPhysicsSeconds);
                }

                // Walks the list backwards so RemoveAt does not shift entries that have not been
                // checked yet.
                for (int i = creditsObjectList.Count; i > 0; i--)
                {
                    if (creditsObjectList[i-1].IsOutOfSight())
                    {
                        // The object's own Remove is called before the list drops its reference.
                        creditsObjectList[i-1].Remove();
                        creditsObjectList.RemoveAt(i-1);
                    }
                }

                // A while loop, so every due entry fires in the same frame. On the first frame all
                // nine time-0 entries fire. An entry fires only once the elapsed time is strictly
                // greater than its time.
                while ((nextEventIndex < SplashEventList.Length) && elapsedGameTime > SplashEventList[nextEventIndex].time)
                {
                    bool setAngularVelocity = false;
                    // Works on a copy so the random choices below never overwrite the script
                    // table. A replayed entry draws fresh values each time.
                    SplashEvent splashEvent = SplashEventList[nextEventIndex].Clone();

                    // A random entry becomes an ordinary AddObject with a random kind, and it
                    // always gets an angular velocity.
                    if (splashEvent.splashEventType == SplashEventType.AddRandomObject)
                    {
                        setAngularVelocity = true;

                        splashEvent.splashEventType = SplashEventType.AddObject;

                        // Picks the object kind, and for some kinds the size or extra parameter,
                        // from a random number.
                        switch (random.Next(2, 13))
                        {
                            case 1:
                                {
                                    splashEvent.objectType = CreditsObject.Type.Match;
                                    splashEvent.objectSize = CreditsObject.Size.Big;
                                    break;
                                }
                            case 2:
                                {
                                    splashEvent.objectType = CreditsObject.Type.Match;
                                    splashEvent.objectSize = CreditsObject.Size.Small;
                                    break;
                                }
                            case 3:
                                {
                                    splashEvent.objectType = CreditsObject.Type.Eraser;
                                    break;
                                }
                            case 4:
                                {
                                    splashEvent.objectType = CreditsObject.Type.Pencil;
                                    // Pencils get a random fourth parameter in the range 150 to
                                    // 359, which is passed on to InitializeGraphics.
                                    splashEvent.p4 = random.Next(150, 360);
                                    break;
                                }
                            case 5:
                                {
                                    splashEvent.objectType = CreditsObject.Type.Tube1;
                                    break;
                                }
                            case 6:
                                {
                                    splashEvent.objectType = CreditsObject.Type.Tube2;
                                    break;
                                }
                            case 7:
                                {
                                    splashEvent.objectType = CreditsObject.Type.Bullet;
                                    break;
                                }
                            case 8:
                                {
                                    splashEvent.objectType = CreditsObject.Type.Dice;
                                    break;
                                }
                            case 9:
                                {
                                    splashEvent.objectType = CreditsObject.Type.Chip1;
                                    break;
                                }
                            case 10:
                                {
                                    splashEvent.objectType = CreditsObject.Type.Chip2;
                                    break;
                                }
                            case 11:
                                {
                                    splashEvent.objectType = CreditsObject.Type.Diamond;
                                    break;
                                }
                            case 12:
                                {
                                    splashEvent.objectType = CreditsObject.Type.Renlevan;
                                    break;
                                }
                        }

                        // Zero means "not given" here. A zero x becomes a random x from 0 to 479,
                        // and a zero angle becomes a random whole-degree angle.
                        if (splashEvent.p1 == 0)
                        {
                            splashEvent.p1 = random.Next(0, 480);
                        }

                        if (splashEvent.p3 == 0)
                        {
                            splashEvent.p3 = Global.DegreesToRadians(random.Next(0, 359));
                        }
                    }

                    switch (splashEvent.splashEventType)
                    {
                        case SplashEventType.ShowBannerWWW:
                            {
                                bannerTexture = renlevanWWWTexture;
                                break;
                            }

                        case SplashEventType.ShowBannerCopyright:
                            {
                                bannerTexture = copyrightTexture;
                                break;
                            }

                        case SplashEventType.ClearBanner:
                            {
                                bannerTexture = null;
                                break;
                            }

                        case SplashEventType.SlowDown:
                            {
                                slowMotion = true;
                                break;
                            }

                        case SplashEventType.SpeedUp:
                            {
                                slowMotion = false;
                                break;
                            }

                        case SplashEventType.PlayMusic:
                            {
                                audioPolicy.PlaySong(musicID, false, true);
                                break;
                            }

                        case SplashEventType.Exit:
                            {
                                exitScreen = true;
                                break;
                            }

                        case SplashEventType.Rewind:
                            {
                                // Moves the script clock to p1 and the cursor by p2, and then the
                                // increment at the end of the loop adds one more. To jump back
                                // from entry r to entry k, p2 must be k − r − 1.
                                elapsedGameTime = (int)splashEvent.p1;
                                nextEventIndex += (int)splashEvent.p2;
                                break;
                            }

                        case SplashEventType.AddBottom:
                            {

                                // 52/2 is integer division and gives 26, so with a yOffset of 0
                                // the floor centre is at (240, 774).
                                bottomPosition = new Vector2(240, 800 + ScreenManager.yOffset-52/2);

                                bottom = new Bottom();

                                bottom.Initialize(game, world, bottomTexture, bottomPosition.X, bottomPosition.Y, 0);

                                break;
                            }

                        case SplashEventType.AddObject:
                            {
                                // The object is listed first and then given graphics and a body.
                                // Its spawn point is (p1, p2), its angle is p3, and p4 goes to the
                                // graphics setup.
                                CreditsObject creditsObject = new CreditsObject(game.GraphicsDevice);

                                creditsObjectList.Add(creditsObject);

                                creditsObject.InitializeGraphics(content, splashEvent.objectType, splashEvent.objectSize, ' ', splashEvent.p4);
                                creditsObject.InitializePhysics(world, new Vector2(splashEvent.p1, splashEvent.p2), splashEvent.p3);

                                // Big matches get a random spin unless their angle is exactly the
                                // 90° value computed the same way as in the script table.
                                if (splashEvent.objectType == CreditsObject.Type.Match && splashEvent.objectSize == CreditsObject.Size.Big && splashEvent.p3 != Global.DegreesToRadians(90))
                                {
                                    setAngularVelocity = true;
                                }

                                if (setAngularVelocity)
                                {
                                    // Integer division by a float gives a spin from −1.0 to 0.9 in
                                    // steps of 0.1.
                                    creditsObject.SetAngularVelocity((float)random.Next(-10, 10) / 10);
                                }

                                break;
                            }

                        case SplashEventType.AddString:
                            {
                                float length = 0;
                                float letterGap;
                                float spaceWidth;

                                // Parallel lists with one entry per character, including spaces,
                                // so width i always belongs to glyph i.
                                List<CreditsObject> stringList = new List<CreditsObject>();
                                List<float> widthList = new List<float>();

                                // letterGap is the gap added between adjacent glyphs and spaceWidth is
                                // the width given to a space character; bigger sizes get narrower
                                // spaces.
                                if (splashEvent.objectSize == CreditsObject.Size.Big)
                                {
                                    letterGap = 0;
                                    spaceWidth = 10;
                                }
                                else if (splashEvent.objectSize == CreditsObject.Size.Medium)
                                {
                                    letterGap = 0;
                                    spaceWidth = 20;
                                }
                                else
                                {
                                    letterGap = 0;
                                    spaceWidth = 30;
                                }

                                float gap = 0;

                                // First pass: creates a glyph for each non-space character,
                                // measures it and adds up the total string length. No physics body
                                // exists yet.
                                foreach (char c in splashEvent.textString)
                                {
                                    CreditsObject creditsObject = null;
                                    float width;

                                    if (c != ' ')
                                    {
                                        creditsObject = new CreditsObject(game.GraphicsDevice);

                                        creditsObject.InitializeGraphics(content, CreditsObject.Type.Glyph, splashEvent.objectSize, c, splashEvent.p4);

                                        width = creditsObject.GetWidth();

                                        creditsObjectList.Add(creditsObject);
                                    }
                                    else
                                    {
                                        width = spaceWidth;
                                    }

                                    // Spaces add a null so the indices stay aligned with
                                    // widthList. The second pass skips the null and only advances
                                    // x.
                                    stringList.Add(creditsObject);
                                    widthList.Add(width);

                                    // gap is 0 for the first character and letterGap afterwards, so
                                    // the total has no leading gap: "AB" is width(A) + letterGap +
                                    // width(B).
                                    length = length + width + gap;
                                    gap = letterGap;
                                }

                                // p4 sets alignment around p1. Zero centres the string, a positive
                                // value makes p1 the right edge, and a negative value makes p1 the
                                // left edge.
                                float x = splashEvent.p1;

                                if (splashEvent.p4 == 0)
                                {
                                    x -= length / 2;
                                }
                                else if (splashEvent.p4 > 0)
                                {
                                    x -= length;
                                }

                                float previousWidth = 0;

                                gap = 0;

                                // Second pass: each glyph centre moves on by half the previous
                                // width, half its own width and the gap. For "AB" with widths 20
                                // and 30 centred at 240, x starts at 215, A lands at 225 and B at
                                // 250, so the string ends at 265.
                                for (int i = 0; i < stringList.Count; i++)
                                {
                                    float currentWidth = widthList[i] / 2;

                                    x = x + previousWidth + currentWidth + gap;

                                    if (stringList[i] != null)
                                    {
                                        stringList[i].InitializePhysics(world, new Vector2(x, splashEvent.p2), splashEvent.p3);
                                    }

                                    previousWidth = currentWidth;

                                    gap = letterGap;
                                }

                                // Only the local layout lists are emptied. The glyphs stay in
                                // creditsObjectList and in the world.
                                stringList.Clear();
                                widthList.Clear();

                                break;
                            }
                    }

                    // Runs after every event, including Rewind, so the cursor always moves past
                    // the entry just handled.
                    nextEventIndex++;
                }

            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void HandleInput(GameTime gameTime, InputState input)
        {
            PlayerIndex playerIndex;
            
            // Back quits the whole game instead of skipping to the menu.
            if (menuCancel.Evaluate(input, ControllingPlayer, out playerIndex))
            {
                OnCancel();
            }

            // Only the first touch point is checked, and only in the frame its press begins.
            if (input.TouchState.Count > 0)
            {
                if (input.TouchState[0].State == TouchLocationState.Pressed)
                {
                    exitScreen = true;
                }
            }

            // Whether the flag came from a touch or from the script's Exit event, the move to the
            // menu happens here.
            if (exitScreen)
            {
                ExitSplashScreen();
            }
        }

        protected void OnCancel()
        {
            ScreenManager.Game.Exit();
        }

        /// <summary>
        /// Removes every credits body and the floor, then puts the main menu on top and removes
        /// this screen. It relies on the AddBottom event having already created bottom.
        /// </summary>
        private void ExitSplashScreen()
        {
            foreach (CreditsObject creditsObject in creditsObjectList)
            {
                creditsObject.Remove();
            }
            creditsObjectList.Clear();

            bottom.Remove();

            ScreenManager.AddScreen(new PhoneMainMenuScreen(), null);
            ScreenManager.RemoveScreen(this);
        }
        
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteBatch spriteBatch_back=ScreenManager.SpriteBatch_back;

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);

            // The background uses its own batch with no scale matrix and is stretched over the
            // whole viewport at depth 1.
            spriteBatch_back.Begin();
            spriteBatch_back.Draw(backgroundTexture, fullscreen, new Rectangle(0, 0, backgroundTexture.Width, backgroundTexture.Height), Color.White, 0, Vector2.Zero, SpriteEffects.None, 1);
            spriteBatch_back.End();

            // BackToFront sorting makes each sprite's layer depth decide overlap; the banner at
            // 0.2 is drawn over anything with a higher depth, as in the credits.
            spriteBatch.Begin(
                SpriteSortMode.BackToFront,
                BlendState.NonPremultiplied,
                null,
                null,
                null,
                null,
                ScreenManager.Scale);

            // Each credits object draws itself into the scaled batch with its own layer depth.
            foreach (CreditsObject creditsObject in creditsObjectList)
            {
                creditsObject.Draw(spriteBatch);
            }

            if (bottom != null)
            {
                bottom.Draw(spriteBatch);
            }

            if (bannerTexture != null)
            {
                // The banner is centred on bottomPosition by using the texture centroid as its
                // origin.
                spriteBatch.Draw(bannerTexture, bottomPosition, new Rectangle(0, 0, bannerTexture.Width, bannerTexture.Height), Color.White, 0, Global.GetTextureCentroid(bannerTexture), 1, SpriteEffects.None, 0.2f);
            }


            spriteBatch.End();

            base.Draw(gameTime);
        }



        /// <summary>
        /// One script entry. p1 to p4 mean different things for each event type: position, angle
        /// and an extra parameter for objects and strings, or clock and cursor values for Rewind.
        /// </summary>
        private class SplashEvent
        {
            public int time;
            public SplashEventType splashEventType;
            public CreditsObject.Type objectType;
            public CreditsObject.Size objectSize;
            public float p1;
            public float p2;
            public float p3;
            public float p4; 
            public string textString;

            public SplashEvent(int time, SplashEventType splashEventType, CreditsObject.Type objectType, CreditsObject.Size objectSize, float p1, float p2, float p3, float p4, string textString)
            {
                this.time = time;
                this.splashEventType = splashEventType;
                this.objectType = objectType;
                this.objectSize = objectSize;
                this.p1 = p1;
                this.p2 = p2;
                this.p3 = p3;
                this.p4 = p4;
                this.textString = textString;
            }

            /// <summary>
            /// Used by Update so it can change the random fields of a copy. The text string is
            /// shared, which is harmless because strings are immutable.
            /// </summary>
            public SplashEvent Clone()
            {
                return new SplashEvent(time, splashEventType, objectType, objectSize, p1, p2, p3, p4, textString);
            }
        }

        /// <summary>
        /// The actions a script entry can trigger. Update handles each one in its switch.
        /// </summary>
        private enum SplashEventType
        {
            AddObject,
            AddRandomObject,
            AddString,
            AddBottom,
            SlowDown,
            SpeedUp,
            ShowBannerWWW,
            ShowBannerCopyright,
            ClearBanner,
            PlayMusic,
            /// <summary>
            /// Repositions the script clock and cursor, so part of the script can be replayed.
            /// </summary>
            Rewind,
            Exit,
        }
    }
}
