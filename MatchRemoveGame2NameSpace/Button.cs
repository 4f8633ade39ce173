/*
 * Base for tappable buttons. SetTapArea copies Position and Size into TapArea and clears
 * SecondaryTapArea. HandleTap raises Tapped through the overridable OnTapped when a point falls in
 * either area. TapArea is not recomputed when Position or Size changes, so SetTapArea must be
 * called again after moving or resizing. Both Draw methods are empty here.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using GameStateManagement;

namespace MatchRemoveGame2NameSpace
{
    class Button
    {
        public event EventHandler<EventArgs> Tapped;

        public Vector2 Position = Vector2.Zero;
        public Vector2 Size = new Vector2(250, 75);
        public Rectangle TapArea;
        public Rectangle SecondaryTapArea;

        /// <summary>
        /// Starts at 0, and TextButton multiplies every color by it, so the button is invisible
        /// until Alpha is raised.
        /// </summary>
        public float Alpha = 0;

        public Button()
        {
            // Builds the tap area from the defaults, which gives a rectangle at 0,0 that is 250 by
            // 75.
            SetTapArea();
        }

        public void SetTapArea()
        {
            TapArea = new Rectangle((int)Position.X, (int)Position.Y,
                (int)Size.X, (int)Size.Y);
            // A zero-size rectangle contains no point, so only TapArea responds unless a caller
            // sets this afterwards.
            SecondaryTapArea = new Rectangle(0, 0, 0, 0);
        }

        protected virtual void OnTapped()
        {
            // if someone's registered for the event, notify:
            if (Tapped != null)
                Tapped(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns true on a hit so the caller can stop testing other buttons for the same tap.
        /// </summary>
        public virtual bool HandleTap(Point tap)
        {
            if (TapArea.Contains(tap) || SecondaryTapArea.Contains(tap))
            {
                OnTapped();
                return true;
            }
            return false;
        }

        public virtual void Draw(GameScreen screen)
        {
        }
        public virtual void Draw(GameScreen screen, int verticalOffset)
        {
        }
    }
}
