using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using GameStateManagement;
using MatchRemoveGame2NameSpace;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MatchRemoveGame2.Tests
{
    /// <summary>
    /// One running game for the tests of the "Game" collection: built as Activity1 builds it, with
    /// the player table stand-in on a free loopback port. Frames are stepped by hand.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public readonly MatchRemoveGame2NameSpace.MatchRemoveGame2 Game;
        public readonly ScreenManager Manager;
        public readonly MetricsServer.PlayerTable Table = new MetricsServer.PlayerTable();
        public readonly int Port = FreePort();
        TimeSpan total;

        public GameFixture()
        {
            Table.Start(Port);
            Environment.SetEnvironmentVariable("METRICS_SERVER_URL", "http://127.0.0.1:" + Port);
            Microsoft.Xna.Framework.Game.Activity = new MatchRemoveGame2_Android.Activity1();
            Game = new MatchRemoveGame2NameSpace.MatchRemoveGame2();
            Game.RunOneFrame();
            Manager = Game.Components.OfType<ScreenManager>().Single();
            Clear();
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public T Service<T>()
        {
            return (T)Game.Services.GetService(typeof(T));
        }

        /// <summary>
        /// Takes every screen off the stack.
        /// </summary>
        public void Clear()
        {
            foreach (GameScreen screen in Manager.GetScreens())
                Manager.RemoveScreen(screen);
        }

        /// <summary>
        /// Clears the stack and puts the screen on it, as the first screen.
        /// </summary>
        public T Show<T>(T screen) where T : GameScreen
        {
            Clear();
            Manager.AddScreen(screen, PlayerIndex.One);
            return screen;
        }

        public T Top<T>() where T : GameScreen
        {
            return Manager.GetScreens().LastOrDefault() as T;
        }

        public GameTime Time(double milliseconds = 1000.0 / 60)
        {
            TimeSpan elapsed = TimeSpan.FromMilliseconds(milliseconds);
            total += elapsed;
            return new GameTime(total, elapsed);
        }

        /// <summary>
        /// Runs the screen manager and the game's components for the given number of 60 fps frames.
        /// </summary>
        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                GameTime time = Time();
                foreach (IUpdateable component in Game.Components.OfType<IUpdateable>())
                    component.Update(time);
                Manager.Draw(time);
            }
        }

        public void Seconds(double seconds)
        {
            Frames((int)(seconds * 60));
        }

        /// <summary>
        /// Hands the screen one frame of input made from the given mouse and keys.
        /// </summary>
        public InputState Input(GameScreen screen, InputState input, int x, int y, bool down, params Keys[] keys)
        {
            GameTime time = Time();
            input.Update(new KeyboardState(keys), new MouseState(x, y, 0, down ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released), screen.EnabledGestures, time.TotalGameTime);
            screen.HandleInput(time, input);
            return input;
        }

        /// <summary>
        /// A short click at (x, y): a press and a release, a Tap where the screen enables it.
        /// </summary>
        public void Tap(GameScreen screen, int x, int y)
        {
            InputState input = new InputState();
            Input(screen, input, x, y, true);
            Input(screen, input, x, y, false);
        }

        public void Back(GameScreen screen)
        {
            InputState input = new InputState();
            Input(screen, input, 0, 0, false, Keys.Escape);
        }

        public void Dispose()
        {
            Game.Dispose();
            Table.Stop();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
