// Stand-in for Plugin.CurrentActivity: the activity on top of the phone's task (the one given to Init before any is).
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    public interface ICurrentActivity
    {
        Activity Activity { get; }
        void Init(Activity activity, Bundle bundle);
    }

    class CurrentActivityImplementation : ICurrentActivity
    {
        Activity initial;

        public Activity Activity => Launcher.Current ?? initial;

        public void Init(Activity activity, Bundle bundle) => initial = activity;
    }
}
