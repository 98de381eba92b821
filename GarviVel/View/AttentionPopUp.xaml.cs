using Rg.Plugins.Popup.Services;
using GarviVel.Model;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarviVel.View
{
    /// <summary>
    /// Tells of a sensor fault: the title WarningMass and the message of the fault's resource key.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttentionPopUp : Rg.Plugins.Popup.Pages.PopupPage
    {
        public ICommand OKCommand { get; set; }
        public BleDevice BleDevice { get; set; }
        public string Message { get; set; }

        public AttentionPopUp(BleDevice bleDevice, string messageKey)
        {
            InitializeComponent();

            // Closing only through OK keeps the sensor fault from being dismissed unread.
            CloseWhenBackgroundIsClicked = false;

            BleDevice = bleDevice;
            Message = App.GetAppResources(messageKey);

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

    // Sensor code 251.
    public class AttentionPopUp251 : AttentionPopUp
    {
        public AttentionPopUp251(BleDevice bleDevice) : base(bleDevice, "Error251")
        {
        }
    }

    // Sensor code 252.
    public class AttentionPopUp252 : AttentionPopUp
    {
        public AttentionPopUp252(BleDevice bleDevice) : base(bleDevice, "Error252")
        {
        }
    }

    // Sensor code 253.
    public class AttentionPopUp253 : AttentionPopUp
    {
        public AttentionPopUp253(BleDevice bleDevice) : base(bleDevice, "Error253")
        {
        }
    }
}
