// Stand-in for Android.Support.V4's ContextCompat and ActivityCompat permission calls: the phone's runtime permissions,
// none granted on a fresh start; a request is shown as a dialog and answered with the phone's grant or deny.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        internal static readonly HashSet<string> Granted = new HashSet<string>();

        public static int CheckSelfPermission(Android.Content.Context context, string permission)
        {
            return (int)(Granted.Contains(permission) ? Permission.Granted : Permission.Denied);
        }
    }
}

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public const string Grant = "grant";
        public const string Deny = "deny";

        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            new SystemDialog
            {
                Text = "Allow the app to use: " + string.Join(", ", permissions.Select(p => p.Substring(p.LastIndexOf('.') + 1))) + "?",
                Buttons = new[] { Grant, Deny },
                Answered = answer =>
                {
                    if (answer == Grant)
                        Android.Support.V4.Content.ContextCompat.Granted.UnionWith(permissions);
                    var results = permissions.Select(p => answer == Grant ? Permission.Granted : Permission.Denied).ToArray();
                    activity.OnRequestPermissionsResult(requestCode, permissions, results);
                }
            }.Open();
        }
    }
}
