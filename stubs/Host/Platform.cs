// Stand-in for Xamarin.Forms' Android platform services (what Forms.Init sets up on a phone): the main
// thread, timers, the animation ticker, named sizes, the screen, system styles and Application.Properties
// (the app loads no pictures from the web and keeps nothing in isolated storage).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    /// <summary>Xamarin.Forms' platform services, run on the phone's main loop.</summary>
    public sealed class PhonePlatform : IPlatformServices
    {
        readonly MainLoop loop;
        readonly Action quit;

        public PhonePlatform(MainLoop loop, Action quit) { this.loop = loop; this.quit = quit; }

        public bool IsInvokeRequired => !loop.IsLoopThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always light, where Xamarin.Forms on Android follows the phone's night-mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(action);
        public Ticker CreateTicker() => new LoopTicker(loop);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Subtitle: return 18;
                case NamedSize.Header: return 22;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Throws, where the Android services download the stream over HTTP.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        /// <summary>
        /// Throws, where Android returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        /// <summary>
        /// Does nothing, where Android opens the URI in another app such as the browser.
        /// </summary>
        public void OpenUriAction(Uri uri) { }
        public void QuitApplication() => quit?.Invoke();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick() { if (callback()) loop.PostAfter(interval, Tick); }
            loop.PostAfter(interval, Tick);
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // A guess from the text's length, where Android measures the native view: 8 units a
            // character, at least 40 wide, 20 high, so a 10-character label asks for 80 by 20.
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? "";
            var size = new Size(Math.Max(40, text.Length * 8), 20);
            return new SizeRequest(size, size);
        }
    }

    /// <summary>The screen: a phone held upright, or a tablet lying down.</summary>
    public sealed class PhoneInfo : DeviceInfo
    {
        readonly bool tablet;
        public PhoneInfo(bool tablet) { this.tablet = tablet; CurrentOrientation = tablet ? DeviceOrientation.Landscape : DeviceOrientation.Portrait; }
        /// <summary>
        /// Fixed screens, where Android reads the real display; the phone's 1080 by 2340 pixels at
        /// scale 2.75 give about 392.7 by 850.9.
        /// </summary>
        public override Size PixelScreenSize => tablet ? new Size(2560, 1600) : new Size(1080, 2340);
        public override double ScalingFactor => tablet ? 2 : 2.75;
        public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);
    }

    /// <summary>Animation ticker: steps animations on the main loop, a second at a time, so they end at once.</summary>
    sealed class LoopTicker : Ticker
    {
        readonly MainLoop loop;
        bool enabled;
        public LoopTicker(MainLoop loop) { this.loop = loop; }
        protected override void EnableTimer() { enabled = true; loop.Post(Tick); }
        protected override void DisableTimer() => enabled = false;
        void Tick() { if (!enabled) return; SendSignals(1000); if (enabled) loop.PostAfter(TimeSpan.FromMilliseconds(16), Tick); }
    }

    /// <summary>The system styles that Device.Styles refers to.</summary>
    public sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            void Add(string key, double size)
            {
                var style = new Style(typeof(Label));
                style.Setters.Add(Label.FontSizeProperty, size);
                dictionary[key] = style;
            }
            Add(Device.Styles.TitleStyleKey, 24);
            Add(Device.Styles.SubtitleStyleKey, 18);
            Add(Device.Styles.BodyStyleKey, 14);
            Add(Device.Styles.CaptionStyleKey, 12);
            Add(Device.Styles.ListItemTextStyleKey, 16);
            Add(Device.Styles.ListItemDetailTextStyleKey, 14);
            return dictionary;
        }
    }

    /// <summary>Keeps Application.Properties in the profile folder, as Android keeps them in the app's files.</summary>
    public sealed class PropertiesFile : IDeserializer
    {
        static string FilePath => Path.Combine(Phone.AppDataFolder, "PropertyStore.forms");
        static DataContractSerializer Serializer => new DataContractSerializer(typeof(Dictionary<string, object>));

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> result = null;
            try
            {
                if (File.Exists(FilePath))
                    using (var stream = File.OpenRead(FilePath))
                        result = (IDictionary<string, object>)Serializer.ReadObject(stream);
            }
            catch (Exception) { }
            return Task.FromResult(result ?? new Dictionary<string, object>());
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Phone.AppDataFolder);
            using (var stream = File.Create(FilePath))
                Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            return Task.CompletedTask;
        }
    }
}
