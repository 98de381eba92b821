// Stand-in for Plugin.BLE (not served by the registry): the value types, event arguments and exception the app uses.
using System;
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE.Abstractions
{
    public enum DeviceState { Disconnected, Connected }

    /// <summary>A BLE link is the only transport the sensors have, so there is nothing to choose.</summary>
    public struct ConnectParameters
    {
        public ConnectParameters(bool forceBleTransport = false) { }
    }

    public class AdvertisementRecord
    {
        public AdvertisementRecord(byte[] data) { Data = data; }
        public byte[] Data { get; }
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }

    public class DeviceErrorEventArgs : DeviceEventArgs { }

    public class BluetoothStateChangedArgs : System.EventArgs
    {
        public BluetoothStateChangedArgs(BluetoothState newState) { NewState = newState; }
        public BluetoothState NewState { get; }
    }

    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public CharacteristicUpdatedEventArgs(ICharacteristic characteristic) { Characteristic = characteristic; }
        public ICharacteristic Characteristic { get; }
    }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    public class DeviceConnectionException : Exception
    {
        public DeviceConnectionException(Guid deviceId, string deviceName, string message) : base($"{message} ({deviceName}, {deviceId})") { }
    }
}
