// Stand-in for the Android SDK's Android.Content, Android.Content.PM and Android.Net (contexts, intents, shared
// preferences, manifest values, Uri): a plain replacement so the game runs on the desktop.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;

namespace Android.Content
{
    public abstract class Context
    {
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    public interface ISharedPreferences
    {
        int GetInt(string key, int defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutInt(string key, int value);
        bool Commit();
    }

    /// <summary>
    /// A named store of "key=value" lines in the user's isolated storage; Commit writes it back.
    /// </summary>
    internal class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly string file;
        readonly Dictionary<string, int> values = new Dictionary<string, int>();

        public SharedPreferences(string name)
        {
            file = name + ".prefs";
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(file))
                {
                    using (var reader = new StreamReader(store.OpenFile(file, FileMode.Open)))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            string[] pair = line.Split('=');
                            values[pair[0]] = int.Parse(pair[1]);
                        }
                    }
                }
            }
        }

        public int GetInt(string key, int defValue)
        {
            int value;
            return values.TryGetValue(key, out value) ? value : defValue;
        }

        /// <summary>
        /// Android's Edit gives a separate editor whose changes reach the preferences only on
        /// Commit; here it returns the store itself, so PutInt is seen by GetInt at once, even
        /// without Commit.
        /// </summary>
        public ISharedPreferencesEditor Edit()
        {
            return this;
        }

        public ISharedPreferencesEditor PutInt(string key, int value)
        {
            values[key] = value;
            return this;
        }

        public bool Commit()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.CreateFile(file)))
            {
                foreach (var pair in values)
                {
                    writer.WriteLine(pair.Key + "=" + pair.Value);
                }
            }
            return true;
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return text;
        }
    }
}
