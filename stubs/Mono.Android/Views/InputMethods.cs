// Stand-in for Android.Views.InputMethods.InputMethodManager: the soft keyboard's manager. The phone shows no soft
// keyboard (text is typed by command); a hide request is taken only from the window of the activity in front.
using Android.App;

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        NotAlways = 2
    }

    public sealed class InputMethodManager : Java.Lang.Object
    {
        static readonly InputMethodManager instance = new InputMethodManager();

        public static InputMethodManager FromContext(Android.Content.Context context) => instance;

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            return windowToken != null && Launcher.Current?.Window.DecorView.WindowToken == windowToken;
        }
    }
}
