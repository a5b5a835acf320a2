// Stand-in of an Android device, in text mode: it launches the app, runs its UI thread, reads its
// resources beside the program, prints each screen and takes typed taps. It is not Android.
using System.Collections.Concurrent;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Google.Android.Material.Navigation;
using Quavivel.Maui.Common.Android.Services;

namespace AndroidDevice;

/// <summary>A dialog on the screen: its buttons by "positive", "negative" or "neutral".</summary>
public class Dialog
{
    public string Title, Message;
    public Dictionary<string, (string Label, EventHandler Click)> Buttons = new();
}

public class Device : IDisposable
{
    static readonly XNamespace AndroidXml = "http://schemas.android.com/apk/res/android", AutoXml = "http://schemas.android.com/apk/res-auto";
    static readonly Dictionary<string, Type> ViewTypes = typeof(View).Assembly.GetTypes()
        .Where(t => t.IsAssignableTo(typeof(View))).ToDictionary(t => t.Name);
    static readonly string Res = Path.Combine(AppContext.BaseDirectory, "Resources");

    internal static Device Current { get; private set; }

    readonly Assembly _app;
    readonly Dictionary<int, string> _names = new();
    readonly Dictionary<string, int> _ids = new();
    readonly Dictionary<string, string> _strings;
    readonly BlockingCollection<Action> _queue = new();
    Thread _ui;
    int _pending, _printed;
    long _lastWork;
    Exception _crash;

    public string DataDir { get; }
    public string PackageName { get; }
    public string VersionName { get; }
    public List<Activity> Activities { get; } = new();
    public Activity Top => Activities.LastOrDefault();
    public Dialog Dialog { get; internal set; }
    /// <summary>What the device showed once: toasts, links opened, shares, interstitials.</summary>
    public List<string> Events { get; } = new();
    /// <summary>Analytics events as Firebase got them: the name, then each parameter as key=value.</summary>
    public List<string> Analytics { get; } = new();
    public PlayStore Store { get; } = new();
    internal ClipboardManager Clipboard { get; } = new();
    internal AnalyticsService AnalyticsService { get; } = new();
    internal InterstitialService InterstitialService { get; } = new();

    public Device(Assembly app, string dataDir = null)
    {
        _app = app;
        Current = this;
        DataDir = dataDir ?? Path.Combine(AppContext.BaseDirectory, "data");
        foreach (var type in app.GetType("_Microsoft.Android.Resource.Designer.ResourceConstant").GetNestedTypes())
            foreach (var field in type.GetFields())
            {
                var name = $"{type.Name.ToLowerInvariant()}/{field.Name}";
                _names[(int)field.GetRawConstantValue()] = name;
                _ids[name] = (int)field.GetRawConstantValue();
            }
        _strings = XElement.Load(Path.Combine(Res, "values", "strings.xml")).Elements("string")
            .ToDictionary(e => (string)e.Attribute("name"), e => e.Value);
        var manifest = XElement.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml"));
        PackageName = (string)manifest.Attribute("package");
        VersionName = (string)manifest.Attribute(AndroidXml + "versionName");
    }

