using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace GameStateManagement
{
    /// <summary>
    /// Where a screen is in its life: moving on, shown, moving off, or covered.
    /// </summary>
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }

    /// <summary>
    /// One layer of the screen stack that the ScreenManager updates, feeds input to and draws.
    /// </summary>
    public class GameScreen
    {
        bool isExiting;
        bool otherScreenHasFocus;

        public bool IsPopup { get; protected set; }
        public TimeSpan TransitionOnTime { get; protected set; }
        public TimeSpan TransitionOffTime { get; protected set; }

        /// <summary>
        /// 0 when fully on, 1 when fully off.
        /// </summary>
        public float TransitionPosition { get; private set; } = 1;
        public float TransitionAlpha { get { return 1f - TransitionPosition; } }
        public ScreenState ScreenState { get; private set; } = ScreenState.TransitionOn;

        /// <summary>
        /// True while this screen has the focus and is on or coming on.
        /// </summary>
        public bool IsActive
        {
            get { return !otherScreenHasFocus && (ScreenState == ScreenState.TransitionOn || ScreenState == ScreenState.Active); }
        }

        /// <summary>
        /// Whether ScreenManager.Deactivate saves this screen for restoring after tombstoning.
        /// </summary>
        public bool IsSerializable { get; protected set; } = true;
        public ScreenManager ScreenManager { get; internal set; }
        public PlayerIndex? ControllingPlayer { get; internal set; }
        public GestureType EnabledGestures { get; protected set; }

        /// <summary>
        /// The pack and level this screen was loaded with, saved on tombstoning.
        /// </summary>
        internal int LoadedPack { get; set; }
        internal int LoadedLevel { get; set; }

        public virtual void Activate(bool instancePreserved)
        {
        }

        public virtual void Deactivate()
        {
        }

        public virtual void Unload()
        {
        }

        /// <summary>
        /// Moves the transition on, off or out (removing the screen when its exit has finished).
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            this.otherScreenHasFocus = otherScreenHasFocus;

            if (isExiting)
            {
                ScreenState = ScreenState.TransitionOff;
                if (!UpdateTransition(gameTime, TransitionOffTime, 1))
                    ScreenManager.RemoveScreen(this);
            }
            else if (coveredByOtherScreen)
            {
                ScreenState = UpdateTransition(gameTime, TransitionOffTime, 1) ? ScreenState.TransitionOff : ScreenState.Hidden;
            }
            else
            {
                ScreenState = UpdateTransition(gameTime, TransitionOnTime, -1) ? ScreenState.TransitionOn : ScreenState.Active;
            }
        }

        /// <summary>
        /// Returns false once the position has reached its end.
        /// </summary>
        bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float delta = time == TimeSpan.Zero ? 1 : (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);
            TransitionPosition += delta * direction;

            if ((direction < 0 && TransitionPosition <= 0) || (direction > 0 && TransitionPosition >= 1))
            {
                TransitionPosition = MathHelper.Clamp(TransitionPosition, 0, 1);
                return false;
            }
            return true;
        }

        public virtual void HandleInput(GameTime gameTime, InputState input)
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Transitions the screen off and then removes it; at once when TransitionOffTime is zero.
        /// </summary>
        public virtual void ExitScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
                ScreenManager.RemoveScreen(this);
            else
                isExiting = true;
        }
    }
}
