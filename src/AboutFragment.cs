/*
 * Shows the about page: the app version, a tappable support mail link, a banner ad, and a way to
 * watch an interstitial ad from either a button or a toolbar menu item. OnCreateView finds the
 * views, sets up ads and fills in the version. OnResume, OnPause and OnDestroy then resume, pause
 * or tear down the banner depending on the license. Both the button and the menu item lead to
 * WatchAdAsync, which shows a ready interstitial or otherwise only loads one. Once ads are removed
 * the banner field is set to null, so the lifecycle methods guard every use of it.
 */
using System;
using System.Threading.Tasks;

using Android.OS;
using AndroidX.Fragment.App;
using Android.Views;
using Android.Gms.Ads;
using Android.Widget;
using Android.Content;
using Android.Content.PM;
using Android.Text.Method;

using Quavivel.PasswordGenerator.Helpers;
using Quavivel.PasswordGenerator.Services;
using Quavivel.Maui.Common.Android.Services;

namespace Quavivel.PasswordGenerator;

public class AboutFragment : Fragment
{
    private LicenseService _licenseService => LicenseService.Instance;
    private LoggingService _loggingService => LoggingService.Instance;
    private IInterstitialService _interstitialService => CrossAndroidServices.InterstitialService;

    private View _view;
    private TextView _tvVersion;
    private TextView _tvSupport;
    private Button _btnWatchAd;
    private AdView _adView;
    /// <summary>
    /// Static, so the version is read from the package manager once per process and shared by every
    /// instance of this fragment. GetVersion skips the lookup while this holds text.
    /// </summary>
    private static string AppVersion = string.Empty;

    public override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // Without this, OnCreateOptionsMenu is not called and the watch-ad item never appears in
        // the toolbar.
        HasOptionsMenu = true;
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        _view = inflater.Inflate(Resource.Layout.fragment_about, container, false);

        SetupControls();
        InitializeAds();

        GetVersion();
        // GetVersion must run first, because AppVersion stays empty until it does.
        _tvVersion.Text = AppVersion;

        ((MainActivity)Activity).SetTitle(GetString(Resource.String.page_title_about));
        return _view;
    }

    public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
    {
        inflater.Inflate(Resource.Menu.menu_watch_add, menu);
        base.OnCreateOptionsMenu(menu, inflater);
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
        if (item.ItemId == Resource.Id.watch_ad)
        {
            // The async lambda is fire-and-forget, so the base result is returned without waiting
            // for the ad.
            Activity.RunOnUiThread(async () =>
            {
                _loggingService.TrackEvent(LoggingService.WatchAdMenuClick);
                await WatchAdAsync();
            });
        }

        return base.OnOptionsItemSelected(item);
    }

    private void SetupControls()
    {
        _tvVersion = _view.FindViewById<TextView>(Resource.Id.tvVersion);
        _adView = _view.FindViewById<AdView>(Resource.Id.adView);
        _tvSupport = _view.FindViewById<TextView>(Resource.Id.tvSupport);
        _btnWatchAd = _view.FindViewById<Button>(Resource.Id.btnWatchAd);
        _btnWatchAd.Click += OnWatchAdClick;

        // Until a hard-coded cutoff moment, the watch-ad button and the support text are hidden
        // but keep their layout space (Invisible, not Gone). The watch-ad menu item is not
        // affected by this check.
        if (DateTime.Now < new DateTime(2025, 2, 15))
        {
            _btnWatchAd.Visibility = ViewStates.Invisible;
            _tvSupport.Visibility = ViewStates.Invisible;
        }

        var tvEmail = _view.FindViewById<TextView>(Resource.Id.tvEmail);
        var email = GetString(Resource.String.email_address);
        // The link text comes from resources while the mailto target is fixed in code.
        // LinkMovementMethod makes the link respond to taps.
        tvEmail.TextFormatted = Android.Text.Html.FromHtml($"<a href=\"mailto:support@vendor.example\">{email}</a>");
        tvEmail.MovementMethod = LinkMovementMethod.Instance;
    }

    public override void OnPause()
    {
        _adView?.Pause();
        base.OnPause();
    }

    public override void OnResume()
    {
        base.OnResume();

        // Remove ads if user license is active
        if (_licenseService.RemoveAdsActive)
        {
            // With the license active, the banner is destroyed, hidden and dropped, so later
            // pause, resume and destroy calls skip it. Without the license, the banner paused in
            // OnPause resumes.
            if (_adView != null)
            {
                _adView.Destroy();
                _adView.Visibility = ViewStates.Gone;
                _adView = null;
            }
        }
        else
        {
            _adView?.Resume();
        }
    }

    public override void OnDestroy()
    {
        _adView?.Destroy();
        if (_btnWatchAd != null)
        {
            _btnWatchAd.Click -= OnWatchAdClick;
        }
        base.OnDestroy();
    }

    private void InitializeAds()
    {
        // Remove ads if user license is active
        if (_licenseService.RemoveAdsActive)
        {
            // No ad has been loaded yet, so the banner is only hidden and dropped. The early
            // return also skips the interstitial load.
            if (_adView != null)
            {
                _adView.Visibility = ViewStates.Gone;
                _adView = null;
            }
            return;
        }

        // Load Banner
        var adRequest = new AdRequest.Builder().Build();
        _adView.LoadAd(adRequest);
        _adView.AdListener = new AdListenerHelper();
        _adView.Visibility = ViewStates.Visible;

        // Load InterstitialAd
        _interstitialService.LoadInterstitialAsync();
    }

    private void GetVersion()
    {
        if (!string.IsNullOrEmpty(AppVersion))
        {
            return;
        }

        try
        {
            // Flags 0 asks only for basic package info. Any failure falls back to a fixed
            // unknown-version label so the page still renders.
            var v = Activity.PackageManager.GetPackageInfo(Activity.PackageName, 0);
            AppVersion = $"Version {v.VersionName}";
        }
        catch (Exception)
        {
            AppVersion = "Version (Unknown)";
        }
    }

    private async void OnWatchAdClick(object sender, EventArgs e)
    {
        _loggingService.TrackEvent(LoggingService.WatchAdButtonClick);
        await WatchAdAsync();
    }

    private async Task WatchAdAsync()
    {
        // Both branches end with a load. After a show, the load fetches the next ad; when nothing
        // is ready, the tap only starts a load, so a later tap can show the ad.
        if (_interstitialService.IsReadyToShow())
        {
            await _interstitialService.ShowInterstitialAsync(Activity);
            await _interstitialService.LoadInterstitialAsync();
        }
        else
        {
            await _interstitialService.LoadInterstitialAsync();
        }
    }
}
