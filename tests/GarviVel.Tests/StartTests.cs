/*
 * Drives the app end to end through PhoneSession, one phone process per test, sending the commands
 * a person would and asserting on the printed screen text. The persistence tests dispose the first
 * session, which quits the app so it saves. They then start a second session on the same home
 * folder and check that the values came back. The last two tests skip the process and build
 * Android renderers directly in this process, relying on FormsFixture having run Forms.Init.
 */
using GarviVel.CustomRenders;
using GarviVel.Droid;
using Xamarin.Forms;
using Xunit;
using Platform = Xamarin.Forms.Platform.Android.Platform;

namespace GarviVel.Tests
{
    /// <summary>The start, general settings, distributor info, sleep and resume, back button and renderers.</summary>
    public class StartTests : IClassFixture<FormsFixture>
    {
        [Fact]
        public void GrantedPermissionShowsTheScannerInEnglishScanning()
        {
            // Before any command the phone asks for coarse location, and the scanner appears only
            // once that is granted.
            using var phone = new PhoneSession();
            Assert.Contains("ACCESS_COARSE_LOCATION", phone.Output);
            string screen = phone.Do("grant");
            Assert.Contains("[page ScannerPage]", screen);
            Assert.Contains("(refreshing)", screen);
            Assert.Contains("Tap to authenticate", screen);
        }

        [Fact]
        public void DeniedPermissionLoadsNothing()
        {
            using var phone = new PhoneSession();
            string screen = phone.Do("deny");
            Assert.Contains("(no app loaded)", screen);
            Assert.DoesNotContain("ScannerPage", screen);
        }

        /// <summary>
        /// Traces the threshold rules. Enabling entry 1 fills it with 10, and typing 3 disables OK.
        /// Switching it off enables OK again, and an empty entry disables it. 120 is cut down to
        /// 90, and reopening after OK shows the saved 90.
        /// </summary>
        [Fact]
        public void ThresholdUnder5OrEmptyDisablesOkAndOver90Becomes90()
        {
            using var phone = new PhoneSession();
            phone.Do("grant");
            phone.Do("tap notification_button");
            Assert.Contains("[entry 1: 10]", phone.Do("toggle 1"));
            Assert.Contains("[button: OK] (disabled)", phone.Do("type 1 3"));
            Assert.DoesNotContain("(disabled)", phone.Do("toggle 1"));
            phone.Do("toggle 1");
            Assert.Contains("[button: OK] (disabled)", phone.Do("type 1"));
            string screen = phone.Do("type 1 120");
            Assert.Contains("[entry 1: 90]", screen);
            Assert.DoesNotContain("(disabled)", screen);
            phone.Do("tap OK");
            Assert.Contains("[entry 1: 90]", phone.Do("tap notification_button"));
        }

        [Fact]
        public void UnitAndLanguageAreKeptAcrossARestartAndGermanShows()
        {
            string home;
            // The using block must end before the second session starts, because Dispose quits the
            // app, and that is what writes the settings into the home folder.
            using (var phone = new PhoneSession())
            {
                home = phone.Home;
                phone.Do("grant");
                phone.Do("tap notification_button");
                phone.Do("pick 1 Kilogram");
                phone.Do("pick 2 German");
                phone.Do("tap OK");
                Assert.Contains("Allgemeine Einstellungen", phone.Do("tap notification_button"));
            }
            // This is the same home folder in a new process, so only saved settings can make the
            // German title and both picks show.
            using var again = new PhoneSession(home);
            again.Do("grant");
            string screen = again.Do("tap notification_button");
            Assert.Contains("Allgemeine Einstellungen", screen);
            Assert.Contains("[picker 1: Kilogram [Kg]]", screen);
            Assert.Contains("[picker 2: German]", screen);
        }

