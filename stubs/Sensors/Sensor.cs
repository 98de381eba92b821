// Stand-in for one gas-level sensor: its advertisement and its GATT services, as the app reads them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Sensors
{
    /// <summary>A GATT characteristic of the sensor and what it allows.</summary>
    public class Characteristic
    {
        public Guid Id { get; }
        public bool CanRead { get; }
        public bool CanWrite { get; }
        public bool CanNotify { get; }

        internal Characteristic(Guid id, bool read, bool write, bool notify)
        {
            Id = id; CanRead = read; CanWrite = write; CanNotify = notify;
        }
    }

    public class Sensor
    {
        /// <summary>The 16-bit service UUID in the advertisement.</summary>
        public const ushort AdvertisedUuid = 0x7081;
        public static readonly Guid GasService = Gatt(0x7081);
        public static readonly Guid LpgService = new Guid("04001522-cdf8-460c-b093-24f786fbf753");
        static readonly Guid Level = Gatt(0x7082), Masses = Gatt(0x7083), History = Gatt(0x7085), Calibration = Gatt(0x7086), SetupDate = Gatt(0x7087);
        static readonly Characteristic[] GasCharacteristics =
        {
            new Characteristic(Level, false, false, true),
            new Characteristic(Masses, true, true, false),
            new Characteristic(History, false, true, true),
            new Characteristic(Calibration, true, true, false),
            new Characteristic(SetupDate, true, true, false),
        };

        static readonly TimeSpan SupervisionTimeout = TimeSpan.FromSeconds(2);

        static Guid Gatt(int uuid) => new Guid($"0000{uuid:x4}-a20b-4d4d-a4de-7f071dbbc1d8");

        readonly object gate = new object();
        readonly byte[] mac;
        readonly int lpgState;
        int rssi, cylinderMass, gasMass, cycles;
        bool inRange, connected;
        byte level, battery, location;
        byte[] setupDate = new byte[7];
        readonly List<byte> history = new List<byte>();      // 4 bytes a record: gas, steps (16-bit LE each)
        readonly HashSet<Guid> notifying = new HashSet<Guid>();
        DateTime? calibrationStarted;

        internal Sensor(Entry e)
        {
            Address = e.address;
            mac = e.address.Split(':').Select(b => byte.Parse(b, NumberStyles.HexNumber)).ToArray();
            Id = new Guid(0, 0, 0, 0, 0, mac[0], mac[1], mac[2], mac[3], mac[4], mac[5]);
            rssi = e.rssi; inRange = e.inrange; level = (byte)e.level; battery = (byte)e.battery; location = (byte)e.location;
            lpgState = e.lpgState; cylinderMass = e.cylinderMass; gasMass = e.gasMass; cycles = e.predictionCycles;
            if (e.setupDate != null)
            {
                var d = DateTime.Parse(e.setupDate, CultureInfo.InvariantCulture);
                setupDate = new[] { (byte)d.Year, (byte)(d.Year >> 8), (byte)d.Month, (byte)d.Day, (byte)d.Hour, (byte)d.Minute, (byte)d.Second };
            }
            foreach (var r in e.history ?? new int[0][])
                history.AddRange(new[] { (byte)r[0], (byte)(r[0] >> 8), (byte)r[1], (byte)(r[1] >> 8) });
        }

        public string Address { get; }
        public Guid Id { get; }
        public int Rssi { get { lock (gate) return rssi; } }
        public bool InRange { get { lock (gate) return inRange; } }
        public bool Connected { get { lock (gate) return connected; } }

        public byte[] ManufacturerData
        {
            get
            {
                lock (gate)
                    return new byte[] { 0x59, 0x00, (byte)(lpgState << 4 | location & 0x0F), level, (byte)cycles, (byte)(cycles >> 8), battery, 0 }
                        .Concat(mac).ToArray();
            }
        }

        /// <summary>Raised (on the main thread) when a connected sensor leaves range or Bluetooth is turned off.</summary>
        public event Action ConnectionLost;

        /// <summary>
        /// A notification: characteristic and value. Level changes come through the main thread; history
        /// packets come from a background thread, ~100 ms apart, as Android's GATT callbacks do.
        /// </summary>
        public event Action<Guid, byte[]> Notified;

        /// <summary>The characteristics of a service, or null when the sensor has no such service.</summary>
        public IReadOnlyList<Characteristic> GetCharacteristics(Guid service) =>
            service == GasService ? GasCharacteristics : service == LpgService && lpgState != 8 ? new Characteristic[0] : null;

        /// <summary>False while out of range or Bluetooth is off.</summary>
        public bool Connect()
        {
            lock (gate) return connected = inRange && Radio.BluetoothOn;
        }

        public void Disconnect()
        {
            lock (gate) { connected = false; notifying.Clear(); }
        }

        internal void Drop()
        {
            bool was;
            lock (gate) { was = connected; connected = false; notifying.Clear(); }
            if (was) Radio.Post(() => ConnectionLost?.Invoke());
        }

        public void SetNotify(Guid characteristic, bool on)
        {
            lock (gate)
            {
                if (!connected || !inRange) throw new InvalidOperationException("not connected");
                if (on) notifying.Add(characteristic);
                else notifying.Remove(characteristic);
            }
        }

        public byte[] Read(Guid characteristic)
        {
            lock (gate)
            {
                if (!connected || !inRange) throw new InvalidOperationException("not connected");
                if (characteristic == Masses)
                    return new[] { (byte)cylinderMass, (byte)(cylinderMass >> 8), (byte)gasMass, (byte)(gasMass >> 8), location };
                if (characteristic == Calibration)
                    return new byte[] { (byte)(DateTime.Now - calibrationStarted >= TimeSpan.FromSeconds(1) ? 1 : 0) };
                if (characteristic == SetupDate)
                    return (byte[])setupDate.Clone();
                throw new InvalidOperationException("characteristic not readable");
            }
        }

        /// <summary>False when not connected or the value is not one the characteristic takes.</summary>
        public bool Write(Guid characteristic, byte[] value)
        {
            lock (gate)
            {
                if (!connected || !inRange) return false;
                if (characteristic == Masses && value.Length == 5)
                {
                    cylinderMass = value[0] | value[1] << 8;
                    gasMass = value[2] | value[3] << 8;
                    location = value[4];
                }
                else if (characteristic == Calibration && value.Length == 1)
                    calibrationStarted = value[0] == 1 ? DateTime.Now : (DateTime?)null;
                else if (characteristic == SetupDate && value.Length == 7)
                {
                    if (!value.SequenceEqual(setupDate))
                    {
                        setupDate = (byte[])value.Clone();
                        history.Clear();
                        cycles = 0;
                    }
                }
                else if (characteristic == History && value.Length == 2 && value[0] == 0 && value[1] == 0)
                    SendHistory(history.ToArray());
                else
                    return false;
                return true;
            }
        }

        void SendHistory(byte[] records) => Task.Run(async () =>
        {
            for (int i = 0; i < records.Length; i += 16)          // 4 records a packet
            {
                await Task.Delay(100);
                lock (gate)
                    if (!notifying.Contains(History)) return;
                Notified?.Invoke(History, records.Skip(i).Take(16).ToArray());
            }
        });

        internal string Change(string field, string value)
        {
            byte[] notify = null;
            bool drop = false;
            lock (gate)
            {
                switch (field)
                {
                    case "rssi" when int.TryParse(value, out var r): rssi = r; break;
                    case "level" when byte.TryParse(value, out var l):
                        level = l;
                        if (connected && notifying.Contains(Level)) notify = new[] { l };
                        break;
                    case "battery" when byte.TryParse(value, out var b): battery = b; break;
                    case "inrange" when bool.TryParse(value, out var i): inRange = i; drop = !i; break;
                    default: return $"cannot set {field} to {value} (fields: rssi, level, battery, inrange)";
                }
            }
            if (notify != null) Radio.Post(() => Notified?.Invoke(Level, notify));
            // Out of range the link carries nothing at once, but the phone reports it lost only after the
            // supervision timeout, and not at all if the sensor is back by then.
            if (drop) Task.Delay(SupervisionTimeout).ContinueWith(_ => { if (!InRange) Drop(); });
            return null;
        }
    }
}
