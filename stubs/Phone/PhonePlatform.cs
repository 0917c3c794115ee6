// Part of the phone stand-in (see Phone.cs): Xamarin.Forms' platform services. One main thread
// runs queued work in order and is the SynchronizationContext that awaits come back to.
// Animations jump to their end; nothing is measured or drawn.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    class PhonePlatform : SynchronizationContext, IPlatformServices, ISystemResourcesProvider
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread mainThread;
        readonly Stopwatch sinceLastWork = Stopwatch.StartNew();
        int queued;

        public PhonePlatform()
        {
            mainThread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("app error: " + e);
                    }
                    sinceLastWork.Restart();
                    Interlocked.Decrement(ref queued);
                }
            }) { IsBackground = true };
            mainThread.Start();
        }

        public bool IsInvokeRequired => Thread.CurrentThread != mainThread;

        public void BeginInvokeOnMainThread(Action action)
        {
            Interlocked.Increment(ref queued);
            queue.Add(action);
        }

        public override void Post(SendOrPostCallback callback, object state) => BeginInvokeOnMainThread(() => callback(state));

        public override void Send(SendOrPostCallback callback, object state) => Run(() => callback(state));

        /// <summary>Runs the function on the main thread and waits for its result.</summary>
        public T Run<T>(Func<T> function)
        {
            if (!IsInvokeRequired)
                return function();
            var done = new TaskCompletionSource<T>();
            BeginInvokeOnMainThread(() =>
            {
                try
                {
                    done.SetResult(function());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public void Run(Action action) => Run(() => { action(); return 0; });

        /// <summary>Waits until the main thread has had nothing to do for a short while.</summary>
        public void WaitQuiet()
        {
            while (queued > 0 || sinceLastWork.ElapsedMilliseconds < 500)
                Thread.Sleep(20);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback) =>
            Task.Delay(interval).ContinueWith(_ => BeginInvokeOnMainThread(() =>
            {
                if (callback())
                    StartTimer(interval, callback);
            }));

        public Ticker CreateTicker() => new StillTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            new double[] { 14, 10, 12, 16, 20, 14, 24, 22, 18, 12 }[(int)size];

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Always Light here, whereas a real device reports its current system theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        /// <summary>
        /// Hashing, streams from URIs, isolated storage, opening URIs, quitting and native sizing
        /// all throw NotSupportedException here, where a real platform carries them out.
        /// </summary>
        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        public void QuitApplication() => throw new NotSupportedException();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();

        class StillTicker : Ticker
        {
            public override bool SystemEnabled => false;

            /// <summary>
            /// Both timer hooks do nothing, so no frame callbacks ever reach the animation manager.
            /// </summary>
            protected override void EnableTimer()
            {
            }

            protected override void DisableTimer()
            {
            }
        }
    }
}
