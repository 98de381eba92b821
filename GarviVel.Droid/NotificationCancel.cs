/*
 * Registers a Xamarin.Forms dependency so shared code can clear this app's posted notifications
 * through INotification without referencing Android types.
 */
using Android.App;
using Android.Content;

using GarviVel.Helper;
using Xamarin.Forms;

[assembly: Dependency(typeof(GarviVel.Droid.NotificationCancel))]
namespace GarviVel.Droid
{
    public class NotificationCancel : INotification
    {
        public void CancelAll()
        {
            // Uses the application context, so no activity instance is needed.
            NotificationManager notificationManager =
           (NotificationManager)global::Android.App.Application.Context.GetSystemService(Context.NotificationService);
            // Removes every notification this app posted, including sensor warnings.
            notificationManager.CancelAll();
        }
    }
}
