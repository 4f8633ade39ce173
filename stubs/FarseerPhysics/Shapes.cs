// Stand-in replacing Farseer Physics: a small working 2D rigid-body engine written from the game's callers.
using System;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision.Shapes
{
    /// <summary>
    /// Fixture geometry in body-local meters, with its density.
    /// </summary>
    public abstract class Shape
    {
        internal float Density;

        /// <summary>
        /// Mass, centre of mass and moment about the body origin.
        /// </summary>
        internal abstract void ComputeMass(out float mass, out Vector2 center, out float inertia);
    }

    /// <summary>
    /// A convex polygon; its Vertices may be changed in place later and collisions follow them.
    /// </summary>
    public class PolygonShape : Shape
    {
        public PolygonShape(Vertices vertices, float density)
        {
            Vertices = vertices;
            Density = density;
        }

        public Vertices Vertices { get; }

        internal override void ComputeMass(out float mass, out Vector2 center, out float inertia)
        {
            Vertices.ComputeMass(out float area, out center, out inertia);
            mass = Density * area;
            inertia *= Density;
        }
    }

    public class CircleShape : Shape
    {
        internal float Radius;

        public CircleShape(float radius, float density)
        {
            Radius = radius;
            Density = density;
        }

        /// <summary>
        /// Centre in body-local meters.
        /// </summary>
        public Vector2 Position { get; set; }

        internal override void ComputeMass(out float mass, out Vector2 center, out float inertia)
        {
            mass = Density * MathF.PI * Radius * Radius;
            center = Position;
            inertia = mass * (Radius * Radius / 2 + Position.LengthSquared());
        }
    }
}
