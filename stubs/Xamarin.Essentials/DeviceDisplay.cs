// Stand-in for Xamarin.Essentials.DeviceDisplay: the phone's screen, 1080 x 1920 px in portrait (only its width is read).
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static ScreenMetrics ScreenMetrics => new ScreenMetrics(1080);
    }

    public struct ScreenMetrics
    {
        public ScreenMetrics(double width) => Width = width;

        public double Width { get; }
    }
}
