// Stand-in for the Android build's Platform: what it does for the pages shown, and no more. Each time the main thread
// runs out of work it sends Appearing/Disappearing to the page that became visible or hidden, enables the platform of
// the pages shown (so DisplayAlert reaches the phone), and makes the registered renderers for the elements shown.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Platform
    {
        static readonly ConditionalWeakTable<Element, object> renderers = new ConditionalWeakTable<Element, object>();
        static readonly object alerts = new object();
        static Page shownMain, shownPage;

        internal static void Start()
        {
            if (Looper.IdleHandlers.Contains(Sync))
                return;
            Looper.IdleHandlers.Add(Sync);
            MessagingCenter.Subscribe<Page, AlertArguments>(alerts, Page.AlertSignalName, (page, arguments) => new SystemDialog
            {
                Text = arguments.Title + ": " + arguments.Message,
                Buttons = new[] { arguments.Accept, arguments.Cancel }.Where(b => b != null).ToArray(),
                Answered = button => arguments.SetResult(button == arguments.Accept)
            }.Open());
        }

        public static object GetRenderer(VisualElement element) => renderers.TryGetValue(element, out var renderer) ? renderer : null;

        // Makes the registered renderer of the element and of each visible element inside it, once each.
        public static object CreateRendererWithContext(VisualElement element, global::Android.Content.Context context)
        {
            element.IsPlatformEnabled = true;
            foreach (var shown in Shown(element))
            {
                if (renderers.TryGetValue(shown, out _))
                    continue;
                var type = Registrar.Registered.GetHandlerType(shown.GetType());
                if (type == null)
                    continue;
                var renderer = System.Activator.CreateInstance(type);
                renderers.Add(shown, renderer);
                if (renderer is IVisualElementRenderer view)
                    view.SetElement((VisualElement)shown);
                else if (renderer is CellRenderer cell)
                    cell.GetCell((Cell)shown, null, null, context);
            }
            return GetRenderer(element);
        }

        // Not an Android API: the page the user sees inside a container page.
        public static Page VisiblePage(Page page) => page is IPageContainer<Page> container && container.CurrentPage != null ? VisiblePage(container.CurrentPage) : page;

        // Not an Android API: the children of an element as the platform shows them (a page's title view before its
        // content; a list's cells), the visible ones only.
        public static IEnumerable<Element> Children(Element element)
        {
            IEnumerable<Element> children;
            if (element is ListView list)
                children = ((ITemplatedItemsView<Cell>)list).TemplatedItems.Cast<Element>();
            else if (element is ViewCell cell)
                children = new[] { cell.View };
            else
                children = ((IElementController)element).LogicalChildren;
            if (element is Page page && !(element is NavigationPage) && NavigationPage.GetTitleView(page) is View title)
                children = new[] { title }.Concat(children);
            return children.Where(child => child != null && !(child is VisualElement visual && !visual.IsVisible));
        }

        static IEnumerable<Element> Shown(Element element)
        {
            if (element is NavigationPage navigation)
                return Shown(navigation.CurrentPage);
            return new[] { element }.Concat(Children(element).SelectMany(Shown));
        }

        static void Sync()
        {
            var main = Xamarin.Forms.Application.Current?.MainPage;
            if (main == null || Launcher.InBackground)
                return;
            var page = VisiblePage(main);
            if (main != shownMain)
            {
                shownMain?.SendDisappearing();
                main.SendAppearing();
            }
            else if (page != shownPage)
            {
                shownPage?.SendDisappearing();
                page.SendAppearing();
            }
            shownMain = main;
            shownPage = page;
            page.IsPlatformEnabled = true;
            CreateRendererWithContext(main, Launcher.Current);
        }
    }
}
