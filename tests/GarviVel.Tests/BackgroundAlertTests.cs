/*
 * Tests of sleep, resume and background alerts, in two ways: most drive a separate phone process
 * through PhoneSession commands and read the printed Output for "! notification:" lines, while
 * AlertRulesInOrder and the throttle test call MyScanCallback directly and inspect the static
 * NotificationManager.Posted list. Paired builds the shared starting state for the first four
 * tests: a paired, connected sensor whose gas level is under the threshold.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using GarviVel.Droid;
using GarviVel.Model;
using Sensors;
using Xunit;

namespace GarviVel.Tests
{
    /// <summary>Sleep and resume, background alerts, and the alert rules of MyScanCallback.</summary>
    public class BackgroundAlertTests
    {
        /// <summary>
        /// The exact line the phone is expected to print for sensor 02's gas alert, compared as a
        /// substring of the whole Output.
        /// </summary>
        const string GasWarning = "! notification: Gas level warning — The gas level of RALNOTIA is below your alert threshold.";

        // Pairs sensor 02 (rssi -45 pairs at once; its home page stays open, connected), with gas alerts at 20 % when
        // alerts is true, and sets its level to 15.
        static PhoneSession Paired(bool alerts)
        {
            // A PhoneSession without a home folder makes a fresh temporary one, so no test sees
            // another's saved settings.
            var phone = new PhoneSession();
            phone.Do("grant");
            if (alerts)
                foreach (var command in new[] { "tap notification_button", "toggle 1", "type 1 20", "tap OK" })
                    phone.Do(command);
            // Asserting here makes a failed pairing show up in setup rather than as a missing
            // notification later.
            Assert.Contains("Connected", phone.Do("tap 00:02"));
            // Level 15 is below the threshold of 20, so any job that runs has a gas warning to
            // post.
            phone.Do("sensor C4:7F:51:00:00:02 level 15");
            return phone;
        }

        /// <summary>
        /// Counts over everything printed so far, not only the last screen.
        /// </summary>
        static int Notifications(PhoneSession phone) => Regex.Matches(phone.Output, "! notification:").Count;

        [Fact]
        public void AlertJobPostsOneGasWarningAndResumeClearsIt()
        {
            using var phone = Paired(alerts: true);
            phone.Do("home");
            phone.Do("jobs");
            phone.Do("wait 2.5"); // the sensor advertises about five times more during the job's scan
            Assert.Contains(GasWarning, phone.Output);
            // Exactly one, even though the sensor advertises several times during the scan.
            Assert.Equal(1, Notifications(phone));

            // Opening the app again should show the scanner refreshing, with no notification block
            // on screen.
            var screen = phone.Do("open");
            Assert.Contains("[page ScannerPage]", screen);
            Assert.Contains("(refreshing)", screen);
            Assert.DoesNotContain("[notification]", screen);
        }

        [Fact]
        public void LowBatteryPostsTheBatteryWarningWhoseTapOpensTheApp()
        {
            using var phone = Paired(alerts: true);
            phone.Do("sensor C4:7F:51:00:00:02 battery 3");
            phone.Do("home");
            phone.Do("jobs");
            phone.Do("wait 1");
            Assert.Contains("! notification: Battery warning — The battery of RALNOTIA is low.", phone.Output);
            // The battery rule comes first, so the low gas level of 15 posts nothing of its own.
            Assert.DoesNotContain("Gas level warning", phone.Output);

            var screen = phone.Do("tap Battery warning");
            Assert.Contains("[page ScannerPage]", screen);
            Assert.DoesNotContain("home screen", screen);
        }

        [Fact]
        public void WithAlertsOffSleepSchedulesNoJob()
        {
            using var phone = Paired(alerts: false);
            phone.Do("sensor C4:7F:51:00:00:02 battery 3"); // a job, had one been scheduled, would warn of this
            phone.Do("home");
            phone.Do("jobs");
            phone.Do("wait 1.5");
            // Paired(false) never opened the alert settings, so nothing in the output may be a
            // notification.
            Assert.Equal(0, Notifications(phone));
        }

        [Fact]
        public void ResumeCancelsTheJobAndSleepDisconnected()
        {
            using var phone = Paired(alerts: true);
            phone.Do("home");
            phone.Do("open");
            phone.Do("jobs");
            phone.Do("wait 1.5");
            // Opening before the jobs run should leave nothing to post, even after the wait.
            Assert.Equal(0, Notifications(phone));
            // A sensor still connected would not be connected again by a tap on its row.
            Assert.Contains("Connected", phone.Do("tap 00:02"));
        }

        // MassBatteryNotification posts at most one notification: battery under 5 first, then 253, 252, 251, then a
        // level under the threshold; 255 turns the level warning off.
        [Theory]
        [InlineData(3, 253, 20, "Battery warning", "The battery of S is low. Please replace it.")]
        [InlineData(80, 253, 20, "Gas level warning", "S: temperature out of range. Please check the surroundings of the sensor.")]
        [InlineData(80, 252, 20, "Gas level warning", "S: no cylinder detected. Please check the cylinder and the sensor.")]
        [InlineData(80, 251, 20, "Gas level warning", "S: sensor error. Please check that the sensor is mounted correctly.")]
        [InlineData(80, 19, 20, "Gas level warning", "The gas level of S is below your alert threshold.")]
        [InlineData(80, 20, 20, null, null)]
        [InlineData(80, 5, 255, null, null)]
        public void AlertRulesInOrder(byte battery, byte level, int threshold, string title, string text)
        {
            // A fixed culture keeps the expected English texts valid on any machine.
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            // Posted is static and shared between tests, so it is cleared first.
            NotificationManager.Posted.Clear();
            new MyScanCallback(new List<BleDevice>(), Application.Context, threshold).MassBatteryNotification(level, battery, "S", 7);
            // SingleOrDefault throws if two notifications were posted, which enforces the
            // at-most-one rule.
            var posted = NotificationManager.Posted.SingleOrDefault();
            // In the null rows nothing may be posted: a level of 20 equals the threshold rather
            // than falling below it, and a threshold of 255 turns the level warning off.
            Assert.Equal(title, posted?.Title);
            Assert.Equal(text, posted?.Text);
            Assert.True(posted == null || posted.Id == 7);
        }

        // A saved sensor gets one notification per scan however often it advertises; one notified under 3 minutes ago
        // gets none.
        [Fact]
        public void ThrottlePostsAtMostOneNotificationPerSensorEveryThreeMinutes()
        {
            // Builds two sensors, for example n = 1 gives address C4:7F:51:00:00:01, both at level
            // 10 (under 20) with battery 80.
            Radio.Load(PhoneSession.SensorsFile(Directory.CreateTempSubdirectory("alerts-").FullName, "[" + string.Join(",", new[] { 1, 2 }.Select(n =>
                $"{{\"address\":\"C4:7F:51:00:00:0{n}\",\"rssi\":-50,\"inrange\":true,\"level\":10,\"battery\":80,\"location\":1,\"lpgState\":1}}")) + "]"));
            NotificationManager.Posted.Clear();
            // IdNumber follows the order of Radio.Sensors, so the first sensor is 1 and the second
            // is 2.
            var saved = Radio.Sensors.Select((s, i) => new BleDevice { Id = s.Id, IdNumber = i + 1, Name = "S" + (i + 1) }).ToList();
            // 2.9 minutes is under the three-minute limit, so sensor 2 must get nothing.
            saved[1].SendedNotification = DateTime.Now.AddMinutes(-2.9);
            var callback = new MyScanCallback(saved, Application.Context, 20);
            var scanner = BluetoothAdapter.DefaultAdapter.BluetoothLeScanner;
            scanner.StartScan(null, null, callback);
            // 1.6 seconds lets each sensor advertise more than once, which tests the one-per-scan
            // rule.
            Thread.Sleep(1600);
            scanner.StopScan(callback);
            Assert.Equal(new[] { 1 }, NotificationManager.Posted.Select(p => p.Id));
        }
    }
}
