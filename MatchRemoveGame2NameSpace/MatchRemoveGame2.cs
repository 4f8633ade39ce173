using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using GameStateManagement;
using AdManagement;

namespace MatchRemoveGame2NameSpace
{
    /// <summary>
    /// The game: a 480x800 portrait window, the services the screens ask for and the screen
    /// manager. Activity1 passes the activity's lifecycle on to it.
    /// </summary>
    public class MatchRemoveGame2 : Game
    {
        /// <summary>
        /// The normal frame time (60 fps); GameplayScreen puts it back after its 30 fps level.
        /// </summary>
        public TimeSpan defaultTimeSpan = TimeSpan.FromTicks(166667);

        ScreenManager screenManager;
        AudioPolicy audioPolicy;
        IAdManager adManager;

        public MatchRemoveGame2()
        {
            GraphicsDeviceManager graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 480;
            graphics.PreferredBackBufferHeight = 800;
            graphics.IsFullScreen = false;
            graphics.SupportedOrientations = DisplayOrientation.Portrait;
            Content.RootDirectory = "Content";
            TargetElapsedTime = defaultTimeSpan;
            IsMouseVisible = true;
            Localization.Culture = CultureInfo.CurrentUICulture;

            LevelHandler levelHandler = new LevelHandler();
            audioPolicy = new AudioPolicy(this, levelHandler);
            adManager = new AdManager();
            Services.AddService(typeof(ILevelHandler), levelHandler);
            Services.AddService(typeof(IAudioPolicy), audioPolicy);
            Services.AddService(typeof(IScreenFactory), new ScreenFactory());
            Services.AddService(typeof(PurchaseManagement.IPurchaseManager), new PurchaseManagement.PurchaseManager());
            Services.AddService(typeof(IAdManager), adManager);
            Services.AddService(typeof(Android.Views.View), new Android.Views.View(Game.Activity));

            Components.Add(audioPolicy);
            screenManager = new ScreenManager(this);
            Components.Add(screenManager);

            new Metrics(Game.Activity, levelHandler).UpdateGameData();
        }

        /// <summary>
        /// Runs once the graphics device exists and the screen manager has loaded its content.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            if (!screenManager.Activate(false))
                screenManager.AddScreen(new SplashScreen(this), null);
        }

        public void OnStart()
        {
            adManager.ContextStart();
        }

        public void OnPause()
        {
            audioPolicy.ResumeMediaPlayerSettings();
        }

        public void OnResume()
        {
            adManager.ContextResume();
            audioPolicy.SetMediaPlayerMode();
        }

        public void OnRestart()
        {
            screenManager.Activate(true);
        }

        public void OnStop()
        {
            adManager.ContextStop();
            screenManager.Deactivate();
        }

        public void OnDestroy()
        {
            adManager.ContextDestroy();
        }

        public void OnActivityResult(int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
        {
            adManager.ContextCallback(new ContextCallBackData(requestCode, resultCode, data));
        }

        /// <summary>
        /// Asks the activity to view the address; false when no app takes it, so callers can fall
        /// back to a web address.
        /// </summary>
        public bool LaunchURL(string url)
        {
            try
            {
                Game.Activity.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(url)));
                return true;
            }
            catch (Android.Content.ActivityNotFoundException)
            {
                return false;
            }
        }
    }
}
