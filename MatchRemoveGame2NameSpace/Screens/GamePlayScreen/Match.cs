/*
 * Models one match stick in the physics puzzle: a Farseer body built from a rectangular shaft and
 * a heavier circular head, a state machine over MatchStates, and the sprites drawn for each state.
 * initMatch must run first; it stores the world, textures and audio service, then calls Reset,
 * which builds the body and leaves the match UnSelected. Input code moves the match between
 * UnSelected, Selected and PrepareFlicked. Flicked, Dropped and Burn start timed animations that
 * Update advances in milliseconds and Draw renders from the same anim_elapsed/anim_duration ratio.
 * OnCollisionBegin is registered on the body and picks a collision sound from what was hit, using
 * the velocities Update caches each frame.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using FarseerPhysics;
using FarseerPhysics.Common;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;

namespace MatchRemoveGame2NameSpace.Screens.GamePlayScreen
{
    public class Match
    {
        /// <summary>
        /// Green and blue channel of the hint tint. Draw lowers it by 2 per call and resets it to
        /// 200 once it drops below 100, so a hinted match cycles from a light to a deeper red every
        /// 51 draws.
        /// </summary>
        int hintGlow = 200;

        /// <summary>
        /// Only UnSelected, Selected and PrepareFlicked count as in play. IsRemoved treats the
        /// other four as removed, and of those only Burned keeps its body in the world.
        /// </summary>
        private enum MatchStates
        {
            UnSelected,
            Selected,
            Removed,
            Dropped,
            Flicked,
            PrepareFlicked,
            Burned
        }

        /// <summary>
        /// Spawn pose in pixels, with rotation. initMatch passes these to Reset, so they must be
        /// set before initMatch to place the first body anywhere but the origin.
        /// </summary>
        public float x { get; set; }
        public float y { get; set; }
        public float rotation { get; set; }
        /// <summary>
        /// Compared with GameplayScreen.showHint in Draw; only values above zero can light the hint
        /// glow.
        /// </summary>
        public int type { get; set; }

        /// <summary>
        /// Handlers raised when a flick or burn animation finishes. initMatch installs the burn
        /// handler, Flicked and Dropped clear it, and Flicked adds its own; ClearAnimEndEvent drops
        /// them after each raise.
        /// </summary>
        private event EventHandler<EventArgs> anim_end_event;

        /// <summary>
        /// Milliseconds into the current animation, advanced by Update from the frame time. Flicked
        /// starts it at minus the initial delay, so a negative value means the animation has not
        /// begun.
        /// </summary>
        private int anim_elapsed;
        private int anim_duration;
        private Vector2 anim_position;
        private float anim_rotation_start;
        private float anim_rotation_end;
        private float anim_rotation;
        private Vector2 anim_path_start;
        private Vector2 anim_path_waypoint1;
        private Vector2 anim_path_waypoint2;
        private Vector2 anim_path_end;
        /// <summary>
        /// Optional frame sequence for the flick. Draw indexes it by progress and falls back to
        /// normalTexture when it is null.
        /// </summary>
        private Texture2D[] anim_texture;
        private float awardAnim = 0;
        /// <summary>
        /// Set on the other match by OnCollisionBegin when two matches touch. That match then skips
        /// its own sound for the same contact and clears the flag, so one sound plays per match
        /// pair hit.
        /// </summary>
        private bool collisionSound = false;

        /// <summary>
        /// Selects the award tint, and decides whether static type 2 objects sound as wood (pack 5)
        /// or metal.
        /// </summary>
        private int levelPack;
        private Texture2D normalTexture;
        private Texture2D selectedTexture;
        private Texture2D shadowTexture;
        private Texture2D[] burnTexture;
        private Color awardTextureColor;

        /// <summary>
        /// Recreated by each Reset. Its UserData is this match, which OnCollisionBegin relies on to
        /// tell its own fixture from the other one.
        /// </summary>
        private Body matchBody;
        private MatchStates matchState;
        private World world;

        /// <summary>
        /// Cached by Update each frame from the body: speed magnitude and signed angular velocity.
        /// They are public so another match's OnCollisionBegin can read them.
        /// </summary>
        public float linearVelocity;
        public float angularVelocity;

        //Audio
        IAudioPolicy audioPolicy;
        /// <summary>
        /// Handles returned by audioPolicy.LoadSound. Match and wood contacts load the same sound
        /// asset.
        /// </summary>
        int matchSoundID;
        int floorSoundID;
        int glassSoundID;
        int woodSoundID;
        int corkSoundID;
        int cigaretSoundID;
        int metalSoundID;
        int rubberSoundID;
        int burnSound;
        int diceSoundID;
        int tokenSoundID;
        int slimeSoundID;
        private bool hint;

        public void initMatch(Game game, World worldRef, int packNum, Texture2D matchNormalTexture, Texture2D matchSelectedTexture, Texture2D matchShadowTexture, Texture2D[] burnedTexture, 
                              EventHandler<EventArgs> burnedEventHandler, bool hint)
        {
            // Setting the event to null before adding means only this call's burn handler is
            // attached, even if initMatch runs again on the same match.
            world = worldRef;
            levelPack = packNum;
            normalTexture = matchNormalTexture;
            selectedTexture = matchSelectedTexture;
            shadowTexture = matchShadowTexture;
            burnTexture = burnedTexture;
            anim_end_event = null;
            anim_end_event += burnedEventHandler;
            this.hint = hint;

            // Marked Removed so that Reset sees no live body to delete, since matchBody does not
            // exist yet on the first call.
            matchState = MatchStates.Removed;

            // Looks up the shared audio service from the game's service container; the cast
            // requires that it was registered.
            audioPolicy = (IAudioPolicy)game.Services.GetService(typeof(IAudioPolicy));

            matchSoundID = audioPolicy.LoadSound("Matches_collision");
            floorSoundID = audioPolicy.LoadSound("Matches_collision_floor");
            woodSoundID = audioPolicy.LoadSound("Matches_collision");
            corkSoundID = audioPolicy.LoadSound("Matches_collision_cork");
            cigaretSoundID = audioPolicy.LoadSound("Matches_collision_cigarette");
            rubberSoundID = audioPolicy.LoadSound("Matches_collision_eraser");
            metalSoundID = audioPolicy.LoadSound("Matches_collision_metal");
            glassSoundID = audioPolicy.LoadSound("Matches_collision_test_tube");
            diceSoundID = audioPolicy.LoadSound("Matches_collision_dice");
            tokenSoundID = audioPolicy.LoadSound("Matches_collision_chip");
            slimeSoundID = audioPolicy.LoadSound("Matches_collision_slime");

            burnSound = audioPolicy.LoadSound("Matches_collision_fire");
            // Tint for the award animation drawn when the match drops. Packs 1 to 6 each have
            // their own color, and any other pack number gets white.
            switch(levelPack)
            {
                case 1:
                    awardTextureColor = new Color(116,177,171);
                    break;
                case 2:
                    awardTextureColor = new Color(150,121,72);
                    break;
                case 3:
                    awardTextureColor = new Color(210,196,59);
                    break;
                case 4:
                    awardTextureColor = new Color(101,220,28);
                    break;
                case 5:
                    awardTextureColor = new Color(192,218,82);
                    break;
                case 6:
                    awardTextureColor = new Color(113,161,64);
                    break;
                default:
                    awardTextureColor = Color.White;
                    break;
            }


            // Places the first body at the x, y and rotation properties, which are 0 unless set
            // before this call.
            Reset(x, y, rotation);
        }

        public void Reset(float x, float y, float rotation)
        {
            // Remove the old body if removing body. Burned counts as removed but still owns a
            // live body.
            if (!IsRemoved() || IsBurned())
            {
                // ProcessChanges applies the world's pending removal right away, before the new
                // body is created.
                world.RemoveBody(matchBody);
                world.ProcessChanges();
            }

            // Create body
            matchBody = BodyFactory.CreateBody(world, this);

            // The shaft box is 10 pixels narrower and 12 shorter than the texture. Example: a
            // 20x100 texture gives a 10x88 box whose center sits 4 pixels below the body origin,
            // spanning y from -40 to 48.
            float w = normalTexture.Width - 10;
            float h = normalTexture.Height - 8 - 4;  // Make the rectangle body 4 height shorter than texture.
            Vector2 center = new Vector2(0f,4f);
            float density = 0.71f;
            // CreateRectangle takes half extents in meters, hence the division by 2 after
            // converting pixels with Global.ToMeter.
            FarseerPhysics.Collision.Shapes.PolygonShape polygonShape1 = new PolygonShape(
                PolygonTools.CreateRectangle(Global.ToMeter(w) / 2f, Global.ToMeter(h) / 2f, Global.ToMeter(center), 0), density);


            Fixture fixture = matchBody.CreateFixture(polygonShape1);

            fixture.Restitution = 0.2f;
            fixture.Friction = 0.15f;

            // The head is also a circle
            w += 2;
            // The head radius is half of (texture width minus 8), and the head sits near the top.
            // With the 20x100 example it has a radius of 6 pixels at y = -(92/2) + 5 = -41, and
            // the integer division truncates odd heights. Its density of 2.002 against the shaft's
            // 0.71 makes the head the heavier end, and its friction of 7 grips far more than the
            // shaft's 0.15.
            h = 14;
            center = new Vector2(0f, -(normalTexture.Height - 8) / 2 + 5);
            density = 2.002f;

            CircleShape polyCircle1 = new CircleShape(Global.ToMeter(w) / 2f, density);
            polyCircle1.Position = Global.ToMeter(center);


            Fixture circleFixture = matchBody.CreateFixture(polyCircle1);
            circleFixture.Restitution = 0.1f;
            circleFixture.Friction = 7f;

            // The body starts asleep. ResetMassData recomputes mass and center of mass from both
            // fixtures, so the dense head shifts the balance point toward it.
            matchBody.Awake = false;
            matchBody.ResetMassData();

            // Position is converted from pixels to meters; rotation is in radians, as Farseer
            // expects.
            matchBody.SetTransform(Global.ToMeter(new Vector2(x, y)), rotation);

            matchBody.BodyType = BodyType.Dynamic;
            // Each new body needs the handler attached again. Remove unsubscribes it before the
            // body leaves the world.
            matchBody.OnCollision += OnCollisionBegin;

            // collisionSound is cleared so that a flag left set by another match cannot mute the
            // new body's first hit.
            matchState = MatchStates.UnSelected;
            collisionSound = false;
            world.ProcessChanges();

        }

        public void Select(bool selected)
        {
            // Removed, dropped, flicked and burned matches ignore selection. A PrepareFlicked
            // match is moved to Selected or UnSelected by this call.
            if (IsRemoved())
                return;

            if (selected)
                matchState = MatchStates.Selected;
            else
                matchState = MatchStates.UnSelected;
        }

        public void Remove()
        {
             // Only a live body is detached, because in Removed, Dropped or Flicked it is already
             // gone. Whatever the starting state, the match ends as Removed.
             if (!IsRemoved() || matchState == MatchStates.Burned)
             {
                matchBody.OnCollision -= OnCollisionBegin;
                world.RemoveBody(matchBody);
                world.ProcessChanges();
             }

            matchState = MatchStates.Removed;
        }

        public bool IsDropped()
        {
            bool isDropped = false;
            if(matchState == MatchStates.Dropped)
            {
                isDropped = true;
            }

            return isDropped;
        }

        public bool IsRemoved()
        {
            bool isRemoved = false;
            // Burned counts as removed here, so Select, Flicked, Dropped and Burn all refuse a
            // burning match even though its body is still simulated. Callers that need the body
            // also test IsBurned.
            if (matchState == MatchStates.Removed || matchState == MatchStates.Dropped || matchState == MatchStates.Flicked || matchState == MatchStates.Burned)
            {
                isRemoved = true;
            }

            return isRemoved;
        }

        public void Awake()
        {
            // Touches the body only when it is live, using the same test as Reset.
            if (!IsRemoved() || IsBurned())
                matchBody.Awake = true;
        }

        public bool IsAwake()
        {
            bool isAwake = false;

            // Matches without a live body report as asleep.
            if (!IsRemoved() || IsBurned())
                isAwake = matchBody.Awake;

            return isAwake;
        }

        public Vector2 GetPosition()
        {
            // Converts the body position back to pixels. The velocity getters below return raw
            // physics units.
            return Global.ToPixel(matchBody.Position);
        }

        public float GetRotation()
        {
            return matchBody.Rotation;
        }

        public Vector2 GetLinearVelocity()
        {
            return matchBody.LinearVelocity;
        }

        public float GetAngularVelocity()
        {
            return matchBody.AngularVelocity;
        }

        public bool GetBullet()
        {
            return matchBody.IsBullet;
        }

        public void SetBullet(bool bullet)
        {
            matchBody.IsBullet = bullet;
        }

        // Collision begin
        bool OnCollisionBegin(Fixture fixtureA, Fixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact)
        {
            // Farseer calls this for contacts on this match's body. Returning false makes the
            // physics ignore the contact, which happens only for static type 5 objects, so matches
            // pass through them.
            FarseerPhysics.Collision.Manifold manifold;
            bool processCollision = true;

            // If another match already played the sound for this contact, it set this flag. This
            // match then skips the sound and clears the flag, so its next hit is heard.
            if (!collisionSound)
            {
                object collidedObject = fixtureB.Body.UserData;
                Fixture collidedObjectFixture = fixtureB;
 
                // The other party is whichever fixture does not belong to this match, found
                // through the body's UserData.
                if (fixtureB.Body.UserData == this)
                {
                    collidedObject = fixtureA.Body.UserData;
                    collidedObjectFixture = fixtureA;
                }

                float collisionImpact = 0;

                // The impact comes from the speed difference of the two bodies at the first
                // manifold point, with each body's velocity taken at that local point.
                contact.GetManifold(out manifold);
                FarseerPhysics.Collision.ManifoldPoint collisionPoint = manifold.Points[0];

                Vector2 fixtureA_pointVel = fixtureA.Body.GetLinearVelocityFromLocalPoint(collisionPoint.LocalPoint);
                Vector2 fixtureB_pointVel = fixtureB.Body.GetLinearVelocityFromLocalPoint(collisionPoint.LocalPoint);

                Vector2 relVel = fixtureB_pointVel - fixtureA_pointVel;

                float relVelMagnitude = relVel.Length();

                float collisionThreshold = 4;

                collisionImpact = Math.Abs(relVelMagnitude);
                // Speeds above 0.5 are squared and slower ones are kept as they are: 3 becomes 9,
                // while 0.4 stays 0.4.
                collisionImpact *= relVelMagnitude > 0.5 ? relVelMagnitude : 1;


                int audioID = 0;

                bool allowQueue = false;
                bool mustPlayNow = false;


                // The spin multiplier is this match's angular velocity as cached in Update. It is
                // 1 when that value is 0.5 or below, which includes any negative spin.
                float collisionAngularVelocity = angularVelocity > 0.5 ? angularVelocity : 1;

                if (collidedObject.GetType() == typeof(Match))
                {
                    audioID = matchSoundID;
                    Match collidedMatch = (Match)collidedObject;
                    collidedMatch.collisionSound = true;
                    // Against another match, the absolute spin difference replaces the multiplier
                    // when it is above 0.5; for example, 2.0 against -1.0 gives 3. Otherwise the
                    // multiplier based on this match's own spin stays.
                    float angular_vel_diff = Math.Abs(angularVelocity - collidedMatch.angularVelocity);

                    if (angular_vel_diff > 0.5)
                    {
                        collisionAngularVelocity = angular_vel_diff;
                    }
                }
                else if (collidedObject.GetType() == typeof(Floor))
                {
                    audioID = floorSoundID;
                }
                else if (collidedObject.GetType() == typeof(StaticObject))
                {
                    // Static objects choose a sound by their type. Types not listed keep audioID
                    // at 0 and stay silent.
                    switch (((StaticObject)collidedObject).type)
                    {
                        case 0:
                            audioID = rubberSoundID;
                            break;
                        case 1:
                            // Type 1 picks by which fixture was hit: the first two sound as wood,
                            // the third as metal and the fourth as rubber. Each check requires the
                            // body to have a fixture at the index it reaches.
                            if (collidedObjectFixture.Body.FixtureList[0] == collidedObjectFixture)
                            {
                                audioID = woodSoundID;
                            }
                            else if (collidedObjectFixture.Body.FixtureList[1] == collidedObjectFixture)
                            {
                                audioID = woodSoundID;
                            }
                            else if (collidedObjectFixture.Body.FixtureList[2] == collidedObjectFixture)
                            {
                                audioID = metalSoundID;
                            }
                            else if (collidedObjectFixture.Body.FixtureList[3] == collidedObjectFixture)
                            {
                                audioID = rubberSoundID;
                            }
                            break;
                        case 2:
                            if (levelPack == 5)
                            {
                                audioID = woodSoundID;
                            }
                            else
                            {
                                audioID = metalSoundID;
                            }
                            break;
                        case 3:
                        case 4:
                            // Types 3 and 4 play cork when their fourth fixture is hit. Any other
                            // fixture plays glass and needs an impact above 10 instead of 4.
                            if (collidedObjectFixture.Body.FixtureList[3] == collidedObjectFixture)
                            {
                                audioID = corkSoundID;
                            }
                            else
                            {
                                audioID = glassSoundID;
                                collisionThreshold = 10;
                            }
                            break;
                        case 5:
                            // The match passes through this object with no sound, since audioID
                            // stays 0.
                            processCollision = false;
                            break;
                        case 6:
                            audioID = cigaretSoundID;
                            break;
                        case 7:
                            audioID = diceSoundID;
                            break;
                        case 8:
                        case 9:
                            audioID = tokenSoundID;
                            break;
                        case 10:
                            audioID = diceSoundID;
                            break;
                    }
                }
                else if (collidedObject.GetType() == typeof(MovingObject))
                {
                    switch(((MovingObject)collidedObject).type)
                    {
                        case 0:
                            audioID = cigaretSoundID;
                            break;
                        case 1:
                            audioID = woodSoundID;
                            break;
                        case 2:
                            collisionThreshold = 4;
                            audioID = metalSoundID;
                            break;
                    }
                }
                else if (collidedObject.GetType() == typeof(SlimeObject))
                {
                    // Slime catches the match. Gravity is switched off when the vertical velocity
                    // is below 1, rotation is locked, and ResetDynamics then zeroes velocity and
                    // forces, so the match stops where it touched.
                    audioID = slimeSoundID;
                    matchBody.LinearVelocity = matchBody.LinearVelocity / 1.000001f;
                    if(matchBody.LinearVelocity.Y < 1.0f)
                    {
                        matchBody.IgnoreGravity = true;
                    }
                    matchBody.FixedRotation = true;
                    matchBody.ResetDynamics();
                }

                // Example: a relative speed of 3 gives 9, and a multiplier of 1 keeps it at 9, so
                // the volume is 0.9 and it plays because 9 > 4. A speed of 2 gives 4, which is not
                // above 4, so it stays silent. Impacts of 10 or more play at full volume.
                collisionImpact *= collisionAngularVelocity;
                float volume = MathHelper.Clamp(collisionImpact / 10.0f, 0.0f, 1.0f);
                float pan = 0;


                if (collisionImpact > collisionThreshold && audioID != 0)
                    audioPolicy.PlaySound(audioID, volume, pan, allowQueue, mustPlayNow);
            }
            else
            {
                collisionSound = false;
            }



            return processCollision;
        }
        
        public void Flicked(Vector2 start, Vector2 wayPoint1, Vector2 wayPoint2, Vector2 end, int initialDelay, int duration,
                        float startRotation, float endRotation, EventHandler<EventArgs> eventHandler, 
                        Texture2D[] animTexture)
        {
            // Earlier handlers, including the burn handler, are dropped first, even when the match
            // is already removed and the flick itself is ignored.
            ClearAnimEndEvent();
            if (!IsRemoved())
            {
                // The body leaves the world and the match follows a scripted path instead, with
                // Update moving anim_position along it.
                matchState = MatchStates.Flicked;
                world.RemoveBody(matchBody);
                world.ProcessChanges();

                // A negative elapsed value counts down the initial delay. For example, a 300 ms
                // delay starts at -300, and the path begins once the value reaches 0.
                anim_elapsed = -1 * initialDelay;
                anim_duration = duration;
                anim_path_start = start;
                anim_path_waypoint1 = wayPoint1;
                anim_path_waypoint2 = wayPoint2;
                anim_path_end = end;
                anim_position = start;
                anim_rotation_start = startRotation;
                anim_rotation_end = endRotation;
                anim_rotation = startRotation;
                anim_end_event += eventHandler;
                anim_texture = animTexture;
            }
        }

        public void PrepareFlicked(bool prepare)
        {
            // Only UnSelected and PrepareFlicked swap with each other; a Selected or removed match
            // is left unchanged.
            if(matchState == MatchStates.UnSelected && prepare)
            {
                matchState = MatchStates.PrepareFlicked;
            }
            else if(matchState == MatchStates.PrepareFlicked && !prepare)
            {
                matchState = MatchStates.UnSelected;
            }
        }

        public void Dropped(float xOffset, float yOffset)
        {
            // The end event is cleared and not added back, so a drop finishes without raising any
            // handler.
            ClearAnimEndEvent();
            if (!IsRemoved())
            {
                // The landing point starts from the body's current draw position, read before the
                // body is removed.
                anim_position = Global.GetBodyDrawPosition(matchBody);
                anim_elapsed = 0;
                anim_duration = 1000;
                matchState = MatchStates.Dropped;
                world.RemoveBody(matchBody);
                world.ProcessChanges();

                //Make sure match lands at the bottom!
                anim_position.Y = (780f + yOffset);

                //Make sure match lands on screen after window drops
                if(anim_position.X < -xOffset)
                {
                    // X is clamped to the range from -xOffset to 480 + xOffset. For example, with
                    // an xOffset of 20, a match at -50 lands at -20 and one at 530 lands at 500.
                    anim_position.X = -xOffset;
                }
                else if(anim_position.X > 480f + xOffset)
                {
                    anim_position.X = 480f + xOffset;
                }
            }
        }

        public void Burn()
        {
            // The body stays in the world while burning; only the state and a 1000 ms timer
            // change. The fire sound is requested at full volume with mustPlayNow set.
            if (!IsRemoved())
            {
                anim_elapsed = 0;
                anim_duration = 1000;
                matchState = MatchStates.Burned;

                //Burn ding
                audioPolicy.PlaySound(burnSound, 1.0f, 0, false, true);
            }
        }

        public bool IsBurned()
        {
            return matchState == MatchStates.Burned;
        }

        private void ClearAnimEndEvent()
        {
            if (anim_end_event != null)
            {
                // Subtracting the combined delegate from itself removes every handler and leaves
                // the event null.
                anim_end_event -= anim_end_event;
            }
        }

        /// <summary>
        /// Cubic Bezier point in polynomial form. With c = 3(p1 - p0), b = 3(p2 - p1) - c and a =
        /// p3 - p0 - c - b, the point is a·t³ + b·t² + c·t + p0. At t = 0 it gives p0 and at t = 1
        /// it gives p3; the waypoints only pull the curve toward them.
        /// </summary>
        Vector2 GetBezierPathPoint(float t, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
        {
            float distX1 = 3.0f * (p1.X - p0.X);
            float distY1 = 3.0f * (p1.Y - p0.Y);

            float distX2 = 3.0f * (p2.X - p1.X) - distX1;
            float distY2 = 3.0f * (p2.Y - p1.Y) - distY1;

            float distX3 = p3.X - p0.X - distX1 - distX2;
            float distY3 = p3.Y - p0.Y - distY1 - distY2;

            float t2 = t * t;
            float t3 = t2 * t;

            float path_x = distX3 * t3 + distX2 * t2 + distX1 * t + p0.X;
            float path_y = distY3 * t3 + distY2 * t2 + distY1 * t + p0.Y;

            return new Vector2(path_x, path_y);
        }

        public void Update(GameTime gameTime)
        {
            // Cached every frame, even after the body is removed, for use by OnCollisionBegin in
            // this and other matches.
            linearVelocity = matchBody.LinearVelocity.Length();
            angularVelocity = matchBody.AngularVelocity;
            
            if (matchState == MatchStates.Dropped)
            {
                // The dropped match shows the award animation for the 1000 ms set by Dropped.
                if (anim_elapsed < anim_duration)
                {

                    anim_elapsed += gameTime.ElapsedGameTime.Milliseconds;
                }
                else
                {

                    // Dropped already took the body out of the world, so Remove only changes the
                    // state to Removed.
                    Remove();
                    ClearAnimEndEvent();
                }
            }
            else if (matchState == MatchStates.Flicked)
            {


                if (anim_elapsed < anim_duration)
                {

                    // During the delay, elapsed only counts up and the match stays at its start
                    // pose.
                    if (anim_elapsed >= 0)
                    {

                        anim_elapsed += gameTime.ElapsedGameTime.Milliseconds;

                        // Progress t runs from 0 to 1 over the duration. Rotation follows t^0.7,
                        // so it turns faster early: at t = 0.5 it has covered about 62% of the
                        // turn.
                        float t = (float)anim_elapsed / (float)anim_duration;

                        anim_position = GetBezierPathPoint(t, anim_path_start, anim_path_waypoint1, anim_path_waypoint2, anim_path_end);

                        anim_rotation = anim_rotation_start + (float)Math.Pow(t, 0.7) * (anim_rotation_end - anim_rotation_start);
                    }
                    else
                    {
                        anim_elapsed += gameTime.ElapsedGameTime.Milliseconds;
                    }
                }
                else
                {   //End animation
                    // The flick ends by removing the match and raising the handler passed to
                    // Flicked, then clearing it.
                    Remove();

                    //Invoke send matches away event
                    anim_end_event.Invoke(this, null);
                    ClearAnimEndEvent();
                }
            }

            // Burned is checked on its own rather than as another else-if. The state stays Burned
            // after the timer ends, and the burn handler fires once, because clearing leaves the
            // event null for later frames.
            if (matchState == MatchStates.Burned)
            {
                if (anim_elapsed < anim_duration)
                {
                    anim_elapsed += gameTime.ElapsedGameTime.Milliseconds;
                }
                else
                {

                    //Invoke send matches away event
                    if (anim_end_event != null)
                    {
                        anim_end_event.Invoke(this, null);
                        ClearAnimEndEvent();
                    }
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Each state draws with its own layer depths: shadows at .71 under matches at .7,
            // while a flicked match uses .11 and .1 to stand apart from the rest.
            if (matchState == MatchStates.UnSelected)
            {

                spriteBatch.Draw(shadowTexture, Global.GetBodyDrawPosition(matchBody) + new Vector2(-2, 3), shadowTexture.Bounds, Color.White, matchBody.Rotation, Global.GetTextureCentroid(shadowTexture),
                    1.0f, SpriteEffects.None, .71f);

                // The hint tint applies only when hints are on for this match, its type is
                // positive and equals GameplayScreen.showHint, and no dynamic objects are awake.
                if (hint && type > 0 && type == GameplayScreen.showHint && !GameplayScreen.dynamicObjectsAwake)
                {
                    hintGlow -= 2;
                    if(hintGlow < 100)
                    {
                        hintGlow = 200;
                    }

                    spriteBatch.Draw(normalTexture, Global.GetBodyDrawPosition(matchBody), normalTexture.Bounds, 
                        new Color(255,hintGlow,hintGlow) , matchBody.Rotation, Global.GetTextureCentroid(normalTexture), 1.0f, SpriteEffects.None, .7f);
                }
                else
                {
                    spriteBatch.Draw(normalTexture, Global.GetBodyDrawPosition(matchBody), normalTexture.Bounds, Color.White, matchBody.Rotation, Global.GetTextureCentroid(normalTexture),
                        1.0f, SpriteEffects.None, .7f);
                }

            }
            else if (matchState == MatchStates.Selected)
            {

                spriteBatch.Draw(selectedTexture, Global.GetBodyDrawPosition(matchBody), selectedTexture.Bounds, Color.White, matchBody.Rotation, Global.GetTextureCentroid(selectedTexture),
                                 1.0f, SpriteEffects.None, .7f);
            }
            else if (matchState == MatchStates.Dropped)
            {

                awardAnim += 0.34f;
                if (awardAnim > 13.9f)
                {
                    awardAnim = 0;
                }

                // The award frame follows progress. With 15 frames, 500 of 1000 ms picks index 14
                // × 0.5 = 7. The frame is drawn 44 pixels above the landing point in the pack's
                // tint.
                Texture2D texture = GameplayScreen.awardTexture[(int)((GameplayScreen.awardTexture.Count() - 1) * ((float)anim_elapsed / (float)anim_duration))];
                if (texture != null)
                {
                    spriteBatch.Draw(texture, anim_position - new Vector2(0, 44), texture.Bounds, awardTextureColor, 0, Global.GetTextureCentroid(texture),
                                    1.0f, SpriteEffects.None, .7f);
                }
            }
            else if (matchState == MatchStates.PrepareFlicked)
            {

                spriteBatch.Draw(shadowTexture, Global.GetBodyDrawPosition(matchBody) + new Vector2(-5, 8), shadowTexture.Bounds, Color.White, matchBody.Rotation, Global.GetTextureCentroid(shadowTexture),
                    1.0f, SpriteEffects.None, .71f);

                spriteBatch.Draw(normalTexture, Global.GetBodyDrawPosition(matchBody), normalTexture.Bounds, Color.White, matchBody.Rotation, Global.GetTextureCentroid(normalTexture),
                    1.0f, SpriteEffects.None, .7f);
            }
            else if (matchState == MatchStates.Flicked)
            {

                // A flicked match, like a PrepareFlicked one, uses a larger shadow offset of (-5,
                // 8) than the resting (-2, 3).
                Vector2 shadowOffset = new Vector2(-5, 8);
                Texture2D texture = normalTexture;

                // Animation frames start once the initial delay has passed.
                if (anim_elapsed >= 0)
                {
                    // Without anim_texture the flick shows the normal sprite, and it also shows
                    // the normal sprite during the initial delay.
                    if (anim_texture != null)
                    {
                        texture = anim_texture[(int)((anim_texture.Count() - 1) * ((float)anim_elapsed / (float)anim_duration))];
                    }
                }

                spriteBatch.Draw(shadowTexture, anim_position + shadowOffset, shadowTexture.Bounds, Color.White, anim_rotation, Global.GetTextureCentroid(shadowTexture),
                    1.0f, SpriteEffects.None, .11f);

                spriteBatch.Draw(texture, anim_position, texture.Bounds, Color.White, anim_rotation, Global.GetTextureCentroid(texture),
                    1.0f, SpriteEffects.None, .1f);
            }
            else if (matchState == MatchStates.Burned)
            {
                // The burn frame follows the 1000 ms timer, as the award frames do. Its origin Y
                // is the frame height minus the normal texture's centroid Y, so the frame's bottom
                // edge sits that centroid distance below the body position, along the match's
                // rotation.
                Texture2D texture = burnTexture[(int)((burnTexture.Count() - 1) * ((float)anim_elapsed / (float)anim_duration))];
                Vector2 origin = new Vector2(Global.GetTextureCentroid(texture).X, texture.Height - Global.GetTextureCentroid(normalTexture).Y);

                spriteBatch.Draw(shadowTexture, Global.GetBodyDrawPosition(matchBody) + new Vector2(-2, 3), shadowTexture.Bounds, Color.White, matchBody.Rotation, Global.GetTextureCentroid(shadowTexture),
                            1.0f, SpriteEffects.None, .71f);
                spriteBatch.Draw(texture, Global.GetBodyDrawPosition(matchBody), texture.Bounds, Color.White, matchBody.Rotation, origin,
                    1.0f, SpriteEffects.None, .7f);
            }
        }
    }
}
