// Stand-in for the Android SDK's Android.App and Android.OS (activities, their lifecycle and attribute, Bundle):
// a plain replacement so the game runs on the desktop.
using System;
using Android.Content;
using Android.Content.PM;

namespace Android.App
{
    /// <summary>
    /// A screen of the app. StartActivity(Type) runs another activity through its whole lifecycle in
    /// Android's order; on the desktop OnCreate returns only when the game has ended.
    /// </summary>
    public class Activity : Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnWindowFocusChanged(bool hasFocus)
        {
        }

        public virtual void OnBackPressed()
        {
        }

        public void StartActivity(Type activityType)
        {
            var activity = (Activity)Activator.CreateInstance(activityType);
            activity.OnCreate(null);
            activity.OnStart();
            activity.OnResume();
            activity.OnPause();
            activity.OnStop();
            activity.OnDestroy();
        }

        /// <summary>
        /// Prints an http(s) address that a browser would open; no app here handles other schemes.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            string address = intent.Data.ToString();
            if (intent.Action != Intent.ActionView || !(address.StartsWith("http://") || address.StartsWith("https://")))
            {
                throw new ActivityNotFoundException("No Activity found to handle " + address);
            }
            Console.WriteLine(address);
        }

        /// <summary>
        /// One store per activity class, kept in isolated storage.
        /// </summary>
        public ISharedPreferences GetPreferences(FileCreationMode mode)
        {
            return new SharedPreferences(GetType().Name);
        }
    }

    public enum Result
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }
}

namespace Android.OS
{
    public sealed class Bundle
    {
    }
}
