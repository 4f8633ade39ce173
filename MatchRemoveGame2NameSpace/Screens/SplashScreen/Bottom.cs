/*
 * Places a static rectangular physics body in a Farseer world and draws a texture over it.
 * Initialize stores the world and texture, then calls Reset. Reset replaces any existing body with
 * a new static one at the given pixel position and caches where to draw. Initialize must run
 * before Reset, Remove or Draw. After Remove, IsRemoved is true, Awake does nothing and Draw draws
 * nothing until Reset runs again.
 */
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MatchRemoveGame2NameSpace.Screens.SplashScreen
{
    public class Bottom
    {
        private Body body;
        private World world;
        private Texture2D imageTexture;
        private Vector2 imageCentroid;
        private Vector2 imagePosition;

        private float x { get; set; }

        private float y { get; set; }

        private float rotation { get; set; }

        public Bottom()
        {
        }

        public void Initialize(Game game, World worldRef, Texture2D imageTexture, float x, float y, float rotation)
        {
            world = worldRef;
            body = null;
            this.imageTexture = imageTexture;
            // Draw origin is horizontally centered, with integer division dropping the half pixel
            // for odd widths, and sits 26 pixels above the texture's bottom edge.
            imageCentroid = new Vector2(imageTexture.Width / 2, imageTexture.Height - 26);
            Reset(x, y, rotation);
        }

        public void Reset(float x, float y, float rotation)
        {
            if (body != null)
            {
                // Removing and processing changes at once takes the old body out of the world
                // before its replacement is created.
                world.RemoveBody(body);
                world.ProcessChanges();
            }

            body = BodyFactory.CreateBody(world, this);

            float width = imageTexture.Width;
            float height = 53;
           
            Vector2 rectangleCenter = new Vector2(0, 0);
            float density = 0;

            // The collision box spans the full texture width and 53 pixels of height, centered on
            // the body origin. CreateRectangle takes half extents in meters.
            PolygonShape polygonShape = new PolygonShape(FarseerPhysics.Common.
                PolygonTools.CreateRectangle(Global.ToMeter(width) / 2, 
                                             Global.ToMeter(height) / 2,
                                             Global.ToMeter(rectangleCenter),
                                             0), density);
            
            Fixture fixture = body.CreateFixture(polygonShape);
            fixture.Restitution = 0.3f;
            fixture.Friction = 0.15f;
            
            //Body dynamics
            body.Awake = false;
            body.ResetMassData();
            body.SetTransform(Global.ToMeter(new Vector2(x, y)), rotation);
            body.BodyType = BodyType.Static;
            body.IsStatic = true;
            // The body is static, so the draw position is computed once per Reset.
            imagePosition = Global.GetBodyDrawPosition(body);

            world.ProcessChanges();
        }

        public void Remove()
        {
            // On an already removed instance this only leaves body null.
            if (body != null)
            {
                world.RemoveBody(body);
                world.ProcessChanges();
            }
            body = null;
        }

        public bool IsRemoved()
        {
            return body == null;
        }

        public void Awake()
        {
            if (!IsRemoved())
            {
                body.Awake = true;
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (body != null)
            {
                // Drawn at the cached position with the body's current rotation, at layer depth
                // 0.8.
                spriteBatch.Draw(imageTexture, imagePosition,
            imageTexture.Bounds, Color.White,
            body.Rotation, imageCentroid, 
            1, SpriteEffects.None, 0.8f);
            }
        }
    }
}
