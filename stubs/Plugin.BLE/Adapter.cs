// Stand-in for Plugin.BLE (not served by the registry): scanning, connections and GATT over the simulated sensors.
// Events come on Sensors.Radio.MainThread as the radio delivers them; history notifications come from a background thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Sensors;
using GattCharacteristic = Sensors.Characteristic;

namespace Plugin.BLE
{
    class Adapter : IAdapter
    {
        static readonly Guid AdvertisedService = new Guid($"0000{Sensor.AdvertisedUuid:x4}-0000-1000-8000-00805f9b34fb");
        readonly Dictionary<Sensor, Device> devices = new Dictionary<Sensor, Device>();
        CancellationTokenSource scan;
        Action<Sensor> heard;

        public ScanMode ScanMode { get; set; }
        public int ScanTimeout { get; set; } = 10000;
        public bool IsScanning => scan != null;
        public event EventHandler<DeviceEventArgs> DeviceAdvertised;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

        /// <summary>Ends after ScanTimeout ms or when stopped; returns at once when a scan is already running.</summary>
        public async Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
        {
            CancellationTokenSource mine;
            lock (devices)
            {
                if (scan != null) return;
                mine = scan = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                heard = sensor =>
                {
                    var device = DeviceOf(sensor);
                    if (scan == mine && (serviceUuids == null || serviceUuids.Length == 0 || serviceUuids.Contains(AdvertisedService))
                        && (deviceFilter == null || deviceFilter(device)))
                        DeviceAdvertised?.Invoke(this, new DeviceEventArgs { Device = device });
                };
                Radio.Advertised += heard;
            }
            try { await Task.Delay(ScanTimeout, mine.Token); }
            catch (OperationCanceledException) { }
            StopScan(mine);
        }

        public Task StopScanningForDevicesAsync()
        {
            StopScan(scan);
            return Task.CompletedTask;
        }

        void StopScan(CancellationTokenSource which)
        {
            lock (devices)
            {
                if (which == null || scan != which) return;
                scan = null;
                Radio.Advertised -= heard;
            }
            which.Cancel();
        }

        /// <summary>Fails with DeviceConnectionException while the sensor is out of range or Bluetooth is off.</summary>
        public Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            // The cancellation token is ignored here, unlike the library, which gives up the
            // connection attempt once the token is cancelled.
            var sensor = ((Device)device).Sensor;
            return sensor.Connect() ? Task.CompletedTask
                : Task.FromException(new DeviceConnectionException(device.Id, sensor.Address, "the sensor cannot be reached"));
        }

        /// <summary>Completes after DeviceDisconnected has been raised; nothing happens for a device that is not connected.</summary>
        public Task DisconnectDeviceAsync(IDevice device)
        {
            var sensor = ((Device)device).Sensor;
            if (!sensor.Connected) return Task.CompletedTask;
            sensor.Disconnect();
            var done = new TaskCompletionSource<bool>();
            OnMainThread(() =>
            {
                try { DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = device }); }
                finally { done.SetResult(true); }
            });
            return done.Task;
        }

        /// <summary>One device object per sensor, so its state is the sensor's.</summary>
        Device DeviceOf(Sensor sensor)
        {
            lock (devices)
            {
                if (!devices.TryGetValue(sensor, out var device))
                {
                    devices[sensor] = device = new Device(sensor);
                    sensor.ConnectionLost += () => DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = device });
                }
                return device;
            }
        }

        static void OnMainThread(Action action)
        {
            var main = Radio.MainThread;
            if (main == null) action();
            else main.Post(_ => action(), null);
        }
    }

    class Device : IDevice
    {
        internal readonly Sensor Sensor;
        readonly Dictionary<Guid, Characteristic> characteristics = new Dictionary<Guid, Characteristic>();

        public Device(Sensor sensor)
        {
            Sensor = sensor;
            sensor.Notified += (id, value) =>
            {
                Characteristic characteristic;
                lock (characteristics) characteristics.TryGetValue(id, out characteristic);
                characteristic?.Notify(value);
            };
        }

        public Guid Id => Sensor.Id;
        public int Rssi => Sensor.Rssi;
        public DeviceState State => Sensor.Connected ? DeviceState.Connected : DeviceState.Disconnected;
        public object NativeDevice => Sensor;

        /// <summary>Flags, the 16-bit service UUID list, and the manufacturer data.</summary>
        public IReadOnlyList<AdvertisementRecord> AdvertisementRecords => new[]
        {
            new AdvertisementRecord(new byte[] { 0x06 }),
            new AdvertisementRecord(new[] { (byte)(Sensor.AdvertisedUuid & 0xFF), (byte)(Sensor.AdvertisedUuid >> 8) }),
            new AdvertisementRecord(Sensor.ManufacturerData),
        };

        /// <summary>Null when the sensor has no such service.</summary>
        public Task<IService> GetServiceAsync(Guid id) =>
            Task.FromResult<IService>(Sensor.GetCharacteristics(id) == null ? null : new Service(this, id));

        internal IReadOnlyList<ICharacteristic> CharacteristicsOf(Guid service)
        {
            lock (characteristics)
                return Sensor.GetCharacteristics(service)
                    .Select(g => characteristics.TryGetValue(g.Id, out var c) ? c : characteristics[g.Id] = new Characteristic(Sensor, g))
                    .ToList<ICharacteristic>();
        }
    }

    class Service : IService
    {
        readonly Device device;
        readonly Guid id;

        public Service(Device device, Guid id) { this.device = device; this.id = id; }

        public Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync() => Task.FromResult(device.CharacteristicsOf(id));
    }

    class Characteristic : ICharacteristic
    {
        readonly Sensor sensor;
        readonly GattCharacteristic gatt;

        public Characteristic(Sensor sensor, GattCharacteristic gatt) { this.sensor = sensor; this.gatt = gatt; }

        public Guid Id => gatt.Id;
        /// <summary>The last value read or notified.</summary>
        public byte[] Value { get; private set; }
        public bool CanRead => gatt.CanRead;
        public bool CanWrite => gatt.CanWrite;
        public bool CanUpdate => gatt.CanNotify;
        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        /// <summary>
        /// None of these four calls checks CanRead, CanWrite or CanUpdate first, unlike the
        /// library, which throws InvalidOperationException for an operation the characteristic does
        /// not support.
        /// </summary>
        public Task<byte[]> ReadAsync() => Task.Run(() => Value = sensor.Read(Id));
        public Task<bool> WriteAsync(byte[] data) => Task.Run(() => sensor.Write(Id, data));
        public Task StartUpdatesAsync() => Task.Run(() => sensor.SetNotify(Id, true));
        public Task StopUpdatesAsync() => Task.Run(() => sensor.SetNotify(Id, false));

        internal void Notify(byte[] value)
        {
            Value = value;
            ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
        }
    }
}
