// Drives the app as a person does on the phone: it starts the real App on the platform stand-in, shows
// its pages, catches its alerts, and finds, taps and writes into views. The text screen and the tests use it.
using System.Diagnostics.Tracing;
using System.Net;
using System.Reflection;
using IdeasApp;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public sealed class Driver : IDisposable
    {
        static readonly HttpWatch Http = new HttpWatch();
        readonly Platform platform;

        public App App { get; }
        public List<AlertArguments> Alerts { get; } = new List<AlertArguments>();
        public event Action<AlertArguments> AlertRaised;

        Driver()
        {
            platform = Platform.Init();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, alert) =>
            {
                Alerts.Add(alert);
                AlertRaised?.Invoke(alert);
            });
            App = new App();
        }

        // Starts the app with the phone's proxy setting (PHONE_PROXY), as the phone would.
        public static Driver Start()
        {
            HttpClient.DefaultProxy = new WebProxy(Environment.GetEnvironmentVariable("PHONE_PROXY") ?? "http://127.0.0.1:4567");
            var driver = new Driver();
            driver.App.SendStart();
            driver.Show(driver.App.MainPage);
            driver.Settle();
            return driver;
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
        }

        public Page CurrentPage => ((NavigationPage)App.MainPage).CurrentPage;

        void Show(Page page)
        {
            page.IsPlatformEnabled = true;
            if (page is NavigationPage navigation)
            {
                navigation.PropertyChanging += (_, e) => { if (e.PropertyName == "CurrentPage") navigation.CurrentPage?.SendDisappearing(); };
                navigation.PropertyChanged += (_, e) => { if (e.PropertyName == "CurrentPage") Show(navigation.CurrentPage); };
                navigation.CurrentPage.IsPlatformEnabled = true;
            }
            page.SendAppearing();
        }

        // Runs the main loop until an alert waits, or until for a while nothing but timer ticks has run on it,
        // no work waits for the thread pool and no request is on its way.
        public void Settle(int timeoutMs = 30000)
        {
            long quietSince = Environment.TickCount64, deadline = quietSince + timeoutMs;
            while (Environment.TickCount64 < deadline)
            {
                platform.RunPending();
                if (Alerts.Count > 0)
                    return;
                if (ThreadPool.PendingWorkItemCount > 0)
                    quietSince = Environment.TickCount64;
                quietSince = Math.Max(quietSince, Math.Max(platform.LastActivity, Http.LastChange));
                if (Http.InFlight == 0 && Environment.TickCount64 - quietSince > 250)
                    return;
                Thread.Sleep(5);
            }
        }

        // The visible views of the current page, in tree order.
        public IEnumerable<Element> VisibleViews()
        {
            return Visible(CurrentPage);
        }

        static IEnumerable<Element> Visible(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var descendant in Visible(child))
                    yield return descendant;
        }

        // The x:Name of a view of the current page, or null.
        public string NameOf(Element element)
        {
            return CurrentPage.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .FirstOrDefault(f => typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(CurrentPage) == element)?.Name;
        }

        // A visible view of the current page by x:Name, or a button by its text.
        public T Find<T>(string nameOrText) where T : Element
        {
            return VisibleViews().OfType<T>().FirstOrDefault(v => NameOf(v) == nameOrText || (v as Button)?.Text == nameOrText);
        }

        public bool Tap(string nameOrText)
        {
            var button = Find<Button>(nameOrText);
            if (button != null)
                ((IButtonController)button).SendClicked();
            else
            {
                var item = CurrentPage.ToolbarItems.FirstOrDefault(t => t.Text == nameOrText);
                if (item == null)
                    return false;
                ((IMenuItemController)item).Activate();
            }
            Settle();
            return true;
        }

        public bool Write(string name, string text)
        {
            var input = Find<InputView>(name);
            if (input == null)
                return false;
            ((IElementController)input).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            input.Text = text;
            ((IElementController)input).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            Settle();
            return true;
        }

        // A Switch by x:Name, or by its place among the visible switches.
        public bool Toggle(string nameOrPosition)
        {
            var switches = VisibleViews().OfType<Xamarin.Forms.Switch>().ToList();
            var toggle = switches.FirstOrDefault(s => NameOf(s) == nameOrPosition)
                ?? (int.TryParse(nameOrPosition, out int i) && i >= 0 && i < switches.Count ? switches[i] : null);
            if (toggle == null)
                return false;
            toggle.IsToggled = !toggle.IsToggled;
            Settle();
            return true;
        }

        public bool Pick(int row)
        {
            var list = VisibleViews().OfType<ListView>().FirstOrDefault();
            if (list == null || row < 0 || row >= Rows(list).Count)
                return false;
            ((IListViewController)list).NotifyRowTapped(row, null);
            Settle();
            return true;
        }

        public static List<string> Rows(ListView list)
        {
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            return Enumerable.Range(0, cells.Count).Select(i => cells[i] is TextCell cell ? cell.Text : cells.ListProxy[i]?.ToString()).ToList();
        }

        // The hardware back button; false when the app would close.
        public bool Back()
        {
            bool handled = App.MainPage.SendBackButtonPressed();
            Settle();
            return handled;
        }

        // Answers the alert that waits: true for its accept button, false for its cancel button.
        public bool Answer(bool accept)
        {
            if (Alerts.Count == 0)
                return false;
            var alert = Alerts[0];
            Alerts.RemoveAt(0);
            alert.SetResult(accept);
            Settle();
            return true;
        }

        // Counts the requests on their way, from HttpClient's own events: a request ends once its answer is read.
        sealed class HttpWatch : EventListener
        {
            int inFlight;
            long lastChange;
            public int InFlight => Volatile.Read(ref inFlight);
            public long LastChange => Interlocked.Read(ref lastChange);

            protected override void OnEventSourceCreated(EventSource source)
            {
                if (source.Name == "System.Net.Http")
                    EnableEvents(source, EventLevel.Informational);
            }

            protected override void OnEventWritten(EventWrittenEventArgs e)
            {
                if (e.EventName == "RequestStart")
                    Interlocked.Increment(ref inFlight);
                else if (e.EventName == "RequestStop")
                    Interlocked.Decrement(ref inFlight);
                Interlocked.Exchange(ref lastChange, Environment.TickCount64);
            }
        }
    }
}
