// Stand-in replacing Farseer Physics: a small working 2D rigid-body engine written from the game's callers.
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision
{
    /// <summary>
    /// The points of a touching fixture pair; Points always holds two entries, the first of them filled.
    /// </summary>
    public struct Manifold
    {
        public ManifoldPoint[] Points;
    }

    public struct ManifoldPoint
    {
        /// <summary>
        /// The contact point in the frame of the body whose handler asked (the body of its fixtureA).
        /// </summary>
        public Vector2 LocalPoint;
    }
}
