/*
 * Builds a static, non-rotating rectangle body for a floor and draws the floor texture stretched
 * to the body's width. The x, y, width and rotation properties are in pixels and must be set
 * before initFloor, which converts them to meters.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Common;
using FarseerPhysics.Factories;

namespace MatchRemoveGame2NameSpace.Screens.GamePlayScreen
{
    public class Floor
    {
        Body body;
        Texture2D texture;

        World world;

        public float x { get; set; }
        public float y { get; set; }
        public float width { get; set; }
        public float rotation { get; set; }


        public Floor() { }

        public void initFloor(World worldRef, Texture2D floorTexture)
        {
            world = worldRef;
            texture = floorTexture;
            
            // The height is the texture height less 4 pixels, the density is 10, and the position
            // is the rectangle's center.
            body = BodyFactory.CreateRectangle(world, Global.ToMeter(width), Global.ToMeter(floorTexture.Height - 4), 10, Global.ToMeter(new Vector2(x, y)));
            body.Restitution = 0.1f;
            body.Friction = 0.2f;
            body.FixedRotation = true;
            body.IsStatic = true;
            body.Rotation = rotation;

            // Lets collision handlers recognise the floor by its user data.
            body.UserData = this;

            world.ProcessChanges();
        }

        public Vector2 GetPosition()
        {
            return Global.ToPixel(body.Position);
        }

        public void Enable(bool enabled)
        {
            // Does nothing before initFloor has created the body.
            if (body != null) { body.Enabled = enabled; }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            Vector2 position = Global.GetBodyDrawPosition(body); 

            // Stretches only horizontally; width 400 on a 200-pixel texture gives scale (2, 1).
            Vector2 scaleCoefficient = new Vector2(width / texture.Bounds.Width, 1);

            spriteBatch.Draw(texture, position, texture.Bounds, Color.White, body.Rotation,
                Global.GetTextureCentroid(texture), scaleCoefficient, SpriteEffects.None, 0.8f);
        }
    }
}
