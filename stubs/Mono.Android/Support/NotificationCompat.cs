// Stand-in for Android.Support.V4.App.NotificationCompat: builds an Android.App.Notification from what it is given.
using Android.App;

namespace Android.Support.V4.App
{
    public static class NotificationCompat
    {
        public class BigTextStyle : Java.Lang.Object
        {
            internal string Text { get; private set; }

            public BigTextStyle BigText(string cs)
            {
                Text = cs;
                return this;
            }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Android.Content.Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetStyle(BigTextStyle style)
            {
                notification.Text = style.Text;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                notification.SmallIcon = icon;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                notification.AutoCancel = autoCancel;
                return this;
            }

            /// <summary>
            /// Returns the same Notification on every call, where the library builds a new one each
            /// time.
            /// </summary>
            public Notification Build() => notification;
        }
    }
}
