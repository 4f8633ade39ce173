using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace GameStateManagement
{
    /// <summary>
    /// The screen stack: updates the screens top-down, gives the input to the top screen with the
    /// focus and draws the screens bottom-up. Screens draw in a 480x800 virtual layout through Scale.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        const string StateFile = "ScreenManager.xml";

        List<GameScreen> screens = new List<GameScreen>();
        List<GameScreen> screensToUpdate = new List<GameScreen>();
        InputState input = new InputState();
        bool isInitialized;
        float inputScale = 1;

        public SpriteBatch SpriteBatch { get; private set; }

        /// <summary>
        /// A second batch, for backgrounds drawn in device pixels before the main batch.
        /// </summary>
        public SpriteBatch SpriteBatch_back { get; private set; }
        public SpriteFont Font { get; private set; }
        public SpriteFont titleFont { get; private set; }
        public SpriteFont transponderFont { get; private set; }
        public Texture2D BlankTexture { get; private set; }
        public Texture2D greenLightOn { get; private set; }
        public Texture2D greenLightOff { get; private set; }
        public GraphicsDeviceManager graphicsDeviceManager { get; private set; }

        /// <summary>
        /// Maps the 480x800 virtual layout into the back buffer, centred and keeping its aspect.
        /// </summary>
        public Matrix Scale { get; private set; } = Matrix.Identity;

        /// <summary>
        /// The letterbox margins in virtual pixels: the visible area is x in [-xOffset, 480 + xOffset],
        /// y in [-yOffset, 800 + yOffset].
        /// </summary>
        public float xOffset { get; private set; }
        public float yOffset { get; private set; }

        /// <summary>
        /// The visible height in virtual pixels (800 + 2 * yOffset).
        /// </summary>
        public int virtualHeight { get; private set; } = 800;

        /// <summary>
        /// Device pixels to subtract from a touch before multiplying by SimpleInputScaleX/Y.
        /// </summary>
        public Vector2 InputTranslate { get; private set; }

        public ScreenManager(Game game)
            : base(game)
        {
            graphicsDeviceManager = game.Services.GetService(typeof(IGraphicsDeviceManager)) as GraphicsDeviceManager;
        }

        public float SimpleInputScaleX()
        {
            return inputScale;
        }

        public float SimpleInputScaleY()
        {
            return inputScale;
        }

        protected override void LoadContent()
        {
            ContentManager content = new ContentManager(Game.Services, "Content");
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            SpriteBatch_back = new SpriteBatch(GraphicsDevice);
            Font = content.Load<SpriteFont>("menufont");
            titleFont = content.Load<SpriteFont>("titlefont");
            transponderFont = content.Load<SpriteFont>("transponderfont");
            greenLightOn = content.Load<Texture2D>("graphics/green_light_on");
            greenLightOff = content.Load<Texture2D>("graphics/green_light_off");
            BlankTexture = new Texture2D(GraphicsDevice, 1, 1);
            BlankTexture.SetData(new[] { Color.White });

            Viewport viewport = GraphicsDevice.Viewport;
            float scale = Math.Min(viewport.Width / 480f, viewport.Height / 800f);
            inputScale = 1 / scale;
            xOffset = (viewport.Width * inputScale - 480) / 2;
            yOffset = (viewport.Height * inputScale - 800) / 2;
            virtualHeight = (int)Math.Round(viewport.Height * inputScale);
            InputTranslate = new Vector2(xOffset, yOffset) * scale;
            Scale = Matrix.CreateScale(scale, scale, 1) * Matrix.CreateTranslation(InputTranslate.X, InputTranslate.Y, 0);

            isInitialized = true;
            foreach (GameScreen screen in GetScreens())
                screen.Activate(false);
        }

        public override void Update(GameTime gameTime)
        {
            input.Update(gameTime);

            screensToUpdate.Clear();
            screensToUpdate.AddRange(screens);
            bool otherScreenHasFocus = false;
            bool coveredByOtherScreen = false;

            while (screensToUpdate.Count > 0)
            {
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                if (screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active)
                {
                    if (!otherScreenHasFocus)
                    {
                        TouchPanel.EnabledGestures = screen.EnabledGestures;
                        screen.HandleInput(gameTime, input);
                        otherScreenHasFocus = true;
                    }
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (GameScreen screen in GetScreens())
            {
                if (screen.ScreenState != ScreenState.Hidden)
                    screen.Draw(gameTime);
            }
        }

        /// <summary>
        /// Puts the screen on top of the stack and activates it (once the manager has loaded).
        /// </summary>
        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            screens.Add(screen);
            if (isInitialized)
                screen.Activate(false);
        }

        /// <summary>
        /// Takes the screen off the stack at once, without a transition, and unloads it.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            if (isInitialized)
                screen.Unload();
            screens.Remove(screen);
            screensToUpdate.Remove(screen);
        }

        /// <summary>
        /// A copy of the stack, bottom first.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            return screens.ToArray();
        }

        /// <summary>
        /// Draws black over the whole back buffer with the given opacity.
        /// </summary>
        public void FadeBackBufferToBlack(float alpha)
        {
            SpriteBatch.Begin();
            SpriteBatch.Draw(BlankTexture, GraphicsDevice.Viewport.Bounds, Color.Black * alpha);
            SpriteBatch.End();
        }

        /// <summary>
        /// Saves the serializable screens (type, controlling player, pack, level) to isolated
        /// storage and deactivates every screen.
        /// </summary>
        public void Deactivate()
        {
            XElement root = new XElement("ScreenManager");
            foreach (GameScreen screen in GetScreens())
            {
                if (screen.IsSerializable)
                {
                    root.Add(new XElement("GameScreen",
                        new XAttribute("Type", screen.GetType().AssemblyQualifiedName),
                        new XAttribute("Player", screen.ControllingPlayer.ToString()),
                        new XAttribute("Pack", screen.LoadedPack),
                        new XAttribute("Level", screen.LoadedLevel)));
                }
                screen.Deactivate();
            }

            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            using (IsolatedStorageFileStream stream = storage.CreateFile(StateFile))
                root.Save(stream);
        }

        /// <summary>
        /// With instancePreserved, re-activates the screens in memory and returns true. Otherwise
        /// rebuilds the screens Deactivate saved through the IScreenFactory service and returns
        /// whether there were any. The saved file is deleted either way.
        /// </summary>
        public bool Activate(bool instancePreserved)
        {
            bool restored = instancePreserved;
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (instancePreserved)
                {
                    foreach (GameScreen screen in GetScreens())
                        screen.Activate(true);
                }
                else if (storage.FileExists(StateFile))
                {
                    IScreenFactory screenFactory = Game.Services.GetService(typeof(IScreenFactory)) as IScreenFactory;
                    if (screenFactory == null)
                        throw new InvalidOperationException("Game.Services must contain an IScreenFactory in order to activate the ScreenManager.");

                    XElement root;
                    using (IsolatedStorageFileStream stream = storage.OpenFile(StateFile, FileMode.Open))
                        root = XElement.Load(stream);

                    foreach (XElement element in root.Elements())
                    {
                        int pack = (int)element.Attribute("Pack");
                        int level = (int)element.Attribute("Level");
                        string player = (string)element.Attribute("Player");
                        GameScreen screen = screenFactory.CreateScreen(Type.GetType((string)element.Attribute("Type")), Game, pack, level);
                        screen.LoadedPack = pack;
                        screen.LoadedLevel = level;
                        AddScreen(screen, player == "" ? null : Enum.Parse<PlayerIndex>(player));
                        restored = true;
                    }
                }
                if (storage.FileExists(StateFile))
                    storage.DeleteFile(StateFile);
            }
            return restored;
        }
    }
}
