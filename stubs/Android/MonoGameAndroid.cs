// Stand-in for MonoGame-for-Android's AndroidGameActivity and Game.Activity: a plain replacement so the game runs
// on the desktop with MonoGame DesktopGL.
namespace Microsoft.Xna.Framework
{
    public class AndroidGameActivity : Android.App.Activity
    {
    }

    public static class GameActivityExtension
    {
        static Android.App.Activity activity;

        extension(Game)
        {
            /// <summary>
            /// The activity that hosts the game; set before the game is constructed.
            /// </summary>
            public static Android.App.Activity Activity
            {
                get { return activity; }
                set { activity = value; }
            }
        }
    }
}
