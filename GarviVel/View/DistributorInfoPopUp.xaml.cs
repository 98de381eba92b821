/*
 * Shows and edits a distributor's name, address, email and phone, keeping them in
 * Application.Current.Properties. The constructor wires the commands, loads any stored values and
 * then binds the page to itself so the XAML can reach them. Save writes all four values back,
 * hides the keyboard and pops the popup; Cancel closes the same way without writing. The email,
 * phone and address commands pass the values to the device as mailto, tel and geo URIs.
 */
using System;
using System.Windows.Input;
using System.Net;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarviVel.Helper;

namespace GarviVel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DistributorInfoPopUp : PopupPage
    {
        public ICommand SaveCommand { get; set; }
        public ICommand CancelCommand { get; set; }
      
        public ICommand EmailCommand { get; set; }
        public ICommand PhoneCommand { get; set; }
        public ICommand AddressCommand { get; set; }

        public string Name { get; set; }
        public string Address { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }

        public DistributorInfoPopUp()
        {
            InitializeComponent();

            SaveCommand = new Command(Save);
            CancelCommand = new Command(() => Device.BeginInvokeOnMainThread(async () => { (DependencyService.Get<IKeyboardHelper>()).HideKeyboard(); await PopupNavigation.Instance.PopAsync(true); }));           
            EmailCommand = new Command(EmailAction);
            PhoneCommand = new Command(PhoneAction);
            AddressCommand = new Command(AddressAction);


            // Tapping outside the popup does not close it, so only Save or Cancel dismiss it.
            CloseWhenBackgroundIsClicked = false;
          
            // A missing key leaves the property null; the cast expects a string to be stored
            // there.
            if (Application.Current.Properties.ContainsKey("Name"))
            {
                Name = (string)Application.Current.Properties["Name"];
            }

            if (Application.Current.Properties.ContainsKey("Address"))
            {
                Address = (string)Application.Current.Properties["Address"];
            }

            if (Application.Current.Properties.ContainsKey("Email"))
            {
                Email = (string)Application.Current.Properties["Email"];
            }

            if (Application.Current.Properties.ContainsKey("Phone"))
            {
                Phone = (string)Application.Current.Properties["Phone"];
            }


            // Set after loading so the bindings read the loaded values; the properties raise no
            // change notifications.
            BindingContext = this;
        }

        private async void Save()
        {
         
            // Null values are written as well, replacing earlier entries.
            Application.Current.Properties["Name"] = Name;
            Application.Current.Properties["Address"] = Address;
            Application.Current.Properties["Email"] = Email;
            Application.Current.Properties["Phone"] = Phone;

            Device.BeginInvokeOnMainThread(async () => { (DependencyService.Get<IKeyboardHelper>()).HideKeyboard(); await PopupNavigation.Instance.PopAsync(true); });
        }

        private void EmailAction()
        {
            try
            {
                // Any exception from building or opening the URI is ignored.
                Device.OpenUri(new Uri("mailto:" + Email));
            }
            catch
            {
            }
        }

        private void PhoneAction()
        {
            try
            {
                // A blank or whitespace-only phone number does nothing.
                if (!string.IsNullOrWhiteSpace(Phone))
                {
                    Device.OpenUri(new Uri(String.Format("tel:{0}", Phone)));
                }
            }
            catch
            {
            }
        }

        private void AddressAction()
        {
            try
            {
                // The address is URL-encoded, so "1 Main St" becomes "1+Main+St"; the 0,0
                // coordinates leave the location to the query.
                Device.OpenUri(new Uri(String.Format("geo:0,0?q={0}", WebUtility.UrlEncode(Address))));
            }
            catch
            {
            }
        }
    }
}
