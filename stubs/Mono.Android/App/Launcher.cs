// Not an Android API: the system's activity manager and launcher as the phone plays them. It starts activities on the
// main thread, keeps the task's back stack, and sends the app to the background and back (the home and open buttons).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;

namespace Android.App
{
    public static class Launcher
    {
        static readonly List<Activity> stack = new List<Activity>();

        public static Activity Current => stack.LastOrDefault();
        public static bool InBackground { get; private set; }

        public static void Start(Intent intent)
        {
            Application.Post(() =>
            {
                var type = intent.ComponentType;
                var attribute = type.GetCustomAttribute<ActivityAttribute>();
                var existing = attribute?.LaunchMode == LaunchMode.SingleTask ? stack.FirstOrDefault(a => a.GetType() == type) : null;
                InBackground = false;
                if (existing != null)
                {
                    while (Current != existing)
                        Destroy(Current);
                    // For a SingleTask activity already on the stack, the ones above it are
                    // destroyed and its Intent is replaced; Android would also call OnNewIntent,
                    // which this stub never does.
                    existing.Intent = intent;
                    if (!existing.IsResumed)
                        existing.PerformResume();
                    return;
                }
                var previous = Current;
                if (previous != null && previous.IsResumed)
                    previous.PerformPause();
                var activity = (Activity)Activator.CreateInstance(type);
                activity.Intent = intent;
                stack.Add(activity);
                activity.PerformCreate();
                if (!activity.IsFinishing && Current == activity)
                    activity.PerformResume();
                if (previous != null && previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                    Destroy(previous);
            });
        }

        public static void Remove(Activity activity)
        {
            if (!stack.Contains(activity))
                return;
            bool wasTop = activity == Current;
            Destroy(activity);
            if (wasTop && Current != null && !InBackground && !Current.IsResumed)
                Current.PerformResume();
        }

        public static void Home()
        {
            // Only pauses; Android would also stop the activity (OnStop), which this stub has no
            // callback for.
            InBackground = true;
            if (Current != null && Current.IsResumed)
                Current.PerformPause();
        }

        public static void Open()
        {
            InBackground = false;
            if (Current != null && !Current.IsResumed)
                Current.PerformResume();
        }

        public static void Back() => Current?.OnBackPressed();

        static void Destroy(Activity activity)
        {
            if (activity.IsResumed)
                activity.PerformPause();
            stack.Remove(activity);
            activity.PerformDestroy();
        }
    }
}
