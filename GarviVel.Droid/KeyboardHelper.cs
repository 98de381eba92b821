/*
 * Hides the on-screen keyboard on Android. It is registered with Xamarin.Forms DependencyService
 * as the IKeyboardHelper implementation and uses the current activity's window token.
 */
using Android.Content;
using Android.Views.InputMethods;
using Plugin.CurrentActivity;
using GarviVel.Helper;
using Xamarin.Forms;

[assembly: Dependency(typeof(GarviVel.Droid.KeyboardHelper))]
namespace GarviVel.Droid
{
    public class KeyboardHelper : IKeyboardHelper
    {
        public void HideKeyboard()
        {
            var inputMethodManager = InputMethodManager.FromContext(CrossCurrentActivity.Current.Activity.ApplicationContext);
            // NotAlways leaves the keyboard up if the user opened it explicitly.
            inputMethodManager.HideSoftInputFromWindow(CrossCurrentActivity.Current.Activity.Window.DecorView.WindowToken, HideSoftInputFlags.NotAlways);
        }
    }
}
