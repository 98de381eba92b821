using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace GarviVel.Tests
{
    /// <summary>
    /// Starts the phone stand-in as its own process, from an empty home folder, and drives it as a person does:
    /// one command a line, reading back the screen it prints.
    /// </summary>
    public sealed class PhoneSession : IDisposable
    {
        public static readonly string SampleSensors = Path.Combine(AppContext.BaseDirectory, "sensors.json");

        readonly Process process;
        readonly StringBuilder output = new StringBuilder();

        public string Home { get; }

        /// <summary>Everything the phone printed so far.</summary>
        public string Output => output.ToString();

        /// <summary>Writes a sensors file (the format of stubs/Sensors/Radio.cs) into the folder and returns its path.</summary>
        public static string SensorsFile(string folder, string json)
        {
            var path = Path.Combine(folder, "sensors.json");
            File.WriteAllText(path, json);
            return path;
        }

        /// <summary>A phone with only the given sensors in range, from an empty home folder that also holds their file.</summary>
        public static PhoneSession WithSensors(string json)
        {
            var home = Directory.CreateTempSubdirectory("phone-home-").FullName;
            return new PhoneSession(home, SensorsFile(home, json));
        }

        public PhoneSession(string home = null, string sensors = null)
        {
            Home = home ?? Directory.CreateTempSubdirectory("phone-home-").FullName;
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            foreach (var argument in new[] { Path.Combine(AppContext.BaseDirectory, "Phone.dll"), sensors ?? SampleSensors, "--home", Home })
                start.ArgumentList.Add(argument);
            process = Process.Start(start);
            ReadScreen();
        }

        /// <summary>Sends one command and returns what the phone printed for it, up to the end of its screen.</summary>
        public string Do(string command)
        {
            process.StandardInput.WriteLine(command);
            return ReadScreen();
        }

        // A phone that prints no screen within a minute fails the test instead of hanging the run, and one that ends
        // (only quit ends it) fails it with what it printed.
        string ReadScreen()
        {
            var screen = new StringBuilder();
            while (true)
            {
                var read = process.StandardOutput.ReadLineAsync();
                if (!read.Wait(TimeSpan.FromSeconds(60)))
                    throw new TimeoutException("the phone printed no screen; so far:\n" + output + screen);
                if (read.Result == null && process.WaitForExit(5000))
                    throw new InvalidOperationException($"the phone ended (exit code {process.ExitCode}); so far:\n" + output + screen);
                if (read.Result == null || read.Result == "--- end ---")
                    break;
                screen.AppendLine(read.Result);
            }
            output.Append(screen);
            return screen.ToString();
        }

        /// <summary>Quits the app as the quit command does, so that it sleeps and saves, and waits for the phone to end.</summary>
        public void Quit()
        {
            if (process.HasExited)
                return;
            process.StandardInput.WriteLine("quit");
            process.StandardOutput.ReadToEndAsync().Wait(TimeSpan.FromSeconds(20));
        }

        public void Dispose()
        {
            Quit();
            if (!process.HasExited)
                process.Kill();
            process.Dispose();
        }
    }
}