        [Fact]
        public void DistributorInfoIsKeptAfterSleepAndRestartAndItsTapsOpenLinks()
        {
            string home;
            using (var phone = new PhoneSession())
            {
                home = phone.Home;
                phone.Do("grant");
                phone.Do("tap distributor_button");
                phone.Do("type 1 Gas Shop");
                phone.Do("type 2 Main Street 1");
                phone.Do("type 3 shop@example.com");
                phone.Do("type 4 0123");
                phone.Do("tap OK");
                // Home then open sends the app to sleep and back, checking that the info survives
                // a resume as well as the restart below.
                phone.Do("home");
                phone.Do("open");
                Assert.Contains("[entry 3: shop@example.com]", phone.Do("tap distributor_button"));
            }
            using var again = new PhoneSession(home);
            again.Do("grant");
            Assert.Contains("[entry 1: Gas Shop]", again.Do("tap distributor_button"));
            // Each tap opens a link built from an entry: the email as mailto, the phone as tel,
            // and the address as a geo query with spaces turned into plus signs.
            Assert.Contains("! opened: mailto:shop@example.com", again.Do("tap email"));
            Assert.Contains("! opened: tel:0123", again.Do("tap phone"));
            Assert.Contains("! opened: geo:0,0?q=Main+Street+1", again.Do("tap address"));
        }

        [Fact]
        public void SleepStopsTheScanAndResumeScansAgain()
        {
            using var phone = new PhoneSession();
            phone.Do("grant");
            Assert.Contains("(the app is in the background)", phone.Do("home"));
            string screen = phone.Do("open");
            Assert.Contains("[page ScannerPage]", screen);
            Assert.Contains("(refreshing)", screen);
        }

        [Fact]
        public void BackClosesTheTopPopupFirst()
        {
            using var phone = new PhoneSession();
            phone.Do("grant");
            phone.Do("tap distributor_button");
            // The first back closes the distributor popup and leaves the scanner showing; only the
            // second back leaves the app.
            string screen = phone.Do("back");
            Assert.DoesNotContain("[popup", screen);
            Assert.Contains("[page ScannerPage]", screen);
            Assert.Contains("[home screen]", phone.Do("back"));
        }

        [Fact]
        public void RenderersAreMadeForTheElementsShownAndTheirHooksRun()
        {
            var entry = new PasswordEntry();
            var scroll = new NoBounceScrollView();
            // Rendering a page that holds both elements makes their renderers through the
            // ExportRenderer registrations the fixture added, with no Android context.
            Platform.CreateRendererWithContext(new ContentPage { Content = new StackLayout { Children = { entry, scroll } } }, null);
            var control = ((PasswordEntryrender)Platform.GetRenderer(entry)).Control;
            // The password entry's control is expected to have no background, zero padding and a
            // numeric input class.
            Assert.Null(control.Background);
            Assert.Equal(new[] { 0, 0, 0, 0 }, control.Padding);
            Assert.True(control.InputType.HasFlag(Android.Text.InputTypes.ClassNumber));
            Assert.Same(scroll, ((NoBounceScrollViewRenderer)Platform.GetRenderer(scroll)).Element);
        }

        [Fact]
        public void SelectedRowBoundAgainStillGetsItsOwnBackgroundBackWhenDeselected()
        {
            // The Android list marks the cell it selects with this attached property and clears it on the one it leaves.
            var isSelected = BindableProperty.CreateAttached("IsSelected", typeof(bool), typeof(Cell), false);
            var cell = new ExtendedViewCell { SelectedBackgroundColor = Color.FromHex("#669900"), View = new Label() };
            var renderer = new ExtendedViewCellRenderer();
            // With no existing view passed, GetCell makes a new one; its background is kept so it
            // can be compared after deselection.
            var view = renderer.GetCell(cell, null, null, null);
            var unselected = view.Background;
            cell.SetValue(isSelected, true);
            // The hex colour gains a full alpha byte, FF, when read back from the drawable.
            Assert.Equal("#FF669900", ((Android.Graphics.Drawables.ColorDrawable)view.Background).Color.ToString());
            // Passing the same view back binds the cell again onto a reused view, the case in
            // which the original background could be lost.
            renderer.GetCell(cell, view, null, null);
            cell.SetValue(isSelected, false);
            Assert.Same(unselected, view.Background);
        }
    }
}
