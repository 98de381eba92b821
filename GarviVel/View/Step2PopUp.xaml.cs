/*
 * A popup collects gas and cylinder masses as text, normalises commas to dots, and enables
 * calibration only when the device's FromSqliteOldNew is non-zero and both masses parse within 3
 * to 30. Calibrating writes 0x01 to one BLE characteristic and polls the same characteristic until
 * its first byte reads 1. On success the popup is replaced by Step3PopUp with both masses scaled
 * by 100; otherwise a toast is shown. Other actions close the popup, and the location action opens
 * ApplicationModePopUp with the current masses.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using GarviVel.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarviVel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Step2PopUp : Rg.Plugins.Popup.Pages.PopupPage
    {
        private string cylinder;
        private bool calibrationButtonPress = false;


        private string gas;

        public Model.BleDevice BleDevice { get; set; }

        public string MassCylinder
        {
            get => cylinder;
            set
            {
                // Commas become dots so the invariant-culture parse in CheckCalibrationCommand
                // accepts "12,5". CalibrateCommand must already exist, because a null command here
                // throws.
                cylinder = value.Replace(",",".");
                ((Command) CalibrateCommand).ChangeCanExecute();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Accepts and discards any value; nothing is stored.
        /// </summary>
        public bool IsFocusedMassCylinder
        {           
            set { }
        }

        

        public string MassGas
        {
            get => gas;
            set
            {
                gas = value.Replace(",", ".");
                ((Command) CalibrateCommand).ChangeCanExecute();
                OnPropertyChanged();
            }
        }

        public bool IsFocusedMassGas
        {           
            set { }
        }

        public string Location { get; set; }

        public string ImageLocation { get; set; }


        public ICommand CalibrateCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// CanExecute predicate for CalibrateCommand, re-evaluated whenever either mass changes.
        /// Example: "12.5" and "2.9" gives false because 2.9 &lt; 3.
        /// </summary>
        private bool CheckCalibrationCommand()
        {
            if (BleDevice.FromSqliteOldNew != 0)
            {
              

                try
                {
                    // AllowDecimalPoint permits no sign or thousands separator, so "-5" or "1,000"
                    // throws and the catch disables the command.
                    var massGasTry = double.Parse(MassGas,
                            System.Globalization.NumberStyles.AllowDecimalPoint,
                            System.Globalization.CultureInfo.InvariantCulture);
                    var massCylTry = double.Parse(MassCylinder,
                            System.Globalization.NumberStyles.AllowDecimalPoint,
                            System.Globalization.CultureInfo.InvariantCulture);

                    if (massGasTry > 30 || massGasTry < 3 || massCylTry > 30 || massCylTry < 3)
                    {
                        return false;
                    }
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            // A zero FromSqliteOldNew always disables calibration, whatever the masses.
            return false;
        }

        public ICommand PopUpLocation { get; set; }

        public ApplicationMode ApplicationMode { get; set; }

        public Step2PopUp(Model.BleDevice bleDevice, ApplicationMode applicationMode, string massGas, string massCylinder)
        {
            InitializeComponent();

            CloseWhenBackgroundIsClicked = false;

            BleDevice = bleDevice;
            PopUpLocation = new Command(PopUpLocationAction);
            // Commands are created before the masses are assigned below, since both mass setters
            // cast and refresh CalibrateCommand.
            CalibrateCommand = new Command(async () => await CalibrateAction(),CheckCalibrationCommand);
            CancelCommand = new Command(async () =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                    await PopupNavigation.Instance.PopAsync();
                });               
            });

            // Without a supplied mode, one is built from the device location: a
            // resource-translated name and "<location>black.png". CalibrateAction later strips
            // "black.png" to recover the location.
            if (applicationMode != null)
                ApplicationMode = applicationMode;
            else
            {
                var name = BleDevice.Location.ToString();
                name = App.GetAppResources(name);

                ApplicationMode = new ApplicationMode()
                {
                    NameApplicationMode = name,
                    ImageApplicationMode = BleDevice.Location.ToString() + "black.png"
                };
            }

            if (massCylinder == null)
            {
                
                
                // The stored mass is a signed 16-bit value in hundredths, read from offset 0. For
                // example, a raw 1250 gives 12.5. ToString uses the current culture, hence the
                // comma replacement.
                MassCylinder = Math.Round(BitConverter.ToInt16(BleDevice.MassCylinder, 0) / 100.0, 1).ToString().Replace(",", ".");

                
            }
            else
                MassCylinder = massCylinder;


         
            if (massGas == null)
            {
               

                MassGas = Math.Round(BitConverter.ToInt16(BleDevice.MassGas, 0) / 100.0, 1).ToString().Replace(",", ".");
               
            }
            else
                MassGas = massGas;




            // Binding is set after all properties exist, then CanExecute is refreshed once more.
            BindingContext = this;
            ((Command)CalibrateCommand).ChangeCanExecute();
            calibrationButtonPress = false;
        }

        /// <summary>
        /// All calibration work is queued to the main thread, so the returned Task completes before
        /// calibration finishes.
        /// </summary>
        private async Task CalibrateAction()
        {
            calibrationButtonPress = true;

            if (BleDevice.FromSqliteOldNew != 0)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {

                    var progressDialogConfig = new Acr.UserDialogs.ProgressDialogConfig()
                    {
                        Title = App.GetAppResources("Calibrating"),
                        IsDeterministic = false
                    };
                    using (var progress = App.UserDialog.Progress(progressDialogConfig))
                    {
                        progress.Show();
                        DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                        var gas = double.Parse(MassGas, System.Globalization.NumberStyles.AllowDecimalPoint,
                            System.Globalization.CultureInfo.InvariantCulture);
                        // The device unit is hundredths, so "12.5" becomes 1250 for Step3PopUp.
                        gas *= 100;
                        var cylinder = double.Parse(MassCylinder, System.Globalization.NumberStyles.AllowDecimalPoint,
                            System.Globalization.CultureInfo.InvariantCulture);
                        cylinder *= 100;

                        // If the name is not a valid RalnotiaLocation, loc stays at the enum's
                        // default value.
                        Enum.TryParse(ApplicationMode.ImageApplicationMode.Replace("black.png", ""),
                            out Model.RalnotiaLocation loc);
                        var isWriteOk =
                            await App.BLEService.WriteToCharacteristic(BleDevice,
                                Guid.Parse("00007086-a20b-4d4d-a4de-7f071dbbc1d8"), new byte[] {0x01});


                        // The outcome passed to the success check below comes from polling, not
                        // from the write result.
                        isWriteOk = await CheckCalculationSuccess();

                        App.UserDialog.HideLoading();


                        await PopupNavigation.Instance.PopAsync();


                        // This popup is already closed here, so success replaces it with
                        // Step3PopUp; failure only leaves a toast.
                        if (isWriteOk)
                            await PopupNavigation.Instance.PushAsync(new Step3PopUp(BleDevice, gas, cylinder, loc));
                        else
                        {
                            App.UserDialog.Toast(App.GetAppResources("CalibrationError"));
                        }

                    }

                });
            }
            else
            {
                // With FromSqliteOldNew at zero, the popup closes and asks the user to turn on
                // Bluetooth.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                    await PopupNavigation.Instance.PopAsync();
                    App.UserDialog.Toast(App.GetAppResources("BleTurnOn"));
                });
            }
        }

        private async Task<bool> CheckCalculationSuccess()
        {
            try
            {
                // i runs from 0 to 10, so there are 11 reads, each after a 300 ms wait, giving
                // about 3.3 s before false.
                for (var i = 0; i <= 10; ++i)
                {
                    await Task.Delay(300);
                    var completeFlag = await App.BLEService.GetCharacteristicValue(BleDevice, Guid.Parse("00007086-a20b-4d4d-a4de-7f071dbbc1d8"));
                    
                    // An empty or failed read throws and is caught, which counts as failure.
                    if (completeFlag[0] == 1)
                        return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Closes this popup and opens mode selection, passing the current mass text along with a
        /// true flag.
        /// </summary>
        private async void PopUpLocationAction()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                await PopupNavigation.Instance.PopAsync();
                await PopupNavigation.Instance.PushAsync(new ApplicationModePopUp(BleDevice, MassGas, MassCylinder,true));
            });
        }
    }
}
