/*
 * Shows a popup that turns one Bluetooth device's signal strength into a 0 to 1 progress value and
 * connects to the device once the signal is strong enough. On appearing, it subscribes to the
 * service's RSSI events and starts a scan if none is running. Each event updates the bar; above
 * -50 it stops scanning, connects if the device is not yet connected, then opens the home page or
 * shows an error, closing the popup in every case. On disappearing, it stops RSSI reading and
 * scanning and unsubscribes.
 */
using Acr.UserDialogs;
using Plugin.BLE.Abstractions.EventArgs;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using GarviVel.Model;
using GarviVel.Services;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarviVel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Authentication : PopupPage
    {
        private Decimal progressBar = 0M;
        public BleDevice BleDevice { get; set; }
        public ICommand CancelCommand { get; set; }
        public BluetoothService bluetoothService { get; set; }
        public bool StopScanning { get; set; }
        public Decimal ProgressBar {
            get { return progressBar; }
            set {
                progressBar = value;
                // Passing null signals that every bound property may have changed, so the bindings
                // refresh all values, not only ProgressBar.
                OnPropertyChanged(null);
            }
        }
        public Authentication(BleDevice bleDevice, BluetoothService bluetoothService)
        {
            InitializeComponent();
            BleDevice = bleDevice;
            // Tapping outside does not dismiss the popup, so it closes only through CancelCommand
            // or the connection flow.
            CloseWhenBackgroundIsClicked = false;
            this.bluetoothService = bluetoothService;
            App.BLEService.RSSI_Reading = true;
            StopScanning = false;
            CancelCommand = new Command(() =>
            {
                Device.BeginInvokeOnMainThread(async () => await PopupNavigation.Instance.PopAsync());
            });
            BindingContext = this;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            bluetoothService.RSSI_Reading = true;
            bluetoothService.RSSIEventOccured += BluetoothService_RSSIEventOccured;
            // A scan starts here only when the service is not already scanning.
            if (!bluetoothService.IsScanning)
            {
                await bluetoothService.ScanForDeviceRSSI(BleDevice.Device);
            }
        }

        private async void BluetoothService_RSSIEventOccured(System.Object sender, DeviceEventArgs e)
        {
            try
            {
                var rssi = e.Device.Rssi;
                BleDevice.Rssi = rssi;
                // Readings below -80 show an empty bar and readings above -50 trigger the
                // connection.
                var minRssi = -80;
                var maxRssi = -50;
                if (rssi < minRssi)
                {
                    rssi = minRssi;
                    ProgressBar = 0;
                }
                else if (rssi > maxRssi)
                {
                    rssi = maxRssi;
                    ProgressBar = 1;
                    // Scanning is stopped before any connection attempt is made.
                    await bluetoothService.DisableScanning();

                    var progressDialogConfig = new ProgressDialogConfig()
                    {
                        Title = App.GetAppResources("Connecting"),
                        IsDeterministic = false
                    };

                    if (!BleDevice.IsConnected)
                    {
                        bool connectStatus;
                        // The progress dialog is disposed when this block ends, so it stays
                        // visible only while ConnectToDeviceAsync runs.
                        using (IProgressDialog progress = App.UserDialog.Progress(progressDialogConfig))
                        {
                            progress.Show();
                            connectStatus = await bluetoothService.ConnectToDeviceAsync(BleDevice);
                        }
                        if (connectStatus)
                        {
                            // On success, the service's device list is cleared, the popup is
                            // closed on the main thread and the home page is pushed for this
                            // device.
                            bluetoothService.Devices.Clear();
                            Device.BeginInvokeOnMainThread(async () => await PopupNavigation.Instance.PopAsync());
                            await Navigation.PushAsync(new HomePage(BleDevice), false);
                        }
                        else
                        {
                            App.UserDialog.Toast(App.GetAppResources("ConnectionError"));
                            Device.BeginInvokeOnMainThread(async () => await PopupNavigation.Instance.PopAsync());
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () => await PopupNavigation.Instance.PopAsync());
                    }
                }
                else
                {
                    // Maps the window linearly: -65 gives (−65+80)/30 = 0.5, while exactly -80 and
                    // -50 land here and give 0 and 1.
                    var progress = (Decimal)(rssi + 80) / 30;
                    ProgressBar = progress;
                }
            }
            catch
            {
            }
        }
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            bluetoothService.RSSI_Reading = false;
            await bluetoothService.DisableScanning();
            // This removes the handler added in OnAppearing, so repeated appearances do not stack
            // handlers.
            bluetoothService.RSSIEventOccured -= BluetoothService_RSSIEventOccured;
        }
    }
}
