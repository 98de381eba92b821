// Stand-in for Android.App's notification manager, channels, notifications and pending intents. Posted notifications
// are shown on the phone and kept in the status bar (NotificationManager.Posted) until tapped or cancelled.
using System;
using System.Collections.Generic;

namespace Android.App
{
    public enum NotificationImportance
    {
        Default = 3,
        Max = 5
    }

    [Flags]
    public enum PendingIntentFlags
    {
        CancelCurrent = 0x10000000
    }

    public sealed class NotificationChannel : Java.Lang.Object
    {
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }

        public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance)
        {
            Id = id;
            Name = name.ToString();
            Importance = importance;
        }
    }

    public sealed class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public int SmallIcon { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        readonly Android.Content.Intent intent;

        PendingIntent(Android.Content.Intent intent)
        {
            this.intent = intent;
        }

        public static PendingIntent GetActivity(Android.Content.Context context, int requestCode, Android.Content.Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent);
        }

        public void Send() => Launcher.Start(intent);
    }

    // Not an Android API: a notification in the status bar, as the phone lists and taps it.
    public sealed class PostedNotification
    {
        public int Id { get; }
        public Notification Notification { get; }
        public string Title => Notification.Title;
        public string Text => Notification.Text;

        internal PostedNotification(int id, Notification notification)
        {
            Id = id;
            Notification = notification;
        }

        public void Tap()
        {
            if (Notification.AutoCancel)
                NotificationManager.Posted.Remove(this);
            Notification.ContentIntent?.Send();
        }
    }

    public sealed class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        // Not an Android API: the status bar, oldest first.
        public static readonly List<PostedNotification> Posted = new List<PostedNotification>();

        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // Creating a channel id that exists again keeps the existing channel.
            if (!channels.ContainsKey(channel.Id))
                channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification)
        {
            // From Android 8.0 a notification on a channel that was never created is not shown.
            if (!channels.ContainsKey(notification.ChannelId))
                return;
            Posted.RemoveAll(p => p.Id == id);
            Posted.Add(new PostedNotification(id, notification));
            SystemUi.Show("notification: " + notification.Title + " — " + notification.Text);
        }

        public void CancelAll() => Posted.Clear();
    }
}
