// Stand-in replacing Farseer Physics: a small working 2D rigid-body engine written from the game's callers.
using System;
using System.Collections.Generic;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// Holds the bodies and steps them: gravity, contacts found pair by pair (bounding boxes, then shapes), impulse
    /// solving, position correction and sleeping. Fast steps are split so nothing moves more than 0.1 m at once.
    /// </summary>
    public class World
    {
        private const float MaxMove = 0.1f;
        private const float SleepSpeed = 0.05f;
        private const float SleepTurn = 0.05f;
        private const float TimeToSleep = 0.5f;

        internal readonly List<Body> Bodies = new List<Body>();
        private readonly Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();
        private readonly List<Contact> touching = new List<Contact>();
        private readonly List<long> stale = new List<long>();
        private readonly Vector2 gravity;
        private int step, pass;

        public World(Vector2 gravity)
        {
            this.gravity = gravity;
        }

        public void RemoveBody(Body body)
        {
            // Removal takes effect at once in this stub, and the body's contacts go with it;
            // Farseer instead queues the body and removes it when ProcessChanges or the next Step
            // runs.
            Bodies.Remove(body);
            Purge(c => c.FixtureA.Body == body || c.FixtureB.Body == body);
        }

        /// <summary>
        /// Additions and removals already take effect when made, so nothing is left pending here.
        /// </summary>
        public void ProcessChanges()
        {
        }

        public void Step(float seconds)
        {
            if (seconds <= 0)
            {
                return;
            }
            step++;
            float fastest = 0;
            foreach (Body body in Bodies)
            {
                // The bounding box from the last step is close enough to give the body's reach.
                if (body.Active && body.Upper.X >= body.Lower.X)
                {
                    float reach = (body.Upper - body.Lower).Length() / 2;
                    fastest = Math.Max(fastest, body.LinearVelocity.Length() + Math.Abs(body.AngularVelocity) * reach);
                }
            }
            // Fast motion is handled here by splitting the step into at most eight equal
            // sub-steps: 12 m/s over 1/60 s moves 0.2 m, so 0.2 / 0.1 gives two sub-steps. Farseer
            // keeps one step and uses time-of-impact solving against tunnelling.
            int parts = Math.Clamp((int)MathF.Ceiling(fastest * seconds / MaxMove), 1, 8);
            for (int i = 0; i < parts; i++)
            {
                SubStep(seconds / parts);
            }
            Sleep(seconds);
        }

        private void SubStep(float h)
        {
            Collide();
            foreach (Body body in Bodies)
            {
                if (body.Moves && !body.IgnoreGravity)
                {
                    body.LinearVelocity += gravity * h;
                }
            }
            foreach (Contact c in touching)
            {
                c.Prepare();
            }
            foreach (Contact c in touching)
            {
                c.WarmStart();
            }
            for (int i = 0; i < 8; i++)
            {
                foreach (Contact c in touching)
                {
                    c.SolveVelocity(h);
                }
            }
            foreach (Contact c in touching)
            {
                c.Bounce();
            }
            foreach (Body body in Bodies)
            {
                if (body.Active)
                {
                    body.Center += body.LinearVelocity * h;
                    body.Angle += body.AngularVelocity * h;
                }
            }
            for (int i = 0; i < 3; i++)
            {
                foreach (Contact c in touching)
                {
                    c.SolvePosition();
                }
            }
        }

        /// <summary>
        /// Updates the contacts of every pair with an active body (contacts between resting bodies are kept as they
        /// are), asks the handlers about new ones and wakes sleeping bodies that a moving one touches.
        /// </summary>
        private void Collide()
        {
            pass++;
            touching.Clear();
            foreach (Body body in Bodies)
            {
                if (body.Enabled)
                {
                    body.Synchronize();
                }
            }
            for (int i = 0; i < Bodies.Count; i++)
            {
                Body a = Bodies[i];
                for (int j = i + 1; j < Bodies.Count; j++)
                {
                    Body b = Bodies[j];
                    if (!a.Enabled || !b.Enabled || !a.Active && !b.Active || a.Type != BodyType.Dynamic && b.Type != BodyType.Dynamic
                        || !Overlap(a.Lower, a.Upper, b.Lower, b.Upper))
                    {
                        continue;
                    }
                    foreach (Fixture fa in a.FixtureList)
                    {
                        foreach (Fixture fb in b.FixtureList)
                        {
                            if (Overlap(fa.Lower, fa.Upper, fb.Lower, fb.Upper))
                            {
                                Touch(fa, fb);
                            }
                        }
                    }
                }
            }
            Purge(c => c.Seen != pass && (c.FixtureA.Body.Active || c.FixtureB.Body.Active
                || !c.FixtureA.Body.Enabled || !c.FixtureB.Body.Enabled));
        }

        private void Touch(Fixture fa, Fixture fb)
        {
            long key = (long)fa.Id << 32 | (uint)fb.Id;
            bool known = contacts.TryGetValue(key, out Contact c);
            if (!known)
            {
                c = new Contact(fa, fb);
            }
            if (!c.Update())
            {
                return;
            }
            c.Seen = pass;
            if (!known)
            {
                contacts[key] = c;
            }
            if (!known || !c.Enabled && c.Asked != step)
            {
                // Both handlers run; either one returning false cancels the contact for this step.
                bool enabled = fa.Body.BeginContact(fa, fb, c);
                c.Enabled = fb.Body.BeginContact(fb, fa, c) && enabled;
                c.Asked = step;
            }
            if (c.Enabled)
            {
                Wake(fa.Body);
                Wake(fb.Body);
                touching.Add(c);
            }
        }

        private static void Wake(Body body)
        {
            if (!body.Awake && body.Type == BodyType.Dynamic)
            {
                body.Awake = true;
            }
        }

        private static bool Overlap(Vector2 lowerA, Vector2 upperA, Vector2 lowerB, Vector2 upperB)
        {
            float m = Contact.Margin;
            return lowerA.X <= upperB.X + m && lowerB.X <= upperA.X + m && lowerA.Y <= upperB.Y + m && lowerB.Y <= upperA.Y + m;
        }

        private void Purge(Predicate<Contact> match)
        {
            stale.Clear();
            foreach (KeyValuePair<long, Contact> pair in contacts)
            {
                if (match(pair.Value))
                {
                    stale.Add(pair.Key);
                }
            }
            foreach (long key in stale)
            {
                contacts.Remove(key);
            }
        }

        /// <summary>
        /// Puts to sleep each group of touching dynamic bodies once all of them have been nearly still for
        /// TimeToSleep seconds.
        /// </summary>
        private void Sleep(float seconds)
        {
            int[] group = new int[Bodies.Count];
            Dictionary<Body, int> index = new Dictionary<Body, int>();
            for (int i = 0; i < Bodies.Count; i++)
            {
                Body body = Bodies[i];
                group[i] = i;
                index[body] = i;
                bool still = body.LinearVelocity.LengthSquared() < SleepSpeed * SleepSpeed && Math.Abs(body.AngularVelocity) < SleepTurn;
                body.SleepTime = still ? body.SleepTime + seconds : 0;
            }
            foreach (Contact c in contacts.Values)
            {
                if (c.Enabled && c.FixtureA.Body.Moves && c.FixtureB.Body.Moves)
                {
                    group[Root(group, index[c.FixtureA.Body])] = Root(group, index[c.FixtureB.Body]);
                }
            }
            float[] least = new float[Bodies.Count];
            Array.Fill(least, float.MaxValue);
            for (int i = 0; i < Bodies.Count; i++)
            {
                if (Bodies[i].Moves)
                {
                    int root = Root(group, i);
                    least[root] = Math.Min(least[root], Bodies[i].SleepTime);
                }
            }
            for (int i = 0; i < Bodies.Count; i++)
            {
                if (Bodies[i].Moves && least[Root(group, i)] >= TimeToSleep)
                {
                    Bodies[i].Awake = false;
                }
            }
        }

        private static int Root(int[] group, int i)
        {
            while (group[i] != i)
            {
                i = group[i] = group[group[i]];
            }
            return i;
        }
    }
}
