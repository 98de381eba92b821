// What a person does on the phone, one command a line (README lists them).
using System;
using System.Linq;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.OS;
using Sensors;
using Xamarin.Forms;

namespace Phone
{
    static class Commands
    {
        // Runs a command on the main thread; returns an error text, or null.
        public static string Run(string command, Looper looper)
        {
            var words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string rest = words.Length > 1 ? command.Substring(command.IndexOf(' ') + 1).Trim() : "";
            switch (words[0])
            {
                case "tap":
                    var thing = Reachable().FirstOrDefault(t => t.Tap != null && t.Line.IndexOf(rest, StringComparison.OrdinalIgnoreCase) >= 0);
                    if (thing != null)
                    {
                        thing.Tap();
                        return null;
                    }
                    var notification = NotificationManager.Posted.FirstOrDefault(n => n.Title.IndexOf(rest, StringComparison.OrdinalIgnoreCase) >= 0);
                    if (notification == null)
                        return "nothing to tap shows " + rest;
                    notification.Tap();
                    return null;
                case "hold" when words.Length >= 3:
                    var row = Reachable().FirstOrDefault(t => t.Row != null && t.Line.IndexOf(words[1], StringComparison.OrdinalIgnoreCase) >= 0);
                    var action = row?.Row.ContextActions.FirstOrDefault(m => m.Text.IndexOf(words[2], StringComparison.OrdinalIgnoreCase) >= 0);
                    if (action == null)
                        return "no row with " + words[1] + " and action " + words[2];
                    ((IMenuItemController)action).Activate();
                    return null;
                case "type" when words.Length >= 2:
                    var entry = Nth<Entry>(words[1]);
                    if (entry == null)
                        return "no entry " + words[1];
                    // Sets the whole text in one step, which raises TextChanged once and never
                    // raises Completed. Typing on a phone instead changes the text a key at a time
                    // and raises Completed on the return key.
                    entry.Text = words.Length > 2 ? rest.Substring(rest.IndexOf(' ') + 1) : "";
                    return null;
                case "toggle" when words.Length == 2:
                    var toggle = Nth<Switch>(words[1]);
                    if (toggle == null)
                        return "no switch " + words[1];
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                case "pick" when words.Length >= 3:
                    var picker = Nth<Picker>(words[1]);
                    var item = picker?.ItemsSource?.Cast<object>().FirstOrDefault(i => i.ToString().IndexOf(words[2], StringComparison.OrdinalIgnoreCase) >= 0);
                    if (item == null)
                        return "no picker " + words[1] + " with " + words[2];
                    picker.SelectedItem = item;
                    return null;
                case "refresh":
                    var list = Reachable().Select(t => t.Element).OfType<ListView>().FirstOrDefault()
                        ?? Reachable().Select(t => t.Element?.Parent).OfType<ListView>().FirstOrDefault();
                    if (list == null || !list.IsPullToRefreshEnabled)
                        return "no list to pull";
                    list.SendRefreshing();
                    return null;
                case "back":
                    Launcher.Back();
                    return null;
                case "home":
                    Launcher.Home();
                    return null;
                case "open":
                    if (Launcher.Current == null)
                        Launcher.Start(new Intent(Android.App.Application.Context, typeof(GarviVel.Droid.SplashActivity)));
                    else
                        Launcher.Open();
                    return null;
                case "grant":
                case "deny":
                    var request = SystemUi.Dialogs.LastOrDefault(d => d.Buttons.Contains(words[0]));
                    if (request == null)
                        return "no permission request";
                    request.Answer(words[0]);
                    return null;
                case "jobs":
                    JobScheduler.RunPendingJobs();
                    return null;
                case "bluetooth" when words.Length == 2 && (words[1] == "on" || words[1] == "off"):
                    Radio.BluetoothOn = words[1] == "on";
                    return null;
                case "sensor" when words.Length == 4:
                    return Radio.Change(words[1], words[2], words[3]);
                case "wait" when words.Length == 2 && double.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double seconds):
                    looper.RunFor(TimeSpan.FromSeconds(seconds));
                    return null;
                default:
                    return "unknown command: " + command;
            }
        }

        static System.Collections.Generic.IEnumerable<Thing> Reachable() => Screen.Layers().Where(l => l.Interactive).SelectMany(l => l.Things);

        static T Nth<T>(string number) where T : Element
        {
            return int.TryParse(number, out int n) ? Reachable().Select(t => t.Element).OfType<T>().Skip(n - 1).FirstOrDefault() : null;
        }
    }
}