    /// <summary>Creates the [Application] class, then starts the MainLauncher activity.</summary>
    public void Launch()
    {
        _ui = new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { _crash ??= e; Console.Error.WriteLine($"E/Device: {e}"); }
                finally { _lastWork = Environment.TickCount64; Interlocked.Decrement(ref _pending); }
            }
        }) { IsBackground = true, Name = "main" };
        _ui.Start();
        Do(() =>
        {
            var types = _app.GetTypes();
            var app = (Application)Activator.CreateInstance(types.Single(t => t.IsDefined(typeof(ApplicationAttribute))),
                IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            Application.Context = app;
            app.OnCreate();
            Start(types.Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
        });
    }

    public void Dispose() => _queue.CompleteAdding();

    /// <summary>Brings awaits in UI callbacks back to the UI thread.</summary>
    class UiContext(Device device) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback callback, object state) => device.Post(() => callback(state));

        public override SynchronizationContext CreateCopy() => this;
    }

    internal void Post(Action action)
    {
        Interlocked.Increment(ref _pending);
        try { _queue.Add(action); }
        catch (InvalidOperationException) { Interlocked.Decrement(ref _pending); } // the app has ended
    }

    internal void RunOnUiThread(Action action)
    {
        if (Thread.CurrentThread == _ui) action();
        else Post(action);
    }

    /// <summary>Runs the action on the UI thread and waits until the queue has been idle briefly.</summary>
    public void Do(Action action)
    {
        Post(action);
        while (Volatile.Read(ref _pending) > 0 || Environment.TickCount64 - Volatile.Read(ref _lastWork) < 200)
            Thread.Sleep(10);
        if (Interlocked.Exchange(ref _crash, null) is { } crash) throw new InvalidOperationException("the app crashed", crash);
    }

    /// <summary>Pumps the queue until the condition holds, within a few seconds.</summary>
    public void WaitUntil(Func<bool> condition)
    {
        for (var end = Environment.TickCount64 + 5000; !condition(); Thread.Sleep(20))
            if (Environment.TickCount64 > end) throw new TimeoutException("the condition did not hold within 5 s");
        Do(() => { });
    }

    internal void Event(string text)
    {
        lock (Events) Events.Add(text);
        Console.Error.WriteLine($"I/Device: {text}");
    }

    internal void Start(Intent intent)
    {
        var target = intent.Target ?? intent;
        if (target.Component != null) Post(() => Start(target.Component));
        else Event(target.Action == Intent.ActionSend ? $"shared {target.Text}" : $"opened URI {target.Data}");
    }

    void Start(Type type)
    {
        var below = Top;
        below?.Pause();
        var activity = (Activity)Activator.CreateInstance(type);
        Activities.Add(activity);
        activity.Create();
        activity.Resume();
        below?.Stop();
        if (below?.GetType().GetCustomAttribute<ActivityAttribute>().NoHistory == true) Finish(below);
    }

    void Finish(Activity activity)
    {
        activity.Pause();
        activity.Stop();
        activity.Destroy();
        Activities.Remove(activity);
    }

    // Operations: the typed commands, for the example and for tests.
    public T Find<T>(string id) where T : View =>
        Top?.FindViewById<T>(Id(id)) ?? throw new ArgumentException($"no {id} on this screen");

    public void Tap(string id) { var view = Find<View>(id); Do(view.Tap); }

    public void SelectMenu(string id)
    {
        var item = Top.OptionsMenu.FirstOrDefault(i => i.ItemId == Id(id)) ?? throw new ArgumentException($"no menu item {id}");
        var activity = Top;
        Do(() => activity.Select(item));
    }

    public void Navigate(string id)
    {
        var bar = Top?.ContentView.All().OfType<NavigationBarView>().FirstOrDefault() ?? throw new ArgumentException("no navigation bar");
        var item = bar.Menu.FirstOrDefault(i => i.ItemId == Id(id)) ?? throw new ArgumentException($"no navigation item {id}");
        Do(() => bar.Select(item));
    }

    public void Seek(string id, int progress) { var bar = Find<SeekBar>(id); Do(() => bar.Drag(progress)); }

    public void TypeText(string id, string text) { var edit = Find<EditText>(id); Do(() => edit.Text = text); }

    public void ClickItem(string id, int position)
    {
        var list = Find<ListView>(id);
        if (position < 0 || position >= list.Adapter.Count) throw new ArgumentException($"no row {position} in {id}");
        Do(() => list.ClickItem(position));
    }

    public void PressDialog(string which)
    {
        var button = (Dialog ?? throw new ArgumentException("no dialog")).Buttons.GetValueOrDefault(which);
        if (button.Label == null) throw new ArgumentException($"no {which} button");
        Do(() => { Dialog = null; button.Click?.Invoke(null, EventArgs.Empty); });
    }

    public void Back() => Do(() =>
    {
        // Back also drops any dialog and finishes the top activity in the same step, whereas on
        // Android back with a cancelable dialog showing dismisses only the dialog.
        Dialog = null;
        Finish(Top);
        // The activity below resumes only after the top one is destroyed here; Android resumes it
        // before stopping and destroying the top one.
        Top?.Resume();
    });

    /// <summary>Reads commands, one a line, and prints the screen after each, until the app ends.</summary>
    public void Run(TextReader input, TextWriter output)
    {
        Launch();
        output.Write(Screen());
        string line;
        while (Top != null && (line = input.ReadLine()) != null)
        {
            output.WriteLine($"> {line}");
            var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (words[0])
                {
                    case "tap": Tap(words[1]); break;
                    case "menu": SelectMenu(words[1]); break;
                    case "nav": Navigate(words[1]); break;
                    case "seek": Seek(words[1], int.Parse(words[2])); break;
                    case "type": TypeText(words[1], words.Length > 2 ? words[2] : ""); break;
                    case "item": ClickItem(words[1], int.Parse(words[2])); break;
                    case "dialog": PressDialog(words[1]); break;
                    case "back": Back(); break;
                    default: throw new ArgumentException($"unknown command {words[0]}");
                }
            }
            catch (Exception e) { output.WriteLine(e.InnerException?.ToString() ?? e.Message); }
            output.Write(Screen());
        }
    }

    public string Screen()
    {
        var top = Top;
        if (top == null) return "(the app has ended)\n";
        var screen = new StringBuilder($"== {top.GetType().Name}: {(top as AppCompatActivity)?.SupportActionBar?.Title}");
        screen.AppendLine($" | menu: {string.Join(" ", top.OptionsMenu?.Select(i => Name(i.ItemId)) ?? [])}");
        Print(top.ContentView, screen, "");
        if (Dialog is { } dialog)
            screen.AppendLine($"dialog: {dialog.Title} | {dialog.Message} | {string.Join(" ", dialog.Buttons.Select(b => $"[{b.Key}: {b.Value.Label}]"))}");
        lock (Events)
        {
            foreach (var e in Events.Skip(_printed)) screen.AppendLine(e);
            _printed = Events.Count;
        }
        if (Clipboard.PrimaryClip is { } clip) screen.AppendLine($"clipboard: {clip.Text}");
        return screen.ToString();
    }

    void Print(View view, StringBuilder screen, string indent)
    {
        if (view == null || view.Visibility == ViewStates.Gone) return;
        var what = view.Visibility == ViewStates.Invisible ? "invisible" : view.Describe().Trim();
        if (what != "" || (view.Id != 0 && view is not ViewGroup))
            screen.AppendLine($"{indent}{(view.Id != 0 ? $"{Name(view.Id)}: " : "")}{what}");
        if (view.Visibility != ViewStates.Visible) return;
        foreach (var child in (view as ViewGroup)?.Children ?? [])
            Print(child, screen, indent);
        if (view is ListView { Adapter: { } adapter } list)
            for (var i = 0; i < adapter.Count; i++)
                Print(adapter.GetView(i, null, list), screen.AppendLine($"{indent}  row {i}:"), indent + "    ");
    }

    // Resources
    int Id(string name) => _ids.TryGetValue($"id/{name}", out var id) ? id : throw new ArgumentException($"no id {name}");

    internal string Name(int id) => _names.TryGetValue(id, out var name) ? name[(name.IndexOf('/') + 1)..] : $"{id}";

    /// <summary>
    /// A missing string throws KeyNotFoundException here, unlike Android's Resources, which throws
    /// Resources.NotFoundException.
    /// </summary>
    internal string GetString(int id) => _strings[Name(id)];

    string Text(string text) => text?.StartsWith("@string/") == true ? _strings[text[8..]] : text;

    int Ref(XElement element, XName attribute) =>
        element.Attribute(attribute) is { } value ? _ids[value.Value.Replace("@+", "").TrimStart('@')] : 0;

    XElement Load(int id) => XElement.Load(Path.Combine(Res, _names[id] + ".xml"));

    internal View Inflate(int layout) => Build(Load(layout));

    View Build(XElement element)
    {
        // A tag naming no known view type inflates as a plain ViewGroup here, where Android's
        // LayoutInflater throws an InflateException.
        var view = (View)Activator.CreateInstance(ViewTypes.GetValueOrDefault(element.Name.LocalName.Split('.')[^1], typeof(ViewGroup)));
        view.Id = Ref(element, AndroidXml + "id");
        view.Visibility = Enum.Parse<ViewStates>((string)element.Attribute(AndroidXml + "visibility") ?? "visible", true);
        if (view is TextView text) text.Text = Text((string)element.Attribute(AndroidXml + "text"));
        if (view is SeekBar seekBar) seekBar.Max = (int?)element.Attribute(AndroidXml + "max") ?? 100;
        if (view is CompoundButton button) button.Checked = (bool?)element.Attribute(AndroidXml + "checked") ?? false;
        if (view is NavigationBarView bar) bar.Menu = MenuItems(Ref(element, AutoXml + "menu"));
        if (view is ViewGroup group) group.Children.AddRange(element.Elements().Select(Build));
        return view;
    }

    internal List<IMenuItem> MenuItems(int menu) => Load(menu).Elements("item")
        .Select(item => (IMenuItem)new MenuItem(Ref(item, AndroidXml + "id"))).ToList();

    /// <summary>
    /// Preferences are kept as one JSON file of string values per name under DataDir, not as
    /// Android's XML files in shared_prefs; a missing file gives an empty set.
    /// </summary>
    internal Dictionary<string, string> Preferences(string name) =>
        File.Exists(PreferencesPath(name)) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(PreferencesPath(name))) : new();

    internal void SavePreferences(string name, Dictionary<string, string> values)
    {
        Directory.CreateDirectory(DataDir);
        File.WriteAllText(PreferencesPath(name), JsonSerializer.Serialize(values));
    }

    string PreferencesPath(string name) => Path.Combine(DataDir, $"{name}.json");
}
