// Stand-in for Plugin.BLE (not served by the registry): the contracts the app calls.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions.Contracts
{
    /// <summary>
    /// Plugin.BLE's BluetoothState also has Unavailable, Unauthorized, TurningOn and TurningOff;
    /// this stub has only Unknown, On and Off.
    /// </summary>
    public enum BluetoothState { Unknown, On, Off }

    /// <summary>The simulated radio hears every advertisement whatever the mode.</summary>
    public enum ScanMode { LowLatency }

    public interface IBluetoothLE
    {
        BluetoothState State { get; }
        bool IsOn { get; }
        IAdapter Adapter { get; }
        event EventHandler<BluetoothStateChangedArgs> StateChanged;
    }

    public interface IAdapter
    {
        ScanMode ScanMode { get; set; }
        /// <summary>Milliseconds a scan lasts.</summary>
        int ScanTimeout { get; set; }
        bool IsScanning { get; }
        event EventHandler<DeviceEventArgs> DeviceAdvertised;
        event EventHandler<DeviceEventArgs> DeviceDisconnected;
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default);
        Task StopScanningForDevicesAsync();
        Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default);
        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IDevice
    {
        Guid Id { get; }
        int Rssi { get; }
        DeviceState State { get; }
        object NativeDevice { get; }
        IReadOnlyList<AdvertisementRecord> AdvertisementRecords { get; }
        Task<IService> GetServiceAsync(Guid id);
    }

    public interface IService
    {
        Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync();
    }

    public interface ICharacteristic
    {
        Guid Id { get; }
        byte[] Value { get; }
        bool CanRead { get; }
        bool CanWrite { get; }
        bool CanUpdate { get; }
        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
        Task<byte[]> ReadAsync();
        Task<bool> WriteAsync(byte[] data);
        Task StartUpdatesAsync();
        Task StopUpdatesAsync();
    }
}
