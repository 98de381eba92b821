/*
 * A popup that edits three app settings: a notification threshold, a display unit and a language.
 * It reads them from Application.Current.Properties, and it binds to its own properties by being
 * its own BindingContext. A stored threshold of 255 means notifications are off; the popup then
 * shows 10 with the switch off. The threshold entry validates what is typed and sets OkButton,
 * which re-evaluates whether OKCommand can run. OK writes the settings back, applies the culture,
 * stops any BLE scan, installs a new ScannerPage and closes the popup; Cancel only resets the
 * switch and closes.
 */
using Plugin.Multilingual;
using Rg.Plugins.Popup.Services;
using GarviVel.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Acr.UserDialogs;

namespace GarviVel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPopUp : PopupPage
    {
        /// <summary>
        /// Working threshold for this popup; the value 255 is written to storage when notifications
        /// are switched off.
        /// </summary>
        public int Threshold;
        private bool isToggledSwitchOn;

        /// <summary>
        /// Switching on copies Threshold into the entry through ThresholdEntry's validation.
        /// Switching off resets Threshold to 10 and enables OK whatever the entry holds.
        /// </summary>
        public bool IsToggledSwitchOn 
        { 
            get => isToggledSwitchOn;
            set 
            { 
                isToggledSwitchOn = value;
                if (isToggledSwitchOn)
                {
                    ThresholdEntry = Threshold.ToString();
                }
                else
                {
                    Threshold = 10;
                    OkButton = true;
                }
                // A null property name tells bindings that every property may have changed.
                OnPropertyChanged(null);  
            } 
        }

        private bool isEnablePicker;
        public bool IsEnablePicker
        {
            get => isEnablePicker;
            set
            {
                isEnablePicker = value;
                OnPropertyChanged(null);
            }
        }

        public ICommand OKCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        private bool okButton;

        public bool OkButton { 
            get => okButton;
            set 
            {
                okButton = value; 
                // OKCommand must already exist here, or the ChangeCanExecute call throws.
                OnPropertyChanged(null);
                ((Command)OKCommand).ChangeCanExecute();
            }
        }


        public List<string> AllUnits { get; set; }
        public List<string> AllLanguages { get; set; }

        private string selectedUnit;
        public string SelectedUnit
        {
            get => selectedUnit;
            set
            {
                if (selectedUnit != value)
                {
                    selectedUnit = value;
                    OnPropertyChanged("SelectedUnit");
                }
            }
        }
        private string selectedLanguage;
        public string SelectedLanguage
        {
            get => selectedLanguage;
            set
            {
                if (selectedLanguage != value)
                {
                    selectedLanguage = value;
                    // The language is stored as soon as it is picked, before OK; OkAction later
                    // reads it back from Properties.
                    Xamarin.Forms.Application.Current.Properties["Language"] = selectedLanguage;
                    OnPropertyChanged("SelectedLanguage");
                }
            }
        }


        #region EntryLogic
        private string thresholdEntry;

        /// <summary>
        /// Strips '.' and ',' rather than parsing decimals. For example, "7,5" becomes 75 and stays
        /// enabled, "12.5" becomes 125 and is clamped to "90", "4" disables OK, and "abc" is kept
        /// but disables OK.
        /// </summary>
        public string ThresholdEntry
        {
            get => thresholdEntry;
            set
            {
                bool buttonActivate = true;
                string tmpString = value;
                if (tmpString.Contains("."))
                {
                    tmpString = tmpString.Replace(".", "");
                }
                if (tmpString.Contains(","))
                {
                    tmpString = tmpString.Replace(",", "");
                }

                if (double.TryParse(tmpString, out double projectedDouble))
                {
                    if (projectedDouble < 5)
                    {
                        buttonActivate = false;
                    }

                    if (projectedDouble > 90)
                    {
                        tmpString = "90";
                    }
                }
                else
                {
                    buttonActivate = false;
                }

                thresholdEntry = tmpString;
                OkButton = buttonActivate;
                OnPropertyChanged(null);
                return;
            }
        }
        #endregion

        /// <summary>
        /// Write-only binding target for the entry's focus; losing focus hides the keyboard through
        /// the platform IKeyboardHelper service.
        /// </summary>
        public bool IsFocusedNotification
        {
            set            
            {
                if (value == false)
                {
                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                }
                return;
            }
        }

        public NotificationPopUp()
        {
            InitializeComponent();

            CloseWhenBackgroundIsClicked = false;

            #region OK_Button
            // Created before any setter that touches OkButton, because OkButton's setter calls
            // ChangeCanExecute on this command.
            OKCommand = new Command(OkAction, () => OkButton == true);
            #endregion

            #region Cancel_Button
            // Nothing is written back to Properties here. Turning the switch off only resets this
            // instance's Threshold to 10.
            CancelCommand = new Command(() =>
            {     
                Device.BeginInvokeOnMainThread(async () =>
                {
                    IsToggledSwitchOn = false;
                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                    await PopupNavigation.Instance.PopAsync(true);
                });
            });
            #endregion
   
            IsEnablePicker = true;

            // Throws if the "Threshold" key is missing or does not hold a boxed int.
            Threshold = (int)Xamarin.Forms.Application.Current.Properties["Threshold"];
            if (Threshold != 255)
            {
                IsToggledSwitchOn = true;
            }
            else
            {
                Threshold = 10;
                IsToggledSwitchOn = false;
            }     

            // Forces OK on even if a stored threshold below 5 made the entry setter disable it.
            OkButton = true;

            #region Units
            AllUnits = GetAllStringUnits();

            // Yields null if the stored unit is neither of the two listed strings.
            SelectedUnit = GetAllStringUnits().FirstOrDefault(unit => unit == ((string)Xamarin.Forms.Application.Current.Properties["Unit"]));
            #endregion

            #region Languages

            AllLanguages = GetAllStringLanguages();
  
            // Matches by substring, so any stored text containing "English" or "German" selects
            // that entry, and the setter writes that entry back to Properties. Any other stored
            // language leaves the selection null.
            SelectedLanguage = GetAllStringLanguages().FirstOrDefault(lan => {
                string currLanguage = (string)Xamarin.Forms.Application.Current.Properties["Language"];
                if (currLanguage.Contains("English"))
                {
                    if (lan.Contains("English"))
                    { 
                        return true;
                    }
                    return false;
                }
                else if (currLanguage.Contains("German"))
                {
                    if (lan.Contains("German"))
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            });

            #endregion

            BindingContext = this;
        }     

        public List<string> GetAllStringUnits()
        {
            return new List<string> { "Percent [%]", "Kilogram [Kg]" };
        }

        public List<string> GetAllStringLanguages()
        {
            return new List<string> { "English", "German" };
        }


        private async void OkAction()
        {
            if (isToggledSwitchOn)
            {
                // If parsing fails, parsedInt stays 0 and 0 is stored.
                Int32.TryParse(ThresholdEntry, out int parsedInt);
                Xamarin.Forms.Application.Current.Properties["Threshold"] = parsedInt;
            }
            else
            {
                Threshold = 255;
                Xamarin.Forms.Application.Current.Properties["Threshold"] = Threshold;
            }
            Xamarin.Forms.Application.Current.Properties["Unit"] = SelectedUnit;

            string currentLanguage = (string)Xamarin.Forms.Application.Current.Properties["Language"];
            // Picks the neutral culture whose English name contains the stored language, so
            // "German" selects the neutral culture named German. First throws when nothing
            // matches.
            CrossMultilingual.Current.CurrentCultureInfo = CrossMultilingual.Current.NeutralCultureInfoList.ToList().First(element => element.EnglishName.Contains(currentLanguage));
            AppResources.Culture = CrossMultilingual.Current.CurrentCultureInfo;

            // Resets the switch so that a reopened instance starts from the constructor's state,
            // not the edited one.
            IsToggledSwitchOn = false;
  
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();

            // Scanning is stopped before the page is replaced, because the new ScannerPage reuses
            // the same App.BLEService.
            if (App.BLEService.IsScanning)
            {
                await App.BLEService.DisableScanning();
            }

            Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new ScannerPage(App.BLEService)) { BarBackgroundColor = Color.FromHex("#656263") };

            // The pop is queued on the main thread after MainPage has already been swapped.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            });
        }
    }
}
