using Plugin.BLE.Abstractions.Contracts;
using Rg.Plugins.Popup.Services;
using GarviVel.Model;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarviVel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Step1PopUp : Rg.Plugins.Popup.Pages.PopupPage
    {
        
        public ICommand OKCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public BleDevice BleDevice { get; set; }       

        public Step1PopUp(BleDevice bleDevice)
        {
           
            InitializeComponent();

            
            // Tapping outside the popup does not dismiss it, so it closes only through the OK or
            // Cancel commands.
            CloseWhenBackgroundIsClicked = false;

            BleDevice= bleDevice;

            OKCommand = new Command(OkAction);
            CancelCommand = new Command(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await PopupNavigation.Instance.PopAsync(true);
                });
            });

            // The page binds to itself, so the XAML can reach OKCommand, CancelCommand and
            // BleDevice.
            BindingContext = this;

        }

        private async void OkAction()
        {
            // The navigation is queued on the main thread, so OkAction returns before the popup
            // changes.
            Device.BeginInvokeOnMainThread(async () =>
            {   // before step2 , check if data sqlite
                // Any nonzero value, positive or negative, takes the Step2 path.
                if (BleDevice.FromSqliteOldNew != 0)
                {
                    await PopupNavigation.Instance.PopAsync(true);
                    // Step2PopUp gets the same device and null for its other three arguments.
                    await PopupNavigation.Instance.PushAsync(new Step2PopUp(BleDevice, null, null, null), true);
                    
                }
                else
                {
                    // On zero the popup still closes, and a toast shows the text found under the
                    // BleTurnOn resource key.
                    await PopupNavigation.Instance.PopAsync(true);
                    App.UserDialog.Toast(App.GetAppResources("BleTurnOn"));
                }
            });
        }
    }
}
