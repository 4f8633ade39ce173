// Stand-in for the phone's home screen: the start of the program on the desktop.
using System;
using System.Linq;
using System.Reflection;

namespace Android.App
{
    internal static class Launcher
    {
        /// <summary>
        /// Launches the activity marked MainLauncher, as the home screen does when its icon is tapped.
        /// </summary>
        static void Main()
        {
            Type main = typeof(Launcher).Assembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            new Activity().StartActivity(main);
        }
    }
}
