using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;

namespace MatchRemoveGame2NameSpace.Screens.GamePlayScreen
{
    /// <summary>
    /// A hazard that moves by itself and pushes matches: type 0 bug, 1 snail (leaves slime), 2 pistol
    /// bullet. Level data: centre x, y in pixels, heading rotation in radians (0 right, pi/2 down)
    /// and speed in pixels per second; initObject builds a kinematic body from them.
    /// </summary>
    public class MovingObject
    {
        Body body;
        World world;
        float heading;
        int frame;
        Vector2 lastSlimePosition;
        List<SlimeObject> slime = new List<SlimeObject>();

        public float x { get; set; }
        public float y { get; set; }
        public float rotation { get; set; }
        public float speed { get; set; }
        public int type { get; set; }

        public MovingObject()
        {
        }

        public void initObject(Game game, World worldRef)
        {
            world = worldRef;
            heading = rotation;
            frame = 0;
            lastSlimePosition = new Vector2(x, y);

            Texture2D texture = type == 1 ? GameplayScreen.snailTexture[0] : GameplayScreen.movingObjectTexture[0];
            body = BodyFactory.CreateRectangle(world, Global.ToMeter(texture.Width - 4), Global.ToMeter(texture.Height - 4),
                1, Global.ToMeter(new Vector2(x, y)));
            body.BodyType = BodyType.Kinematic;
            body.Rotation = heading;
            // Match's collision handler picks its sound by this object's type.
            body.UserData = this;
            world.ProcessChanges();
        }

        /// <summary>
        /// Takes the body and the slime out of the world; safe before initObject and when called twice.
        /// The body is kept, as Match and Diamond keep theirs, so an Update or Draw after it still works.
        /// </summary>
        public void FreeObject()
        {
            foreach (SlimeObject piece in slime)
                piece.Remove();
            slime.Clear();
            if (body != null)
            {
                world.RemoveBody(body);
                world.ProcessChanges();
            }
        }

        /// <summary>
        /// Active: moves along the heading, turns back at the play field's edges and animates.
        /// Inactive: stands still (a bug twitches in place).
        /// </summary>
        public void Update(bool active)
        {
            if (active || type == 0)
                frame++;
            if (!active)
            {
                body.LinearVelocity = Vector2.Zero;
                return;
            }

            Vector2 position = Global.GetBodyDrawPosition(body);
            Vector2 direction = new Vector2((float)Math.Cos(heading), (float)Math.Sin(heading));
            // The heading is mirrored on the axis along which the object would leave 480x800.
            if ((position.X < 0 && direction.X < 0) || (position.X > 480 && direction.X > 0))
                SetHeading(MathHelper.Pi - heading);
            if ((position.Y < 0 && direction.Y < 0) || (position.Y > 800 && direction.Y > 0))
                SetHeading(-heading);
            body.LinearVelocity = Global.ToMeter(new Vector2((float)Math.Cos(heading), (float)Math.Sin(heading)) * speed);

            // A snail lays a slime piece every 40 pixels and keeps the last 20.
            if (type == 1 && Vector2.Distance(position, lastSlimePosition) >= 40)
            {
                slime.Add(new SlimeObject(world, position, heading));
                lastSlimePosition = position;
                if (slime.Count > 20)
                {
                    slime[0].Remove();
                    slime.RemoveAt(0);
                }
            }
        }

        public void randomTurn()
        {
            SetHeading((float)(GameplayScreen.random.NextDouble() * MathHelper.TwoPi));
        }

        void SetHeading(float angle)
        {
            heading = angle;
            body.Rotation = angle;
        }

        public void Draw(SpriteBatch spriteBatch, bool active)
        {
            Vector2 position = Global.GetBodyDrawPosition(body);
            Texture2D texture;
            switch (type)
            {
                case 0:
                    // Walking frames 001 to 008; standing still it switches between 004_p1 and 004_p2.
                    texture = active ? GameplayScreen.movingObjectTexture[(frame / 4) % 8]
                        : GameplayScreen.movingObjectTexture[8 + (frame / 20) % 2];
                    break;
                case 1:
                    texture = GameplayScreen.snailTexture[(frame / 8) % 6];
                    break;
                default:
                    texture = GameplayScreen.movingObjectTexture[(frame / 4) % 3];
                    break;
            }

            foreach (SlimeObject piece in slime)
                piece.Draw(spriteBatch);
            // Pack 5 loads only the bug's shadow, so the snail is drawn without one.
            if (type != 1)
                spriteBatch.Draw(GameplayScreen.movingObjectShadowTexture, position + new Vector2(-2, 3), null, Color.White,
                    body.Rotation, Global.GetTextureCentroid(GameplayScreen.movingObjectShadowTexture), 1f, SpriteEffects.None, 0.56f);
            // A next level's GameplayScreen renews the texture arrays while this one still draws.
            if (texture != null)
                spriteBatch.Draw(texture, position, null, Color.White, body.Rotation, Global.GetTextureCentroid(texture),
                    1f, SpriteEffects.None, 0.55f);
        }
    }
}
