// Stands in for Xamarin.Forms' Android IPlatformServices: the main thread (AndroidHost's
// looper), timers and the animation ticker on it, the default font size, native sizes for
// layout and opening links.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AndroidHost;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired
        {
            get { return !MainThread.IsMainThread; }
        }

        public string RuntimePlatform
        {
            get { return Device.Android; }
        }

        public OSAppTheme RequestedTheme
        {
            get { return OSAppTheme.Light; }
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            MainThread.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new LooperTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            var hex = new StringBuilder();
            foreach (byte b in MD5.HashData(Encoding.UTF8.GetBytes(input)))
                hex.Append(b.ToString("x2"));
            return hex.ToString();
        }

        /// <summary>
        /// Android's default text size: the app names no font size, so only the default (the
        /// size of text without a FontSize) is asked for.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            return 14;
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return new HttpClient().GetStreamAsync(uri, cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException("The Android host has no isolated storage.");
        }

        public void OpenUriAction(Uri uri)
        {
            lock (Phone.OpenedUris)
                Phone.OpenedUris.Add(uri.ToString());
            Screen.Print("OPEN URI " + uri);
        }

        /// <summary>
        /// Runs the callback on the main thread every interval (counted from the end of the
        /// previous run) while it returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainThread.Post(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }));
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication()
        {
            Console.Error.WriteLine("Platform doesn't implement QuitApp");
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(100, 40));
        }
    }

    /// <summary>
    /// The animation clock: about 60 frames a second, each frame run on the main thread.
    /// </summary>
    internal class LooperTicker : Ticker
    {
        private Timer timer;

        protected override void EnableTimer()
        {
            timer = new Timer(_ => MainThread.Post(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    internal class AndroidDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize
        {
            get { return new Size(1080, 1920); }
        }

        public override Size ScaledScreenSize
        {
            get { return new Size(360, 640); }
        }

        public override double ScalingFactor
        {
            get { return 3; }
        }
    }

    internal class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }
}
