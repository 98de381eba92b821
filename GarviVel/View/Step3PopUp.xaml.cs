/*
 * Collects a cylinder mass, gas mass and location for a Bluetooth device and, when OK is pressed,
 * writes them and then the current local time to two characteristics of the device. Only after
 * both writes succeed does it update the in-memory BleDevice, save it to SQLite and adjust the
 * page beneath the popup. The popup closes on Cancel, after either write fails, or after setup
 * completes; tapping the background does not close it.
 */
using GarviVel.Model;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarviVel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Step3PopUp : PopupPage
    {
        /// <summary>
        /// The XAML binds to these commands and values, because the constructor makes the popup its
        /// own BindingContext.
        /// </summary>
        public ICommand OKCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public BleDevice BleDevice { get; set; }
        public double Gas { get; set; } = 0;
        public double Cylinder { get; set; } = 0;
        public RalnotiaLocation Location { get; set; }

        public Step3PopUp(BleDevice bleDevice, double gas, double cylinder, RalnotiaLocation loc)
        {
            InitializeComponent();

            // Without this, a stray tap outside the popup would close it without running either
            // command.
            CloseWhenBackgroundIsClicked = false;

            BleDevice = bleDevice;
            Gas = gas;
            Cylinder = cylinder;
            Location = loc;

            OKCommand = new Command(async () =>
            {
                await StartMeasuringGas();
            });

            // Closing is posted to the main thread, as in the other PopAsync calls in this class.
            CancelCommand = new Command(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await PopupNavigation.Instance.PopAsync(true).ConfigureAwait(true);
                });
            });

            BindingContext = this;
        }

        private async Task StartMeasuringGas()
        {
            // A zero FromSqliteOldNew stops the setup before any Bluetooth write and shows the
            // "BleTurnOn" resource text. The same flag also decides whether
            // UpdateBleDeviceInSqlBase saves anything.
            if (BleDevice.FromSqliteOldNew == 0)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await PopupNavigation.Instance.PopAsync(true).ConfigureAwait(true);
                    App.UserDialog.Toast(App.GetAppResources("BleTurnOn"));
                });
                return;
            }            

            try
            {
                //установленные значения пишем в характеристику
                byte[] gasBytes = BitConverter.GetBytes((UInt16)Math.Round(Gas));
                // Math.Round with no mode rounds halves to the even neighbour, so 12.5 becomes 12
                // and 13.5 becomes 14.
                byte[] cylinderBytes = BitConverter.GetBytes((UInt16)Math.Round(Cylinder));

                // Five-byte payload: cylinder mass, then gas mass, each as two bytes in
                // BitConverter order (little-endian on the usual Android and iOS targets), then
                // the location code in the last byte. The masses are rounded to UInt16, so 12.7
                // becomes 13 and is sent as 0x0D, 0x00.
                byte[] massesArray =
                {
                    cylinderBytes[0],
                    cylinderBytes[1],
                    gasBytes[0],
                    gasBytes[1] ,
                    (byte)Location
                };

                // The masses are written first, and the time is written only if that write reports
                // success.
                if (await App.BLEService.WriteToCharacteristic(BleDevice, Guid.Parse("00007083-a20b-4d4d-a4de-7f071dbbc1d8"),
                    massesArray))
                {
                    //если установленные значения записаны, 
                    //то записываем текущее время в характеристику
                    DateTime dt = DateTime.Now;

                    byte[] yearBytes = BitConverter.GetBytes((Int16)dt.Year);
                    // Seven bytes: the year as two bytes in BitConverter order, then one byte each
                    // for month, day, hour and minute, then a zero. For example, 14:05 gives 0x0E,
                    // 0x05 for hour and minute.
                    byte[] dateArray = { yearBytes[0], yearBytes[1], (byte)dt.Month, (byte)dt.Day, (byte)dt.Hour, (byte)dt.Minute, 0 };
                    if (await App.BLEService.WriteToCharacteristic(BleDevice, Guid.Parse("00007087-a20b-4d4d-a4de-7f071dbbc1d8"), dateArray))
                    {
                        // Copies are stored so that the device keeps its own arrays, separate from
                        // the local buffers.
                        BleDevice.MassCylinder = (byte[])cylinderBytes.Clone();
                        BleDevice.MassGas = (byte[])gasBytes.Clone();
                        BleDevice.PredictionCycles = 0;
                        BleDevice.Location = Location;
                        // Existing history and the prediction cycle count are cleared because they
                        // belong to the previous setup.
                        BleDevice.HistoryDataList.Clear();
                        BleDevice.DisplayHistoryData.Clear();
                        BleDevice.HistoryData = Array.Empty<byte>();
                        // The month comes out as the current culture's abbreviated name, joined to
                        // the time as "dd MMM yyyy, HH:mm".
                        BleDevice.SetupDate = dt.ToString("dd MMM yyyy") + ", " + dt.ToString("HH:mm");

                        // The record is saved before any navigation change is made.
                        await UpdateBleDeviceInSqlBase(BleDevice);

                        // What happens next depends on the type of the top page in the navigation
                        // stack. For HomePage, a "ResetPrediction" message is sent with this popup
                        // as its sender.
                        if (Navigation.NavigationStack.LastOrDefault().GetType() == typeof(HomePage))
                        {
                            MessagingCenter.Send(this, "ResetPrediction");
                        }
                        else if(Navigation.NavigationStack.LastOrDefault().GetType() == typeof(SettingsPage))
                        {
                            // When the top page is SettingsPage, it is removed from the stack.
                            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 1]);
                        }
                        
                    }
                    else
                        App.UserDialog.Toast("The Cylinder setup failed. Please try again");
                }
                else
                    App.UserDialog.Toast("The Cylinder setup failed. Please try again");

                // This line is reached after a full setup and after either failed write, so the
                // popup closes in all three cases.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await PopupNavigation.Instance.PopAsync(true).ConfigureAwait(true);
                });

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// LastSeen is updated every time this runs, but the record is saved only when
        /// FromSqliteOldNew is non-zero. The table is created first so that UpdateAsync has a table
        /// to write to, and the connection is closed afterwards.
        /// </summary>
        public async Task UpdateBleDeviceInSqlBase(BleDevice device)
        {
            device.LastSeen = DateTime.Now;

            if (device.FromSqliteOldNew != 0)
            {
                await App.SqLiteBase.CreateTableAsync<BleDevice>();
                await App.SqLiteBase.UpdateAsync(device);
                await App.SqLiteBase.CloseAsync();
            }
        }
    }
}
