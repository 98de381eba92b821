// Stand-in for Xamarin.Forms.Forms.Init of the Android build: Forms' platform services on the phone's main thread,
// the system resources, Application.Properties kept in a file of the Personal folder, and the renderer registrations.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            // Xamarin.Forms on Android picks Tablet or Phone from the screen; this stub always
            // sets Phone.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesDeserializer>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            Platform.Android.Platform.Start();
        }

        class AndroidPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => Looper.MainLooper?.IsCurrentThread == false;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// Xamarin.Forms on Android gives Dark when the system is in night mode; this stub
            /// always gives Light.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Android.App.Application.Post(action);

            public Ticker CreateTicker() => new MainThreadTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            /// <summary>
            /// Xamarin.Forms downloads the URI here; this stub always throws NotSupportedException.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException("the phone has no network");

            /// <summary>
            /// Xamarin.Forms on Android returns the app's isolated storage here; this stub throws
            /// instead.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            /// <summary>
            /// Xamarin.Forms on Android starts a view intent for the URI; this stub only shows the
            /// URI as text.
            /// </summary>
            public void OpenUriAction(Uri uri) => Android.App.SystemUi.Show("opened: " + uri);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => BeginInvokeOnMainThread(() =>
                {
                    if (!callback())
                        timer.Dispose();
                }), null, interval, interval);
            }

            public void QuitApplication()
            {
            }

            /// <summary>
            /// Xamarin.Forms measures the view through its native renderer; this stub always
            /// returns a zero size.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        }

        class MainThreadTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer() => timer = new Timer(_ => Android.App.Application.Post(() => SendSignals()), null, 16, 16);

            protected override void DisableTimer() => timer?.Dispose();
        }

        class AndroidDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(411, 731);
            public override double ScalingFactor => 2.625;
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        // Application.Properties as Android's platform keeps them: one file in the app's Personal folder.
        class PropertiesDeserializer : IDeserializer
        {
            static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PropertyStore.forms");

            static DataContractSerializer Serializer => new DataContractSerializer(typeof(Dictionary<string, object>), new[] { typeof(int), typeof(string) });

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                if (!File.Exists(FilePath))
                    return Task.FromResult<IDictionary<string, object>>(null);
                using (var stream = File.OpenRead(FilePath))
                    return Task.FromResult<IDictionary<string, object>>((Dictionary<string, object>)Serializer.ReadObject(stream));
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                using (var stream = File.Create(FilePath))
                    Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
                return Task.CompletedTask;
            }
        }
    }
}
