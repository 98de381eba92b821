/*
 * Switches on the device's default Bluetooth adapter when OpenBluetooth is called through the
 * Xamarin.Forms DependencyService registration.
 */
using Android.Bluetooth;
using Android.Content;
using GarviVel.CustomRenders;
using Xamarin.Forms;

[assembly: Dependency(typeof(GarviVel.Droid.BluetoothOnOff))]
namespace GarviVel.Droid
{
    public class BluetoothOnOff : IBluetoothOnOff
    {
        BluetoothAdapter bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
        public void OpenBluetooth()
        {
            bluetoothAdapter.Enable();
        }
    }
}
