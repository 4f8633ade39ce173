/*
 * Tests the program's start-up, its screen stack and its input handling. LaunchTests starts the
 * real activity with a game of its own and polls it from a timer until a splash screen and then
 * the main menu have appeared. StartAndScreensTests share a GameFixture whose game, screen manager
 * and frame-stepping helpers each test drives, and tests that change the stack end with
 * fixture.Clear(). SavedStack reads the ScreenManager.xml file that stopping the game writes, so
 * tests can check which screens were saved. Reflection reaches private fields and protected
 * methods: the activity's game field, its lifecycle methods and the keyboard's key list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Threading;
using GameStateManagement;
using MatchRemoveGame2_Android;
using MatchRemoveGame2NameSpace;
using MatchRemoveGame2NameSpace.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace MatchRemoveGame2.Tests
{
    static class SavedStack
    {
        /// <summary>
        /// The file ScreenManager.Deactivate wrote, or null; deleted with delete.
        /// </summary>
        public static string Read(bool delete)
        {
            // Opens the isolated store for this application, where the tests expect the game's
            // stop handling to have written the stack.
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // With no saved file, for instance when no stop has run since the last delete, the
                // result is null.
                if (!storage.FileExists("ScreenManager.xml"))
                    return null;
                string text;
                // The using closes the stream here, before DeleteFile runs below on the same file.
                using (StreamReader reader = new StreamReader(storage.OpenFile("ScreenManager.xml", FileMode.Open)))
                    text = reader.ReadToEnd();
                // Deleting lets a later read or Activate call see no stack left over from this
                // one.
                if (delete)
                    storage.DeleteFile("ScreenManager.xml");
                return text;
            }
        }
    }

    /// <summary>
    /// The program's own start, with a game of its own: not in the "Game" collection.
    /// </summary>
    [Collection("Launch")]
    public class LaunchTests
    {
        /// <summary>
        /// Runs the whole program from SplashActivity, so it needs no fixture and cleans up the
        /// game it finds.
        /// </summary>
        [Fact]
        public void SplashActivityRunsTheGameFromSplashToMainMenu()
        {
            // A game disposed before in this process (the fixture's) left its GL context for the
            // next run loop to delete, which crashes as its window is gone: drop it.
            var contexts = (List<IntPtr>)typeof(GraphicsDevice).GetField("_disposeContexts", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            contexts.Clear();
            // Points the metrics URL at a port on the loopback address from GameFixture.FreePort,
            // so metrics traffic stays on this machine.
            Environment.SetEnvironmentVariable("METRICS_SERVER_URL", "http://127.0.0.1:" + GameFixture.FreePort());
            // The activity before the start lets the timer tell when the new activity exists.
            Android.App.Activity before = Microsoft.Xna.Framework.Game.Activity;
            FieldInfo gameField = typeof(Activity1).GetField("game", BindingFlags.Instance | BindingFlags.NonPublic);
            MatchRemoveGame2NameSpace.MatchRemoveGame2 game = null;
            bool splash = false, menu = false;
            Stopwatch clock = Stopwatch.StartNew();

            // The callback runs every 100 ms on a thread-pool thread, starting after 100 ms, and
            // stops when the using block ends.
            using (new Timer(_ =>
            {
                try
                {
                    Android.App.Activity activity = Microsoft.Xna.Framework.Game.Activity;
                    // Nothing is checked until a new activity exists and its game field has been
                    // set.
                    if (activity == before || (game = (MatchRemoveGame2NameSpace.MatchRemoveGame2)gameField.GetValue(activity)) == null)
                        return;
                    GameScreen[] screens = game.Components.OfType<ScreenManager>().Single().GetScreens();
                    // Both flags only ever go from false to true, so a screen seen in any one tick
                    // is remembered.
                    splash |= screens.Any(s => s is SplashScreen);
                    // The menu counts only once a splash screen has been seen, which makes the
                    // order splash then menu part of the check.
                    menu |= splash && screens.Any(s => s is PhoneMainMenuScreen);
                    // Exiting on success or after 40 seconds ends the run loop either way, and a
                    // timeout leaves the asserts below to fail.
                    if (menu || clock.Elapsed.TotalSeconds > 40)
                        game.Exit();
                }
                catch (Exception)
                {
                }
            }, null, 100, 100))
            {
                // The reads below rely on this call returning once the game has exited.
                new Android.App.Activity().StartActivity(typeof(SplashActivity));
            }

            // OnStop, called after Run() has returned, saved the stack the game ended with.
            string saved = SavedStack.Read(true);
            // Stopping the music keeps it from running on into the tests that follow.
            MediaPlayer.Stop();
            // The game stays null if the timer never found it.
            game?.Dispose();
            Assert.True(splash, "no splash screen");
            Assert.True(menu, "no main menu after the splash");
            Assert.Contains(typeof(PhoneMainMenuScreen).FullName, saved);
        }
    }

    /// <summary>
    /// Tests in the "Game" collection share one GameFixture and, as xUnit runs a collection's tests
    /// one at a time, never touch the game at once.
    /// </summary>
    [Collection("Game")]
    public class StartAndScreensTests
    {
        readonly GameFixture fixture;

        public StartAndScreensTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Invokes a non-public instance method by name; a name that is not found gives null from
        /// GetMethod and an exception from Invoke.
        /// </summary>
        static void Call(object target, string method, params object[] args)
        {
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        /// <summary>
        /// Feeds one frame of input: the given keys held, the mouse at x, y with the left button
        /// down or up, the enabled gestures and a time that the tests raise from call to call like
        /// a clock.
        /// </summary>
        static void Step(InputState input, double seconds, int x, int y, bool down, GestureType gestures, params Keys[] keys)
        {
            input.Update(new KeyboardState(keys), new MouseState(x, y, 0, down ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released), gestures, TimeSpan.FromSeconds(seconds));
        }

        /// <summary>
        /// One frame of the game with Escape held on the real keyboard state.
        /// </summary>
        void EscapeFrame()
        {
            // The keyboard's static key list is swapped for one holding Escape, so the game reads
            // it as a real key press.
            FieldInfo keys = typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic);
            MethodInfo setKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic);
            object old = keys.GetValue(null);
            setKeys.Invoke(null, new object[] { new List<Keys> { Keys.Escape } });
            fixture.Frames(1);
            // Restoring the old list keeps Escape from staying held in later frames.
            setKeys.Invoke(null, new[] { old });
        }

        /// <summary>
        /// Level 0 saves a level selection screen for pack 3; level 5 saves gameplay on pack 3,
        /// level 5, with a pause screen on top.
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(5)]
        public void SavedStackIsRebuiltThroughScreenFactory(int level)
        {
            fixture.Clear();
            GameScreen screen = level == 0 ? new LevelSelectionScreen(3) : new GameplayScreen(3, level);
            // The second argument is true only for the gameplay case.
            LoadingScreen.Load(fixture.Manager, level > 0, PlayerIndex.One, 3, level, screen);
            // Two frames let the loading screen hand over to the target screen.
            fixture.Frames(2);
            Assert.Same(screen, fixture.Top<GameScreen>());
            if (level > 0)
                fixture.Manager.AddScreen(new PhonePauseScreen((GameplayScreen)screen, 3, level), PlayerIndex.One);

            // OnStop writes the stack; Clear empties the manager, and Activate(false) returns true
            // because a saved stack was found and rebuilt.
            fixture.Game.OnStop();
            fixture.Clear();
            Assert.True(fixture.Manager.Activate(false));

            GameScreen restored = Assert.Single(fixture.Manager.GetScreens());
            Assert.IsType(screen.GetType(), restored);
            Assert.Equal(PlayerIndex.One, restored.ControllingPlayer);
            // The pack and level must survive the round trip: pack 3 through a private field, or
            // pack 3 and the level through the gameplay screen's fields.
            if (level == 0)
                Assert.Equal(3, typeof(LevelSelectionScreen).GetField("levelPack", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(restored));
            else
                Assert.Equal((3, level), (((GameplayScreen)restored).packNum, ((GameplayScreen)restored).levelNum));
            fixture.Clear();
        }

        [Fact]
        public void ActivityLifecycleReachesTheGame()
        {
            Activity1 activity = new Activity1();
            // Putting the fixture's game into the activity makes its lifecycle calls act on that
            // game.
            typeof(Activity1).GetField("game", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(activity, fixture.Game);
            PhoneMainMenuScreen menu = fixture.Show(new PhoneMainMenuScreen());
            fixture.Frames(2);

            // Leaving the app: the player's own media settings come back and the stack is saved.
            Call(activity, "OnPause");
            // Values set after OnPause count as the player's own settings, which the second
            // OnPause below must put back.
            MediaPlayer.Volume = 0.3f;
            MediaPlayer.IsMuted = true;
            Call(activity, "OnStop");
            // Read without deleting, so the resume below has a file to drop.
            Assert.Contains(typeof(PhoneMainMenuScreen).FullName, SavedStack.Read(false));

            // Back again with the instance kept: the same screens, the saved copy dropped, the
            // game's media settings.
            Call(activity, "OnRestart");
            Call(activity, "OnStart");
            Call(activity, "OnResume");
            // Same instance and only one screen: resuming keeps the live stack and does not
            // rebuild it from the file.
            Assert.Same(menu, Assert.Single(fixture.Manager.GetScreens()));
            // False here shows the resume calls removed the saved file.
            Assert.False(fixture.Manager.Activate(false));
            // On resume the volume comes from the audio policy's song volume, and mute is the
            // inverse of its sound state.
            Assert.Equal(fixture.Service<IAudioPolicy>().GetSongVolume(), MediaPlayer.Volume);
            Assert.Equal(!fixture.Service<IAudioPolicy>().GetSoundState(), MediaPlayer.IsMuted);

            // OnResume recorded the values set before it, so this OnPause puts back 0.3 and muted.
            Call(activity, "OnPause");
            Assert.Equal(0.3f, MediaPlayer.Volume);
            Assert.True(MediaPlayer.IsMuted);
            // Resetting to full volume and unmuted, then resuming, leaves later tests with the
            // game's settings.
            MediaPlayer.Volume = 1f;
            MediaPlayer.IsMuted = false;
            Call(activity, "OnResume");
            fixture.Clear();
        }

        [Fact]
        public void EscapeReachesOnlyTheFocusedScreen()
        {
            fixture.Show(new AwardScreen());
            AwardPopupScreen popup = new AwardPopupScreen(1, 0);
            fixture.Manager.AddScreen(popup, null);
            fixture.Frames(2);

            // The first Back starts the popup's exit, but it stays on top while it transitions
            // off.
            EscapeFrame();
            fixture.Frames(1);
            Assert.Equal(ScreenState.TransitionOff, popup.ScreenState);
            Assert.Same(popup, fixture.Top<GameScreen>());

            // With the popup leaving, the award screen has the focus and takes the next Back.
            EscapeFrame();
            // 0.7 seconds lets the award screen's Back finish, leaving the main menu on the stack.
            fixture.Seconds(0.7);
            Assert.NotNull(fixture.Top<PhoneMainMenuScreen>());
            fixture.Clear();
        }

        [Fact]
        public void PopupLeavesScreenBeneathShownButCoveringScreenHidesIt()
        {
            AwardScreen awards = fixture.Show(new AwardScreen());
            AwardPopupScreen popup = new AwardPopupScreen(1, 0);
            fixture.Manager.AddScreen(popup, null);
            // Six frames are fewer than the award screen's transition needs, so it is still coming
            // on.
            fixture.Frames(6);
            // Beneath a popup the screen goes on transitioning on (it is updated) and is not
            // hidden (it is drawn), but the popup has the focus.
            Assert.Equal(ScreenState.TransitionOn, awards.ScreenState);
            // An alpha strictly between 0.1 and 0.9 shows the transition is partway through.
            Assert.InRange(awards.TransitionAlpha, 0.1f, 0.9f);
            Assert.False(awards.IsActive);
            Assert.True(popup.IsActive);

            // ExitScreen removes the popup only when its transition off is over.
            popup.ExitScreen();
            fixture.Frames(2);
            // Two frames after ExitScreen the popup is leaving but still in the list.
            Assert.Equal(ScreenState.TransitionOff, popup.ScreenState);
            Assert.Contains(popup, fixture.Manager.GetScreens());
            // After 0.3 seconds its transition off has ended and it is removed, giving the focus
            // back.
            fixture.Seconds(0.3);
            Assert.DoesNotContain(popup, fixture.Manager.GetScreens());
            Assert.True(awards.IsActive);

            PhoneMainMenuScreen menu = new PhoneMainMenuScreen();
            fixture.Manager.AddScreen(menu, null);
            // A covering menu hides the award screen within 0.6 seconds and takes the focus.
            fixture.Seconds(0.6);
            Assert.Equal(ScreenState.Hidden, awards.ScreenState);
            Assert.False(awards.IsActive);
            Assert.True(menu.IsActive);

            fixture.Service<IAudioPolicy>().SetSongVolume(1f, 1f);
            fixture.Frames(1);
            fixture.Clear();
        }

        [Fact]
        public void LoadingScreenReplacesStackOnceOldScreensHaveLeft()
        {
            PhoneMainMenuScreen menu = fixture.Show(new PhoneMainMenuScreen());
            // Fifteen frames let the menu come on before the loading screen is asked to replace
            // it.
            fixture.Frames(15);
            AwardScreen awards = new AwardScreen();
            // No controlling player, a false loading flag and zeros for pack and level.
            LoadingScreen.Load(fixture.Manager, false, null, 0, 0, awards);
            fixture.Frames(1);
            // One frame later the old screen is leaving, the loading screen is on top and the
            // target has not been added.
            Assert.Equal(ScreenState.TransitionOff, menu.ScreenState);
            Assert.NotNull(fixture.Top<LoadingScreen>());
            Assert.DoesNotContain(awards, fixture.Manager.GetScreens());

            // After 0.35 seconds the menu and the loading screen are both gone and only the target
            // remains.
            fixture.Seconds(0.35);
            Assert.Same(awards, Assert.Single(fixture.Manager.GetScreens()));
            fixture.Clear();
        }

        [Fact]
        public void InputActionTellsNewPressFromHeldAndEscapeIsPlayerOnesBack()
        {
            InputState input = new InputState();
            InputAction newPress = new InputAction(null, new[] { Keys.Space }, true);
            InputAction held = new InputAction(null, new[] { Keys.Space }, false);
            InputAction back = new InputAction(new[] { Buttons.Back }, null, true);
            PlayerIndex player;

            Step(input, 0, 0, 0, false, GestureType.None, Keys.Space);
            // A new-press action is true only in the first frame Space is down.
            Assert.True(newPress.Evaluate(input, null, out player));
            Step(input, 0.1, 0, 0, false, GestureType.None, Keys.Space);
            Assert.False(newPress.Evaluate(input, null, out player));
            // A held action is true in every frame the key is down, even with player Two as the
            // controlling player.
            Assert.True(held.Evaluate(input, PlayerIndex.Two, out player));
            Step(input, 0.2, 0, 0, false, GestureType.None);
            Assert.False(held.Evaluate(input, null, out player));

            // Escape counts as player One's Back: false when player Two controls, true with no
            // controlling player, which then reports One.
            Step(input, 0.3, 0, 0, false, GestureType.None, Keys.Escape);
            Assert.False(back.Evaluate(input, PlayerIndex.Two, out player));
            Assert.True(back.Evaluate(input, null, out player));
            Assert.Equal(PlayerIndex.One, player);
        }

        [Fact]
        public void MouseIsTheFingerQuickClickTapsAndFastDragFlicks()
        {
            GestureType gestures = GestureType.Tap | GestureType.Flick | GestureType.DragComplete;
            InputState input = new InputState();

            // The left button stands for a finger: down gives a pressed touch, up gives a released
            // one.
            Step(input, 0, 100, 200, true, gestures);
            Assert.Equal(TouchLocationState.Pressed, input.TouchState[0].State);
            Step(input, 0.1, 100, 200, false, gestures);
            Assert.Equal(TouchLocationState.Released, input.TouchState[0].State);
            // Press and release 0.1 seconds apart at one point give exactly one tap at that point.
            GestureSample tap = Assert.Single(input.Gestures);
            Assert.Equal((GestureType.Tap, new Vector2(100, 200)), (tap.GestureType, tap.Position));
            // The 480x800 window maps device pixels one to one onto the virtual layout.
            Assert.Equal((Vector2.Zero, 1f, 1f), (fixture.Manager.InputTranslate, fixture.Manager.SimpleInputScaleX(), fixture.Manager.SimpleInputScaleY()));

            // A long press is no tap.
            Step(input, 1, 100, 200, true, gestures);
            Step(input, 2.5, 100, 200, false, gestures);
            Assert.Empty(input.Gestures);

            // The finger moves 100 pixels up in each 1/60 second, about -6000 pixels per second,
            // so the flick's vertical delta must fall between -6000 and -4000, with no horizontal
            // part.
            Step(input, 3, 100, 600, true, gestures);
            Step(input, 3 + 1.0 / 60, 100, 500, true, gestures);
            Step(input, 3 + 2.0 / 60, 100, 400, false, gestures);
            GestureSample flick = Assert.Single(input.Gestures, g => g.GestureType == GestureType.Flick);
            Assert.Equal(0, flick.Delta.X);
            Assert.InRange(flick.Delta.Y, -6000, -4000);

            // A slow drag ends without a flick.
            Step(input, 4, 100, 600, true, gestures);
            Step(input, 5, 100, 580, true, gestures);
            Step(input, 6, 100, 579, false, gestures);
            Assert.Equal(GestureType.DragComplete, Assert.Single(input.Gestures).GestureType);
        }

        [Fact]
        public void LaunchUrlIsFalseOnlyWhenNoAppTakesTheAddress()
        {
            // On this device no app takes the fb address, giving false, while the http address is
            // taken, giving true.
            Assert.False(fixture.Game.LaunchURL("fb://profile/1"));
            Assert.True(fixture.Game.LaunchURL("http://www.facebook.com/"));
        }

        [Fact]
        public void GameServicesAreThereAfterStart()
        {
            Assert.IsType<LevelHandler>(fixture.Service<ILevelHandler>());
            Assert.IsType<AudioPolicy>(fixture.Service<IAudioPolicy>());
            Assert.IsType<ScreenFactory>(fixture.Service<IScreenFactory>());
            Assert.NotNull(fixture.Service<PurchaseManagement.IPurchaseManager>());
            Assert.NotNull(fixture.Service<AdManagement.IAdManager>());
            Assert.NotNull(fixture.Service<Android.Views.View>());
            // The audio policy is also one of the game's components, not just a service.
            Assert.Contains(fixture.Service<IAudioPolicy>() as IGameComponent, fixture.Game.Components);
        }

        [Fact]
        public void BackgroundScreenStaysDrawnUnderCoveringScreen()
        {
            BackgroundScreen background = fixture.Show(new BackgroundScreen());
            fixture.Manager.AddScreen(new PhoneMainMenuScreen(), null);
            fixture.Frames(3);
            // A covered screen that has not come on goes hidden at once; the background comes on.
            Assert.Equal(ScreenState.TransitionOn, background.ScreenState);
            fixture.Clear();
        }

        class TextMenu : PhoneTextMenuScreen
        {
            /// <summary>
            /// Sound starts on and Music off, which the text and tap checks below rely on.
            /// </summary>
            public readonly BooleanTextButton Sound = new BooleanTextButton("Sound", true);

            public TextMenu() : base("Options")
            {
                MenuButtons.Add(Sound);
                MenuButtons.Add(new BooleanTextButton("Music", false));
            }

            /// <summary>
            /// Exposes the protected MenuButtons list to the test.
            /// </summary>
            public IList<Button> Buttons { get { return MenuButtons; } }
        }

        [Fact]
        public void TextMenuCentresItsButtonsAndBooleanButtonTogglesOnTap()
        {
            TextMenu menu = fixture.Show(new TextMenu());
            fixture.Frames(2);
            // The two buttons share x 115 and sit 75 pixels apart, at y 320 and 395.
            Assert.Equal(new Vector2(115, 320), menu.Buttons[0].Position);
            Assert.Equal(new Vector2(115, 395), menu.Buttons[1].Position);
            // A boolean button shows its label and its state as "Label: On" or "Label: Off".
            Assert.Equal("Music: Off", ((TextButton)menu.Buttons[1]).Text);
            Assert.True(menu.EnabledGestures.HasFlag(GestureType.Tap | GestureType.VerticalDrag | GestureType.Flick));

            string seen = null;
            // The handler reads the text during Tapped and sees "Sound: Off", so the toggle
            // happens before the event is raised.
            menu.Sound.Tapped += (s, e) => seen = menu.Sound.Text;
            fixture.Tap(menu, menu.Sound.TapArea.Center.X, menu.Sound.TapArea.Center.Y);
            Assert.Equal("Sound: Off", seen);
            fixture.Tap(menu, menu.Sound.TapArea.Center.X, menu.Sound.TapArea.Center.Y);
            Assert.Equal("Sound: On", menu.Sound.Text);
            fixture.Clear();
        }

        [Fact]
        public void ResetAndRestartButtonsFireOnAReleaseInsideAfterAPressInside()
        {
            Texture2D texture = new Texture2D(fixture.Game.GraphicsDevice, 100, 50);
            ResetButton reset = new ResetButton(texture, texture, texture, Vector2.Zero, new FarseerPhysics.Dynamics.World(Vector2.Zero));
            // Press, move to (300, 300), then release at the press point: leaving in between
            // cancels the reset.
            reset.TouchEvent(new Point(70, 60), TouchLocationState.Pressed);
            reset.TouchEvent(new Point(300, 300), TouchLocationState.Moved);
            reset.TouchEvent(new Point(70, 60), TouchLocationState.Released);
            Assert.False(reset.IsResetPending());
            reset.TouchEvent(new Point(70, 60), TouchLocationState.Pressed);
            reset.TouchEvent(new Point(70, 60), TouchLocationState.Released);
            // Reading the pending reset twice gives true twice; only SetIdle clears it.
            Assert.True(reset.IsResetPending());
            Assert.True(reset.IsResetPending());
            reset.SetIdle();
            Assert.False(reset.IsResetPending());

            RestartButton restart = new RestartButton(texture, new Vector2(10, 20));
            restart.TouchEvent(new Point(60, 40), TouchLocationState.Pressed);
            // A release at x 110, after a press at x 60, does not fire the restart.
            restart.TouchEvent(new Point(110, 40), TouchLocationState.Released);
            Assert.False(restart.IsRestartPending());
            restart.TouchEvent(new Point(60, 40), TouchLocationState.Pressed);
            restart.TouchEvent(new Point(60, 40), TouchLocationState.Released);
            Assert.True(restart.IsRestartPending());
            // Unlike the reset button, reading a pending restart clears it, so the second read is
            // false.
            Assert.False(restart.IsRestartPending());
            texture.Dispose();
        }

        [Fact]
        public void GlobalHelpersConvertAndRotateAsWritten()
        {
            // 90 pixels are 3 meters, 30 pixels per meter, and the conversions round-trip.
            Assert.Equal(3f, Global.ToMeter(90));
            Assert.Equal(new Vector2(30, 60), Global.ToPixel(Global.ToMeter(new Vector2(30, 60))));
            Assert.Equal(180f, Global.RadiansToDegrees(Global.DegreesToRadians(180)), 3);
            Vector2 turned = Global.RotateVector(new Vector2(2, 0), Vector2.Zero, MathHelper.PiOver2);
            Assert.Equal(0, turned.X, 4);
            Assert.Equal(2, turned.Y, 4);
            // With angle 0, Global.Rotate turns (0, 5) into (5, 0).
            Vector2 absolute = Global.Rotate(new Vector2(0, 5), Vector2.Zero, 0);
            Assert.Equal(new Vector2(5, 0), absolute);
            // Conversion to a point truncates toward zero: 1.9 becomes 1 and -0.5 becomes 0.
            Assert.Equal(new Point(1, 0), Global.Vector2ToPoint(new Vector2(1.9f, -0.5f)));

            using (Texture2D odd = new Texture2D(fixture.Game.GraphicsDevice, 31, 20))
                Assert.Equal(new Vector2(15, 10), Global.GetTextureCentroid(odd));

            FarseerPhysics.Dynamics.Body body = FarseerPhysics.Factories.BodyFactory.CreateBody(new FarseerPhysics.Dynamics.World(Vector2.Zero), new Vector2(1, 2));
            body.Rotation = MathHelper.PiOver2;
            // A body at (1, 2) meters, turned 90 degrees, with a box centred at (1, 0) locally
            // puts the box at (1, 3) meters, which at 30 pixels per meter is (30, 90).
            FarseerPhysics.Collision.Shapes.PolygonShape shape = new FarseerPhysics.Collision.Shapes.PolygonShape(FarseerPhysics.Common.PolygonTools.CreateRectangle(0.5f, 0.5f, new Vector2(1, 0), 0), 1);
            Vector2 drawn = Global.GetDrawPosition(shape, body);
            Assert.Equal(30, drawn.X, 3);
            Assert.Equal(90, drawn.Y, 3);

            // Loading an image file that does not exist throws.
            Assert.ThrowsAny<Exception>(() => Global.LoadTextureStream(fixture.Game.GraphicsDevice, "no_such_image.png"));
        }
    }
}
