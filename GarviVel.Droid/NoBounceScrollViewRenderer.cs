/*
 * Registers a renderer for NoBounceScrollView whose OnElementChanged only calls the base, so it
 * renders like a standard ScrollView.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using GarviVel.Droid;
using Android.Content;
using Xamarin.Forms.Internals;

[assembly: ExportRenderer(typeof(GarviVel.CustomRenders.NoBounceScrollView), typeof(GarviVel.Droid.NoBounceScrollViewRenderer))]
namespace GarviVel.Droid
{
    public class NoBounceScrollViewRenderer : ScrollViewRenderer
    {
        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);
        }
    }
}
