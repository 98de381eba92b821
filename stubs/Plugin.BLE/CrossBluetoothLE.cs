// Stand-in for Plugin.BLE (not served by the registry): the entry point and the phone's Bluetooth state, over Sensors.Radio.
using System;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Sensors;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new BluetoothLE();
    }

    class BluetoothLE : IBluetoothLE
    {
        public BluetoothLE()
        {
            Radio.BluetoothChanged += () => StateChanged?.Invoke(this, new BluetoothStateChangedArgs(State));
        }

        public BluetoothState State => Radio.BluetoothOn ? BluetoothState.On : BluetoothState.Off;
        public bool IsOn => Radio.BluetoothOn;
        public IAdapter Adapter { get; } = new Adapter();
        public event EventHandler<BluetoothStateChangedArgs> StateChanged;
    }
}
