using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using GarviVel.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarviVel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NamePopUp : PopupPage
    {
        /// <summary>
        /// Device being renamed; its Name is copied into Name when the popup is built and written
        /// back only when OK runs.
        /// </summary>
        public BleDevice BleDevice { get; set; }
        public ICommand OKCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        private string name;
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                // Null is ignored, so a null device name leaves Name unset, and assigning the same
                // value again raises no notification.
                if (value != null && this.name != value)
                {
                    this.name = value;
                    // A null property name tells bindings that every property may have changed.
                    this.OnPropertyChanged(null);
                }
            }
        }

        public NamePopUp(BleDevice bleDevice)
        {
            InitializeComponent();
            // Tapping outside does not close the popup, so it closes only through the two
            // commands.
            CloseWhenBackgroundIsClicked = false;
            BleDevice = bleDevice;
            OKCommand = new Command(OkNameAction);
            CancelCommand = new Command(async () =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await PopupNavigation.Instance.PopAsync(true);
                });
            });
            Name = BleDevice.Name;
            // Set after Name, so the bindings read the device name as soon as they attach.
            BindingContext = this;
        }

        /// <summary>
        /// Copies the edited name into the device and saves it. Any exception shows a localized
        /// toast, and the popup closes whether or not the save worked.
        /// </summary>
        private async void OkNameAction()
        {
            try
            {
                BleDevice.Name = Name;
                await UpdateBleDeviceInSqlBase(BleDevice);
            }
            catch (Exception)
            {
                App.UserDialog.Toast(App.GetAppResources("ChangeNameError"));
            }
            Device.BeginInvokeOnMainThread(async () =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            });
        }

        public async Task UpdateBleDeviceInSqlBase(BleDevice device)
        {
            // Renaming also sets LastSeen to the local current time.
            device.LastSeen = DateTime.Now;
            // Makes sure the table exists before UpdateAsync, which finds the row by its primary
            // key. The connection is closed after each update.
            await App.SqLiteBase.CreateTableAsync<BleDevice>();
            await App.SqLiteBase.UpdateAsync(device);
            await App.SqLiteBase.CloseAsync();
        }
    }
}
