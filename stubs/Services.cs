// Stand-ins of the services the app calls: Play services Ads, Firebase Analytics, MAUI Essentials'
// Android-only Platform calls, and the maker's shared library Quavivel.Maui.Common.Android.Services
// (not to be had). Plain classes on the text-mode device stand-in (Device.cs); no ad or analytics
// server is reached: banners and interstitials are blank, events go to the device log.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidDevice;
using Firebase.Analytics;

namespace Android.Gms.Ads
{
    public static class MobileAds
    {
        public static void Initialize(Context context) => Util.Log.Debug("Ads", "MobileAds initialized");
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new();
        }
    }

    public class LoadAdError(int code, string message)
    {
        public int Code => code;
        public string Message => message;
    }

    public class AdListener
    {
        /// <summary>The SDK calls it when a load fails.</summary>
        public virtual void OnAdFailedToLoad(LoadAdError error) { }
    }

    /// <summary>A loaded banner is blank, shown as "banner ad" on the screen.</summary>
    public class AdView : View
    {
        bool _loaded;

        public AdListener AdListener { get; set; }

        public void LoadAd(AdRequest request) => _loaded = true;
        public void Pause() { }
        public void Resume() { }
        public void Destroy() => _loaded = false;

        internal override string Describe() => _loaded ? "banner ad" : "";
    }
}

namespace Firebase.Analytics
{
    public class FirebaseAnalytics
    {
        public static FirebaseAnalytics GetInstance(Context context) => new();

        /// <summary>Writes the event to the device log and keeps it in Device.Analytics.</summary>
        public void LogEvent(string name, Bundle parameters)
        {
            var text = string.Join(" ", parameters.Values.Select(p => $"{p.Key}={p.Value}").Prepend(name));
            lock (Device.Current.Analytics) Device.Current.Analytics.Add(text);
            Android.Util.Log.Debug("FA", text);
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}

namespace Quavivel.Maui.Common.Android.Services
{
    public static class CrossAndroidServices
    {
        public static AnalyticsService AnalyticsService => Device.Current.AnalyticsService;
        public static IInterstitialService InterstitialService => Device.Current.InterstitialService;
    }

    public interface IAnalyticsService
    {
        void LogEvent(string eventName);
        void LogEvent(string eventName, string paramName, string value);
        void LogEvent(string eventName, IDictionary<string, string> parameters);
    }

    /// <summary>Forwards each event to Firebase, its parameters as a Bundle.</summary>
    public class AnalyticsService : IAnalyticsService
    {
        FirebaseAnalytics _firebaseAnalytics;

        public void SetFirebaseAnalytics(FirebaseAnalytics firebaseAnalytics) => _firebaseAnalytics = firebaseAnalytics;

        public void LogEvent(string eventName) => LogEvent(eventName, new Dictionary<string, string>());

        public void LogEvent(string eventName, string paramName, string value) =>
            LogEvent(eventName, new Dictionary<string, string> { [paramName] = value });

        public void LogEvent(string eventName, IDictionary<string, string> parameters)
        {
            var bundle = new Bundle();
            foreach (var (key, value) in parameters) bundle.PutString(key, value);
            _firebaseAnalytics.LogEvent(eventName, bundle);
        }
    }

    public interface IInterstitialService
    {
        void Initialize(bool enabled, string adUnitId, IAnalyticsService analyticsService);
        Task LoadInterstitialAsync();
        bool IsReadyToShow();
        Task ShowInterstitialAsync(Activity activity);
    }

    /// <summary>Once initialized, a load makes a blank ad ready; showing it puts it on the device and
    /// uses it up.</summary>
    public class InterstitialService : IInterstitialService
    {
        bool _enabled, _ready;

        public void Initialize(bool enabled, string adUnitId, IAnalyticsService analyticsService) => _enabled = enabled;

        public Task LoadInterstitialAsync()
        {
            _ready = _enabled;
            return Task.CompletedTask;
        }

        public bool IsReadyToShow() => _ready;

        public Task ShowInterstitialAsync(Activity activity)
        {
            Device.Current.Event("interstitial ad shown");
            _ready = false;
            return Task.CompletedTask;
        }
    }
}
