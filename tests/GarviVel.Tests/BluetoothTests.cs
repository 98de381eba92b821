/*
 * Drives a simulated phone through PhoneSession.Do commands (grant, tap, wait, back, home, sensor
 * property changes) and asserts on the screen text each command returns. Some tests end one
 * session and open a second over the first one's Home folder, so only what was saved carries over.
 * The last tests call ManufactureData and BluetoothService in process. The connection test first
 * scans for real over the simulated radio, then swaps in FlakyAdapter so that it can inject
 * connection failures. These tests set static state such as App.SqLiteBase and Sensors.Radio,
 * which is one reason tests in this assembly do not run in parallel.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using GarviVel.Model;
using GarviVel.Services;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using SQLite;
using Xunit;

namespace GarviVel.Tests
{
    /// <summary>The scanner, pairing, connecting, deleting and the home page over the simulated sensors.</summary>
    public class BluetoothTests : IClassFixture<FormsFixture>
    {
        /// <summary>
        /// The two sample sensors of a default session. The "sensor" command takes a full address,
        /// while taps pick a list row by the address tail shown on screen, such as "00:02".
        /// </summary>
        const string One = "C4:7F:51:00:00:01", Two = "C4:7F:51:00:00:02";

        // Pairs sensor 2 (at -45 dBm, close enough at once): the authentication popup connects it and opens its home page.
        static void Pair(PhoneSession phone)
        {
            phone.Do("grant");
            phone.Do("tap 00:02");
        }

        /// <summary>
        /// A session with a single sensor, 00:03, close at -40, whose level field carries the code
        /// under test, a value above 100 in every case used here.
        /// </summary>
        static PhoneSession Sensor3(int level) =>
            PhoneSession.WithSensors($"[{{\"address\":\"C4:7F:51:00:00:03\",\"rssi\":-40,\"inrange\":true,\"level\":{level},\"battery\":80,\"location\":2,\"lpgState\":1,\"cylinderMass\":1100,\"gasMass\":1100,\"predictionCycles\":0}}]");

        [Fact]
        public void ScannerListsNewSensorsThenSavedOnesGreyUntilHeard()
        {
            using var first = new PhoneSession();
            // Granting the permission starts the scan. Both unpaired sensors are listed as waiting
            // for authentication.
            var screen = first.Do("grant");
            Assert.Contains("RALNOTIA | C4:7F:51:00:00:01 | Tap to authenticate", screen);
            Assert.Contains("RALNOTIA | C4:7F:51:00:00:02 | Tap to authenticate", screen);
            Assert.Contains("page HomePage", first.Do("tap 00:02"));
            // Quitting ends the first session but keeps its Home folder, so the database holding
            // sensor 2 is still there for the next session.
            first.Quit();

            using var again = new PhoneSession(first.Home);
            // Out of range before the scan starts, so sensor 2 can only appear from the database,
            // shown with its last-seen date.
            again.Do($"sensor {Two} inrange false");
            Assert.Matches(@"00:02 \| \d\d \w{3} \d{4}, \d\d:\d\d", again.Do("grant"));      // saved, not heard: last seen
            again.Do($"sensor {Two} inrange true");
            screen = again.Do("wait 0.6");
            Assert.Contains("00:02 | Connectable | -45 dB", screen);                          // heard: state 0 to 1
            // Sensor 1 was never paired, so it is still listed as new.
            Assert.Contains("00:01 | Tap to authenticate", screen);
        }

        [Fact]
        public void ScannerSaysSoWhenThereIsNoSensorAtAll()
        {
            using var empty = PhoneSession.WithSensors("[]");
            empty.Do("grant");
            // The empty-list message is checked only after a 4.3 s wait; the first screen after
            // the grant is not asserted.
            Assert.Contains("No sensors found.", empty.Do("wait 4.3"));
        }

        [Fact]
        public void RefreshWithBluetoothOffTurnsItOnAndScans()
        {
            using var phone = new PhoneSession();
            phone.Do("grant");
            phone.Do("wait 4.3");
            // Bluetooth is turned off only after the first scan has had its time.
            phone.Do("bluetooth off");
            var screen = phone.Do("refresh");
            Assert.Contains("(refreshing)", screen);
            Assert.Contains("00:01 | Tap to authenticate", screen);
        }

        [Fact]
        public void PairingFollowsTheSignalConnectsWhenCloseAndCancelCloses()
        {
            using var phone = new PhoneSession();
            phone.Do("grant");
            // Tapping an unpaired sensor opens the authentication popup, whose progress bar
            // follows the signal: 67% at sensor 1's default strength.
            Assert.Contains("[progress bar: 67%]", phone.Do("tap 00:01"));
            // Cancel closes the popup without pairing.
            Assert.DoesNotContain("popup Authentication", phone.Do("tap Cancel"));
            phone.Do("tap 00:01");
            phone.Do($"sensor {One} rssi -70");
            // A weaker signal, -70, lowers the bar to 33% once the 0.6 s wait has let the popup
            // read it again.
            Assert.Contains("[progress bar: 33%]", phone.Do("wait 0.6"));
            phone.Do($"sensor {One} rssi -40");
            var home = phone.Do("wait 0.6");
            // At -40 the sensor is close enough, so the popup connects it and opens the home page
            // on its own.
            Assert.Contains("page HomePage", home);
            Assert.Contains("Connected", home);
        }

        [Fact]
        public void SavedSensorInRangeConnectsAndAFailedConnectionToastsAndScansAgain()
        {
            using var phone = new PhoneSession();
            Pair(phone);
            phone.Do("back");
            // Back asks whether to disconnect. Yes returns to the scanner, where the paired sensor
            // is listed as Connectable because it is still heard.
            Assert.Contains("00:02 | Connectable", phone.Do("tap Yes"));
            var connected = phone.Do("tap 00:02");
            // A saved sensor connects straight away from a tap, with a progress message instead of
            // the popup.
            Assert.Contains("! progress: Connecting", connected);
            Assert.Contains("Connected", connected);
            phone.Do("back");
            phone.Do("tap Yes");
            phone.Do($"sensor {Two} inrange false");
            var screen = phone.Do("tap 00:02");
            // Out of range, the connection fails. The app toasts, returns to the scanner and scans
            // again.
            Assert.Contains("! toast: Connection failed", screen);
            Assert.Contains("page ScannerPage", screen);
            Assert.Matches(@"00:02 \| \d\d \w{3} \d{4}", screen);        // listed again from the database, not heard
        }

        [Fact]
        public void SavedSensorOutOfRangeOpensFromStoredData()
        {
            using var phone = new PhoneSession();
            Pair(phone);
            phone.Do($"sensor {Two} inrange false");
            phone.Do("wait 2.5");                                       // the link is reported lost after its timeout
            phone.Do("back");
            // The saved sensor is out of range, so the home page opens from stored data: the 40%
            // level and the Heating mode last read.
            var home = phone.Do("tap 00:02");
            Assert.Contains("Disconnected", home);
            Assert.Contains("40%", home);
            Assert.Contains("Heatingblack.png", home);
        }

        [Fact]
        public void DeletedSensorLeavesListAndDatabase()
        {
            using var phone = new PhoneSession();
            Pair(phone);
            phone.Do("back");
            phone.Do("tap Yes");
            phone.Do($"sensor {Two} inrange false");
            // Holding the row and choosing Delete removes sensor 2 from the list right away.
            Assert.DoesNotContain("00:02 |", phone.Do("hold 00:02 Delete"));
            phone.Quit();
            using var again = new PhoneSession(phone.Home);
            // In the new session sensor 2 is heard again but listed as unpaired, which shows that
            // its database record went with the delete.
            Assert.Contains("00:02 | Tap to authenticate", again.Do("grant"));
        }

        [Fact]
        public void HomePageShowsTheSensorInKgFollowsTheLevelAndAsksBeforeDisconnecting()
        {
            using var phone = new PhoneSession();
            phone.Do("grant");
            // The notification button's dialog chooses the unit. Picking Kilogram makes the levels
            // show in kg.
            phone.Do("tap notification_button");
            phone.Do("pick 1 Kilogram");
            phone.Do("tap OK");
            var home = phone.Do("tap 00:02");
            // Sensor 2 holds 11 kg of gas at 40%, so 0.40 × 11 = 4.4 kg. Carriage returns are
            // removed so the time-left lines match on any newline convention.
            foreach (var shown in new[] { "4.4kg", "battery_81_100.png", "Heatingblack.png", "1\nMonths\n22\nDays\n2\nHours" })
                Assert.Contains(shown, home.Replace("\r", ""));
            // A level change on the sensor reaches the open page: 0.30 × 11 = 3.3 kg.
            Assert.Contains("3.3kg", phone.Do($"sensor {Two} level 30"));
            Assert.Contains("Do you want to disconnect", phone.Do("back"));
            Assert.Contains("page ScannerPage", phone.Do("tap Yes"));
            Assert.Contains("Connected", phone.Do("tap 00:02"));        // a sensor still connected would not open again
        }

        [Theory]
        [InlineData(251, "popup AttentionPopUp251")]
        [InlineData(252, "popup AttentionPopUp252")]
        [InlineData(253, "popup AttentionPopUp253")]
        [InlineData(255, "popup Step1PopUp")]
        public void HomePageOpensThePopupOfASensorCode(int level, string popup)
        {
            using var coded = Sensor3(level);
            coded.Do("grant");
            // Each code above 100 opens its own popup as soon as the home page opens.
            Assert.Contains(popup, coded.Do("tap 00:03"));
        }

        [Fact]
        public void SleepingDisconnectsTheSensor()
        {
            using var phone = new PhoneSession();
            Pair(phone);
            // Going home and reopening the app must disconnect the sensor. Otherwise the tap below
            // would not open its page again.
            phone.Do("home");
            phone.Do("open");
            Assert.Contains("Connected", phone.Do("tap 00:02"));        // a sensor still connected would not open again
        }

        [Theory]
        [InlineData(0x14, LPGState.ON_OK, RalnotiaLocation.Heating)]
        [InlineData(0x56, LPGState.BATTERY, RalnotiaLocation.Marine)]                  // codes from 5 on are shifted
        [InlineData(0x40, LPGState.OFF, RalnotiaLocation.Camping)]                     // 4 is no code; location 0 is out of range
        [InlineData(0x87, LPGState.NO_IMPLEMENTED_LPG, RalnotiaLocation.Camping)]      // Industry (7) too
        public void ManufactureDataReadsStateAndLocationNibbles(byte nibbles, LPGState state, RalnotiaLocation location)
        {
            // The bytes after the nibbles are level 55, then 0xB8, 0x0B, read little-endian as
            // 0x0BB8 = 3000 prediction cycles, then battery 80.
            var data = new ManufactureData(new byte[] { 0x59, 0, nibbles, 55, 0xB8, 0x0B, 80, 0 });
            Assert.Equal(state, data.LpgState);
            Assert.Equal(location, data.Location);
        }

        [Fact]
        public void ManufactureDataReadsLevelCyclesBatteryAndKeepsStateOnHexDigits()
        {
            var data = new ManufactureData(new byte[] { 0x59, 0, 0x14, 55, 0xB8, 0x0B, 80, 0 });
            Assert.Equal(55, data.MassPercent);
            Assert.Equal(3000, data.PredictionCycles);
            Assert.Equal(80, data.Battery);
            // 0xAF has the hex digits A and F in its nibbles. The update keeps the state and
            // location read before instead of taking them.
            data.ManufactureDataUpdate(new byte[] { 0x59, 0, 0xAF, 55, 0xB8, 0x0B, 80, 0 });
            Assert.Equal(LPGState.ON_OK, data.LpgState);
            Assert.Equal(RalnotiaLocation.Heating, data.Location);
        }

        [Theory]
        [InlineData(1, true)]     // the first DeviceConnectionException is retried, and the retry connects
        [InlineData(2, false)]    // a second one gives up, with no third try
        public async Task ConnectToDeviceAsyncRetriesOnceAfterAConnectionException(int failures, bool connected)
        {
            // Each run gets its own temporary folder for the sensors file and the database,
            // because Sensors.Radio and App.SqLiteBase are static.
            var folder = Directory.CreateTempSubdirectory("bt-").FullName;
            Sensors.Radio.Load(PhoneSession.SensorsFile(folder, "[{\"address\":\"C4:7F:51:00:00:01\",\"rssi\":-60,\"inrange\":true,\"level\":55,\"battery\":80,\"location\":2,\"lpgState\":1,\"cylinderMass\":1100,\"gasMass\":1100,\"predictionCycles\":3000}]"));
            App.SqLiteBase = new SQLiteAsyncConnection(Path.Combine(folder, "db.sqlite"));
            var service = new BluetoothService();
            IDevice heard = null;
            // Keeps the first advertised device and stops the scan at once. Only one sensor is
            // loaded, so that device is sensor 1.
            EventHandler<DeviceEventArgs> advertised = (s, e) => { heard = e.Device; service._adapter.StopScanningForDevicesAsync(); };
            service._adapter.DeviceAdvertised += advertised;
            await service._adapter.StartScanningForDevicesAsync();
            service._adapter.DeviceAdvertised -= advertised;
            var device = new BleDevice { FromSqliteOldNew = 2 };
            device.Update(heard);
            // Swapped in only after the scan. FlakyAdapter neither scans nor raises events, so
            // only the connect path goes through it.
            var flaky = new FlakyAdapter(service._adapter, failures);
            service._adapter = flaky;

            Assert.Equal(connected, await service.ConnectToDeviceAsync(device));
            // Two attempts are made either way. With one failure the second try connects. With two
            // failures the second try also throws and the service stops there.
            Assert.Equal(2, flaky.Attempts);
            Assert.Equal(connected, device.IsConnected);
        }

        // Throws DeviceConnectionException for the first attempts, then connects through the sensors' adapter.
        class FlakyAdapter : IAdapter
        {
            readonly IAdapter radio;
            readonly int failures;
            public int Attempts;

            public FlakyAdapter(IAdapter radio, int failures) { this.radio = radio; this.failures = failures; }

            /// <summary>
            /// Attempts is counted before the check. With failures = 1, call 1 gives 1 &lt;= 1 and
            /// throws, and call 2 gives 2 &gt; 1 and goes on to the radio.
            /// </summary>
            public Task ConnectToDeviceAsync(IDevice device, ConnectParameters parameters = default, CancellationToken token = default) =>
                ++Attempts <= failures ? Task.FromException(new DeviceConnectionException(device.Id, "", "busy")) : radio.ConnectToDeviceAsync(device, parameters, token);
            public Task DisconnectDeviceAsync(IDevice device) => radio.DisconnectDeviceAsync(device);
            public ScanMode ScanMode { get; set; }
            public int ScanTimeout { get; set; }
            public bool IsScanning => false;
            /// <summary>
            /// Handlers added to these events are dropped, so the service hears no advertisement,
            /// disconnection or lost link from this adapter.
            /// </summary>
            public event EventHandler<DeviceEventArgs> DeviceAdvertised { add { } remove { } }
            public event EventHandler<DeviceEventArgs> DeviceDisconnected { add { } remove { } }
            public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost { add { } remove { } }
            public Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default) => Task.CompletedTask;
            public Task StopScanningForDevicesAsync() => Task.CompletedTask;
        }
    }
}
