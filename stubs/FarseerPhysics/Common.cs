// Stand-in replacing Farseer Physics: a small working 2D rigid-body engine written from the game's callers.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common
{
    /// <summary>
    /// A convex outline in body-local meters, wound so that the sum of x_i*y_(i+1) - x_(i+1)*y_i is positive.
    /// </summary>
    public class Vertices : List<Vector2>
    {
        internal Vertices()
        {
        }

        public Vertices(IEnumerable<Vector2> vertices) : base(vertices)
        {
        }

        public Vector2 GetCentroid()
        {
            ComputeMass(out _, out Vector2 centroid, out _);
            return centroid;
        }

        public void Translate(ref Vector2 offset)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i] += offset;
            }
        }

        public void Scale(ref Vector2 factor)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i] *= factor;
            }
        }

        /// <summary>
        /// Area, centroid and polar moment about the local origin for unit density; area and moment are positive for
        /// either winding.
        /// </summary>
        internal void ComputeMass(out float area, out Vector2 centroid, out float inertia)
        {
            area = 0;
            inertia = 0;
            centroid = Vector2.Zero;
            for (int i = 0; i < Count; i++)
            {
                Vector2 a = this[i], b = this[(i + 1) % Count];
                float d = MathUtils.Cross(a, b);
                area += d / 2;
                centroid += d / 6 * (a + b);
                inertia += d / 12 * (Vector2.Dot(a, a) + Vector2.Dot(a, b) + Vector2.Dot(b, b));
            }
            centroid /= area;
            if (area < 0)
            {
                area = -area;
                inertia = -inertia;
            }
        }
    }

    /// <summary>
    /// A body's origin and rotation.
    /// </summary>
    public struct Transform
    {
        internal Vector2 P;
        internal float Angle;
    }

    public static class MathUtils
    {
        /// <summary>
        /// Moves a body-local point into world space.
        /// </summary>
        public static Vector2 Multiply(ref Transform transform, Vector2 point)
        {
            return transform.P + Rotate(point, transform.Angle);
        }

        internal static Vector2 Rotate(Vector2 v, float angle)
        {
            float c = MathF.Cos(angle), s = MathF.Sin(angle);
            return new Vector2(c * v.X - s * v.Y, s * v.X + c * v.Y);
        }

        internal static float Cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        /// <summary>
        /// Velocity of a point at offset r on a body turning at w radians per second.
        /// </summary>
        internal static Vector2 Cross(float w, Vector2 r)
        {
            return new Vector2(-w * r.Y, w * r.X);
        }
    }

    public static class PolygonTools
    {
        public static Vertices CreateRectangle(float halfWidth, float halfHeight, Vector2 center, float angle)
        {
            Vertices vertices = new Vertices();
            foreach (Vector2 corner in new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1) })
            {
                vertices.Add(center + MathUtils.Rotate(corner * new Vector2(halfWidth, halfHeight), angle));
            }
            return vertices;
        }

        public static Vertices CreateCircle(float radius, int edges)
        {
            return CreateEllipse(radius, radius, edges);
        }

        public static Vertices CreateEllipse(float xRadius, float yRadius, int edges)
        {
            Vertices vertices = new Vertices();
            for (int i = 0; i < edges; i++)
            {
                float a = MathHelper.TwoPi * i / edges;
                vertices.Add(new Vector2(xRadius * MathF.Cos(a), yRadius * MathF.Sin(a)));
            }
            return vertices;
        }
    }
}

namespace FarseerPhysics.Common.Decomposition
{
}

namespace FarseerPhysics.Controllers
{
}
