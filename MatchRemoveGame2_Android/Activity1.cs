/*
 * Hosts the game on Android: OnCreate builds and starts the game, and each lifecycle callback and
 * activity result is passed to it after the base class runs. The back button is turned into a Back
 * key press on the game's view instead of closing the activity.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using PurchaseManagement;

namespace MatchRemoveGame2_Android
{
	/// <summary>
	/// Declaring keyboard and orientation changes means Android hands them to the activity instead
	/// of recreating it, so the running game survives them; the screen stays portrait.
	/// </summary>
	[Activity (Label = "@string/app_name", Theme = "@android:style/Theme.NoTitleBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation)]
	public class Activity1 : Microsoft.Xna.Framework.AndroidGameActivity
	{
        MatchRemoveGame2NameSpace.MatchRemoveGame2 game;
        public static Context activityContext=null;
        private static readonly object _syncLock = new object();


		protected override void OnCreate (Android.OS.Bundle bundle)
		{
			base.OnCreate (bundle);

            // Assigned before the game is constructed, since the game is bound to this activity.
            Microsoft.Xna.Framework.Game.Activity = this;
            game = new MatchRemoveGame2NameSpace.MatchRemoveGame2();
            
            // Subscribed here and removed in OnDestroy, so the handler lives exactly as long as
            // the activity.
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;
            game.Run();
		}

        protected override void OnStart()
        {
            base.OnStart();
            game.OnStart();
        }

        protected override void OnPause()
        {
            base.OnPause();
            game.OnPause();
        }

        protected override void OnResume()
        {
            base.OnResume();
            game.OnResume();
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            game.OnRestart();
        }

        protected override void OnStop()
        {
            base.OnStop();
            game.OnStop();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            game.OnDestroy();
            AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironment_UnhandledExceptionRaiser;
        }
        /// <summary>
        /// Results of activities started from the game are passed on unchanged.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            game.OnActivityResult(requestCode, resultCode, data);
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);
        }

        /// <summary>
        /// The base is not called, so Android's default of finishing the activity never runs; the
        /// game's view gets focus and a synthetic Back key-down, to be handled like other input.
        /// </summary>
        public override void OnBackPressed()
        {
            View openGlView = (View)game.Services.GetService(typeof(View));
            openGlView.RequestFocus();
            openGlView.OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back));
        }

        /// <summary>
        /// The event's Handled flag is left as it arrived.
        /// </summary>
        void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
 
        }


	}
}
