// Stand-in for Android.Bluetooth and Android.Bluetooth.LE: the phone's Bluetooth adapter (its switch is
// Sensors.Radio.BluetoothOn) and the LE scanner, which reports the simulated sensors' advertisements.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Bluetooth.LE;
using Android.OS;
using Sensors;

namespace Android.Bluetooth
{
    public enum State
    {
        Off = 10
    }

    public sealed class BluetoothManager : Java.Lang.Object
    {
        internal static readonly BluetoothManager Instance = new BluetoothManager();

        public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;
    }

    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public bool IsEnabled => Radio.BluetoothOn;
        public BluetoothLeScanner BluetoothLeScanner { get; } = new BluetoothLeScanner();

        /// <summary>
        /// Turns the radio on at once and always returns true; on Android, Enable only starts an
        /// asynchronous switch-on.
        /// </summary>
        public bool Enable()
        {
            Radio.BluetoothOn = true;
            return true;
        }
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        public string Address { get; }

        internal BluetoothDevice(string address)
        {
            Address = address;
        }
    }
}

namespace Android.Bluetooth.LE
{
    public enum ScanMode
    {
        LowPower = 0
    }

    public enum ScanCallbackType
    {
        AllMatches = 1
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result)
        {
        }
    }

    public sealed class ScanRecord : Java.Lang.Object
    {
        readonly int companyId;
        readonly byte[] data;

        // The sensor's manufacturer data starts with the two company-id bytes (little endian).
        internal ScanRecord(byte[] manufacturerData)
        {
            companyId = manufacturerData[0] | manufacturerData[1] << 8;
            data = manufacturerData.Skip(2).ToArray();
        }

        public byte[] GetManufacturerSpecificData(int manufacturerId) => manufacturerId == companyId ? data : null;
    }

    public sealed class ScanResult : Java.Lang.Object
    {
        public BluetoothDevice Device { get; }
        public ScanRecord ScanRecord { get; }

        internal ScanResult(Sensor sensor)
        {
            Device = new BluetoothDevice(sensor.Address);
            ScanRecord = new ScanRecord(sensor.ManufacturerData);
        }
    }

    public sealed class ScanFilter : Java.Lang.Object
    {
        ParcelUuid uuid, mask;

        // With a mask, the bits set in it must be equal in the advertised UUID and the filter's one.
        internal bool Matches(ParcelUuid advertised)
        {
            if (uuid == null)
                return true;
            byte[] a = advertised.Uuid.ToByteArray(), u = uuid.Uuid.ToByteArray();
            byte[] m = mask?.Uuid.ToByteArray() ?? Enumerable.Repeat((byte)0xff, 16).ToArray();
            return Enumerable.Range(0, 16).All(i => (a[i] & m[i]) == (u[i] & m[i]));
        }

        public sealed class Builder : Java.Lang.Object
        {
            readonly ScanFilter filter = new ScanFilter();

            public Builder SetServiceUuid(ParcelUuid serviceUuid, ParcelUuid uuidMask)
            {
                filter.uuid = serviceUuid;
                filter.mask = uuidMask;
                return this;
            }

            public ScanFilter Build() => filter;
        }
    }

    public sealed class ScanSettings : Java.Lang.Object
    {
        public ScanMode ScanMode { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly ScanSettings settings = new ScanSettings();

            public Builder SetScanMode(ScanMode scanMode)
            {
                settings.ScanMode = scanMode;
                return this;
            }

            public ScanSettings Build() => settings;
        }
    }

    public sealed class BluetoothLeScanner : Java.Lang.Object
    {
        // Every sensor advertises the 16-bit service UUID 0x7081.
        static readonly ParcelUuid SensorService = ParcelUuid.FromString("00007081-0000-1000-8000-00805f9b34fb");

        // Touched on the main thread only, where the advertisements and the results arrive, as on Android.
        readonly Dictionary<ScanCallback, Action<Sensor>> scans = new Dictionary<ScanCallback, Action<Sensor>>();

        public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback)
        {
            void Advertised(Sensor sensor)
            {
                // Filters are checked against the one SensorService UUID rather than each
                // advertisement's own, so a filter admits all sensors or none; the settings,
                // ScanMode included, are ignored.
                if (filters == null || filters.Count == 0 || filters.Any(f => f.Matches(SensorService)))
                    callback.OnScanResult(ScanCallbackType.AllMatches, new ScanResult(sensor));
            }
            Application.Post(() =>
            {
                // A second StartScan with the same callback is silently ignored here; Android
                // reports SCAN_FAILED_ALREADY_STARTED through onScanFailed.
                if (scans.ContainsKey(callback))
                    return;
                scans[callback] = Advertised;
                Radio.Advertised += Advertised;
            });
        }

        public void StopScan(ScanCallback callback)
        {
            Application.Post(() =>
            {
                if (scans.TryGetValue(callback, out var advertised))
                    Radio.Advertised -= advertised;
                scans.Remove(callback);
            });
        }
    }
}
