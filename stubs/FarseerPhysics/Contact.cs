// Stand-in replacing Farseer Physics: a small working 2D rigid-body engine written from the game's callers.
using System;
using FarseerPhysics.Collision;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics.Contacts
{
    /// <summary>
    /// A pair of fixtures within touching distance: finds their contact points (separating axes and edge clipping)
    /// and solves them with sequential impulses (friction as the geometric mean, restitution as the larger value).
    /// </summary>
    public class Contact
    {
        /// <summary>
        /// Points up to this far apart (meters) already count as touching; the solver lets them close the gap.
        /// </summary>
        internal const float Margin = 0.04f;

        private const float Slop = 0.005f;
        private const float MaxCorrection = 0.2f;
        private const float BounceSpeed = 1f;

        internal readonly Fixture FixtureA, FixtureB;
        internal Body Owner;
        internal bool Enabled;
        internal int Asked;
        internal int Seen;
        private readonly Body a, b;
        private Point[] points = new Point[2], previous = new Point[2];
        private int count;
        private Vector2 normal, localNormal, tangent;
        private Body normalBody;
        private float friction, restitution, massA, massB, inertiaA, inertiaB;

        /// <summary>
        /// Anchors relative to each body's centre of mass in its own frame: the contact lies at anchorA + radiusA *
        /// normal on A and at anchorB - radiusB * normal on B (the radii are nonzero for circles only).
        /// </summary>
        private struct Point
        {
            public Vector2 LocalA, LocalB, OffsetA, OffsetB;
            public float RadiusA, RadiusB, Normal, Tangent, NormalMass, TangentMass, Separation, Approach;
        }

        internal Contact(Fixture fixtureA, Fixture fixtureB)
        {
            FixtureA = fixtureA;
            FixtureB = fixtureB;
            a = fixtureA.Body;
            b = fixtureB.Body;
        }

        public void GetManifold(out Manifold manifold)
        {
            manifold = new Manifold { Points = new ManifoldPoint[2] };
            for (int i = 0; i < count; i++)
            {
                Locate(ref points[i], normal, out Vector2 pa, out Vector2 pb);
                manifold.Points[i].LocalPoint = MathUtils.Rotate((pa + pb) / 2 - Owner.Position, -Owner.Angle);
            }
        }

        /// <summary>
        /// Recomputes the contact points from the fixtures' world geometry, keeping the impulses of points that
        /// persist; false when the fixtures are out of reach.
        /// </summary>
        internal bool Update()
        {
            (previous, points) = (points, previous);
            int previousCount = count;
            count = 0;
            Fixture fa = FixtureA, fb = FixtureB;
            if (fa.Normals != null && fb.Normals != null)
            {
                Polygons(fa, fb);
            }
            else if (fa.Normals != null)
            {
                PolygonCircle(fa, fb, false);
            }
            else if (fb.Normals != null)
            {
                PolygonCircle(fb, fa, true);
            }
            else
            {
                Vector2 d = fb.Points[0] - fa.Points[0];
                float distance = d.Length();
                if (distance <= fa.Radius + fb.Radius + Margin)
                {
                    SetNormal(distance > 1e-6f ? d / distance : Vector2.UnitY, null, false);
                    Add(fa.Points[0], fa.Radius, fb.Points[0], fb.Radius, false);
                }
            }
            for (int i = 0; i < count; i++)
            {
                for (int j = 0; j < previousCount; j++)
                {
                    if (Vector2.DistanceSquared(points[i].LocalA, previous[j].LocalA) < 0.0025f)
                    {
                        points[i].Normal = previous[j].Normal;
                        points[i].Tangent = previous[j].Tangent;
                    }
                }
            }
            return count > 0;
        }

        private void Polygons(Fixture fa, Fixture fb)
        {
            float separationA = MaxSeparation(fa, fb, out int edgeA);
            float separationB = MaxSeparation(fb, fa, out int edgeB);
            if (separationA > Margin || separationB > Margin)
            {
                return;
            }
            Fixture reference = fa, incident = fb;
            int edge = edgeA;
            bool flip = separationB > 0.98f * separationA + 0.001f;
            if (flip)
            {
                reference = fb;
                incident = fa;
                edge = edgeB;
            }
            int n = reference.Points.Length, m = incident.Points.Length, k = 0;
            Vector2 face = reference.Normals[edge], v1 = reference.Points[edge], v2 = reference.Points[(edge + 1) % n];
            for (int i = 1; i < m; i++)
            {
                if (Vector2.Dot(incident.Normals[i], face) < Vector2.Dot(incident.Normals[k], face))
                {
                    k = i;
                }
            }
            Vector2 w1 = incident.Points[k], w2 = incident.Points[(k + 1) % m], side = Vector2.Normalize(v2 - v1);
            if (!Clip(ref w1, ref w2, -side, -Vector2.Dot(side, v1)) || !Clip(ref w1, ref w2, side, Vector2.Dot(side, v2)))
            {
                return;
            }
            SetNormal(face, reference.Body, flip);
            for (int i = 0; i < 2; i++)
            {
                Vector2 w = i == 0 ? w1 : w2;
                float s = Vector2.Dot(w - v1, face);
                if (s <= Margin)
                {
                    Add(w - s * face, 0, w, 0, flip);
                }
            }
        }

        private void PolygonCircle(Fixture polygon, Fixture circle, bool flip)
        {
            Vector2 c = circle.Points[0];
            Vector2[] p = polygon.Points;
            int best = 0;
            for (int i = 1; i < p.Length; i++)
            {
                if (Vector2.Dot(polygon.Normals[i], c - p[i]) > Vector2.Dot(polygon.Normals[best], c - p[best]))
                {
                    best = i;
                }
            }
            float separation = Vector2.Dot(polygon.Normals[best], c - p[best]);
            Vector2 n = polygon.Normals[best], q = c - separation * n;
            if (separation > 0)
            {
                for (int i = 0; i < p.Length; i++)
                {
                    Vector2 e = p[(i + 1) % p.Length] - p[i];
                    Vector2 x = p[i] + MathHelper.Clamp(Vector2.Dot(c - p[i], e) / e.LengthSquared(), 0, 1) * e;
                    if (i == 0 || Vector2.DistanceSquared(c, x) < Vector2.DistanceSquared(c, q))
                    {
                        q = x;
                    }
                }
                separation = Vector2.Distance(c, q);
                n = (c - q) / separation;
            }
            if (separation <= circle.Radius + Margin)
            {
                SetNormal(n, polygon.Body, flip);
                Add(q, 0, c, circle.Radius, flip);
            }
        }

        private static float MaxSeparation(Fixture p, Fixture q, out int edge)
        {
            edge = 0;
            float best = float.MinValue;
            for (int i = 0; i < p.Points.Length; i++)
            {
                float s = float.MaxValue;
                foreach (Vector2 v in q.Points)
                {
                    s = Math.Min(s, Vector2.Dot(p.Normals[i], v - p.Points[i]));
                }
                if (s > best)
                {
                    best = s;
                    edge = i;
                }
            }
            return best;
        }

        /// <summary>
        /// Cuts the segment p1-p2 to the half plane dot(d, x) &lt;= o; false when nothing is left.
        /// </summary>
        private static bool Clip(ref Vector2 p1, ref Vector2 p2, Vector2 d, float o)
        {
            float d1 = Vector2.Dot(d, p1) - o, d2 = Vector2.Dot(d, p2) - o;
            if (d1 > 0 && d2 > 0)
            {
                return false;
            }
            if (d1 > 0)
            {
                p1 += (p2 - p1) * (d1 / (d1 - d2));
            }
            else if (d2 > 0)
            {
                p2 += (p1 - p2) * (d2 / (d2 - d1));
            }
            return true;
        }

        /// <summary>
        /// Sets the normal, given pointing from the first shape to the second; flip means the first is fixture B.
        /// The normal turns with the given body, or follows the two anchors when it is null.
        /// </summary>
        private void SetNormal(Vector2 n, Body turnsWith, bool flip)
        {
            normal = flip ? -n : n;
            normalBody = turnsWith;
            if (turnsWith != null)
            {
                localNormal = MathUtils.Rotate(normal, -turnsWith.Angle);
            }
        }

        /// <summary>
        /// Adds a point from world anchors on the first and second shape (swapped when flip).
        /// </summary>
        private void Add(Vector2 anchor1, float radius1, Vector2 anchor2, float radius2, bool flip)
        {
            if (flip)
            {
                (anchor1, anchor2, radius1, radius2) = (anchor2, anchor1, radius2, radius1);
            }
            points[count++] = new Point
            {
                LocalA = MathUtils.Rotate(anchor1 - a.Center, -a.Angle),
                LocalB = MathUtils.Rotate(anchor2 - b.Center, -b.Angle),
                RadiusA = radius1,
                RadiusB = radius2
            };
        }

        /// <summary>
        /// World contact points on A and B for the bodies' current positions.
        /// </summary>
        private void Locate(ref Point p, Vector2 n, out Vector2 pa, out Vector2 pb)
        {
            pa = a.Center + MathUtils.Rotate(p.LocalA, a.Angle) + p.RadiusA * n;
            pb = b.Center + MathUtils.Rotate(p.LocalB, b.Angle) - p.RadiusB * n;
        }

        private Vector2 RelativeVelocity(ref Point p)
        {
            return b.LinearVelocity + MathUtils.Cross(b.AngularVelocity, p.OffsetB)
                - a.LinearVelocity - MathUtils.Cross(a.AngularVelocity, p.OffsetA);
        }

        private void Apply(ref Point p, Vector2 impulse)
        {
            a.LinearVelocity -= massA * impulse;
            a.AngularVelocity -= inertiaA * MathUtils.Cross(p.OffsetA, impulse);
            b.LinearVelocity += massB * impulse;
            b.AngularVelocity += inertiaB * MathUtils.Cross(p.OffsetB, impulse);
        }

        /// <summary>
        /// Readies the points for the velocity iterations.
        /// </summary>
        internal void Prepare()
        {
            massA = a.Moves ? a.InvMass : 0;
            massB = b.Moves ? b.InvMass : 0;
            inertiaA = a.Moves ? a.InvI : 0;
            inertiaB = b.Moves ? b.InvI : 0;
            friction = MathF.Sqrt(FixtureA.Friction * FixtureB.Friction);
            restitution = Math.Max(FixtureA.Restitution, FixtureB.Restitution);
            tangent = new Vector2(normal.Y, -normal.X);
            for (int i = 0; i < count; i++)
            {
                ref Point p = ref points[i];
                Locate(ref p, normal, out Vector2 pa, out Vector2 pb);
                p.OffsetA = (pa + pb) / 2 - a.Center;
                p.OffsetB = (pa + pb) / 2 - b.Center;
                p.Separation = Vector2.Dot(pb - pa, normal);
                p.NormalMass = 1 / Mass(ref p, normal);
                p.TangentMass = 1 / Mass(ref p, tangent);
                p.Approach = Vector2.Dot(RelativeVelocity(ref p), normal);
            }
        }

        /// <summary>
        /// Applies the impulses kept from the last step; runs after every contact is prepared.
        /// </summary>
        internal void WarmStart()
        {
            for (int i = 0; i < count; i++)
            {
                Apply(ref points[i], points[i].Normal * normal + points[i].Tangent * tangent);
            }
        }

        private float Mass(ref Point p, Vector2 direction)
        {
            float ra = MathUtils.Cross(p.OffsetA, direction), rb = MathUtils.Cross(p.OffsetB, direction);
            return massA + massB + inertiaA * ra * ra + inertiaB * rb * rb;
        }

        internal void SolveVelocity(float h)
        {
            for (int i = 0; i < count; i++)
            {
                ref Point p = ref points[i];
                float max = friction * p.Normal;
                float total = MathHelper.Clamp(p.Tangent - p.TangentMass * Vector2.Dot(RelativeVelocity(ref p), tangent), -max, max);
                Apply(ref p, (total - p.Tangent) * tangent);
                p.Tangent = total;
                // A gap may close within this step; touching points must not approach.
                float target = p.Separation > 0 ? -p.Separation / h : 0;
                Push(ref p, target);
            }
        }

        /// <summary>
        /// Bounces points that were closing faster than 1 m/s before the step.
        /// </summary>
        internal void Bounce()
        {
            for (int i = 0; i < count; i++)
            {
                ref Point p = ref points[i];
                if (restitution > 0 && p.Approach < -BounceSpeed && p.Normal > 0)
                {
                    Push(ref p, -restitution * p.Approach);
                }
            }
        }

        /// <summary>
        /// Adds normal impulse (never pulling) until the normal speed reaches target.
        /// </summary>
        private void Push(ref Point p, float target)
        {
            float total = Math.Max(p.Normal + p.NormalMass * (target - Vector2.Dot(RelativeVelocity(ref p), normal)), 0);
            Apply(ref p, (total - p.Normal) * normal);
            p.Normal = total;
        }

        /// <summary>
        /// Moves overlapping bodies apart directly, without adding velocity.
        /// </summary>
        internal void SolvePosition()
        {
            for (int i = 0; i < count; i++)
            {
                ref Point p = ref points[i];
                Vector2 n = normal;
                if (normalBody != null)
                {
                    n = MathUtils.Rotate(localNormal, normalBody.Angle);
                }
                else
                {
                    Locate(ref p, Vector2.Zero, out Vector2 ca, out Vector2 cb);
                    if (ca != cb)
                    {
                        n = Vector2.Normalize(cb - ca);
                    }
                }
                Locate(ref p, n, out Vector2 pa, out Vector2 pb);
                float c = MathHelper.Clamp(0.2f * (Vector2.Dot(pb - pa, n) + Slop), -MaxCorrection, 0);
                p.OffsetA = (pa + pb) / 2 - a.Center;
                p.OffsetB = (pa + pb) / 2 - b.Center;
                float k = Mass(ref p, n);
                if (c < 0 && k > 0)
                {
                    Vector2 impulse = -c / k * n;
                    a.Center -= massA * impulse;
                    a.Angle -= inertiaA * MathUtils.Cross(p.OffsetA, impulse);
                    b.Center += massB * impulse;
                    b.Angle += inertiaB * MathUtils.Cross(p.OffsetB, impulse);
                }
            }
        }
    }
}
