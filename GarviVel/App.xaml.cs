/*
 * Starts the app and wires a shared Bluetooth service and SQLite connection into static fields
 * that other code reads. On construction it stops background job 1, fills in default preferences,
 * restores the saved language and shows a navigation page rooted at ScannerPage. OnSleep
 * disconnects and clears the selected device, stops scanning, unhooks the Bluetooth handlers and,
 * if a threshold is stored, starts background job 1 with it. OnResume reverses this: it stops the
 * job, re-hooks the handlers, clears the device list and rebuilds the root page.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Acr.UserDialogs;
using GarviVel.View;
using SQLite;
using GarviVel.Helper;
using GarviVel.Model;
using GarviVel.Services;
using Plugin.Multilingual;
using Syncfusion.Licensing;

namespace GarviVel
{
    public partial class App : Application
    {
        /// <summary>
        /// Static, so the dialog service is shared by every page without passing it around.
        /// </summary>
        public static IUserDialogs UserDialog;
        /// <summary>
        /// Opened once in the constructor on DataBaseLocation; other code uses this single shared
        /// connection.
        /// </summary>
        public static SQLiteAsyncConnection SqLiteBase;

        public static BluetoothService BLEService { get; set; }
        public static BleDevice SelectedBleDevice { get; set; } // We set it null every time when we leave app / app is on sleep.

        public static string DataBaseLocation = string.Empty;

        public App()
        {
        }

        public App(string databaseLocation)
        {
            InitializeComponent();
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");

            UserDialog = UserDialogs.Instance;
            // The location must be stored before the connection on the next line is opened with
            // it.
            DataBaseLocation = databaseLocation;
            SqLiteBase = new SQLiteAsyncConnection(DataBaseLocation);

            // Job 1 is the background job that OnSleep starts, so it is stopped while the app is
            // in the foreground.
            DependencyService.Resolve<IJobService>().StopService(1);

            // Runs before ScannerPage is created, so AppResources.Culture is already set when the
            // page is built.
            CheckNotificationAndUnits();

            // BLEService is static and can outlive an App instance; an existing service is reused,
            // otherwise a new one is made. Both branches hook the handlers and build the same
            // page.
            if (BLEService != null)
            {
                BLEService.EnableEventHandlerBluetoothService();

                MainPage = new NavigationPage(new ScannerPage(BLEService)) { BarBackgroundColor = Color.FromHex("#656263") };
            }
            else // else run case just after starting the app! BleService is null in this case.
            {
                BLEService = new BluetoothService();
                BLEService.EnableEventHandlerBluetoothService();

                MainPage = new NavigationPage(new ScannerPage(BLEService)) { BarBackgroundColor = Color.FromHex("#656263") };
            }
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override async void OnSleep()
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();

            if (SelectedBleDevice != null)
            {
                // Only devices with a non-zero FromSqliteOldNew are disconnected, but the
                // selection is cleared either way.
                if (SelectedBleDevice.FromSqliteOldNew != 0)
                {
                    await BLEService.DisconnectFromDeviceAsync(SelectedBleDevice);
                }
                SelectedBleDevice = null;
            }

            if (BLEService.IsScanning)
            {
                await BLEService.DisableScanning();
            }
            
            BLEService.DisableEventHandlersBluetoothService();

            // 255 means no threshold. For example, a stored value of 40 leads to StartService(1,
            // 40).
            int value = LoadThresholdValue();
            if (value != 255)
            {
                DependencyService.Resolve<IJobService>().StartService(1, value);
            }
        }

        protected override void OnResume()
        {

            DependencyService.Resolve<IJobService>().StopService(1);

            BLEService.EnableEventHandlerBluetoothService();
            // We clean BLEService.Devices, to not duplicate Devices in listview
            BLEService.Devices.Clear();

            // We check if ScannerPage is loaded (to not load it once again)
            if (MainPage.GetType()!=typeof(ScannerPage))
            {
                MainPage = new NavigationPage(new ScannerPage(BLEService)) { BarBackgroundColor = Color.FromHex("#656263") };
            }
            // Handle when your app resumes
        }

        /// <summary>
        /// Returns the stored Threshold, or 255 if it is missing. The cast needs the stored value
        /// to be an int, which is what CheckNotificationAndUnits writes.
        /// </summary>
        public static int LoadThresholdValue()
        {
            int value;
            if (App.Current.Properties.ContainsKey("Threshold")){
                value = (int)Current.Properties["Threshold"];
            }
            else
            {
                value = 255;
            }

            
            return value;
        }

        /// <summary>
        /// Writes defaults only for missing keys, so values already saved are never overwritten.
        /// </summary>
        private void CheckNotificationAndUnits()
        {
            if (!this.Properties.ContainsKey("Threshold"))
            {
                this.Properties["Threshold"] = 255;
            }

            if (!this.Properties.ContainsKey("Unit"))
            {
                this.Properties["Unit"] = "Percent [%]";
            }

            if (!this.Properties.ContainsKey("Language"))
            {
                AppResources.Culture = CrossMultilingual.Current.DeviceCultureInfo;
                // The language is chosen by substring match on the English culture name: "German
                // (Germany)" gives "German", and any language other than English or German falls
                // back to "English".
                string userLanguage = CrossMultilingual.Current.CurrentCultureInfo.EnglishName;
                if (userLanguage.Contains("English"))
                {

                    this.Properties["Language"] = "English";
                }
                else if (userLanguage.Contains("German"))
                {
                    this.Properties["Language"] = "German";
                }
                else
                {
                    this.Properties["Language"] = "English";
                }
            }
            else
            {
                string currentLanguage = (string)this.Properties["Language"];
                // Picks the first neutral culture whose English name contains the saved language.
                // First throws if no culture matches.
                CrossMultilingual.Current.CurrentCultureInfo = CrossMultilingual.Current.NeutralCultureInfoList.ToList().First(element => element.EnglishName.Contains(currentLanguage));
                AppResources.Culture = CrossMultilingual.Current.CurrentCultureInfo;
            }
        }

        public static string GetAppResources(string name)
        {
            // Looks the string up in the culture set by CheckNotificationAndUnits.
            return AppResources.ResourceManager.GetString(name, AppResources.Culture);
        }
    }
}
