// The phone's screen as text: the dialogs over the app, the top popup over the current page, the page's title view,
// then its content in order; only what is visible. Each thing keeps what a person can do with it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Platform = Xamarin.Forms.Platform.Android.Platform;

namespace Phone
{
    class Thing
    {
        public string Line;
        public Element Element;
        public Action Tap;
        public Cell Row;
    }

    class Layer
    {
        public string Title;
        public readonly List<Thing> Things = new List<Thing>();
        public bool Interactive;
    }

    static class Screen
    {
        public static List<Layer> Layers()
        {
            var layers = new List<Layer>();
            var dialogs = new Layer { Title = "dialogs" };
            foreach (var dialog in SystemUi.Dialogs.AsEnumerable().Reverse())
            {
                dialogs.Things.Add(new Thing { Line = "[dialog] " + dialog.Text });
                foreach (var button in dialog.Buttons)
                    dialogs.Things.Add(new Thing { Line = "  [button: " + button + "]", Tap = () => dialog.Answer(button) });
            }
            if (dialogs.Things.Count > 0)
                layers.Add(dialogs);
            var activity = Launcher.Current;
            var main = Xamarin.Forms.Application.Current?.MainPage;
            if (activity == null || Launcher.InBackground)
                layers.Add(new Layer { Title = "home screen" + (activity == null ? "" : " (the app is in the background)") });
            else if (main == null)
                layers.Add(new Layer { Title = activity.GetType().Name + " (no app loaded)" });
            else
            {
                var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
                if (popup != null)
                    layers.Add(Visit(new Layer { Title = "popup " + popup.GetType().Name }, popup));
                var page = Platform.VisiblePage(main);
                layers.Add(Visit(new Layer { Title = "page " + page.GetType().Name }, page));
            }
            var top = layers.FirstOrDefault(l => l != dialogs || SystemUi.Dialogs.Count > 0);
            if (top != null && !(top == dialogs && SystemUi.Dialogs.Last().Buttons.Length == 0))
                top.Interactive = true;
            return layers;
        }

        public static void Print()
        {
            Console.WriteLine("--- screen ---");
            foreach (var layer in Layers())
            {
                Console.WriteLine("[" + layer.Title + "]");
                foreach (var thing in layer.Things)
                    Console.WriteLine(thing.Line);
            }
            foreach (var notification in Android.App.NotificationManager.Posted)
                Console.WriteLine("[notification] " + notification.Title + ": " + notification.Text);
            Console.WriteLine("--- end ---");
        }

        static Layer Visit(Layer layer, Element element)
        {
            foreach (var child in Platform.Children(element))
                Add(layer, child);
            return layer;
        }

        static void Add(Layer layer, Element element)
        {
            int Count<T>() => layer.Things.Count(t => t.Element is T) + 1;
            switch (element)
            {
                case Label label:
                    string text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (!string.IsNullOrEmpty(text))
                        layer.Things.Add(new Thing { Line = text, Element = label, Tap = TapOf(label) });
                    return;
                case Button button:
                    layer.Things.Add(new Thing { Line = "[button: " + button.Text + "]" + (button.IsEnabled ? "" : " (disabled)"), Element = button, Tap = button.IsEnabled ? button.SendClicked : (Action)null });
                    return;
                case ImageButton imageButton:
                    layer.Things.Add(new Thing { Line = "[image button: " + FileOf(imageButton.Source) + "]", Element = imageButton, Tap = imageButton.SendClicked });
                    return;
                case Image image:
                    if (FileOf(image.Source) != null)
                        layer.Things.Add(new Thing { Line = "[image: " + FileOf(image.Source) + "]", Element = image, Tap = TapOf(image) });
                    return;
                case Entry entry:
                    layer.Things.Add(new Thing { Line = "[entry " + Count<Entry>() + ": " + entry.Text + "]" + (string.IsNullOrEmpty(entry.Text) && entry.Placeholder != null ? " hint: " + entry.Placeholder : ""), Element = entry });
                    return;
                case Switch toggle:
                    layer.Things.Add(new Thing { Line = "[switch " + Count<Switch>() + ": " + (toggle.IsToggled ? "on" : "off") + "]", Element = toggle });
                    return;
                case Picker picker:
                    layer.Things.Add(new Thing { Line = "[picker " + Count<Picker>() + ": " + picker.SelectedItem + "]", Element = picker });
                    return;
                case ProgressBar bar:
                    layer.Things.Add(new Thing { Line = "[progress bar: " + Math.Round(bar.Progress * 100) + "%]", Element = bar });
                    return;
                case SfChart chart:
                    foreach (var line in chart.DrawnText())
                        layer.Things.Add(new Thing { Line = "[chart] " + line, Element = chart });
                    return;
                case ListView list:
                    if (list.IsRefreshing)
                        layer.Things.Add(new Thing { Line = "(refreshing)", Element = list });
                    int index = 0;
                    foreach (Cell cell in Platform.Children(list))
                    {
                        var row = Visit(new Layer(), cell);
                        int rowIndex = index++;
                        layer.Things.Add(new Thing { Line = "• " + string.Join(" | ", row.Things.Select(t => t.Line)), Element = cell, Row = cell, Tap = () => list.NotifyRowTapped(rowIndex, cell) });
                    }
                    return;
                default:
                    Visit(layer, element);
                    return;
            }
        }

        static string FileOf(ImageSource source) => (source as FileImageSource)?.File;

        // A tap on a label or image reaches the nearest tap gesture of the element or a layout around it.
        static Action TapOf(View view)
        {
            for (Element element = view; element is View v; element = element.Parent)
            {
                var tap = v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                    return () => tap.SendTapped(v);
            }
            return null;
        }
    }
}
