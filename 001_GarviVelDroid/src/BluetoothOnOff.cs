using Android.Bluetooth;
using Android.Content;
using Java.Util.Functions;
using GarviVel.CustomRenders;

namespace GarviVel.Droid
{
    public class BluetoothOnOff : IBluetoothOnOff
    {
        BluetoothAdapter bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
        public void OpenBluetooth()
        {
            // Turns the adapter on without asking the user; this needs the Bluetooth admin
            // permission.
            bluetoothAdapter.Enable();
        }
    }
}
