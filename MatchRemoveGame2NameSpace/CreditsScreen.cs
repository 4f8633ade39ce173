/*
 * Plays the credits as a physics scene. A fixed table of timed events drops objects and
 * letter-by-letter strings into a Farseer world whose gravity pulls them onto a floor body. Each
 * Update advances a millisecond clock and steps the world by a frame time that slow-motion events
 * can shrink to zero. It then removes bodies that report they are out of sight and runs every
 * table event whose time has passed. A Rewind event at the end of the table moves the clock and
 * index back, so the last few events repeat for as long as the screen stays open. Activate must
 * load the textures, content manager and song before Update runs the events that use them.
 * ExitCreditsScreen, reached by Back, a touch release or an Exit event, removes every body, calls
 * creditExit on the gameplay screen and removes this screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using GameStateManagement;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Common.Decomposition;
using MatchRemoveGame2NameSpace.Screens.SplashScreen;
using Microsoft.Xna.Framework.Media;

namespace MatchRemoveGame2NameSpace
{
    /// <summary>
    /// Screen that owns the credits physics world and every body in it; it keeps the GameplayScreen
    /// only to call creditExit on it when the credits close.
    /// </summary>
    class CreditsScreen : GameScreen
    {
        GameplayScreen gameScreen;

        Game game;
        /// <summary>
        /// Created in Activate from the screen manager's services and rooted at Content; every
        /// object and glyph gets it through CreditsObject.InitializeGraphics, and the banner
        /// textures are loaded from it.
        /// </summary>
        ContentManager content;
        /// <summary>
        /// Looked up from the game's services in Activate; musicID is the handle LoadSong returns
        /// there, played later by the PlayMusic event.
        /// </summary>
        IAudioPolicy audioPolicy;
        int musicID;

        InputAction menuCancel;

        /// <summary>
        /// Set by a touch release or by an Exit event in Update, and acted on at the end of
        /// HandleInput.
        /// </summary>
        bool exitScreen;

        /// <summary>
        /// The first two come from Global.LoadTextureStream and are disposed by hand in Unload; the
        /// banner textures come from the content manager and are released by content.Unload.
        /// </summary>
        Texture2D backgroundTexture = null;
        Texture2D bottomTexture = null;
        Texture2D renlevanWWWTexture = null;
        Texture2D copyrightTexture = null;

        /// <summary>
        /// Script clock in milliseconds, compared with CreditsEvent.time; it advances at real speed
        /// even during slow motion and is moved back by Rewind.
        /// </summary>
        int elapsedGameTime;
        /// <summary>
        /// Physics time for the current frame only, in milliseconds, already scaled by
        /// slowMotionCurve and truncated to an int.
        /// </summary>
        int elapsedPhysicsTime;

        /// <summary>
        /// SlowDown sets this and SpeedUp clears it; while it is set, slowMotionModifier falls
        /// linearly from 1 to 0 over 1500 ms, and slowMotionCurve, its square, is the factor
        /// applied to physics time.
        /// </summary>
        bool slowMotion;
        float slowMotionModifier;
        float slowMotionCurve;

        /// <summary>
        /// Index of the next table entry; the table must stay sorted by time, because the event
        /// loop stops at the first entry that is not yet due.
        /// </summary>
        int nextEventIndex;

        System.Random random;

        /// <summary>
        /// Floor position set by AddBottom; the banner is drawn at this same point.
        /// </summary>
        Vector2 bottomPosition = Vector2.Zero;

        /// <summary>
        /// Chosen by the banner events; null means no banner is drawn.
        /// </summary>
        Texture2D bannerTexture;
        Bottom bottom;
        /// <summary>
        /// Every live object and letter body; the cull loop, Draw and ExitCreditsScreen all walk
        /// this list.
        /// </summary>
        List<CreditsObject> creditsObjectList;
        World world;

        /// <summary>
        /// Kinds of table entries handled by the switch in Update; AddRandomObject is rewritten
        /// into AddObject before that switch runs.
        /// </summary>
        private enum CreditsEventType { AddObject, AddRandomObject, AddString, AddBottom, SlowDown, SpeedUp, ShowBannerWWW, ShowBannerCopyright, ClearBanner, PlayMusic, Rewind, Exit };
        /// <summary>
        /// One scripted step: its time in script milliseconds, plus four float parameters whose
        /// meaning depends on the event type.
        /// </summary>
        private class CreditsEvent
        {
            public int time;
            public CreditsEventType creditsEventType;
            public CreditsObject.Type objectType;
            public CreditsObject.Size objectSize;
            /// <summary>
            /// For AddObject and AddString, p1 and p2 are the spawn x and y and p3 is the angle in
            /// radians. p4 goes to InitializeGraphics, and for strings it also picks alignment: 0
            /// centers on p1, positive ends at p1, negative starts at p1. Rewind uses p1 as the new
            /// clock value and p2 as an index offset.
            /// </summary>
            public float p1, p2, p3, p4;
            public string textString;

            public CreditsEvent(int time, CreditsEventType creditsEventType, CreditsObject.Type objectType, CreditsObject.Size objectSize, float p1, float p2, float p3, float p4, string textString)
            {
                this.time = time;
                this.creditsEventType = creditsEventType;
                this.objectType = objectType;
                this.objectSize = objectSize;
                this.p1 = p1;
                this.p2 = p2;
                this.p3 = p3;
                this.p4 = p4;
                this.textString = textString;
            }

            /// <summary>
            /// Update works on a clone so the rewrites for AddRandomObject never touch the table
            /// entry. That entry keeps p1 and p3 at 0 and is replayed by Rewind, so each replay
            /// picks a new random x and angle.
            /// </summary>
            public CreditsEvent Clone()
            {
                return new CreditsEvent(time, creditsEventType, objectType, objectSize, p1, p2, p3, p4, textString);
            }
        }

        /// <summary>
        /// Read in order by Update; entries with the same time run in one frame in the order
        /// listed. Spawn y values are negative, so objects start above the view and fall in. Each
        /// SlowDown is followed by a SpeedUp 2000 ms later: for example, from 1100 to 3100 the
        /// world slows to a stop over 1500 ms and then stays frozen for 500 ms. All strings here
        /// have p4 0, so they are centered on x 240.
        /// </summary>
        CreditsEvent[] CreditsEventList =
            {
                new CreditsEvent(0,     CreditsEventType.AddBottom, CreditsObject.Type.None , CreditsObject.Size.None, 240, 800 - 26, 0, 0, null),
                new CreditsEvent(0,     CreditsEventType.ShowBannerCopyright, CreditsObject.Type.None , CreditsObject.Size.None, 240, 800 - 26, 0, 0, null),
                new CreditsEvent(0,     CreditsEventType.AddObject, CreditsObject.Type.Match , CreditsObject.Size.Big, 300, -190, Global.DegreesToRadians(90), 0, null),
                new CreditsEvent(0,     CreditsEventType.AddObject, CreditsObject.Type.Match , CreditsObject.Size.Big, 150, -170, Global.DegreesToRadians(270), 0, null),
                new CreditsEvent(0,     CreditsEventType.AddObject, CreditsObject.Type.Match , CreditsObject.Size.Big, 300, -150, Global.DegreesToRadians(310), 0, null),

                new CreditsEvent(0,     CreditsEventType.AddString, CreditsObject.Type.None , CreditsObject.Size.Small, 240, -480, 0, 0, Localization.String_Credits_YouHaveCompleted),
                new CreditsEvent(0,     CreditsEventType.AddString, CreditsObject.Type.None , CreditsObject.Size.Big, 240, -410, 0, 0, Localization.String_Credits_Collapsticks),

                new CreditsEvent(0,     CreditsEventType.AddObject, CreditsObject.Type.Match , CreditsObject.Size.Big, 300, -730, Global.DegreesToRadians(120), 0, null),
                new CreditsEvent(0,     CreditsEventType.AddObject, CreditsObject.Type.Match , CreditsObject.Size.Big, 180, -730, Global.DegreesToRadians(220), 0, null),

                new CreditsEvent(0,     CreditsEventType.PlayMusic, CreditsObject.Type.None , CreditsObject.Size.None, 0, 0, 0, 0, null),
                new CreditsEvent(1100,     CreditsEventType.SlowDown, CreditsObject.Type.None , CreditsObject.Size.None, 0, 0, 0, 0, null),

                new CreditsEvent(2800,     CreditsEventType.AddString, CreditsObject.Type.None , CreditsObject.Size.Small, 240, -300, 0, 0, Localization.String_Credits_By),
                new CreditsEvent(2800,     CreditsEventType.AddString, CreditsObject.Type.None , CreditsObject.Size.Medium, 240, -240, 0, 0, Localization.String_Credits_RenlevanDesign),
                
                new CreditsEvent(2900,     CreditsEventType.AddObject, CreditsObject.Type.Renlevan , CreditsObject.Size.None, 240, -100, 0, 0, null),
                
                new CreditsEvent(3100,     CreditsEventType.SpeedUp, CreditsObject.Type.None , CreditsObject.Size.None, 0, 0, 0, 0, null),

                new CreditsEvent(3900,     CreditsEventType.SlowDown, CreditsObject.Type.None , CreditsObject.Size.None, 0, 0, 0, 0, null),

                new CreditsEvent(5900,     CreditsEventType.SpeedUp, CreditsObject.Type.None , CreditsObject.Size.None, 0, 0, 0, 0, null),
                
                new CreditsEvent(7800,     CreditsEventType.AddString, CreditsObject.Type.None , CreditsObject.Size.Small, 240, -300, 0, 0, Localization.String_Credits_Visuals),
                new CreditsEvent(7800,     CreditsEventType.AddString, CreditsObject.Type.None , CreditsObject.Size.Medium, 240, -240, 0, 0, "ALEX MORGAN"),

                new CreditsEvent(7800,     CreditsEventType.AddObject, CreditsObject.Type.Pencil , CreditsObject.Size.None, 240, -150, Global.DegreesToRadians(-10), 280, null),

                new CreditsEvent(8600,     CreditsEventType.SlowDown, CreditsObject.Type.None , CreditsObject.Size.None, 0, 0, 0, 0, null),

                new CreditsEvent(10600,     CreditsEventType.SpeedUp, CreditsObject.Type.None , CreditsObject.Size.None, 0, 0, 0, 0, null),
                
                new CreditsEvent(12800,     CreditsEventType.AddString, CreditsObject.Type.None , CreditsObject.Size.Small, 240, -300, 0, 0, Localization.String_Credits_Sounds),
                new CreditsEvent(12800,     CreditsEventType.AddString, CreditsObject.Type.None , CreditsObject.Size.Medium, 240, -240, 0, 0, "SAM RIVERS"),
                
                new CreditsEvent(12800,     CreditsEventType.AddObject, CreditsObject.Type.Dice , CreditsObject.Size.None, 240, -150, Global.DegreesToRadians(10), 0, null),
                
                new CreditsEvent(13600,     CreditsEventType.SlowDown, CreditsObject.Type.None , CreditsObject.Size.None, 0, 0, 0, 0, null),

                new CreditsEvent(15600,     CreditsEventType.SpeedUp, CreditsObject.Type.None , CreditsObject.Size.None, 0, 0, 0, 0, null),
                
                new CreditsEvent(17800,     CreditsEventType.AddString, CreditsObject.Type.None , CreditsObject.Size.Small, 240, -300, 0, 0, Localization.String_Credits_Programming),
                new CreditsEvent(17800,     CreditsEventType.AddString, CreditsObject.Type.None , CreditsObject.Size.Medium, 240, -240, 0, 0, "JORDAN LEE"),
                
                new CreditsEvent(17800,     CreditsEventType.AddObject, CreditsObject.Type.Diamond , CreditsObject.Size.None, 240, -150, 0, 200, null),

                new CreditsEvent(18600,     CreditsEventType.SlowDown, CreditsObject.Type.None , CreditsObject.Size.None, 0, 0, 0, 0, null),

                new CreditsEvent(20600,     CreditsEventType.SpeedUp, CreditsObject.Type.None , CreditsObject.Size.None, 0, 0, 0, 0, null),
                
                new CreditsEvent(22800,     CreditsEventType.AddString, CreditsObject.Type.None , CreditsObject.Size.Small, 240, -300, 0, 0, Localization.String_Credits_Coding),
                new CreditsEvent(22800,     CreditsEventType.AddString, CreditsObject.Type.None , CreditsObject.Size.Medium, 240, -240, 0, 0, "CASEY BROOKS"),
                
                new CreditsEvent(22800,     CreditsEventType.AddObject, CreditsObject.Type.Bullet , CreditsObject.Size.None, 240, -150, Global.DegreesToRadians(40), 200, null),

                new CreditsEvent(23600,     CreditsEventType.SlowDown, CreditsObject.Type.None , CreditsObject.Size.None, 0, 0, 0, 0, null),

                new CreditsEvent(25600,     CreditsEventType.SpeedUp, CreditsObject.Type.None , CreditsObject.Size.None, 0, 0, 0, 0, null),
                
                new CreditsEvent(27800,     CreditsEventType.AddString, CreditsObject.Type.None , CreditsObject.Size.Small, 240, -300, 0, 0, Localization.String_Credits_PhysicsEngine),
                new CreditsEvent(27800,     CreditsEventType.AddString, CreditsObject.Type.None , CreditsObject.Size.Medium, 240, -240, 0, 0, "FARSEER PHYSICS"),
                                
                new CreditsEvent(28600,     CreditsEventType.SlowDown, CreditsObject.Type.None , CreditsObject.Size.None, 0, 0, 0, 0, null),

                new CreditsEvent(30600,     CreditsEventType.SpeedUp, CreditsObject.Type.None , CreditsObject.Size.None, 0, 0, 0, 0, null),
                
                new CreditsEvent(32800,     CreditsEventType.AddRandomObject, CreditsObject.Type.None , CreditsObject.Size.None, 0, -200, 0, 0, null),

                new CreditsEvent(33300,     CreditsEventType.Rewind,  CreditsObject.Type.None , CreditsObject.Size.None, 32700, -4, 0, 0, null),
            };

        // -----------------------------------------------------------
        // Class methods
        // -----------------------------------------------------------

        public CreditsScreen(Game game, GameplayScreen screen)
        {
            // Only state is set here: clock and index at 0, no slow motion, with modifier and
            // curve both 1, meaning physics runs at full speed.
            this.game = game;
            this.slowMotion = false;
            this.slowMotionModifier = 1.0f;
            this.slowMotionCurve = this.slowMotionModifier;
            this.exitScreen = false;

            this.elapsedGameTime = 0;
            this.elapsedPhysicsTime = 0;

            this.nextEventIndex = 0;

            this.bannerTexture = null;

            this.gameScreen = screen;
            this.random = new Random();
            // Gravity of 20 along +Y, so objects spawned at negative y fall down toward the floor.
            this.world = new World(Vector2.UnitY * 20);

            this.creditsObjectList = new List<CreditsObject>();

            // Evaluated in HandleInput; a match goes through OnCancel to ExitCreditsScreen.
            menuCancel = new InputAction(new Buttons[1] { Buttons.Back }, null, true);

            // Keeps the screen manager from serializing this screen.
            this.IsSerializable = false;
        }

        public override void Activate(bool instancePreserved)
        {
            // When the instance was preserved nothing is reloaded, and the fields keep what the
            // earlier activation loaded.
            if (!instancePreserved)
            {
                // Reuses an existing content manager, so a repeat activation does not create a
                // second one.
                if (content == null)
                {
                    content = new ContentManager(ScreenManager.Game.Services, "Content");
                }

                // The cast expects an IAudioPolicy service to be registered on the game.
                audioPolicy = (IAudioPolicy)game.Services.GetService(typeof(IAudioPolicy));
                musicID = audioPolicy.LoadSong("Matches_credits");

                // Load textures
                backgroundTexture = Global.LoadTextureStream(game.GraphicsDevice, "splashscreen_background.jpg");
                // These two use Global.LoadTextureStream rather than the content manager, which is
                // why Unload disposes them itself.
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

        /// <summary>
        /// Disposes the two stream-loaded textures, then unloads the content manager that owns the
        /// banner textures.
        /// </summary>
        public override void Unload()
        {
            // Unload textures
            backgroundTexture.Dispose();
            bottomTexture.Dispose();

            content.Unload();

            base.Unload();
        }

        /// <summary>
        /// Runs only while the screen is active, in this order: clock, physics step, cull, due
        /// events. Objects added by events therefore get their first physics step on the next
        /// update.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Perform physics only if this screen is the active screen
            if (IsActive)
            {
                // The clock uses real frame time, so event timing does not stretch when physics
                // slows; Milliseconds is only the millisecond part of the frame span.
                elapsedGameTime += gameTime.ElapsedGameTime.Milliseconds;
                // Uses the curve left by the previous frame, because the modifier is updated
                // below. Example: a 16.7 ms frame at curve 0.25 gives (int)(16.7 * 0.25) = 4 ms of
                // physics.
                elapsedPhysicsTime = (int)((float)gameTime.ElapsedGameTime.TotalMilliseconds * slowMotionCurve);

                int ms = gameTime.ElapsedGameTime.Milliseconds;
                if (slowMotion)
                {
                    if (slowMotionModifier > 0)
                    {
                        // A 16 ms frame lowers the modifier by about 0.0107, so it goes from 1 to
                        // 0 in 1500 ms. Squaring drops the speed fastest at the start and eases
                        // into the stop; at 750 ms the modifier is 0.5 and the curve 0.25.
                        slowMotionModifier -= ms / 1500.0f;
                        slowMotionModifier = MathHelper.Clamp(slowMotionModifier, 0, 1);
                        slowMotionCurve = (float)Math.Pow(slowMotionModifier, 2.0);
                    }
                }
                else if (slowMotionModifier < 1)
                {
                    // SpeedUp snaps straight back to full speed with no ramp.
                    slowMotionModifier = 1;
                    slowMotionCurve = slowMotionModifier;
                }

                float elapsedPhysicsSeconds = elapsedPhysicsTime * 0.001f;

                // At curve 0 the world is not stepped at all, so bodies freeze in place until
                // SpeedUp. Otherwise Step takes seconds, so 16 ms becomes 0.016.
                if (slowMotionCurve > 0)
                {
                    world.Step(elapsedPhysicsSeconds);
                }

                // Check for objects that are out of sight (eg. fell down to bottom) and remove them
                for (int i = creditsObjectList.Count; i > 0; i--)
                {
                    // Walks the list backwards so RemoveAt does not shift entries still to be
                    // checked; each object gets Remove before it leaves the list.
                    if (creditsObjectList[i - 1].IsOutOfSight())
                    {
                        creditsObjectList[i - 1].Remove();
                        creditsObjectList.RemoveAt(i - 1);
                    }
                }

                // Process credits events
                while ((nextEventIndex < CreditsEventList.Length) && (elapsedGameTime > CreditsEventList[nextEventIndex].time))
                {
                    // The loop's strict greater-than means events at time 0 wait for the first
                    // frame with a nonzero clock, and every due event runs within the same frame.
                    // Random drops always get a random spin, and big matches get one unless their
                    // angle is 90 degrees.
                    bool forceRandomAngularVelocity = false;

                    CreditsEvent creditsEvent = CreditsEventList[nextEventIndex].Clone();

                    if (creditsEvent.creditsEventType == CreditsEventType.AddRandomObject)
                    {
                        forceRandomAngularVelocity = true;
                        creditsEvent.creditsEventType = CreditsEventType.AddObject;
                        // Next's upper bound is exclusive. Only the Match cases set a size; the
                        // other types keep the entry's size, which is None for the table's random
                        // drop.
                        int randomType = random.Next(2, 13);
                        switch (randomType)
                        {
                            case 1: creditsEvent.objectType = CreditsObject.Type.Match; creditsEvent.objectSize = CreditsObject.Size.Big; break;
                            case 2: creditsEvent.objectType = CreditsObject.Type.Match; creditsEvent.objectSize = CreditsObject.Size.Small; break;
                            case 3: creditsEvent.objectType = CreditsObject.Type.Eraser; break;
                            // This value, 150 to 359, goes to InitializeGraphics as p4, like the
                            // fixed 280 in the table's pencil entry.
                            case 4: creditsEvent.objectType = CreditsObject.Type.Pencil; creditsEvent.p4 = random.Next(150, 360); ; break;
                            case 5: creditsEvent.objectType = CreditsObject.Type.Tube1; break;
                            case 6: creditsEvent.objectType = CreditsObject.Type.Tube2; break;
                            case 7: creditsEvent.objectType = CreditsObject.Type.Bullet; break;
                            case 8: creditsEvent.objectType = CreditsObject.Type.Dice; break;
                            case 9: creditsEvent.objectType = CreditsObject.Type.Chip1; break;
                            case 10: creditsEvent.objectType = CreditsObject.Type.Chip2; break;
                            case 11: creditsEvent.objectType = CreditsObject.Type.Diamond; break;
                            case 12: creditsEvent.objectType = CreditsObject.Type.Renlevan; break;
                        }
                        // Zero means pick at random: x from 0 to 479, and an angle of 0 to 358
                        // degrees converted to radians.
                        if (creditsEvent.p1 == 0)
                        {
                            creditsEvent.p1 = random.Next(0, 480);
                        }
                        if (creditsEvent.p3 == 0)
                        {
                            creditsEvent.p3 = Global.DegreesToRadians(random.Next(0, 359));
                        }
                    }

                    switch (creditsEvent.creditsEventType)
                    {
                        case CreditsEventType.ShowBannerWWW: bannerTexture = renlevanWWWTexture; break;
                        case CreditsEventType.ShowBannerCopyright: bannerTexture = copyrightTexture; break;
                        case CreditsEventType.ClearBanner: bannerTexture = null; break;

                        case CreditsEventType.SlowDown:
                            slowMotion = true;
                            break;

                        case CreditsEventType.SpeedUp:
                            slowMotion = false;
                            break;

                        case CreditsEventType.PlayMusic:
                            audioPolicy.PlaySong(musicID, true, false);
                            break;

                        case CreditsEventType.Exit:
                            exitScreen = true;
                            break;

                        case CreditsEventType.Rewind:
                            // The clock moves to p1 and the index by p2, before the loop's own
                            // increment. With the table's last entry, (32700, -4), the next event
                            // run is the third entry before the Rewind. The SlowDown at 28600 and
                            // SpeedUp at 30600 replay at once in the same frame, leaving slow
                            // motion off, and the random drop at 32800 fires again 100 ms later.
                            // One random object therefore falls about every 600 ms.
                            elapsedGameTime = (int)creditsEvent.p1;
                            nextEventIndex += (int)creditsEvent.p2;
                            break;

                        case CreditsEventType.AddBottom:
                            // Placed at y = 800 + ScreenManager.yOffset - 26; the event's p1 and
                            // p2 are not read here.
                            bottomPosition = new Vector2(240, 800 + ScreenManager.yOffset - 26);
                            bottom = new Bottom();
                            bottom.Initialize(game, world, bottomTexture, bottomPosition.X, bottomPosition.Y, 0);
                            break;

                        case CreditsEventType.AddObject:
                            // The object joins the list before its physics is set up, so it is
                            // culled, drawn and removed along with the rest.
                            CreditsObject creditsObject = new CreditsObject(game.GraphicsDevice);
                            creditsObjectList.Add(creditsObject);

                            creditsObject.InitializeGraphics(content, creditsEvent.objectType, creditsEvent.objectSize, ' ', creditsEvent.p4);
                            creditsObject.InitializePhysics(world, new Vector2(creditsEvent.p1, creditsEvent.p2), creditsEvent.p3);

                            // The angle comparison matches the table because both sides use
                            // Global.DegreesToRadians(90).
                            if (creditsEvent.objectType == CreditsObject.Type.Match && creditsEvent.objectSize == CreditsObject.Size.Big)
                            {
                                if (creditsEvent.p3 != Global.DegreesToRadians(90))
                                {
                                    forceRandomAngularVelocity = true;
                                }
                            }
                            if (forceRandomAngularVelocity)
                            {
                                // The cast comes before the division so the result is fractional:
                                // Next(-10, 10) gives -10 to 9, so the spin is -1.0 to 0.9.
                                creditsObject.SetAngularVelocity((float)random.Next(-10, 10) / 10);
                            }
                            break;

                        case CreditsEventType.AddString:
                            // Two passes: first every character is measured and stored, then each
                            // glyph body is placed centered at a running x.
                            float totalWidth = 0.0f;
                            // Big strings use 30-unit spaces; letters never get extra gaps, since
                            // letterGap is 0 for every size.
                            float letterGap = 2.0f;
                            float spaceWidth = 2.0f;

                            List<CreditsObject> creditsObjList = new List<CreditsObject>();
                            List<float> letterWidthList = new List<float>();

                            if (creditsEvent.objectSize == CreditsObject.Size.Small)
                            {
                                letterGap = 0.0f;
                                spaceWidth = 10.0f;
                            }
                            else if (creditsEvent.objectSize == CreditsObject.Size.Medium)
                            {
                                letterGap = 0.0f;
                                spaceWidth = 20.0f;
                            }
                            else
                            {
                                letterGap = 0.0f;
                                spaceWidth = 30.0f;
                            }

                            float gap = 0.0f;
                            // Spaces get no object; null is stored so creditsObjList and
                            // letterWidthList stay index-aligned for the placement pass.
                            foreach (char letter in creditsEvent.textString)
                            {
                                CreditsObject creditsObjectLetter = null;
                                float width;
                                if (letter != ' ')
                                {
                                    creditsObjectLetter = new CreditsObject(game.GraphicsDevice);
                                    creditsObjectLetter.InitializeGraphics(content, CreditsObject.Type.Glyph, creditsEvent.objectSize, letter, creditsEvent.p4);
                                    width = creditsObjectLetter.GetWidth();

                                    // Glyphs join the main list now but only get physics in the
                                    // placement loop below.
                                    creditsObjectList.Add(creditsObjectLetter);
                                }
                                else
                                {
                                    width = spaceWidth;
                                }

                                creditsObjList.Add(creditsObjectLetter);
                                letterWidthList.Add(width);

                                // Total width is the sum of glyph widths plus space widths;
                                // gap is added before every character but the first.
                                totalWidth += width + gap;
                                gap = letterGap;
                            }

                            // Example: two glyphs 20 wide around one Small space (10) give
                            // totalWidth 50, so centering on p1 = 240 starts x at 215.
                            float xPos = creditsEvent.p1;
                            if (creditsEvent.p4 == 0) // Align to center
                            {
                                xPos -= totalWidth / 2.0f;
                            }
                            else if (creditsEvent.p4 > 0) // Align to right
                            {
                                xPos -= totalWidth;
                            }
                            float previousCharacterWidthHalved = 0.0f;
                            gap = 0.0f;
                            for (int i = 0; i < creditsObjList.Count; i++)
                            {
                                float width = letterWidthList[i] / 2.0f;
                                // Moves from the previous character's center to this one's. In the
                                // example above, the first glyph lands at 215 + 10 = 225, the
                                // space at 225 + 10 + 5 = 240, and the second glyph at 240 + 5 +
                                // 10 = 255.
                                xPos += previousCharacterWidthHalved + width + gap;
                                // A space only advances x; it has no body.
                                if (creditsObjList[i] != null)
                                {
                                    creditsObjList[i].InitializePhysics(world, new Vector2(xPos, creditsEvent.p2), creditsEvent.p3);
                                }
                                previousCharacterWidthHalved = width;
                                gap = letterGap;
                            }
                            creditsObjList.Clear();
                            letterWidthList.Clear();
                            break;
                    }

                    // Runs after every event, Rewind included, so Rewind's offset is applied on
                    // top of this increment.
                    nextEventIndex++;
                }

            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Back exits at once through OnCancel. A released first touch, or an Exit event from
        /// Update, exits through the exitScreen flag at the end of this method.
        /// </summary>
        public override void HandleInput(GameTime gameTime, InputState input)
        {
            PlayerIndex playerIndex;
            if (menuCancel.Evaluate(input, ControllingPlayer, out playerIndex))
            {
                OnCancel();
            }

            if (input.TouchState.Count > 0)
            {
                // Only the first touch point is checked, and only on release, so a touch that is
                // still held does not close the credits.
                if (input.TouchState[0].State == TouchLocationState.Released)
                {
                    exitScreen = true;
                }
            }

            if (exitScreen)
            {
                ExitCreditsScreen();
            }
        }

        protected void OnCancel()
        {
            ExitCreditsScreen();
        }

        /// <summary>
        /// Removes every object and clears the list, removes the floor if one exists, then calls
        /// creditExit on the gameplay screen before removing this screen from the screen manager.
        /// </summary>
        private void ExitCreditsScreen()
        {
            foreach (CreditsObject creditsObject in creditsObjectList)
            {
                creditsObject.Remove();
            }
            creditsObjectList.Clear();

            // The floor exists only once an update has run the AddBottom event at time 0.
            if (bottom != null)
            {
                bottom.Remove();
            }
            gameScreen.creditExit();
            ScreenManager.RemoveScreen(this);
        }

        /// <summary>
        /// Two batches: the background alone, stretched to the viewport, then objects, floor and
        /// banner in one BackToFront batch transformed by ScreenManager.Scale.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteBatch backBatch = ScreenManager.SpriteBatch_back;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Rectangle backgroundScaled = new Rectangle(0, 0, viewport.Width, viewport.Height);

            backBatch.Begin(SpriteSortMode.Deferred, null, null, null, null);
            backBatch.Draw(backgroundTexture, backgroundScaled, backgroundTexture.Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 1.0f);
            backBatch.End();

            // BackToFront sorts sprites by layer depth, drawing larger depths first, so lower
            // depths end up on top.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, null, null, null, null, ScreenManager.Scale);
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
                // Global.GetTextureCentroid supplies the origin, so that point of the banner sits
                // on bottomPosition; depth 0.2 puts the banner over anything in this batch with a
                // greater depth.
                spriteBatch.Draw(bannerTexture, bottomPosition, bannerTexture.Bounds, Color.White, 0, Global.GetTextureCentroid(bannerTexture), 1.0f, SpriteEffects.None, 0.2f);
            }
            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
