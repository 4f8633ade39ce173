// Stand-in for Xamarin.Android's Android.Runtime (AndroidEnvironment, ResourceIdManager): a plain replacement so
// the game runs on the desktop.
using System;

namespace Android.Runtime
{
    public static class AndroidEnvironment
    {
        /// <summary>
        /// Nothing raises it here: an unhandled exception ends the program, as it would on the phone.
        /// </summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser
        {
            add
            {
            }
            remove
            {
            }
        }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
