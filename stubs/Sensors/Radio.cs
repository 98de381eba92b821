// Stand-in for the phone's Bluetooth radio: the switch, the advertisements heard from the simulated sensors,
// and the phone's `sensor` command.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;

namespace Sensors
{
    public static class Radio
    {
        static readonly object gate = new object();
        static Sensor[] sensors = new Sensor[0];
        static volatile bool bluetoothOn = true;
        static Action<Sensor> advertised;
        static Timer timer;

        public static IReadOnlyList<Sensor> Sensors => sensors;

        /// <summary>
        /// The phone's main thread. Advertisements, switch changes, level notifications and lost connections
        /// are posted to it (run inline when null), as Android delivers these callbacks there.
        /// </summary>
        public static SynchronizationContext MainThread { get; set; }

        public static event Action BluetoothChanged;

        /// <summary>Each in-range sensor about every 500 ms while Bluetooth is on; the radio listens only while subscribed.</summary>
        public static event Action<Sensor> Advertised
        {
            add { lock (gate) { advertised += value; if (timer == null) timer = new Timer(_ => Advertise(), null, 0, 500); } }
            remove { lock (gate) { advertised -= value; if (advertised == null && timer != null) { timer.Dispose(); timer = null; } } }
        }

        /// <summary>
        /// The file is a JSON array of sensors, e.g.
        /// [{"address":"C4:7F:51:00:00:01","rssi":-60,"inrange":true,"level":55,"battery":80,"location":2,"lpgState":1,
        ///   "cylinderMass":1100,"gasMass":1100,"predictionCycles":3000,"setupDate":"2026-11-20T08:00","history":[[1100,0],[1010,96]]}]
        /// setupDate and history may be left out.
        /// </summary>
        public static void Load(string jsonPath)
        {
            using (var file = File.OpenRead(jsonPath))
                sensors = ((Entry[])new DataContractJsonSerializer(typeof(Entry[])).ReadObject(file)).Select(e => new Sensor(e)).ToArray();
        }

        /// <summary>Starts on; a change raises BluetoothChanged, and turning it off drops every connection.</summary>
        public static bool BluetoothOn
        {
            get => bluetoothOn;
            set
            {
                if (bluetoothOn == value) return;
                bluetoothOn = value;
                if (!value)
                    foreach (var s in sensors) s.Drop();
                Post(() => BluetoothChanged?.Invoke());
            }
        }

        /// <summary>The phone's `sensor ADDRESS FIELD VALUE`: rssi, level, battery, inrange. Null when done, else the error.</summary>
        public static string Change(string address, string field, string value)
        {
            var sensor = sensors.FirstOrDefault(s => string.Equals(s.Address, address, StringComparison.OrdinalIgnoreCase));
            return sensor == null ? $"no sensor {address}" : sensor.Change(field, value);
        }

        static void Advertise()
        {
            if (!bluetoothOn) return;
            foreach (var s in sensors)
                if (s.InRange) Post(() => advertised?.Invoke(s));
        }

        internal static void Post(Action action)
        {
            var main = MainThread;
            if (main == null) action();
            else main.Post(_ => action(), null);
        }
    }

#pragma warning disable 0649 // filled by the serializer
    [DataContract]
    class Entry
    {
        [DataMember] public string address;
        [DataMember] public int rssi;
        [DataMember] public bool inrange;
        [DataMember] public int level;
        [DataMember] public int battery;
        [DataMember] public int location;
        [DataMember] public int lpgState;
        [DataMember] public int cylinderMass;
        [DataMember] public int gasMass;
        [DataMember] public int predictionCycles;
        [DataMember] public string setupDate;
        [DataMember] public int[][] history;
    }
}
