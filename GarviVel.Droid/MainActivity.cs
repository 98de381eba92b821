/*
 * Hosts the Xamarin.Forms app in two activities. SplashActiv is the launcher: it shows for 1.5
 * seconds and then starts MainActivity, and NoHistory keeps it off the back stack. MainActivity
 * sets up the popup, Forms, dialog and current-activity plugins and builds the database path. It
 * loads App only once coarse location permission is granted, either right away or in
 * OnRequestPermissionsResult after the request with code 10, so a denied permission leaves App
 * unloaded. Back presses pass through Popup.SendBackPressed first.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Widget;
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Services;

using GarviVel.Helper;
using System.IO;
using System.Threading.Tasks;

namespace GarviVel.Droid
{
    [Activity(Label = "Ralnotia", Theme = "@style/MainTheme", MainLauncher =false,
            LaunchMode = LaunchMode.SingleTask,
            ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        public string fullPath;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Tab and toolbar layouts for Forms pages are set before the base activity is created.
            TabLayoutResource = Resource.Layout.tabs;
            RequestedOrientation = ScreenOrientation.Portrait;
            ToolbarResource = Resource.Layout.toolbar;
            base.OnCreate(savedInstanceState);

            //For the popups
            Popup.Init(this, savedInstanceState);

            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            string dbName = "ble_devices.sqlite";
            string folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // Same database file that BackGroundService opens; App receives this path.
            fullPath = System.IO.Path.Combine(folderPath, dbName);
            //Acr Register
            Acr.UserDialogs.UserDialogs.Init(this);
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, savedInstanceState);
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessCoarseLocation) == (int)Permission.Granted)
            {
                LoadApplication(new App(fullPath));
            }
            else
            {
                // Code 10 is matched in OnRequestPermissionsResult, which loads App only on a
                // single granted result; any other code goes to the base handler.
                ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.AccessCoarseLocation }, 10);
            }

        }
        public override void OnBackPressed()
        {
            // The normal back action runs only when no popup takes the press, so an open popup
            // closes first.
            Popup.SendBackPressed(() => {
                base.OnBackPressed();  // or whatever is appropriate action to perform when back button is pressed in your case
            });
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,[GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {

            if (requestCode == 10)
            {
                if (grantResults.Length == 1 && grantResults[0] == Android.Content.PM.Permission.Granted)
                    LoadApplication(new App(fullPath));
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }


    }
    [Activity(Theme = "@style/MyTheme.Splash", Icon = "@drawable/icon", MainLauncher = true, NoHistory = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class SplashActiv : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        public string fullPath;
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            TabLayoutResource = Resource.Layout.tabs;
            ToolbarResource = Resource.Layout.toolbar;
            RequestedOrientation = ScreenOrientation.Portrait;
            base.OnCreate(savedInstanceState);
            SimulateStartUp();
        }
        /// <summary>
        /// The delay keeps the splash theme on screen; the task is not awaited, so OnCreate returns
        /// at once.
        /// </summary>
        async Task SimulateStartUp()
        {
            await Task.Delay(1500);
            StartActivity(new Android.Content.Intent(Android.App.Application.Context, typeof(MainActivity)));
        }

        public override void OnBackPressed()
        {
            Popup.SendBackPressed(() => {
               base.OnBackPressed();  // or whatever is appropriate action to perform when back button is pressed in your case
            });
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {

            if (requestCode == 10)
            {
                if (grantResults.Length == 1 && grantResults[0] == Android.Content.PM.Permission.Granted)
                    LoadApplication(new App(fullPath));
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }
    }

}
