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

        // As for the main page, each time the main thread runs out of work the popups' elements shown by then (one made
        // visible after the push too) get their renderers.
        public PopupStackNavigation() => Android.OS.Looper.IdleHandlers.Add(() => stack.ToList().ForEach(page => Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(page, Android.App.Launcher.Current)));

        public IReadOnlyList<PopupPage> PopupStack => stack;

        public Task PushAsync(PopupPage page, bool animate = true) => Device.InvokeOnMainThreadAsync(() =>
        {
            page.Parent = Application.Current.MainPage;
            stack.Add(page);
            page.SendAppearing();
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
