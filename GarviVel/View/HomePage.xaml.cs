/*
 * Drives a device home page that is its own BindingContext, exposing month, day and hour
 * prediction text and commands for settings, the consumption graph and the first wizard popup. The
 * prediction text is recomputed from PredictionCycles each time the page appears, and a Step3PopUp
 * message resets it to dashes. On appearing, a nonzero FromSqliteOldNew combined with certain
 * MassPercent values pushes a popup, and on disappearing all open popups are closed. The back
 * command and the hardware back button follow one rule: when FromSqliteOldNew is zero they clear
 * App.SelectedBleDevice and pop, and otherwise they first ask the user to confirm the disconnect.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using GarviVel.Model;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarviVel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Backing fields for the bound text; each setter raises change notification so the view
        /// refreshes.
        /// </summary>
        private string days;
        private string months;
        private string hours;

        public BleDevice BleDevice { get; set; }
        public string Days { get
            {
                return days;
            }

            set {
                days = value;
                OnPropertyChanged("Days");
            } 
        }

        public string Months
        {
            get
            {
                return months;
            }

            set
            {
                months = value;
                OnPropertyChanged("Months");
            }
        }

        public string Hours
        {
            get
            {
                return hours;
            }

            set
            {
                hours = value;
                OnPropertyChanged("Hours");
            }
        }
        public System.Windows.Input.ICommand Settings { get; set; }
        public System.Windows.Input.ICommand DistributorInfo { get; set; }
        public System.Windows.Input.ICommand ConsumptionGraph { get; set; }
        public System.Windows.Input.ICommand BackButtonCommand { get; set; }
        public System.Windows.Input.ICommand MassImageCommand { get; set; }
        public System.Windows.Input.ICommand Wizard { get; set; }

        public bool BackButtonIsActive;
        public HomePage(BleDevice ble)
        {
            InitializeComponent();
            BleDevice = ble;
            BackButtonIsActive = false;
            Settings = new Command(NavigateToSettingPage);
            ConsumptionGraph = new Command(NavigationToConsumptionGraphPage);
            BackButtonCommand = new Command(async () => await BackButton());
            Wizard = new Command(MassImageTap);
            // Set after the commands are assigned, because those auto-properties raise no change
            // notification and bindings read them only once.
            BindingContext = this;
        }

        private async void MassImageTap()
        {
            // The wizard opens only for a nonzero FromSqliteOldNew and only when no popup is
            // shown, so repeated taps don't stack copies.
            if (BleDevice.FromSqliteOldNew != 0)
            {
                if (PopupNavigation.Instance.PopupStack.Count <= 0)
                {
                    await PopupNavigation.Instance.PushAsync(new Step1PopUp(BleDevice));
                }
            }
        }

        private async System.Threading.Tasks.Task BackButton()
        {
            // Any exception from the alert, disconnect or navigation is caught below and ignored,
            // so a failure before the pop leaves the user on this page.
            try
            {
                // With zero, the page pops with no prompt and no disconnect call.
                if (BleDevice.FromSqliteOldNew == 0)
                {
                    if (App.SelectedBleDevice != null)
                    {
                        App.SelectedBleDevice = null;
                    }
                    await Navigation.PopAsync();
                }
                else
                {
                    // DisplayAlert resolves true for the Yes button; No leaves the page and the
                    // connection untouched.
                    bool disconnect = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(App.GetAppResources("ConnectionWarning"), String.Format(App.GetAppResources("WouldDisconnect"), BleDevice.Name), App.GetAppResources("Yes"), App.GetAppResources("No"));
                    if (disconnect == true)
                    {
                        // Disconnect only if still connected; once the user agrees, the selection
                        // is cleared and the page popped either way.
                        if (BleDevice.IsConnected == true)
                        {
                            await App.BLEService.DisconnectFromDeviceAsync(BleDevice);
                        }
                        if (App.SelectedBleDevice != null)
                        {
                            App.SelectedBleDevice = null;
                        }
                        await Navigation.PopAsync();
                    }
                }
            }
            catch
            {

            }
        }

        //Calling the Pooup View
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Recomputed on each appearance so values that changed while another page was on top
            // show on return.
            DisplayPredictionTime();

            // Registered here and removed in OnDisappearing, so the reset only acts while the page
            // is visible; dashes match the zero-cycles display.
            MessagingCenter.Subscribe<Step3PopUp>(this, "ResetPrediction", (sender) => {
                Months = "-";
                Days = "-";
                Hours = "-";
            });

            if (this.BleDevice.FromSqliteOldNew != 0)
            {
                // Only MassPercent values 251, 252, 253 and 255 push a popup; other values, or a
                // zero FromSqliteOldNew, show none.
                if (this.BleDevice.MassPercent == 251)
                {
                    await PopupNavigation.Instance.PushAsync(new AttentionPopUp251(BleDevice));
                }
                else if (this.BleDevice.MassPercent == 252)
                {
                    await PopupNavigation.Instance.PushAsync(new AttentionPopUp252(BleDevice));
                }
                else if (this.BleDevice.MassPercent == 253)
                {
                    await PopupNavigation.Instance.PushAsync(new AttentionPopUp253(BleDevice));
                }
                else if (this.BleDevice.MassPercent == 255)
                {
                    await PopupNavigation.Instance.PushAsync(new Step1PopUp(this.BleDevice));
                }
            }
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<Step3PopUp>(this, "ResetPrediction");
            // Closes remaining popups so none stays above the next page.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync();
            }
        }

        private async void NavigateToSettingPage()
        {
            await Navigation.PushAsync(new SettingsPage(this.BleDevice), false);
        }

        private async void NavigationToConsumptionGraphPage()
        {
            await Navigation.PushAsync(new ConsumptionGraphPage(this.BleDevice), false);
        }

        private void DisplayPredictionTime()
        {
            if(this.BleDevice.PredictionCycles == 0)
            {
                Months = "-";
                Days = "-";
                Hours = "-";
            }
            else
            {
                // Each cycle counts as 15 minutes. Example: 3000 cycles give 45000 minutes, which
                // is 1 month (43200) with 1800 left, 1 day (1440) with 360 left, and 6 hours.
                long totalMinutes = this.BleDevice.PredictionCycles * 15;
                // A month here is 30 days of 1440 minutes; remainders cascade into days and then
                // hours, and minutes under an hour are dropped.
                long months = totalMinutes / 43200;
                long remainingMinutesAfterMonths = totalMinutes - (months*43200);
                long days = remainingMinutesAfterMonths / 1440;
                long remainingMinutesAfterDays = remainingMinutesAfterMonths - (days*1440);
                long hours = remainingMinutesAfterDays / 60;

                Months = String.Format("{0}", months);
                Days = String.Format("{0}", days);
                Hours = String.Format("{0}", hours);
            }
            OnPropertyChanged("Months");
            OnPropertyChanged("Days");
            OnPropertyChanged("Hours");
        }
        protected override bool OnBackButtonPressed()
        {
            if (BleDevice.FromSqliteOldNew == 0)
            {
                if (App.SelectedBleDevice != null)
                {
                    App.SelectedBleDevice = null;
                }
                // Not awaited, because this override must return synchronously.
                Navigation.PopAsync();
            }
            else
            {
                // The confirm dialog is queued on the UI thread; the return value below is decided
                // before the user answers.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    bool disconnect = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(App.GetAppResources("ConnectionWarning"), String.Format(App.GetAppResources("WouldDisconnect"), BleDevice.Name), App.GetAppResources("Yes"), App.GetAppResources("No"));
                    if (disconnect == true)
                    {
                        await App.BLEService.DisconnectFromDeviceAsync(BleDevice);

                        if (App.SelectedBleDevice != null)
                        {
                            App.SelectedBleDevice = null;
                        }
                        await Navigation.PopAsync();
                    }
                });
            }
            // Returning true consumes the hardware back press, so the platform doesn't pop the
            // page itself; the page leaves only through the PopAsync calls above.
            return true;
        }
    }
}
