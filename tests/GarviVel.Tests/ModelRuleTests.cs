/*
 * Checks BleDevice's display rules and four value converters with table-driven xUnit theories,
 * without a device or screen. FormsFixture starts Xamarin.Forms once and creates an Application,
 * which the mass format needs because the unit choice is put into Application.Current.Properties.
 * Two tests set CurrentCulture first, since the expected texts depend on the decimal separator.
 */
using System;
using System.Globalization;
using System.Linq;
using GarviVel.Helper;
using GarviVel.Model;
using Xamarin.Forms;
using Xunit;

namespace GarviVel.Tests
{
    /// <summary>Xamarin.Forms started in this process once, through the platform stand-in, with an Application.</summary>
    public class FormsFixture
    {
        /// <summary>
        /// A static constructor runs once per process however many test classes take the fixture,
        /// so Forms.Init is not repeated.
        /// </summary>
        static FormsFixture()
        {
            // The Android head, whose [assembly: ExportRenderer] registrations Forms.Init reads, is not loaded yet here.
            Xamarin.Forms.Internals.Registrar.ExtraAssemblies = new[] { typeof(GarviVel.Droid.MainActivity).Assembly };
            Forms.Init(null, null);
            // Constructing an Application makes it Application.Current, which the tests below
            // write to.
            _ = new Xamarin.Forms.Application();
        }
    }

    /// <summary>BleDevice's level, battery and format rules, and the converters.</summary>
    public class ModelRuleTests : IClassFixture<FormsFixture>
    {
        /// <summary>
        /// MassGas holds 1100 as the bytes of a short. The expected texts fit reading it as 11.00
        /// kg: 50% shows 5.5kg, and under 5% the bound is 5% of 11.00, which is 0.55, shown rounded
        /// as 0.6.
        /// </summary>
        [Theory]
        [InlineData("Percent [%]", 50, "50%")]
        [InlineData("Percent [%]", 4, "<5%")]
        [InlineData("Kilogram [Kg]", 50, "5.5kg")]
        [InlineData("Kilogram [Kg]", 4, "<0.6kg")]
        public void MassAndPercentFormatShowsPercentOrKilogramsAndAnUpperBoundUnder5(string unit, int percent, string shown)
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Xamarin.Forms.Application.Current.Properties["Unit"] = unit;
            var device = new BleDevice { MassPercent = percent, MassGas = BitConverter.GetBytes((short)1100) };
            Assert.Equal(shown, string.Concat(device.MassAndPercentFormat.Spans.Select(s => s.Text)));
        }

        /// <summary>
        /// The rows sit on band edges. 255 and 0 share one image, 101 gives the error image, and
        /// 100, 80, 60, 40 and 10 each fall in their own band. Both image properties must agree for
        /// every row.
        /// </summary>
        [Theory]
        [InlineData(255, "jeklenka0.png")]
        [InlineData(101, "jeklenka_error.png")]
        [InlineData(100, "jeklenka100_81.png")]
        [InlineData(80, "jeklenka80_61.png")]
        [InlineData(60, "jeklenka60_41.png")]
        [InlineData(40, "jeklenka40_11.png")]
        [InlineData(10, "jeklenka10_0.png")]
        [InlineData(0, "jeklenka0.png")]
        public void LevelImagesFollowThePercentBands(int percent, string image)
        {
            var device = new BleDevice { MassPercent = percent };
            Assert.Equal(image, device.ImageMassPercent);
            Assert.Equal(image, device.ImageListMassPercent);
        }

        [Theory]
        [InlineData(81, "battery_81_100.png")]
        [InlineData(51, "battery_51_80.png")]
        [InlineData(21, "battery_21_50.png")]
        [InlineData(1, "battery_1_20.png")]
        [InlineData(0, "battery_0.png")]
        public void BatteryImagesFollowTheBatteryBands(byte battery, string image)
        {
            Assert.Equal(image, new BleDevice { Battery = battery }.ImageBattery);
        }

        [Theory]
        [InlineData(typeof(IsMassShown), 100, true)]
        [InlineData(typeof(IsMassShown), 101, false)]
        [InlineData(typeof(IsNeededAuthentication), 2, false)]
        [InlineData(typeof(IsNeededAuthentication), 1, true)]
        [InlineData(typeof(MassDisplayConverter), 4, "<5")]
        [InlineData(typeof(MassDisplayConverter), 100, "100")]
        [InlineData(typeof(MassDisplayConverter), 101, "")]
        [InlineData(typeof(MassSettingsConverter), new byte[] { 0xD2, 0x04 }, "12.3")]
        public void ConvertersMapTheirBranches(Type converter, object value, object converted)
        {
            // With a German culture set, the MassSettingsConverter row still expects a point as
            // the decimal separator.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Assert.Equal(converted, ((IValueConverter)Activator.CreateInstance(converter)).Convert(value, null, null, null));
        }
    }
}
