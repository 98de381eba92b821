/*
 * Launcher activity shown with the splash theme. It starts MainActivity and finishes at once.
 * NoHistory keeps it off the back stack.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Transitions;
using Xamarin.Forms;

namespace GarviVel.Droid
{
    [Activity(Label = "Ralnotia", Icon = "@drawable/icon", LaunchMode = LaunchMode.SingleTask, ScreenOrientation = ScreenOrientation.Portrait, MainLauncher = true, NoHistory = true, Theme = "@style/MainTheme.Splash")]
    public class SplashActivity : Activity
    {

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            StartActivity(typeof(MainActivity));
            Finish();


            this.Window.ExitTransition = null;

            // Zero enter and exit animations make the switch from splash to MainActivity
            // immediate.
            OverridePendingTransition(0, 0);
        }
    }
}
