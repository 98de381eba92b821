/*
 * Contracts for services that each platform implements. Shared code resolves them at run time, as
 * BleDevice.Update does with IdentifierIOS through DependencyService on iOS.
 */
namespace GarviVel.Helper
{
    public interface IdentifierIOS
    {
        /// <summary>
        /// Receives the native device object, which BleDevice.Update passes in, and returns its
        /// identifier as a string.
        /// </summary>
        string ReadIdentifierIOS(object obj);
    }

    public interface IJobService
    {
        bool StartService(int id, int threshold);
        bool StopService(int id);
        bool IsJobServiceOn(int id);
    }

    public interface INotification
    {
        void CancelAll();
    }


    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}

namespace GarviVel.CustomRenders
{
    public interface IBluetoothOnOff
    {
        void OpenBluetooth();
    }
}
