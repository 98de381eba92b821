// The phone stand-in: plays the Android phone the app runs on, and no more than the host's part. It launches the app's
// SplashActivity as the launcher would, runs the one main thread, reads a person's commands from standard input and
// prints the screen as text after each (see README for the commands).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Sensors;

namespace Phone
{
    static class Program
    {
        static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(250);
        static readonly TimeSpan Busy = TimeSpan.FromSeconds(3);

        static int Main(string[] args)
        {
            int home = Array.IndexOf(args, "--home");
            if (args.Length == 0 || home == 0 || home == args.Length - 1)
            {
                Console.Error.WriteLine("usage: Phone SENSORS.json [--home DIR]");
                return 2;
            }
            if (home > 0)
            {
                Directory.CreateDirectory(args[home + 1]);
                Environment.SetEnvironmentVariable("HOME", Path.GetFullPath(args[home + 1]));
            }
            // The app's Personal folder: .NET on Linux gives $HOME/Documents for it, and only once that folder exists.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/Documents");
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en-US");

            var looper = Looper.Prepare();
            Radio.MainThread = looper;
            Radio.Load(args[0]);
            SystemUi.Shown += text => Console.WriteLine("! " + text);
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => Console.WriteLine("! app crashed: " + e.ExceptionObject);

            var commands = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    commands.Add(line);
                commands.Add("quit");
            }) { IsBackground = true }.Start();

            Launcher.Start(new Intent(Application.Context, typeof(GarviVel.Droid.SplashActivity)));
            looper.RunUntilIdle(Quiet, Busy);
            Screen.Print();
            while (true)
            {
                if (!commands.TryTake(out var command))
                {
                    looper.RunFor(TimeSpan.FromMilliseconds(20));
                    continue;
                }
                if (string.IsNullOrWhiteSpace(command))
                    continue;
                Console.WriteLine("> " + command);
                if (command.Trim() == "quit")
                {
                    Launcher.Home();
                    looper.RunUntilIdle(Quiet, Busy);
                    return 0;
                }
                // A person's input reaches the app as work on the main thread.
                looper.Post(_ =>
                {
                    string error = Commands.Run(command.Trim(), looper);
                    if (error != null)
                        Console.WriteLine("? " + error);
                }, null);
                looper.RunUntilIdle(Quiet, Busy);
                Screen.Print();
            }
        }
    }
}
