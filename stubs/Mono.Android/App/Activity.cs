// Stand-in for Android.App.Activity: the lifecycle callbacks the head overrides, driven by the Launcher.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        public Intent Intent { get; internal set; }
        public ScreenOrientation RequestedOrientation { get; set; }
        public Android.Views.Window Window { get; } = new Android.Views.Window();
        public bool IsFinishing { get; private set; }
        internal bool IsResumed;

        /// <summary>
        /// Android throws SuperNotCalledException when an override skips base.OnCreate; this stub
        /// never checks.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }

        public void StartActivity(Type type)
        {
            StartActivity(new Intent(this, type));
        }

        public void StartActivity(Intent intent)
        {
            Launcher.Start(intent);
        }

        public void Finish()
        {
            IsFinishing = true;
            Application.Post(() => Launcher.Remove(this));
        }

        /// <summary>
        /// Ignored in this stub; Android plays the given enter and exit animations.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim)
        {
        }

        internal void PerformCreate() => OnCreate(null);

        internal void PerformResume()
        {
            IsResumed = true;
            OnResume();
        }

        internal void PerformPause()
        {
            IsResumed = false;
            OnPause();
        }

        internal void PerformDestroy() => OnDestroy();
    }
}
