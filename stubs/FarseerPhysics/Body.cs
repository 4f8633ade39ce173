// Stand-in replacing Farseer Physics: a small working 2D rigid-body engine written from the game's callers.
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// Called when one of the body's fixtures (fixtureA) begins touching another body's fixture (fixtureB); false
    /// cancels the contact, and the handler is asked again on each later step while the two still overlap.
    /// </summary>
    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    public enum BodyType
    {
        Static,
        Kinematic,
        Dynamic
    }

    /// <summary>
    /// A rigid body. Positions are in meters (+Y down), angles in radians.
    /// </summary>
    public class Body
    {
        internal Vector2 Center;
        internal Vector2 LocalCenter;
        internal float Angle;
        internal float InvMass, InvI;
        internal float SleepTime;
        internal Vector2 Lower, Upper;
        internal BodyType Type;
        private bool awake = true;
        private bool fixedRotation;

        internal Body(World world, object userData)
        {
            UserData = userData;
            world.Bodies.Add(this);
        }

        public event OnCollisionEventHandler OnCollision;

        public List<Fixture> FixtureList { get; } = new List<Fixture>();

        public object UserData { get; set; }

        public Vector2 LinearVelocity { get; set; }

        public float AngularVelocity { get; set; }

        public bool IgnoreGravity { get; set; }

        public bool IsBullet { get; set; }

        /// <summary>
        /// A disabled body neither moves nor collides.
        /// </summary>
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// A sleeping body stays still until set awake again or touched by a moving body.
        /// </summary>
        public bool Awake
        {
            get { return awake; }
            set
            {
                awake = value;
                SleepTime = 0;
                if (!value)
                {
                    ResetDynamics();
                }
            }
        }

        public Vector2 Position
        {
            get { return Center - MathUtils.Rotate(LocalCenter, Angle); }
            set { SetTransform(value, Angle); }
        }

        public float Rotation
        {
            get { return Angle; }
            set { SetTransform(Position, value); }
        }

        public BodyType BodyType
        {
            set
            {
                Type = value;
                if (value == BodyType.Static)
                {
                    ResetDynamics();
                }
                ResetMassData();
            }
        }

        public bool IsStatic
        {
            set { BodyType = value ? BodyType.Static : BodyType.Dynamic; }
        }

        public bool FixedRotation
        {
            set
            {
                fixedRotation = value;
                if (value)
                {
                    AngularVelocity = 0;
                }
                ResetMassData();
            }
        }

        public float Restitution
        {
            set
            {
                foreach (Fixture f in FixtureList)
                {
                    f.Restitution = value;
                }
            }
        }

        public float Friction
        {
            set
            {
                foreach (Fixture f in FixtureList)
                {
                    f.Friction = value;
                }
            }
        }

        /// <summary>
        /// An awake, enabled dynamic body: the solver moves it.
        /// </summary>
        internal bool Moves
        {
            get { return Type == BodyType.Dynamic && awake && Enabled; }
        }

        /// <summary>
        /// A body whose contacts are looked for each step: a moving dynamic body or an enabled kinematic one.
        /// </summary>
        internal bool Active
        {
            get { return Moves || Type == BodyType.Kinematic && Enabled; }
        }

        public Fixture CreateFixture(Shape shape)
        {
            Fixture fixture = new Fixture(this, shape);
            FixtureList.Add(fixture);
            ResetMassData();
            return fixture;
        }

        public void SetTransform(Vector2 position, float angle)
        {
            Angle = angle;
            Center = position + MathUtils.Rotate(LocalCenter, angle);
        }

        public void GetTransform(out Transform transform)
        {
            transform = new Transform { P = Position, Angle = Angle };
        }

        public Vector2 GetLinearVelocityFromLocalPoint(Vector2 localPoint)
        {
            return LinearVelocity + MathUtils.Cross(AngularVelocity, MathUtils.Rotate(localPoint - LocalCenter, Angle));
        }

        /// <summary>
        /// Recomputes mass, centre of mass and rotational inertia from the fixtures' areas and densities (dynamic
        /// bodies only; a dynamic body without mass gets 1 kg). The body origin stays where it is.
        /// </summary>
        public void ResetMassData()
        {
            Vector2 origin = Position;
            Vector2 center = Vector2.Zero;
            float mass = 0, inertia = 0;
            if (Type == BodyType.Dynamic)
            {
                foreach (Fixture f in FixtureList)
                {
                    f.Shape.ComputeMass(out float m, out Vector2 c, out float i);
                    mass += m;
                    center += m * c;
                    inertia += i;
                }
                if (mass > 0)
                {
                    center /= mass;
                    inertia -= mass * center.LengthSquared();
                }
                else
                {
                    mass = 1;
                }
            }
            LocalCenter = center;
            InvMass = mass > 0 ? 1 / mass : 0;
            InvI = inertia > 0 && !fixedRotation ? 1 / inertia : 0;
            Center = origin + MathUtils.Rotate(center, Angle);
        }

        public void ResetDynamics()
        {
            LinearVelocity = Vector2.Zero;
            AngularVelocity = 0;
        }

        /// <summary>
        /// Runs this body's handlers for a contact that begins; true when none cancels it.
        /// </summary>
        internal bool BeginContact(Fixture own, Fixture other, Contact contact)
        {
            contact.Owner = this;
            return OnCollision == null || OnCollision(own, other, contact);
        }

        /// <summary>
        /// Brings the fixtures' world geometry and the body's bounding box up to date.
        /// </summary>
        internal void Synchronize()
        {
            Vector2 position = Position;
            Lower = new Vector2(float.MaxValue);
            Upper = new Vector2(float.MinValue);
            foreach (Fixture f in FixtureList)
            {
                f.Synchronize(position, Angle);
                Lower = Vector2.Min(Lower, f.Lower);
                Upper = Vector2.Max(Upper, f.Upper);
            }
        }
    }
}
