// Stand-in replacing Farseer Physics: a small working 2D rigid-body engine written from the game's callers.
using System;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// One shape attached to a body, with its own friction and restitution.
    /// </summary>
    public class Fixture
    {
        private static int lastId;

        internal readonly int Id = ++lastId;

        /// <summary>
        /// World geometry from the last Synchronize: polygon corners, or the circle centre alone.
        /// </summary>
        internal Vector2[] Points = new Vector2[1];

        /// <summary>
        /// Outward world edge normals (edge i runs from Points[i] to Points[i + 1]); null for a circle.
        /// </summary>
        internal Vector2[] Normals;

        internal float Radius;
        internal Vector2 Lower, Upper;

        internal Fixture(Body body, Shape shape)
        {
            Body = body;
            Shape = shape;
            Friction = 0.2f;
        }

        public Body Body { get; }

        public Shape Shape { get; }

        public float Restitution { get; set; }

        public float Friction { get; set; }

        public bool TestPoint(ref Vector2 point)
        {
            Vector2 local = MathUtils.Rotate(point - Body.Position, -Body.Rotation);
            if (Shape is CircleShape circle)
            {
                return Vector2.DistanceSquared(local, circle.Position) <= circle.Radius * circle.Radius;
            }
            Vertices v = ((PolygonShape)Shape).Vertices;
            float winding = Math.Sign(Area(v));
            for (int i = 0; i < v.Count; i++)
            {
                if (winding * MathUtils.Cross(v[(i + 1) % v.Count] - v[i], local - v[i]) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        internal void Synchronize(Vector2 position, float angle)
        {
            if (Shape is CircleShape circle)
            {
                Radius = circle.Radius;
                Points[0] = position + MathUtils.Rotate(circle.Position, angle);
                Lower = Points[0] - new Vector2(Radius);
                Upper = Points[0] + new Vector2(Radius);
                return;
            }
            Vertices v = ((PolygonShape)Shape).Vertices;
            if (Points.Length != v.Count)
            {
                Points = new Vector2[v.Count];
                Normals = new Vector2[v.Count];
            }
            Lower = new Vector2(float.MaxValue);
            Upper = new Vector2(float.MinValue);
            for (int i = 0; i < v.Count; i++)
            {
                Points[i] = position + MathUtils.Rotate(v[i], angle);
                Lower = Vector2.Min(Lower, Points[i]);
                Upper = Vector2.Max(Upper, Points[i]);
            }
            float winding = Math.Sign(Area(v));
            for (int i = 0; i < v.Count; i++)
            {
                Vector2 e = Points[(i + 1) % v.Count] - Points[i];
                Normals[i] = Vector2.Normalize(new Vector2(e.Y, -e.X) * winding);
            }
        }

        private static float Area(Vertices v)
        {
            float sum = 0;
            for (int i = 0; i < v.Count; i++)
            {
                sum += MathUtils.Cross(v[i], v[(i + 1) % v.Count]);
            }
            return sum;
        }
    }
}
