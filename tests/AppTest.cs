using System.Reflection;
using Android.Widget;
using AndroidDevice;
using AndroidX.AppCompat.App;
using Quavivel.PasswordGenerator.Services;

// The app has singletons and one UI thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quavivel.PasswordGenerator.Tests;

/// <summary>Each test starts the app as a new process would, on a fresh data folder.</summary>
public abstract class AppTest : IDisposable
{
    readonly string _dataDir = Directory.CreateTempSubdirectory().FullName;

    protected Device Device { get; private set; }

    protected AppTest() => typeof(LicenseService).GetField("_removeAdsActive", BindingFlags.NonPublic | BindingFlags.Instance)
        .SetValue(LicenseService.Instance, false);

    /// <summary>Starts, or starts again, and waits for the main screen and its interstitial.</summary>
    protected void Launch(Action<Device> beforeStart = null)
    {
        Device?.Dispose();
        Device = new Device(typeof(MyApplication).Assembly, _dataDir);
        beforeStart?.Invoke(Device);
        Device.Launch();
        Device.WaitUntil(() => Device.Top is MainActivity && Device.InterstitialService.IsReadyToShow());
    }

    protected string Text(string id) => Device.Find<TextView>(id).Text;

    protected string Title => ((AppCompatActivity)Device.Top).SupportActionBar.Title;

    protected bool Opened(string uri) => Device.Events.Contains($"opened URI {uri}");

    protected int Interstitials => Device.Events.Count(e => e == "interstitial ad shown");

    public void Dispose()
    {
        Device?.Dispose();
        Directory.Delete(_dataDir, true);
    }
}
