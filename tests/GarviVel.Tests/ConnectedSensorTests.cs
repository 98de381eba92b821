/*
 * Runs the cylinder setup wizard, the settings page and the consumption graph of a paired sensor
 * through PhoneSession commands, with assertions on the screens returned. Several tests end one
 * session and open a second over the same Home folder with the sensor out of range. This shows
 * what the database kept, as against what a connection reads back from the sensor. The last test
 * calls BluetoothService.HistoryDataCalculation directly. Its 1100/1010/925 records reproduce the
 * first points the downloaded graph shows.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using GarviVel.Model;
using GarviVel.Services;
using Xunit;

namespace GarviVel.Tests
{
    /// <summary>The setup wizard, the settings page and the consumption graph of a connected sensor.</summary>
    public class ConnectedSensorTests : IClassFixture<FormsFixture>
    {
        const string Sensor2 = "C4:7F:51:00:00:02";
        static readonly string NL = Environment.NewLine;
        /// <summary>
        /// The en-US culture gives the English month abbreviation the pages show, such as "20 Nov
        /// 2026".
        /// </summary>
        static string Today => DateTime.Now.ToString("dd MMM yyyy", new CultureInfo("en-US"));

        // Grant, let the list fill, tap the sample sensor with history (rssi -45 pairs at once): its home page.
        static string Connect(PhoneSession phone, string address = "00:02")
        {
            phone.Do("grant");
            // The half-second wait lets the scan list the sensor before the tap.
            phone.Do("wait 0.5");
            return phone.Do("tap " + address);
        }

        [Fact]
        public void WizardFromHomePage_TakesModeAndMasses_AndSavesThemInTheDatabase()
        {
            string home;
            using (var phone = new PhoneSession())
            {
                // Keeps the session's folder, so that the second session below starts over the
                // same database.
                home = phone.Home;
                Connect(phone);
                phone.Do("tap add_button");
                var step2 = phone.Do("tap OK");
                // Step 2 starts from the sensor's current masses. Entry 1 is the empty cylinder
                // (12.5 kg) and entry 2 the gas capacity (11 kg), as the settings page labels them
                // later.
                Assert.Contains("[entry 1: 12.5]", step2);
                Assert.Contains("[entry 2: 11]", step2);
                phone.Do("type 1 4");
                phone.Do("type 2 5.5");
                // Tapping the mode icon opens the mode chooser. Picking Marine returns to step 2
                // with the typed masses kept.
                Assert.Contains("Choose the application mode", phone.Do("tap Heating"));
                step2 = phone.Do("tap Marine");
                Assert.Contains("Marineblack.png", step2);
                Assert.Contains("[entry 1: 4]", step2);
                Assert.Contains("[entry 2: 5.5]", step2);
                phone.Do("tap Calibrate");
                // Step 3 appears only after calibration has had its 2 s.
                Assert.Contains("Step 3/3", phone.Do("wait 2"));
                // A new cylinder has no prediction yet, so the home page shows dashes for months
                // and days.
                Assert.Contains("-" + NL + "Months" + NL + "-" + NL + "Days", phone.Do("tap OK"));
            }
            // The sensor is out of range after the restart, so the page shows what the database holds.
            using (var phone = new PhoneSession(home))
            {
                phone.Do("sensor " + Sensor2 + " inrange false");
                Assert.Contains("Disconnected", Connect(phone));
                var settings = phone.Do("tap setting_button");
                Assert.Contains(Today, settings);
                Assert.Contains("4 kg", settings);
                Assert.Contains("5.5 kg", settings);
                Assert.Contains("Marineblack.png", settings);
            }
        }

        [Fact]
        public void WizardFromSettingsPage_WritesMassesAndDateToTheSensor()
        {
            using var phone = new PhoneSession();
            Connect(phone);
            phone.Do("tap setting_button");
            // On the settings page, tapping the empty-cylinder value opens the same three-step
            // wizard.
            Assert.Contains("Step 1/3", phone.Do("tap 12.5 kg"));
            phone.Do("tap OK");
            phone.Do("type 1 4");
            phone.Do("type 2 5.5");
            phone.Do("tap Calibrate");
            phone.Do("wait 2");
            // Step 3 leaves the settings page; the new cylinder has no prediction yet.
            Assert.Contains("[page HomePage]", phone.Do("tap OK"));
            var graph = phone.Do("tap history_button");
            // After setting up a new cylinder there is no prediction and no point from the old
            // history, so no chart line starting with a "20 Nov"-style day.
            Assert.Contains("- - -", graph);
            Assert.DoesNotContain("[chart] 2", graph);
            phone.Do("back");
            phone.Do("back");
            phone.Do("tap Yes");
            phone.Do("wait 0.5");
            // Connecting again reads the masses (7083) and the setup date (7087) back from the sensor.
            phone.Do("tap 00:02");
            var settings = phone.Do("tap setting_button");
            // The masses typed in the wizard come back from the sensor after reconnecting, not
            // only from the database.
            Assert.Contains("Empty cylinder" + NL + "4 kg", settings);
            Assert.Contains("Gas capacity" + NL + "5.5 kg", settings);
            Assert.Contains(Today, settings);
        }

        [Fact]
        public void SensorOutOfRangeBeforeCalibrate_ShowsTheCalibrationError()
        {
            using var phone = new PhoneSession();
            Connect(phone);
            phone.Do("tap add_button");
            phone.Do("tap OK");
            phone.Do("sensor " + Sensor2 + " inrange false");
            phone.Do("tap Calibrate");
            var screen = phone.Do("wait 3.5");
            // The toast is looked for in the session's Output rather than only in the screen the
            // wait returns.
            Assert.Contains("! toast: Calibration failed", phone.Output);
            Assert.DoesNotContain("Step 3/3", screen);
        }

        [Fact]
        public void Step2_KeepsCalibrateDisabled_ForMassesOutside3To30OrNotANumber()
        {
            using var phone = new PhoneSession();
            Connect(phone);
            phone.Do("tap add_button");
            phone.Do("tap OK");
            const string disabled = "[button: Calibrate] (disabled)";
            // The bounds are inclusive: 2.99 and 30.01 keep Calibrate disabled, 3 and 30 enable
            // it, and text that is not a number disables it again.
            Assert.Contains(disabled, phone.Do("type 1 2.99"));
            Assert.DoesNotContain(disabled, phone.Do("type 1 3"));
            Assert.Contains(disabled, phone.Do("type 2 30.01"));
            Assert.DoesNotContain(disabled, phone.Do("type 2 30"));
            Assert.Contains(disabled, phone.Do("type 2 abc"));
            // A comma is taken as the decimal point.
            var comma = phone.Do("type 2 12,5");
            Assert.Contains("[entry 2: 12.5]", comma);
            Assert.DoesNotContain(disabled, comma);
        }

        [Fact]
        public void SettingsPage_RenamesAndChangesMode_SensorAndDatabaseKeepThem()
        {
            string home;
            using (var phone = new PhoneSession())
            {
                home = phone.Home;
                Connect(phone);
                phone.Do("wait 2.5");   // the history download ends with a save of its own
                var settings = phone.Do("tap setting_button");
                // The setup date and masses come from the sample sensor once the history download
                // has finished.
                Assert.Contains("20 Nov 2026, 08:00", settings);
                Assert.Contains("Empty cylinder" + NL + "12.5 kg", settings);
                Assert.Contains("Gas capacity" + NL + "11 kg", settings);
                Assert.Contains("Heatingblack.png", settings);
                phone.Do("tap RALNOTIA");
                // Tapping the name opened a dialog, and its entry 1 takes the new name.
                phone.Do("type 1 Garage");
                Assert.Contains("Name" + NL + "Garage", phone.Do("tap OK"));
                phone.Do("tap Heating");
                // The current mode, Heating, opens the chooser when tapped. BBQ is then shown with
                // its icon and label.
                Assert.Contains("BBQblack.png]" + NL + "BBQ", phone.Do("tap BBQ"));
                phone.Do("back");
                phone.Do("back");
                phone.Do("tap Yes");
                // The sensor advertises the mode it was written (7083).
                Assert.Contains("[image: BBQ.png] | Garage", phone.Do("wait 0.5"));
            }
            // Out of range after the restart: the list shows the saved name and mode.
            using (var phone = new PhoneSession(home))
            {
                phone.Do("sensor " + Sensor2 + " inrange false");
                // The list row shows the mode icon without "black", then the saved name and the
                // address.
                Assert.Contains("[image: BBQ.png] | Garage | " + Sensor2, phone.Do("grant"));
            }
        }

        [Fact]
        public void ConsumptionGraph_ShowsTheDownloadedHistoryInPercent()
        {
            using var phone = new PhoneSession();
            Connect(phone);
            phone.Do("wait 2.5");
            var graph = phone.Do("tap history_button");
            // Only chart lines are kept. chart[0] is a notice, and Substring(8) drops the "[chart]
            // " prefix, 7 characters plus a space, from each data point.
            var chart = graph.Split(NL).Where(l => l.StartsWith("[chart]")).ToList();
            Assert.StartsWith("[chart] This chart was built with an unlicensed", chart[0]);
            // The same ratios as in the in-process test below: 1010/1100 = 91.8% and 925/1100 =
            // 84.1%. The setup point appears twice.
            Assert.Equal(new[] { "20 Nov 8:00  100%", "20 Nov 8:00  100%", "21 Nov 8:00  91.8%", "22 Nov 8:00  84.1%",
                "23 Nov 8:00  75.5%", "24 Nov 8:00  67.3%", "25 Nov 8:00  58.2%", "26 Nov 8:00  49.5%", "27 Nov 8:00  40.5%" },
                chart.Skip(1).Select(l => l.Substring(8)));
            Assert.Contains("20 Nov 2026, 08:00", graph);
            Assert.Contains("1 mo. 22 dys. 2 hrs.", graph);
        }

        [Fact]
        public void ConsumptionGraph_OfflineSensor_ShowsTheStoredHistoryInKilograms()
        {
            string home;
            using (var phone = new PhoneSession())
            {
                home = phone.Home;
                Connect(phone);
                phone.Do("wait 2.5");
            }
            using (var phone = new PhoneSession(home))
            {
                phone.Do("sensor " + Sensor2 + " inrange false");
                phone.Do("grant");
                // The unit is chosen only in the second session, so the stored history is shown in
                // kilograms.
                phone.Do("tap notification_button");
                phone.Do("pick 1 Kilogram");
                phone.Do("tap OK");
                phone.Do("tap 00:02");
                var graph = phone.Do("tap history_button");
                Assert.Contains("Disconnected", graph);
                // Offline, the graph comes from the history the first session saved, from 11 kg at
                // setup down to 4.4 kg.
                Assert.Contains("[chart] 20 Nov 8:00  11kg", graph);
                Assert.Contains("[chart] 21 Nov 8:00  10kg", graph);
                Assert.Contains("[chart] 27 Nov 8:00  4.4kg", graph);
            }
        }

        [Fact]
        public void ConsumptionGraph_TimeLeft_NamesOneMonthDayOrHourInTheSingular()
        {
            // 5860 cycles of 15 minutes: 2 months of 30 days, 1 day and 1 hour.
            using var phone = PhoneSession.WithSensors("[{\"address\":\"C4:7F:51:00:00:09\",\"rssi\":-45,\"inrange\":true,\"level\":50,\"battery\":90," +
                "\"location\":1,\"lpgState\":8,\"cylinderMass\":1000,\"gasMass\":1000,\"predictionCycles\":5860}]");
            Connect(phone, "00:09");
            phone.Do("wait 1.5");
            // One day and one hour take the singular forms "d." and "h.", while two months take
            // "mos.".
            Assert.Contains("Time left" + NL + "2 mos. 1 d. 1 h." + NL, phone.Do("tap history_button"));
        }

        // In process: BluetoothService.HistoryDataCalculation turns the history records into chart points.
        [Theory]
        [InlineData("Percent [%]", 100.0, 91.8, 84.1)]
        [InlineData("Kilogram [Kg]", 11.0, 10.0, 9.2)]
        public void HistoryDataCalculation_PlacesPointsFromTheSetupDate_AndResumesAtTheLastPoint(string unit, double first, double second, double third)
        {
            // The unit is read from the application properties, so this line chooses between
            // percent and kilogram points.
            Xamarin.Forms.Application.Current.Properties["Unit"] = unit;
            var setup = new DateTime(2026, 11, 20, 8, 0, 0);
            // A gas capacity of 1100 hundredths of a kg, that is 11 kg, stored as the two bytes of
            // a short.
            var device = new BleDevice { MassGas = BitConverter.GetBytes((short)1100), SetupDateTime = setup };
            var service = new BluetoothService();
            // Records: gas in hundredths of a kg, then 15-minute steps since the previous record.
            device.HistoryDataList.AddRange(Record(1100, 0).Concat(Record(1010, 96)));
            // The second argument equals the list's byte count at each call: two 4-byte records
            // make 8, and the third record makes 12.
            service.HistoryDataCalculation(device, 8);
            device.HistoryDataList.AddRange(Record(925, 4));
            service.HistoryDataCalculation(device, 12);
            // Percent case: 1100/1100 = 100, 1010/1100 = 91.8 and 925/1100 = 84.1. The second call
            // carries on from the last point: setup plus 96 × 15 min = 1 day, then plus 4 × 15 min
            // = 1 hour.
            Assert.Equal(new[] { (first, setup), (first, setup), (second, setup.AddDays(1)), (third, setup.AddDays(1).AddHours(1)) },
                device.DisplayHistoryData.Select(p => (p.Percent, p.CurrentDateTime)));
        }

        /// <summary>
        /// Each record is 4 bytes: the gas as a short, then the steps as a short, both in
        /// BitConverter's byte order.
        /// </summary>
        static byte[] Record(short gas, short steps) => BitConverter.GetBytes(gas).Concat(BitConverter.GetBytes(steps)).ToArray();
    }
}
