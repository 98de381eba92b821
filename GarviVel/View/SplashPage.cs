/*
 * Shows a centered image on grey with no navigation bar, animates its scale when the page appears,
 * then swaps the app's main page for a scanner page.
 */
using System;
using Xamarin.Forms;

namespace GarviVel.View
{
    class SplashPage : ContentPage
    {
        private Image splashImage;
        AbsoluteLayout sub;
        public SplashPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            sub = new AbsoluteLayout();
            sub.BackgroundColor = Color.FromHex("#c5c5c5");
            splashImage = new Image
            {
                Source = "Ralnotia_bacground.png"
            };

            // Set Bound
            AbsoluteLayout.SetLayoutFlags(splashImage, AbsoluteLayoutFlags.PositionProportional);
            // Proportional position 0.5,0.5 centers the image, while its size stays automatic.
            AbsoluteLayout.SetLayoutBounds(splashImage, new Rectangle(0.5f, 0.5f, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            sub.Children.Add(splashImage);
            Content = sub;

        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Scale is already 1, so this step only waits one second; each await finishes before
            // the next starts.
            await splashImage.ScaleTo(1, 1000);
            await splashImage.ScaleTo(0.9, 1500, Easing.Linear);
            await splashImage.ScaleTo(1.2, 1500, Easing.Linear);

            // The new main page drops this splash page from navigation.
            Application.Current.MainPage = new NavigationPage(new ScannerPage(App.BLEService))
            {
                BarBackgroundColor = Color.FromHex("#656263"),

            };

        }
    }
}
