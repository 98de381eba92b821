/*
 * A page that scans for Bluetooth LE devices through a shared BluetoothService, lists them, and
 * opens a device when the user picks one. The page is its own BindingContext, so the IsScanning,
 * IsRalnotiaMessageShown and SelectedDevice setters raise change notifications for the view.
 * Appearing clears the list and runs RefreshCommand unless a scan is already running, and
 * disappearing stops scanning and clears the list again. A non-null SelectedDevice is copied to
 * App.SelectedBleDevice and passed to HandleSelectedDevice, which branches on FromSqliteOldNew.
 * Deleting a device removes it from the list and from the SQLite BleDevice table.
 */
using Acr.UserDialogs;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Rg.Plugins.Popup.Services;
using GarviVel.CustomRenders;
using GarviVel.Helper;
using GarviVel.Model;
using GarviVel.Services;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarviVel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScannerPage : ContentPage
    {
        #region variables
        /// <summary>
        /// Backing field for RefreshCommand; it is created on first read and the same Command
        /// instance is returned afterwards.
        /// </summary>
        private ICommand refreshCommand;
        private bool isScanning;
        private bool isRalnotiaMessageShown;
        #endregion

        #region commands      
        public ICommand DistributorCommand { get; set; }
        public ICommand NotificationCommand { get; set; }
        public ICommand DeleteCommand { get; set; }
        #endregion

        #region properties
        public bool IsRalnotiaMessageShown
        {
            get { return isRalnotiaMessageShown; }
            set
            {
                isRalnotiaMessageShown = value;
                OnPropertyChanged("IsRalnotiaMessageShown");
            }
        }
        public bool IsScanning
        {
            get { return isScanning; }
            set
            {
                isScanning = value;
                OnPropertyChanged("IsScanning");
            }
        }
        public ICommand RefreshCommand
        {
            get
            {
                // The flag is hidden first, then the state is read. If the state is Unknown, the
                // command waits 500 ms once and does not re-check. With Bluetooth on and no scan
                // running, it scans. With Bluetooth off, Android asks the platform to turn it on
                // and then scans, while iOS only offers the settings. With Bluetooth on but a scan
                // already running, nothing happens.
                return refreshCommand ?? (refreshCommand = new Command(async () =>
                {
                    IsRalnotiaMessageShown = false;
                    if (BleService._bluetoothLE.State == BluetoothState.Unknown)
                    {
                        await Task.Delay(500);
                    }
                    if (BleService.IsStateOn && !BleService.IsScanning)
                    {
                        IsScanning = true;
                        var isThere=await BleService.ScanForDevice();
                        IsScanning = false;
                        // The flag is set only when ScanForDevice returns true; otherwise it stays
                        // false from the start of the command.
                        if (isThere)
                        {
                            IsRalnotiaMessageShown = true;
                        }
                    }
                    else if (!BleService.IsStateOn)
                    {
                        if (Device.RuntimePlatform == "Android")
                        {
                            Xamarin.Forms.DependencyService.Get<CustomRenders.IBluetoothOnOff>().OpenBluetooth();
                            // The scan starts as soon as OpenBluetooth returns, and its result is
                            // ignored here, so the message flag is never set on this path.
                            IsScanning = true;
                            await BleService.ScanForDevice();
                            IsScanning = false;
                        }
                        else if(Device.RuntimePlatform=="iOS")
                        {
                            IsScanning = false;
                            if(await DisplayAlert(App.GetAppResources("BleWarning"), App.GetAppResources("BleTurnOn"), App.GetAppResources("GoSettings"), App.GetAppResources("Cancel")))
                            {
                                Xamarin.Forms.DependencyService.Get<CustomRenders.IBluetoothOnOff>().OpenBluetooth();
                            }
                        }
                    }
                }));
            }
        }
        GarviVel.Model.BleDevice selectedDevice;
        public GarviVel.Model.BleDevice SelectedDevice
        {
            get { return selectedDevice; }
            set
            {
                selectedDevice = value;
                // Null assignments, made by OnAppearing, a failed connection or the popup branch,
                // only clear the selection and never reach HandleSelectedDevice.
                if (value != null)
                {
                    App.SelectedBleDevice = value;
                    this.HandleSelectedDevice(App.SelectedBleDevice);
                }
                OnPropertyChanged("SelectedDevice");
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// The method is async void, so the SelectedDevice setter returns before navigation or
        /// connection finishes. Scanning and notifications are stopped for every device. Values of
        /// FromSqliteOldNew other than 0, 1 and 2, or 1 and 2 with Bluetooth off, do nothing
        /// further.
        /// </summary>
        public async void HandleSelectedDevice(Model.BleDevice device)
        {
            await BleService.DisableScanning();
            IsScanning = false;
            DependencyService.Get<Helper.INotification>().CancelAll();
            // HomePage gets the same device object, so the HistoryDataList built after the push is
            // set on that instance. A null HistoryData gives an empty list, and the calculation
            // then runs with a count of 0.
            if (device.FromSqliteOldNew == 0)
            {
                device.ConnectionState = App.GetAppResources("Disconnected");
                await Navigation.PushAsync(new HomePage(device),false);
                if (device.HistoryData != null)
                {
                    device.HistoryDataList = new List<byte>(device.HistoryData);
                }
                else
                {
                    device.HistoryDataList = new List<byte>();
                }
                BleService.HistoryDataCalculation(device, device.HistoryDataList.Count);
                Device.BeginInvokeOnMainThread(() =>
                {
                   BleService.Devices.Clear();
                });
            }
            else if (device.FromSqliteOldNew == 1 && BleService.IsStateOn)
            {
                var progressConfig = new ProgressDialogConfig()
                {
                    Title = App.GetAppResources("Connecting"),
                    IsDeterministic = false
                };
                // A device with value 1 that is already connected gets no navigation and no dialog
                // from this branch.
                if (!device.IsConnected)
                {
                    using (var progress = App.UserDialog.Progress(progressConfig))
                    {
                        progress.Show();
                        if (await BleService.ConnectToDeviceAsync(device))
                        {
                            await Navigation.PushAsync(new HomePage(device), false);
                            Device.BeginInvokeOnMainThread(() =>
                            {
                               BleService.Devices.Clear();
                            });
                        }
                        else
                        {
                            // On failure the selection is cleared so the list can be tapped again,
                            // a scan is restarted if none is running, and a toast reports the
                            // error.
                            SelectedDevice = null;
                            if (!BleService.IsScanning)
                            {
                                this.RefreshCommand.Execute(null);
                            }
                            App.UserDialog.Toast(App.GetAppResources("ConnectionError"));
                        }
                    }
                    // Called after the using block has disposed the progress dialog.
                    App.UserDialog.HideLoading();
                }
            }
            else if(device.FromSqliteOldNew == 2 && BleService.IsStateOn)
            {
                // The popup is pushed on the main thread with the device and the service.
                // SelectedDevice is cleared without waiting for the popup, so the same item can be
                // selected again.
                Device.BeginInvokeOnMainThread(async ()=>
                {
                    await PopupNavigation.Instance.PushAsync(new Authentication(device, BleService), true);
                });                      
                SelectedDevice = null;
            }
        }
        #endregion

        public BluetoothService BleService { get; set; }
        /// <summary>
        /// The commands are built before BindingContext is set to the page itself, so the bindings
        /// find them on first evaluation.
        /// </summary>
        public ScannerPage(BluetoothService bleSer)
        {
            InitializeComponent();
            BleService = bleSer;
            IsRalnotiaMessageShown = false;
            DistributorCommand = new Command(() => DistributorInfoPage());
            NotificationCommand = new Command(() => NotificationPopUp());
            DeleteCommand = new Command<BleDevice>((device) => DeleteItemFromList(device));
            this.BindingContext = this;
        }
        /// <summary>
        /// A single remaining device is cleared from the list rather than removed. The database
        /// delete is awaited before iOS replaces MainPage with a new NavigationPage holding a fresh
        /// ScannerPage built from App.BLEService.
        /// </summary>
        private async void DeleteItemFromList(BleDevice device)
        {
            if (BleService.Devices.Count==1)
            {
                BleService.Devices.Clear();
            }
            else
            {
                BleService.Devices.Remove(device);
            }
            await DeleteBleDeviceInSqlBase(device);
            if (Device.RuntimePlatform == "iOS")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage = new NavigationPage(new ScannerPage(App.BLEService)) { BarBackgroundColor = Color.FromHex("#656263") };
                });
            }
        }
        /// <summary>
        /// The table is created if missing before the query. The match is on IdentifierIOS on iOS
        /// and on Id elsewhere, and the row is deleted only when a match exists. The connection is
        /// closed at the end whether or not anything was deleted.
        /// </summary>
        public async Task DeleteBleDeviceInSqlBase(BleDevice device)
        {
            await App.SqLiteBase.CreateTableAsync<BleDevice>();    
            BleDevice isDeviceThere;
            if (Device.RuntimePlatform == "iOS")
            {
                isDeviceThere = await App.SqLiteBase.Table<BleDevice>().Where(i => i.IdentifierIOS == device.IdentifierIOS).FirstOrDefaultAsync();
            }
            else
            {
                isDeviceThere = await App.SqLiteBase.Table<BleDevice>().Where(i => i.Id == device.Id).FirstOrDefaultAsync();
            }
            if (isDeviceThere != null)
            {
                await App.SqLiteBase.DeleteAsync(device);
            }
            await App.SqLiteBase.CloseAsync();
        }
        /// <summary>
        /// The popup is pushed only when the popup stack is empty, so repeated taps do not stack
        /// copies; NotificationPopUp follows the same rule.
        /// </summary>
        private async void DistributorInfoPage()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {   
                if (PopupNavigation.Instance.PopupStack.Count == 0)
                {
                    await PopupNavigation.Instance.PushAsync(new DistributorInfoPopUp(), true);
                }
            });
        }
        private async void NotificationPopUp()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {             
                if (PopupNavigation.Instance.PopupStack.Count == 0)
                {
                    await PopupNavigation.Instance.PushAsync(new NotificationPopUp(), true);
                }

            });
        }
        /// <summary>
        /// SelectedDevice is reset so that picking the same device again still runs the setter
        /// logic. The list and notifications are then cleared before a new scan starts.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            SelectedDevice = null;
            BleService.Devices.Clear();
            DependencyService.Get<Helper.INotification>().CancelAll();
            if (!BleService.IsScanning)
            {
                this.RefreshCommand.Execute(null);
            }
        }
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            // Scanning is stopped and awaited before the list and the flag are cleared.
            await BleService.DisableScanning();
            BleService.Devices.Clear();
            IsScanning = false;
        }
    }
}
