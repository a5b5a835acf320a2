// Stand-in of the Android platform's app, content and system classes that the app calls, run by
// the text-mode device stand-in (Device.cs). Not Android's code: only the called members.
using System.Globalization;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidDevice;
using AndroidX.Fragment.App;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Application : Context
    {
        public Application(IntPtr javaReference, JniHandleOwnership transfer) { }

        public static Context Context { get; internal set; }

        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        internal View ContentView;
        internal Views.Menu OptionsMenu;
        internal Fragment Shown;
        internal bool Resumed;

        public LayoutInflater LayoutInflater { get; } = new();
        public MenuInflater MenuInflater { get; } = new();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        /// <summary>
        /// This stub's body is empty, so no theme is applied, unlike Android, where the call sets
        /// the activity's theme.
        /// </summary>
        public void SetTheme(int resId) { }
        public void SetContentView(int layoutResID) => ContentView = LayoutInflater.Inflate(layoutResID, null);
        public View FindViewById(int id) => ContentView?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);
        public void RunOnUiThread(Action action) => Device.Current.RunOnUiThread(action);

        internal void Create() => OnCreate(null);

        internal void Resume()
        {
            Resumed = true;
            OnResume();
            Shown?.OnResume();
            BuildOptionsMenu();
        }

        internal void Pause()
        {
            if (!Resumed) return;
            Resumed = false;
            Shown?.OnPause();
        }

        internal void Stop() => Shown?.OnStop();

        internal void Destroy()
        {
            Shown?.OnDestroy();
            OnDestroy();
        }

        internal void BuildOptionsMenu()
        {
            var menu = new Views.Menu();
            OnCreateOptionsMenu(menu);
            if (Shown?.HasOptionsMenu == true) Shown.OnCreateOptionsMenu(menu, MenuInflater);
            OptionsMenu = menu;
        }

        internal void Select(IMenuItem item)
        {
            if (!OnOptionsItemSelected(item) && Shown?.HasOptionsMenu == true) Shown.OnOptionsItemSelected(item);
        }
    }
}

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    public class Context
    {
        public const string ClipboardService = "clipboard";

        public string PackageName => Device.Current.PackageName;
        public PackageManager PackageManager { get; } = new();

        public string GetString(int resId) => Device.Current.GetString(resId);
        /// <summary>
        /// Only the clipboard name returns an object in this stub, unlike Android, which also
        /// returns other system services, such as the window or notification managers, for their
        /// names.
        /// </summary>
        public object GetSystemService(string name) => name == ClipboardService ? Device.Current.Clipboard : null;
        public void StartActivity(Intent intent) => Device.Current.Start(intent);
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(name);
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraText = "android.intent.extra.TEXT";
        internal Type Component;
        internal string Action, Text;
        internal Net.Uri Data;
        internal Intent Target;

        public Intent(Context packageContext, Type type) => Component = type;
        public Intent(string action) => Action = action;
        public Intent(string action, Net.Uri uri) : this(action) => Data = uri;

        /// <summary>
        /// This stub drops the MIME type, unlike Android, which stores it on the intent and uses it
        /// to pick matching apps.
        /// </summary>
        public Intent SetType(string type) => this;

        /// <summary>
        /// Only the text extra is kept here, unlike Android, which keeps extras under any name.
        /// </summary>
        public Intent PutExtra(string name, string value)
        {
            if (name == ExtraText) Text = value;
            return this;
        }

        /// <summary>
        /// This stub ignores the title, unlike Android, which shows it on the chooser.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) => new("android.intent.action.CHOOSER") { Target = target };
    }

    public class ClipboardManager
    {
        public ClipData PrimaryClip { get; set; }
    }

    public class ClipData
    {
        internal string Text;

        public static ClipData NewPlainText(string label, string text) => new() { Text = text };
    }

    public interface ISharedPreferences
    {
        int GetInt(string key, int defValue);
        bool GetBoolean(string key, bool defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutString(string key, string value);
        void Apply();
    }

    /// <summary>Kept as a file in the device's data folder; edits are written on Apply.</summary>
    class SharedPreferences(string name) : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly Dictionary<string, string> _values = Device.Current.Preferences(name);
        readonly Dictionary<string, string> _edits = new();

        public int GetInt(string key, int defValue) => _values.TryGetValue(key, out var v) ? int.Parse(v, CultureInfo.InvariantCulture) : defValue;
        public bool GetBoolean(string key, bool defValue) => _values.TryGetValue(key, out var v) ? bool.Parse(v) : defValue;
        public string GetString(string key, string defValue) => _values.GetValueOrDefault(key, defValue);
        /// <summary>
        /// Edit returns the preferences object itself here, so earlier puts remain and are written
        /// again on the next Apply, unlike Android, which gives a separate editor for each call.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;
        public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value.ToString(CultureInfo.InvariantCulture));
        public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value.ToString());
        public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

        ISharedPreferencesEditor Put(string key, string value)
        {
            _edits[key] = value;
            return this;
        }

        public void Apply()
        {
            foreach (var (key, value) in _edits) _values[key] = value;
            Device.Current.SavePreferences(name, _values);
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    public class PackageManager
    {
        /// <summary>
        /// This stub ignores packageName and flags and always returns the device's version, unlike
        /// Android, which throws NameNotFoundException for a package that isn't installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags) => new() { VersionName = Device.Current.VersionName };
    }

    public class PackageInfo
    {
        public string VersionName { get; set; }
    }
}

namespace Android.OS
{
    public class Bundle
    {
        internal readonly Dictionary<string, string> Values = new();

        public void PutString(string key, string value) => Values[key] = value;
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>
        /// This stub writes to standard error and returns 0, unlike Android, which writes to logcat
        /// and returns the number of bytes written.
        /// </summary>
        public static int Debug(string tag, string msg)
        {
            Console.Error.WriteLine($"D/{tag}: {msg}");
            return 0;
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        string _text;

        public static Uri Parse(string uriString) => new() { _text = uriString };

        public override string ToString() => _text;
    }
}

namespace Android.Graphics
{
    /// <summary>A named colour, so the screen can say it.</summary>
    public readonly record struct Color(string Name)
    {
        public static Color Red => new(nameof(Red));
        public static Color Orange => new(nameof(Orange));
        public static Color SeaGreen => new(nameof(SeaGreen));
        public static Color LightGray => new(nameof(LightGray));

        public override string ToString() => Name;
    }
}

namespace Android.Text
{
    /// <summary>Text from HTML: the text without its tags, and the href of its link.</summary>
    public record Spanned(string Text, string Href);

    public static class Html
    {
        public static Spanned FromHtml(string source) =>
            new(Regex.Replace(source, "<[^>]*>", ""), Regex.Match(source, "href=\"([^\"]*)\"").Groups[1].Value);
    }
}

namespace Android.Text.Method
{
    public class LinkMovementMethod
    {
        public static LinkMovementMethod Instance { get; } = new();
    }
}
