// Stand-in for Rg.Plugins.Popup's Android entry points: Init from the activity, and the back button routed to popups.
using System;
using System.Linq;
using Android.Content;
using Android.OS;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        // The phone draws the popup stack itself, so there is no platform layer to set up.
        public static void Init(Context context, Bundle bundle)
        {
        }

        // Closes the top popup (the pop is started, not awaited) and returns true; with no popup, runs the handler.
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                _ = PopupNavigation.Instance.PopAsync();
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}
