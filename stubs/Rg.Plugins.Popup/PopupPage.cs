// Stand-in for Rg.Plugins.Popup.Pages.PopupPage: a content page shown over the app by PopupNavigation.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
    }
}
