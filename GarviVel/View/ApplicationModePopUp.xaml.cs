/*
 * Lets the user pick one of six application modes, each with a localized name and an image, and
 * binds the list and the current choice to the page itself. Setting SelectedApplicationMode acts
 * at once: in wizard mode it hands the choice and the gas and cylinder masses on to Step2PopUp.
 * Otherwise it writes the device's cylinder mass, gas mass and chosen location over BLE, then
 * closes the popup. The constructor sets the wizard flag and masses before any selection can
 * arrive.
 */
using System;
using GarviVel.Helper;
using GarviVel.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarviVel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationModePopUp : Rg.Plugins.Popup.Pages.PopupPage
    {

        private ApplicationMode selectedApplicationMode;

        /// <summary>
        /// Read on every selection to choose between the wizard path and the direct write path.
        /// </summary>
        public bool WizardState;

        public System.Collections.ObjectModel.ObservableCollection<ApplicationMode> AllApplicationModes { get; set; }
        
        public BleDevice BleDevice { get; set; }

        public ApplicationMode SelectedApplicationMode
        {
            get => selectedApplicationMode;
            // Assigning a mode starts navigation or a BLE write as a side effect, and there is no
            // equality check, so assigning the same mode again repeats it.
            set
            {
                // Null is ignored, so clearing the selection keeps the previous mode and triggers
                // nothing.
                if (value != null)
                {
                    selectedApplicationMode = value;
                    if (WizardState)
                    {
                        WizardLocation(value);
                    }
                    else
                    {
                        ChangingLocation(value);
                    }
                }
            }
        }

        /// <summary>
        /// These strings are only forwarded to Step2PopUp; the BLE write uses the device's own mass
        /// bytes instead.
        /// </summary>
        private string MassGas;

        private string MassCylinder;

        public ApplicationModePopUp(BleDevice bleDevice,string massGas, string massCylinder, bool wizardState)
        {
           
            InitializeComponent();
            // Tapping the background does not close the popup.
            this.CloseWhenBackgroundIsClicked = false;
            WizardState = wizardState;
            MassGas = massGas;
            MassCylinder = massCylinder;
            // The list order is the display order; each image name must be a location name
            // followed by "black.png" for the later parse to work.
            AllApplicationModes = new System.Collections.ObjectModel.ObservableCollection<ApplicationMode>
            {
                new ApplicationMode
                {
                     NameApplicationMode=App.GetAppResources("Marine"),
                     ImageApplicationMode="Marineblack.png"
                },
                new ApplicationMode
                {
                     NameApplicationMode=App.GetAppResources("Camping"),
                     ImageApplicationMode="Campingblack.png"
                },
                new ApplicationMode
                {
                     NameApplicationMode=App.GetAppResources("Caravaning"),
                     ImageApplicationMode="Caravaningblack.png"
                },
                new ApplicationMode
                {
                     NameApplicationMode=App.GetAppResources("BBQ"),
                     ImageApplicationMode="BBQblack.png"
                },
                 new ApplicationMode
                {
                     NameApplicationMode=App.GetAppResources("Heating"),
                     ImageApplicationMode="Heatingblack.png"
                },
                  new ApplicationMode
                {
                     NameApplicationMode=App.GetAppResources("Household"),
                     ImageApplicationMode="Householdblack.png"
                }
            };
            BleDevice = bleDevice;
            // The page is its own binding context, so the XAML binds directly to
            // AllApplicationModes and SelectedApplicationMode.
            BindingContext = this;

        }

        
        /// <summary>
        /// Declared async void, so the setter does not wait for the write. It reads the backing
        /// field, which the setter has already set to the same value as selectedMode.
        /// </summary>
        async void ChangingLocation(ApplicationMode selectedMode)
        {
            // The image file name doubles as the location key: "Marineblack.png" becomes "Marine"
            // and is parsed into RalnotiaLocation. Renaming an image breaks the parse, which
            // leaves currentLocation at its default value without any error.
            Enum.TryParse(selectedApplicationMode.ImageApplicationMode.Replace("black.png", ""), out
        RalnotiaLocation currentLocation);
            // When this value is zero, nothing is written and the popup simply closes.
            if (BleDevice.FromSqliteOldNew != 0)
            {
                try
                {
                    var progressConfig = new Acr.UserDialogs.ProgressDialogConfig
                    {
                        Title = App.GetAppResources("Writing"),
                        IsDeterministic = false,
                    };
                    using (var progress = App.UserDialog.Progress(progressConfig))
                    {
                        progress.Show();
                        // The payload is five bytes: two for the cylinder mass, two for the gas
                        // mass, then the location enum's numeric value cast to one byte.
                        byte[] massesArray = { BleDevice.MassCylinder[0], BleDevice.MassCylinder[1], BleDevice.MassGas[0], BleDevice.MassGas[1], (byte)currentLocation };
                        if (await App.BLEService.WriteToCharacteristic(BleDevice, Guid.Parse("00007083-a20b-4d4d-a4de-7f071dbbc1d8"), massesArray))
                        {


                            // The local location changes only when the write reports success; a
                            // false result leaves it unchanged and shows no message.
                            BleDevice.Location = currentLocation;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A thrown exception shows this toast and leaves BleDevice.Location as it was.
                    App.UserDialog.Toast(App.GetAppResources("ChangeLocation"));
                }
                finally
                {
                    App.UserDialog.HideLoading();
                }
            }
            // Closes the popup on the main thread whether the write succeeded, failed or was
            // skipped.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(); });
        }
        void WizardLocation(ApplicationMode selectedMode)
        {
            // The current popup is removed before Step2PopUp is pushed, so only one wizard step is
            // on the stack at a time.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Step2PopUp(BleDevice, selectedMode,MassGas,MassCylinder));
            });



        }
    }

    /// <summary>
    /// ImageApplicationMode is both the picture shown and the key parsed into a location.
    /// </summary>
    public class ApplicationMode
    {

        public string ImageApplicationMode { get; set; }

        public string NameApplicationMode { get; set; }

    }
}
