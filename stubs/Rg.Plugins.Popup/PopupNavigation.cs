// Stand-in for Rg.Plugins.Popup.Services.PopupNavigation: the popup stack over the current page. A pushed page is
// parented to the app's MainPage, as the Android build does, so its Navigation is the app's; work runs on the main thread.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();
    }

    class PopupStackNavigation : IPopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => stack;

        public Task PushAsync(PopupPage page, bool animate = true) => Device.InvokeOnMainThreadAsync(() =>
        {
            page.Parent = Application.Current.MainPage;
            stack.Add(page);
            page.SendAppearing();
            Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(page, Android.App.Launcher.Current);
        });

        // An empty stack is left as it is (the app pops from several racing places).
        public Task PopAsync(bool animate = true) => Device.InvokeOnMainThreadAsync(() =>
        {
            if (stack.Count > 0)
                Remove(stack[stack.Count - 1]);
        });

        public Task PopAllAsync(bool animate = true) => Device.InvokeOnMainThreadAsync(() =>
        {
            foreach (var page in stack.AsEnumerable().Reverse().ToList())
                Remove(page);
        });

        void Remove(PopupPage page)
        {
            page.SendDisappearing();
            stack.Remove(page);
            page.Parent = null;
        }
    }
}
