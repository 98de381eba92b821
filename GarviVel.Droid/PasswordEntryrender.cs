/*
 * Registers an Android renderer for PasswordEntry that removes the native background and padding,
 * shows white hint text and sets number-with-decimal input.
 */
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TextView = Android.Widget.TextView;
using GarviVel.Droid;
using Android.Content.Res;

using Android.Graphics;
using Android.Content;

[assembly: ExportRenderer(typeof(GarviVel.CustomRenders.PasswordEntry), typeof(GarviVel.Droid.PasswordEntryrender))]
namespace GarviVel.Droid
{
    public class PasswordEntryrender : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (this.Control != null)
            {
                //Implement the Custom Background.
                this.Control.SetBackground(null);
                this.Control.SetPadding(0, 0, 0, 0);
                this.Control.SetHintTextColor(ColorStateList.ValueOf(Android.Graphics.Color.White));
                // Assigning InputType replaces the type the base renderer set rather than adding
                // these flags to it.
                this.Control.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal;
            }
        }
    }

}
