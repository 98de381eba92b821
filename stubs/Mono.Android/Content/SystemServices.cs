// Stand-in for Android.Content.Context's system services and the app components (services, broadcast receivers)
// the head declares. The system services are one per phone, as Android's are.
using System;

namespace Android.Content
{
    public abstract partial class Context
    {
        public const string BluetoothService = "bluetooth";
        public const string NotificationService = "notification";
        public const string JobSchedulerService = "jobscheduler";

        /// <summary>
        /// Only these three names give a service here; Android knows many more.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case BluetoothService: return Android.Bluetooth.BluetoothManager.Instance;
                case NotificationService: return Android.App.NotificationManager.Instance;
                case JobSchedulerService: return Android.App.Job.JobScheduler.Instance;
                default: return null;
            }
        }
    }

    public class ComponentName : Java.Lang.Object
    {
        internal Java.Lang.Class Class { get; }

        /// <summary>
        /// The package context is ignored; only the class is kept.
        /// </summary>
        public ComponentName(Context pkg, Java.Lang.Class cls)
        {
            Class = cls;
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
    }
}

namespace Android.App
{
    public class Service : Android.Content.ContextWrapper
    {
        public virtual void OnCreate()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public string[] Actions { get; }

        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }
    }
}
