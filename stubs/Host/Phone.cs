// Stand-in for the phone (the platform's host program and renderer, not rebuilt): it runs the
// main thread's loop, creates the app from MauiProgram.CreateMauiApp() as a platform does, shows
// alerts, and turns the top page into text and typed commands into taps.
using System.Collections.Concurrent;
using System.Text;
using DalriRio;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;

namespace Host;

public class Phone
{
    const string AlertKey = "Microsoft.Maui.Controls.DisplayAlert";
    readonly MainLoop loop = new();
    readonly Queue<AlertArguments> alerts = new();
    Window window = null!;
    Shell shell = null!;

    /// <summary>Creates the app, its window and its first page, which starts the scan.</summary>
    public void Start()
    {
        DispatcherProvider.SetCurrent(loop);
        loop.Enter();
        DependencyService.RegisterSingleton<IFontNamedSizeService>(new FontSizes());
        var mauiApp = MauiProgram.CreateMauiApp();
        var context = new MauiContext(new PhoneServices(mauiApp.Services, (page, args) =>
        {
            alerts.Enqueue(args);
            return args.Result.Task;
        }));
        var app = (Application)mauiApp.Services.GetRequiredService<IApplication>();
        // A page only sends its alerts once the platform has taken it up.
        app.PageAppearing += (_, page) => page.IsPlatformEnabled = true;
        Attach(app, new ElementStub(), context);
        window = (Window)((IApplication)app).CreateWindow(null);
        Attach(window, new ElementStub(), context);
        shell = (Shell)window.Page!;
        Attach(shell, new ViewStub(), context);
        ((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
        loop.RunFor(TimeSpan.Zero);
    }

    static void Attach(Element element, IElementHandler handler, IMauiContext context)
    {
        handler.SetMauiContext(context);
        element.Handler = handler;
    }

    public Page TopPage => window.Navigation.ModalStack.LastOrDefault() ?? shell.CurrentPage;

    public void RunFor(double seconds) => loop.RunFor(TimeSpan.FromSeconds(seconds));

    /// <summary>Taps the visible button with that text; false when there is none.</summary>
    public bool Tap(string text) => Act(Visible().OfType<Button>().FirstOrDefault(b => b.Text == text), b => b.SendClicked());

    /// <summary>Taps list item n (from 1) of the visible list; false when there is none.</summary>
    public bool Pick(int n) => Act(Visible().OfType<ListView>().FirstOrDefault(l => n >= 1 && n <= l.TemplatedItems.Count), l => l.NotifyRowTapped(n - 1, null));

    /// <summary>Types the text into visible entry n (from 1); false when there is none.</summary>
    public bool Type(int n, string text) => Act(Visible().OfType<Entry>().ElementAtOrDefault(n - 1), e => e.Text = text);

    /// <summary>Answers the open alert; false when none is open.</summary>
    public bool Answer()
    {
        if (!alerts.TryDequeue(out var alert)) return false;
        loop.Enter();
        alert.SetResult(true);
        loop.RunFor(TimeSpan.Zero);
        return true;
    }

    public AlertArguments? Alert => alerts.TryPeek(out var alert) ? alert : null;

    // While an alert is open it takes every touch, as on a phone.
    bool Act<T>(T? view, Action<T> act) where T : class
    {
        if (view == null || Alert != null) return false;
        loop.Enter();
        act(view);
        loop.RunFor(TimeSpan.Zero);
        return true;
    }

    /// <summary>The visible views of the top page, in the order of its tree.</summary>
    public IEnumerable<Element> Visible() => Visible(TopPage);

    static IEnumerable<Element> Visible(Element element)
    {
        if (element is VisualElement { IsVisible: false }) yield break;
        yield return element;
        if (element is ListView) yield break;
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            foreach (var view in Visible(child)) yield return view;
    }

    public string Screen()
    {
        var screen = new StringBuilder($"== {TopPage.Title} ==\n");
        int entries = 0;
        foreach (var view in Visible())
        {
            switch (view)
            {
                case Label label: screen.AppendLine(label.Text); break;
                case Button button: screen.AppendLine($"[{button.Text}]"); break;
                case Entry entry: screen.AppendLine($"<{++entries}: {entry.Text}>"); break;
                case ActivityIndicator { IsRunning: true }: screen.AppendLine("(busy)"); break;
                case WebView web: screen.AppendLine($"web: {(web.Source as UrlWebViewSource)?.Url}"); break;
                case ListView list:
                    for (int i = 0; i < list.TemplatedItems.Count; i++)
                        screen.AppendLine($"{i + 1}. {(list.TemplatedItems[i] as TextCell)?.Text}");
                    break;
            }
        }
        if (Alert is { } alert) screen.AppendLine($"!! {alert.Title}: {alert.Message} [{alert.Cancel}]");
        return screen.ToString();
    }

    /// <summary>
    /// The main thread: the thread that drives the phone, and a queue that RunFor works through;
    /// the sync context posts to it.
    /// </summary>
    class MainLoop : SynchronizationContext, IDispatcher, IDispatcherProvider
    {
        readonly BlockingCollection<Action> queue = new();
        Thread thread = Thread.CurrentThread;

        public void Enter()
        {
            thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
        }

        public bool IsDispatchRequired => Thread.CurrentThread != thread;
        public bool Dispatch(Action action) { queue.Add(action); return true; }
        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Dispatch(action));
            return true;
        }
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException("no timers on this host");
        public IDispatcher GetForCurrentThread() => this;
        public override void Post(SendOrPostCallback callback, object? state) => Dispatch(() => callback(state));

        /// <summary>Runs what is queued, and what arrives, until the time is up.</summary>
        public void RunFor(TimeSpan time)
        {
            Enter();
            var end = DateTime.UtcNow + time;
            do
            {
                var left = end - DateTime.UtcNow;
                if (!queue.TryTake(out var action, left > TimeSpan.Zero ? left : TimeSpan.Zero)) continue;
                try { action(); }
                catch (Exception ex) { Console.Error.WriteLine($"unhandled: {ex}"); }
            } while (DateTime.UtcNow < end || queue.Count > 0);
        }
    }

    /// <summary>The app's services, with the alert that this host shows.</summary>
    class PhoneServices(IServiceProvider app, Func<Page, AlertArguments, Task<bool>> alert) : IKeyedServiceProvider
    {
        public object? GetService(Type type) => app.GetService(type);
        public object? GetKeyedService(Type type, object? key) =>
            key is AlertKey ? alert : ((IKeyedServiceProvider)app).GetKeyedService(type, key);
        public object GetRequiredKeyedService(Type type, object? key) =>
            GetKeyedService(type, key) ?? throw new InvalidOperationException($"no service {type} under {key}");
    }

    class ElementStub() : ElementHandler<IElement, object>(new PropertyMapper<IElement>())
    {
        protected override object CreatePlatformElement() => new();
    }

    class ViewStub() : ViewHandler<IView, object>(new PropertyMapper<IView>())
    {
        protected override object CreatePlatformView() => new();
    }

    class FontSizes : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 22, _ => 16,
        };
    }
}
