using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace GameStateManagement
{
    /// <summary>
    /// The input of one frame. Without a touch panel the mouse is the finger: its left button gives
    /// the touch states and the enabled gestures. Escape on the keyboard is player one's Back button.
    /// </summary>
    public class InputState
    {
        internal const int MaxInputs = 4;

        // A press shorter than TapTime that stays within TapDistance px is a tap; a press that
        // moved further is a drag, and its release moving faster than FlickSpeed px/s a flick.
        const double TapTime = 1.0;
        const float TapDistance = 10f;
        const float FlickSpeed = 100f;

        public readonly KeyboardState[] CurrentKeyboardStates = new KeyboardState[MaxInputs];
        public readonly GamePadState[] CurrentGamePadStates = new GamePadState[MaxInputs];
        public readonly bool[] GamePadWasConnected = new bool[MaxInputs];
        internal readonly KeyboardState[] LastKeyboardStates = new KeyboardState[MaxInputs];
        internal readonly GamePadState[] LastGamePadStates = new GamePadState[MaxInputs];

        public TouchCollection TouchState = new TouchCollection(new TouchLocation[0]);
        public readonly List<GestureSample> Gestures = new List<GestureSample>();

        bool mouseDown;
        bool dragged;
        Vector2 pressPosition;
        Vector2 lastPosition;
        Vector2 velocity;
        TimeSpan pressTime;
        TimeSpan lastTime;

        /// <summary>
        /// Reads the devices; called once per frame by the ScreenManager.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            Update(Keyboard.GetState(), Mouse.GetState(), TouchPanel.EnabledGestures, gameTime.TotalGameTime);

            if (TouchPanel.GetCapabilities().IsConnected)
            {
                TouchState = TouchPanel.GetState();
                Gestures.Clear();
                while (TouchPanel.IsGestureAvailable)
                    Gestures.Add(TouchPanel.ReadGesture());
            }
        }

        /// <summary>
        /// Takes the keyboard and mouse as given (mouse in device pixels), time being the total game time.
        /// </summary>
        internal void Update(KeyboardState keyboard, MouseState mouse, GestureType enabledGestures, TimeSpan time)
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                LastKeyboardStates[i] = CurrentKeyboardStates[i];
                LastGamePadStates[i] = CurrentGamePadStates[i];
                CurrentKeyboardStates[i] = keyboard;
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);
                if (CurrentGamePadStates[i].IsConnected)
                    GamePadWasConnected[i] = true;
            }
            if (keyboard.IsKeyDown(Keys.Escape))
                CurrentGamePadStates[0] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Back);

            Gestures.Clear();
            Vector2 position = new Vector2(mouse.X, mouse.Y);
            bool down = mouse.LeftButton == ButtonState.Pressed;
            TouchLocationState state = TouchLocationState.Invalid;

            if (down && !mouseDown)
            {
                state = TouchLocationState.Pressed;
                pressPosition = position;
                pressTime = time;
                velocity = Vector2.Zero;
                dragged = false;
            }
            else if (mouseDown)
            {
                state = down ? TouchLocationState.Moved : TouchLocationState.Released;
                Vector2 delta = position - lastPosition;
                double seconds = (time - lastTime).TotalSeconds;
                if (seconds > 0)
                    velocity = (velocity + delta / (float)seconds) / 2;
                if (Vector2.Distance(position, pressPosition) > TapDistance)
                    dragged = true;

                if (dragged && delta != Vector2.Zero)
                {
                    AddGesture(enabledGestures, GestureType.FreeDrag, time, position, delta);
                    AddGesture(enabledGestures, GestureType.VerticalDrag, time, position, new Vector2(0, delta.Y));
                }
                if (!down && !dragged && (time - pressTime).TotalSeconds < TapTime)
                    AddGesture(enabledGestures, GestureType.Tap, time, position, Vector2.Zero);
                if (!down && dragged)
                {
                    if (velocity.Length() > FlickSpeed)
                        AddGesture(enabledGestures, GestureType.Flick, time, position, velocity);
                    AddGesture(enabledGestures, GestureType.DragComplete, time, position, Vector2.Zero);
                }
            }

            TouchState = new TouchCollection(state == TouchLocationState.Invalid ? new TouchLocation[0] : new[] { new TouchLocation(1, state, position) });
            mouseDown = down;
            lastPosition = position;
            lastTime = time;
        }

        void AddGesture(GestureType enabledGestures, GestureType type, TimeSpan time, Vector2 position, Vector2 delta)
        {
            if ((enabledGestures & type) != 0)
                Gestures.Add(new GestureSample(type, time, position, Vector2.Zero, delta, Vector2.Zero));
        }
    }
}
