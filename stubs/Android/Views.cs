// Stand-in for the Android SDK's Android.Views (the game's view and key events): a plain replacement so the game
// runs on the desktop.
using Android.Content;

namespace Android.Views
{
    /// <summary>
    /// The game's view. On the desktop the Back key is Escape, which InputState reads itself, so a
    /// key sent here has nothing more to do.
    /// </summary>
    public class View
    {
        public View(Context context)
        {
        }

        public bool RequestFocus()
        {
            return true;
        }

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            return true;
        }
    }

    public class KeyEvent
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
        }
    }

    public enum Keycode
    {
        Back = 4
    }

    public enum KeyEventActions
    {
        Down = 0
    }
}
