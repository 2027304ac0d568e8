// Stand-in for the phone: plays Xamarin.Forms' platform (no renderer), runs the app on one main
// thread and shows the page on top as text. Commands, one a line on standard input:
//   tap NAME, type NAME TEXT, scan TEXT (\n for a line break), back, resume, quit
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using GoogleVisionBarCodeScanner;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class Phone : SynchronizationContext, IPlatformServices, ISystemResourcesProvider
    {
        static readonly object alerts = new object();
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread mainThread;
        int pending, running;
        Exception failure;
        Page shownRoot;

        public Application App { get; private set; }

        static Phone()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(alerts, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"Alert {alert.Title}: {alert.Message} [{alert.Cancel}]");
                alert.SetResult(false);
            });
        }

        public static void Main()
        {
            var phone = new Phone();
            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                try { phone.Command(line); }
                catch (Exception e) { Console.WriteLine("Error: " + e.Message); }
                Console.Write(phone.Screen());
            }
        }

        /// <summary>Starts the app as the phone's launcher does and waits until it is idle.</summary>
        public Phone()
        {
            mainThread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var work in queue.GetConsumingEnumerable())
                {
                    try { work(); ShowRoot(); }
                    catch (Exception e) { failure = e; }
                    Interlocked.Decrement(ref pending);
                }
            }) { IsBackground = true };
            mainThread.Start();
            Do(() =>
            {
                Device.PlatformServices = this;
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(this);
                App = new cctvsupertool.App();
                App.SendStart();
            });
        }

        /// <summary>Runs an action on the main thread, then waits until the app has nothing left to do.</summary>
        void Do(Action action)
        {
            Post(_ => action(), null);
            if (!SpinWait.SpinUntil(() => pending == 0 && running == 0, TimeSpan.FromSeconds(30)))
                throw new TimeoutException("The app is still busy.");
            var error = Interlocked.Exchange(ref failure, null);
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public void Command(string line)
        {
            var words = line.Split(new[] { ' ' }, 3);
            var name = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "tap": Do(() => Tap(Find(name))); break;
                case "type": Do(() => ((InputView)Find(name)).Text = words.Length > 2 ? words[2] : ""); break;
                case "scan": Do(() => Elements(Top).OfType<CameraView>().First().Detect(line.Substring(5).Replace("\\n", "\n"))); break;
                case "back": Do(Back); break;
                case "resume": Do(() => { App.SendSleep(); App.SendResume(); }); break;
                default: Console.WriteLine("Commands: tap NAME, type NAME TEXT, scan TEXT, back, resume, quit"); break;
            }
        }

        /// <summary>The page on top: the top modal page, else the current page of the main page.</summary>
        public Page Top => App.MainPage.Navigation.ModalStack.LastOrDefault()
            ?? (App.MainPage as IPageContainer<Page>)?.CurrentPage ?? App.MainPage;

        public Element Find(string name) => Top.FindByName<Element>(name)
            ?? throw new ArgumentException($"No {name} on {Top.GetType().Name}");

        public string Screen()
        {
            var screen = new StringWriter();
            screen.WriteLine("== " + Top.GetType().Name);
            foreach (var element in Elements(Top))
            {
                var text = element is Label label ? label.Text : element is Button button ? button.Text : element is InputView input ? input.Text ?? ""
                    : element is Image image && image.GestureRecognizers.Any() ? "(image)" : null;
                if (text != null)
                    screen.WriteLine($"{element.GetType().Name}{(element.StyleId == null ? "" : " " + element.StyleId)}: {text}");
            }
            return screen.ToString();
        }

        /// <summary>The element and all that it holds, less what IsVisible hides.</summary>
        static IEnumerable<Element> Elements(Element element) => element is VisualElement visual && !visual.IsVisible
            ? Enumerable.Empty<Element>()
            : new[] { element }.Concat(element.LogicalChildren.SelectMany(Elements));

        static void Tap(Element element)
        {
            if (element is Button button)
                ((IButtonController)button).SendClicked();
            else
                foreach (var tap in ((View)element).GestureRecognizers.OfType<TapGestureRecognizer>())
                    tap.SendTapped((View)element);
        }

        void Back()
        {
            var navigation = App.MainPage.Navigation;
            if (navigation.ModalStack.Count > 0)
                navigation.PopModalAsync();
            else if (navigation.NavigationStack.Count > 1)
                navigation.PopAsync();
        }

        /// <summary>
        /// What the phone's platform does for a new main page: shows the shell's content, or sends
        /// Appearing to another page; the page it replaces gets Disappearing. The page on top is
        /// enabled so that its alerts arrive.
        /// </summary>
        void ShowRoot()
        {
            var root = App?.MainPage;
            if (root == null) return;
            if (root != shownRoot)
            {
                shownRoot?.SendDisappearing();
                shownRoot = root;
                if (root is Shell shell)
                    ((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
                else
                    root.SendAppearing();
                Console.Write(Screen());
            }
            Top.IsPlatformEnabled = true;
        }

        // The main thread: a queue pumped by one thread. Async void handlers count as running.
        public override void Post(SendOrPostCallback callback, object state)
        {
            Interlocked.Increment(ref pending);
            queue.Add(() => callback(state));
        }

        public override void OperationStarted() => Interlocked.Increment(ref running);
        public override void OperationCompleted() => Interlocked.Decrement(ref running);

        public bool IsInvokeRequired => Thread.CurrentThread != mainThread;
        public void BeginInvokeOnMainThread(Action action) => Post(_ => action(), null);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        // Text on this screen has no size: every named size is the same.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Color GetNamedColor(string name) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
    }
}
