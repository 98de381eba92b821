/*
 * Settings screen for one BleDevice whose XAML binds to the page's own commands, which open popups
 * for application mode, name and a step-by-step wizard. Each popup command acts only when the
 * device's FromSqliteOldNew is nonzero and no popup is already open, so repeated taps cannot stack
 * popups. When the page disappears, any open popups are closed and the device is written back to
 * SQLite with a new LastSeen time.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using GarviVel.Model;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarviVel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public ApplicationModePopUp ApplicationMode;
        public BleDevice BleDevice { get; set; }

        public ICommand PopUpLocation { get; set; }
        public ICommand NameCommand { get; set; }
        public ICommand Wizard { get; set; }
        public ICommand BackButtonCommand { get; set; }

        public SettingsPage(BleDevice bleDevice)
        {
            InitializeComponent();
            BleDevice = bleDevice;
            PopUpLocation = new Command(OpenPopUpLocation);
            NameCommand = new Command(OpenPopUpName);
            Wizard = new Command(OpenWizard);
            BackButtonCommand = new Command(BackButton);
            // Binding to the page itself lets the XAML reach BleDevice and the four commands
            // directly.
            BindingContext = this;
        }

        private async void BackButton()
        {
            await Navigation.PopAsync();
        }

        private async void OpenWizard()
        {
            if (BleDevice.FromSqliteOldNew != 0 && PopupNavigation.Instance.PopupStack.Count == 0)
            {
                await PopupNavigation.Instance.PushAsync(new Step1PopUp(BleDevice));
            }
        }


        private async void OpenPopUpLocation()
        {

            if (BleDevice.FromSqliteOldNew != 0 && PopupNavigation.Instance.PopupStack.Count == 0)
            {
                // The popup is kept in the ApplicationMode field, so it stays reachable after it
                // is pushed.
                ApplicationMode = new ApplicationModePopUp(BleDevice, null, null, false);
                await PopupNavigation.Instance.PushAsync(ApplicationMode);

            }
        }

        private async void OpenPopUpName()
        {
            if (BleDevice.FromSqliteOldNew != 0 && PopupNavigation.Instance.PopupStack.Count == 0)
            {
                await PopupNavigation.Instance.PushAsync(new NamePopUp(BleDevice));
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            // Open popups are cleared so none stay on screen once this page is gone.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync();
            }
            // Runs on every disappearance, including back navigation, so changes to the shared
            // BleDevice object are saved without a separate save action.
            await UpdateBleDeviceInSqlBase(BleDevice);
        }

        public async System.Threading.Tasks.Task UpdateBleDeviceInSqlBase(BleDevice device)
        {
            // LastSeen is stamped even when the device is not saved.
            device.LastSeen = DateTime.Now;
            if (device.FromSqliteOldNew != 0)
            {
                // CreateTableAsync makes sure the table exists before UpdateAsync matches the row
                // by its primary key.
                await App.SqLiteBase.CreateTableAsync<BleDevice>();
                await App.SqLiteBase.UpdateAsync(device);
                await App.SqLiteBase.CloseAsync();
            }
        }
    }
}
