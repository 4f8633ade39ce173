// Stand-in replacing Farseer Physics: a small working 2D rigid-body engine written from the game's callers.
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Factories
{
    /// <summary>
    /// Makes bodies already added to the world; they start static, awake and enabled. Sizes are full widths and
    /// heights in meters, circles take their radius.
    /// </summary>
    public static class BodyFactory
    {
        public static Body CreateBody(World world, object userData = null)
        {
            return new Body(world, userData);
        }

        public static Body CreateBody(World world, Vector2 position, object userData = null)
        {
            Body body = new Body(world, userData);
            body.Position = position;
            return body;
        }

        public static Body CreateRectangle(World world, float width, float height, float density, Vector2 position = default)
        {
            Body body = CreateBody(world, position);
            body.CreateFixture(new PolygonShape(PolygonTools.CreateRectangle(width / 2, height / 2, Vector2.Zero, 0), density));
            return body;
        }

        public static Body CreateCircle(World world, float radius, float density, Vector2 position = default, object userData = null)
        {
            Body body = CreateBody(world, position, userData);
            body.CreateFixture(new CircleShape(radius, density));
            return body;
        }
    }
}
