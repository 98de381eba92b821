using Rg.Plugins.Popup.Services;
using GarviVel.Model;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarviVel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttentionPopUp252 : Rg.Plugins.Popup.Pages.PopupPage
    {
        public ICommand OKCommand { get; set; }
        public BleDevice BleDevice { get; set; }

        public AttentionPopUp252(BleDevice bleDevice)
        {
            InitializeComponent();

            // Closing only through OK keeps the sensor fault from being dismissed unread.
            CloseWhenBackgroundIsClicked = false;

            BleDevice = bleDevice;

            OKCommand = new Command(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await PopupNavigation.Instance.PopAsync(true);
                });
            });

            BindingContext = this;
        }
    }
}
