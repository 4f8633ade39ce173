/*
 * Runs each diamond as a dynamic Farseer body, draws it with a shadow and a sparkle overlay, and
 * plays a sound when it hits something hard enough. initDiamond must come first: it stores the
 * world and textures, loads the sound through the game's IAudioPolicy service, then calls Reset,
 * which builds the body at the current x, y and rotation and marks the diamond Normal. Remove
 * unhooks the collision handler and deletes the body. The private state decides whether the body
 * may be touched, and Dropped counts as removed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;
using FarseerPhysics.Common;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Controllers;

namespace MatchRemoveGame2NameSpace.Screens.GamePlayScreen
{
    public class Diamond
    {
        Texture2D diamondTexture;
        Texture2D blingTexture;
        Texture2D shadowTexture;

        Body body;
        float width;
        /// <summary>
        /// While this is Removed or Dropped, the awake, sleep and static helpers leave the body
        /// alone.
        /// </summary>
        DiamondStates state;

        World world;

        /// <summary>
        /// Set by another diamond's handler when the two collide, so this diamond's next collision
        /// callback plays nothing and only clears the flag, giving one sound per pair.
        /// </summary>
        bool collisionSound = false;
        int diamondSoundID;

        IAudioPolicy audioPolicy;

        public float x { get; set; }
        public float y { get; set; }
        public float rotation { get; set; }
		

        public Diamond() 
        {
        }
        
        public void initDiamond(Game game, World worldRef, Texture2D diamondTexture, Texture2D blingTexture, Texture2D shadowTexture)
        {
            world = worldRef;
            this.diamondTexture = diamondTexture;
            this.blingTexture = blingTexture;
            this.shadowTexture = shadowTexture;
            // Marks the diamond Removed before Reset, so Reset does not try to remove a body that
            // has not been created yet.
            state = DiamondStates.Removed;

            audioPolicy = (IAudioPolicy)game.Services.GetService(typeof(IAudioPolicy));

            diamondSoundID = audioPolicy.LoadSound("Matches_collision_test_tube");

            // Uses the x, y and rotation properties as they are, so set them before calling
            // initDiamond.
            Reset(x, y, rotation);
        }

        public void Reset(float x, float y, float rotation)
        {
            // A live body is removed before the new one is built, and ProcessChanges applies the
            // removal at once.
            if (!IsRemoved()) { world.RemoveBody(body); world.ProcessChanges(); }

            // Passing this as user data is how OnCollisionBegin tells which fixture belongs to
            // this diamond.
            body = BodyFactory.CreateBody(world, this);
            width = diamondTexture.Width;
            // The radius is half the texture width, converted to meters; a 64-pixel texture gives
            // Global.ToMeter(32).
            float circleRadius = Global.ToMeter(width / 2.0f);
            float density = 0.35f;
            // An 8-sided polygon of density 0.35 stands in for a circle.
            PolygonShape circleShape = new PolygonShape(PolygonTools.CreateCircle(circleRadius, 8), density);
            Fixture circleFixture = body.CreateFixture(circleShape);
            circleFixture.Restitution = 0.2f;
            circleFixture.Friction = 0.15f;

            body.Awake = false;
            // Recomputes mass from the fixture just added, so density 0.35 takes effect.
            body.ResetMassData();
            // x and y are pixels and are converted to meters for the physics world.
            body.SetTransform(Global.ToMeter(new Vector2(x, y)), rotation);
            body.BodyType = BodyType.Dynamic;
            body.OnCollision += new OnCollisionEventHandler(OnCollisionBegin);

            state = DiamondStates.Normal;

            world.ProcessChanges();
        }

        public void Remove()
        {
            if (!IsRemoved()) 
            { 
                // The handler is unhooked before the body leaves the world, so the removed body no
                // longer calls back into this object.
                body.OnCollision -= OnCollisionBegin;
                world.RemoveBody(body); world.ProcessChanges(); 
            }

            state = DiamondStates.Removed;
        }

        public bool IsDropped()
        {
            bool result = false;

            if (state == DiamondStates.Dropped)
            {
                result = true;
            }

            return result;
        }

        public bool IsRemoved()
        {
            bool result = false;

            if (state == DiamondStates.Removed || state == DiamondStates.Dropped)
            {
                result = true;
            }

            return result;
        }

        public void Awake()
        {
            if (!IsRemoved()) { body.Awake = true; }
        }

        public bool IsAwake()
        {
            bool result = false;

            if (!IsRemoved())
            {
                result = body.Awake;
            }

            return result;
        }

        public void Sleep()
        {
            if (!IsRemoved()) { body.Awake = false; }
        }

        public Vector2 GetPosition()
        {
            // Unlike the awake helpers, these getters do not check state; they read whichever body
            // was last created, even after Remove.
            return Global.ToPixel(body.Position);
        }

        public float GetRotation()
        {
            return body.Rotation;
        }

        public Vector2 GetLinearVelocity()
        {
            return body.LinearVelocity;
        }

        public float GetAngularVelocity()
        {
            return body.AngularVelocity;
        }

        /// <summary>
        /// Sets both IsStatic and BodyType to the same mode and does nothing when the diamond is
        /// removed.
        /// </summary>
        public void SetStatic(bool staticMode)
        {
            if (!IsRemoved())
            {
                if (staticMode)
                {
                    body.IsStatic = true;
                    body.BodyType = BodyType.Static;
                }
                else
                {
                    body.IsStatic = false;
                    body.BodyType = BodyType.Dynamic;
                }
            }
        }

        /// <summary>
        /// Plays the collision sound once per impact that is fast enough and returns true, so the
        /// contact always goes ahead.
        /// </summary>
        bool OnCollisionBegin(Fixture fixtureA, Fixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact)
        {
            if (!collisionSound)
            {
                // Orders the pair so diamond is this object and collider is whatever it hit.
                Diamond diamond = (Diamond)fixtureA.Body.UserData;
                object collider = fixtureB.Body.UserData;
                if (fixtureB.Body.UserData == this)
                {
                    diamond = (Diamond)fixtureB.Body.UserData;
                    collider = fixtureA.Body.UserData;
                }

                Manifold manifold;
                contact.GetManifold(out manifold);
                // Uses only the first contact point of the manifold.
                FarseerPhysics.Collision.ManifoldPoint closestPoint = manifold.Points[0];
                Vector2 diamondVelocity = fixtureA.Body.GetLinearVelocityFromLocalPoint(closestPoint.LocalPoint);
                Vector2 colliderVelocity = fixtureB.Body.GetLinearVelocityFromLocalPoint(closestPoint.LocalPoint);
                Vector2 relativeVelocity = colliderVelocity - diamondVelocity;

                // The relative speed is measured at that point; with a threshold of 4, a speed of
                // 5 plays the sound, while 3 stays silent.
                float velocity = Math.Abs(relativeVelocity.Length());
                float threshold = 4.0f;

                int soundID = 0;
                bool allowQueue = false;
                bool mustPlayNow = false;

                soundID = diamondSoundID;

                // Marks the other diamond so its own callback for this collision stays silent.
                if (collider.GetType() == typeof(Diamond))
                {
                    ((Diamond)collider).collisionSound = true;
                }

                float volume = 1.0f;
                float pan = 0.0f;
                if (velocity > threshold)
                {
                    if (soundID != 0)
                    {
                        audioPolicy.PlaySound(soundID, volume, pan, allowQueue, mustPlayNow);
                    }
                }
            }
            else
            {
                collisionSound = false;
            }

            return true;
        }

        public void Update(GameTime gameTime)
        {

        }

        /// <summary>
        /// Draws the shadow offset by (-2, 3), the diamond at the body, and an unrotated sparkle
        /// offset by (10, -10). The layer depths 0.71, 0.7 and 0.4 order them when the batch sorts
        /// by depth.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(shadowTexture, Global.GetBodyDrawPosition(body) + new Vector2(-2, 3), shadowTexture.Bounds, Color.White, body.Rotation, Global.GetTextureCentroid(shadowTexture), 1, SpriteEffects.None, 0.71f);
            spriteBatch.Draw(diamondTexture, Global.GetBodyDrawPosition(body), diamondTexture.Bounds, Color.White, body.Rotation, Global.GetTextureCentroid(diamondTexture), 1, SpriteEffects.None, 0.7f);
            spriteBatch.Draw(blingTexture, Global.GetBodyDrawPosition(body) + new Vector2(10, -10), blingTexture.Bounds, Color.White, 0.0f, Global.GetTextureCentroid(blingTexture), 1, SpriteEffects.None, 0.4f);
        }

        private enum DiamondStates
        {
            Normal,
            Dropped,
            Removed,
        };
    }
}
