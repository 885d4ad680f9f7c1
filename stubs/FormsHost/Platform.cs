// Stands in for the phone platform under Xamarin.Forms (what its Android backend gives Forms):
// platform services, device info, system resources and Application.Properties storage, answered on
// this machine with no screen. One main-thread queue, timers and an animation ticker are pumped by Host.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    public static class Platform
    {
        static bool _ready;
        internal static readonly MainLoop Loop = new MainLoop();

        /// <summary>APPCLIENT_HOME, else ~/.appclient; created if missing.</summary>
        public static string HomeFolder
        {
            get
            {
                var home = Environment.GetEnvironmentVariable("APPCLIENT_HOME");
                if (string.IsNullOrEmpty(home))
                    home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".appclient");
                Directory.CreateDirectory(home);
                return home;
            }
        }

        /// <summary>Sets Forms up on this thread, which becomes the main (UI) thread; drops queued work and timers of an earlier app.</summary>
        public static void Init()
        {
            Setup();
            Loop.Clear();
        }

        internal static void Setup()
        {
            Loop.BindToCurrentThread();
            if (_ready) return;
            _ready = true;
            Device.PlatformServices = new Services();
            Device.Info = new Info();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesStore>();
        }

        internal static void Print(string line) =>
            MessagingCenter.Send<object, string>(new object(), Host.PrintMessage, line);
    }

    /// <summary>The main thread's queue: BeginInvokeOnMainThread, posted continuations, timers and the ticker.</summary>
    internal sealed class MainLoop : SynchronizationContext
    {
        readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();
        readonly AutoResetEvent _signal = new AutoResetEvent(false);
        readonly List<(DateTime Due, TimeSpan Every, Func<bool> Callback)> _timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        internal Thread Thread;
        internal HostTicker Ticker;
        internal Action<Exception> Crashed = e => Console.Error.WriteLine(e);

        public void BindToCurrentThread() { Thread = Thread.CurrentThread; SetSynchronizationContext(this); }
        public void Enqueue(Action action) { _queue.Enqueue(action); _signal.Set(); }
        public void Wake() => _signal.Set();
        public void Clear() { while (_queue.TryDequeue(out _)) { } lock (_timers) _timers.Clear(); }
        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));
        public override SynchronizationContext CreateCopy() => this;

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Enqueue(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }

        public void StartTimer(TimeSpan every, Func<bool> callback)
        {
            lock (_timers) _timers.Add((DateTime.UtcNow + every, every, callback));
            _signal.Set();
        }

        /// <summary>Runs what is due now; false if there was nothing to do.</summary>
        public bool RunOnce()
        {
            bool any = false;
            for (int n = _queue.Count; n > 0 && _queue.TryDequeue(out var action); n--) { any = true; Safe(action); }
            List<(DateTime Due, TimeSpan Every, Func<bool> Callback)> due;
            var now = DateTime.UtcNow;
            lock (_timers) { due = _timers.Where(t => t.Due <= now).ToList(); _timers.RemoveAll(t => t.Due <= now); }
            foreach (var t in due)
            {
                any = true;
                bool again = false;
                Safe(() => again = t.Callback());
                if (again) lock (_timers) _timers.Add((DateTime.UtcNow + t.Every, t.Every, t.Callback));
            }
            if (Animating && now - _lastTick >= TimeSpan.FromMilliseconds(16)) { _lastTick = now; any = true; Safe(Ticker.Tick); }
            return any;
        }

        DateTime _lastTick;
        public bool Animating => Ticker != null && Ticker.Running;
        public void Wait(int ms) => _signal.WaitOne(Animating ? Math.Min(ms, 5) : ms);

        void Safe(Action action)
        {
            try { action(); } catch (Exception e) { Crashed(e); }
        }
    }

    /// <summary>Animation frames (TranslateTo, FadeTo…) come from the host's pump.</summary>
    internal sealed class HostTicker : Ticker
    {
        public bool Running;
        protected override void EnableTimer() { Running = true; Platform.Loop.Wake(); }
        protected override void DisableTimer() => Running = false;
        public void Tick() => SendSignals(-1);
    }

    internal sealed class Services : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();
        // False on the main thread (the one Host pumps); other threads must go through BeginInvokeOnMainThread.
        public bool IsInvokeRequired => Thread.CurrentThread != Platform.Loop.Thread;
        /// <summary>
        /// Always Light here, whereas Android's backend reports the light or dark theme the device
        /// is set to.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;
        public void BeginInvokeOnMainThread(Action action) => Platform.Loop.Enqueue(action);
        public Ticker CreateTicker() => Platform.Loop.Ticker ??= new HostTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        /// <summary>
        /// Every name gives Color.Default here, whereas Android's backend looks up its named
        /// platform colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new Storage(Path.Combine(Platform.HomeFolder, "isolated"));
        /// <summary>
        /// Only prints a line for the host to show, whereas on Android the URI is handed to the
        /// system to open, as in a browser.
        /// </summary>
        public void OpenUriAction(Uri uri) => Platform.Print("~~ open " + uri);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => Platform.Loop.StartTimer(interval, callback);
        /// <summary>
        /// Only raises the running host's Quitting flag (nothing when no host is current), whereas
        /// Android's backend finishes the app's activity.
        /// </summary>
        public void QuitApplication() { if (Host.Current != null) Host.Current.Quitting = true; }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Medium => 16, NamedSize.Large => 20,
            NamedSize.Body => 14, NamedSize.Header => 18, NamedSize.Title => 22, NamedSize.Subtitle => 16,
            NamedSize.Caption => 12, _ => 14,
        };

        // A text is 8 units a character and 20 a line, wrapped at the width offered; anything else 40 x 40.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Unlike Android, which measures the native control with its real font and padding,
            // size here comes only from character count: "Hello world" offered width 50 is 88
            // wide, so ceil(88/50) = 2 lines, giving 50 x 40.
            string text = view switch { Label l => l.Text, Button b => b.Text, InputView i => i.Text ?? i.Placeholder, _ => null };
            if (text == null) return new SizeRequest(new Size(Math.Min(40, widthConstraint), Math.Min(40, heightConstraint)));
            double width = Math.Max(8, text.Length * 8), lines = 1;
            if (width > widthConstraint) { lines = Math.Ceiling(width / widthConstraint); width = widthConstraint; }
            return new SizeRequest(new Size(width, 20 * lines));
        }
    }

    internal sealed class Info : DeviceInfo
    {
        /// <summary>
        /// Fixed phone metrics, whereas a device reports its own display size and density.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    internal sealed class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Empty here, whereas Android's provider fills it with the Device.Styles entries such as
        /// BodyStyle and TitleStyle, so DynamicResource lookups of those keys find nothing.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties, kept in a file under APPCLIENT_HOME.</summary>
    internal sealed class PropertiesStore : IDeserializer
    {
        static string FilePath => Path.Combine(Platform.HomeFolder, "PropertyStore.forms");
        static DataContractSerializer Serializer => new DataContractSerializer(typeof(Dictionary<string, object>));

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> result = new Dictionary<string, object>();
            if (File.Exists(FilePath))
                using (var stream = File.OpenRead(FilePath))
                    try { result = (Dictionary<string, object>)Serializer.ReadObject(stream); } catch (SerializationException) { }
            return Task.FromResult(result);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            using (var stream = File.Create(FilePath))
                Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            return Task.CompletedTask;
        }
    }

    /// <summary>The app's private storage (image cache of ImageSource.FromUri) as a folder under APPCLIENT_HOME.</summary>
    internal sealed class Storage : IIsolatedStorageFile
    {
        readonly string _root;
        public Storage(string root) { _root = root; Directory.CreateDirectory(root); }
        string Full(string path) => Path.Combine(_root, path);
        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
