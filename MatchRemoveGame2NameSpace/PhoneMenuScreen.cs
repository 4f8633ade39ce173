/*
 * Base class for the phone menu screens: it keeps a list of buttons, fades them with the screen
 * transition, turns Back presses into OnCancel and routes each tap to the first button that
 * accepts it, playing a click sound chosen by button type. Derived screens fill MenuButtons and
 * override OnCancel, and Activate must run before HandleInput because it fetches the audio service
 * and loads the sounds.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using GameStateManagement;

namespace MatchRemoveGame2NameSpace
{
    class PhoneMenuScreen : GameStateManagement.GameScreen
    {
        /// <summary>
        /// Fetched from the game services only on a fresh activation; derived screens use it after
        /// calling base.Activate.
        /// </summary>
        public IAudioPolicy audioPolicy;
        public ContentManager content;
        public string menuTitle;

        /// <summary>
        /// Fires on the Back button; the final true argument makes it react to new presses only, so
        /// holding Back does not repeat OnCancel.
        /// </summary>
        InputAction menuCancel;

        public int buttonSoundID;
        public int rockerSoundID;
        public int boxSoundID;

        /// <summary>
        /// Gets the list of menu entries, so derived classes can add
        /// or change the menu contents.
        /// </summary>
        protected IList<Button> MenuButtons { get { return menuButtons; } }

        List<Button> menuButtons = new List<Button>();


        public PhoneMenuScreen(string title)
        {
            menuTitle = title;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            menuCancel = new InputAction(
                new Buttons[] { Buttons.Back },
                null,
                true);

            // Only taps are enabled, matching the Tap checks in HandleInput.
            EnabledGestures = GestureType.Tap;

            menuButtons = new List<Button>();
        }

        /// <summary>
        /// Sounds and the ContentManager are set up only when the instance was not preserved; a
        /// preserved screen keeps the ones it already has.
        /// </summary>
        public override void Activate(bool instancePreserved)
        {
            if (!instancePreserved)
            {
                audioPolicy = (IAudioPolicy)ScreenManager.Game.Services.GetService(typeof(IAudioPolicy));

                buttonSoundID = audioPolicy.LoadSound("Matches_button_click_2");
                rockerSoundID = audioPolicy.LoadSound("Matches_rocker_switch");
                boxSoundID = audioPolicy.LoadSound("Matches_pack_selection");

                if (content == null)
                    content = new ContentManager(ScreenManager.Game.Services, "Content");
            }
            base.Activate(instancePreserved);
        }
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            foreach (Button menuButton in this.MenuButtons)
            {
                menuButton.Alpha = TransitionAlpha;
            }
            
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Default does nothing; derived screens override it to react to Back.
        /// </summary>
        protected virtual void OnCancel()
        {
        }

        public override void HandleInput(GameTime gameTime, InputState input)
        {
            PlayerIndex playerIndex;

            if (menuCancel.Evaluate(input, ControllingPlayer, out playerIndex))
            {
                OnCancel();
            }

            foreach (GestureSample gesturesSample in input.Gestures)
            {
                if (gesturesSample.GestureType == GestureType.Tap)
                {
                    Point point;

                    // Maps the raw touch into layout coordinates: with InputTranslate.X of 40 and
                    // a scale of 0.5, a tap at x 240 becomes x 100.
                    point.X = (int)((gesturesSample.Position.X - ScreenManager.InputTranslate.X) * ScreenManager.SimpleInputScaleX());
                    point.Y = (int)((gesturesSample.Position.Y - ScreenManager.InputTranslate.Y) * ScreenManager.SimpleInputScaleY());

                    // Only the first button that accepts the tap receives it.
                    foreach (Button menuButton in this.MenuButtons)
                    {
                        if (menuButton.HandleTap(point))
                        {
                            int soundid = buttonSoundID;
                            // Types are compared exactly, so a subclass of LabelButton or
                            // LevelPackButton gets the plain click sound.
                            if (menuButton.GetType() == typeof(LabelButton) && ((LabelButton)menuButton).ButtonType == LabelButton.LabelButtonType.OnOffButton)
                            {
                                soundid = rockerSoundID;
                            }
                            else if (menuButton.GetType() == typeof(LevelPackButton))
                            {
                                soundid = boxSoundID;
                            }
                            audioPolicy.PlaySound(soundid, 1.0f, 0.0f);
                            break;
                        }
                    }
                }
            }

            base.HandleInput(gameTime, input);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
