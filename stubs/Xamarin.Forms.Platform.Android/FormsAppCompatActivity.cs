// Stand-in for FormsAppCompatActivity of the Android build: shows the Forms application, sends it to sleep and back as
// the activity pauses and resumes, and hands the back button to the Forms pages first.
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        bool sleeping;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Application application)
        {
            this.application = application;
            application.SendStart();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (application != null && sleeping)
            {
                sleeping = false;
                application.SendResume();
            }
        }

        protected override void OnPause()
        {
            if (application != null && !sleeping)
            {
                sleeping = true;
                application.SendSleep();
            }
            base.OnPause();
        }

        public override void OnBackPressed()
        {
            if (application?.MainPage?.SendBackButtonPressed() == true)
                return;
            base.OnBackPressed();
        }
    }
}
