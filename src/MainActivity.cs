/*
 * Hosts the app. It sets up the toolbar and bottom navigation, swaps four cached fragments into
 * one content frame, and handles the review, share and purchase menu items. The fragment instances
 * are created once in InitFragments and reused, so switching tabs replaces only the shown fragment
 * and each keeps its fields. Interstitial setup is moved out of OnCreate: a 100 ms timer's first
 * tick moves to the UI thread and initializes the ad service. Fragments call back into SetTitle
 * and GetToastVerticalOffset.
 */
using System;
using System.Timers;

using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using Android.Runtime;
using Android.Content;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using Fragment = AndroidX.Fragment.App.Fragment;

using Quavivel.PasswordGenerator.Services;
using Quavivel.PasswordGenerator.Helpers;
using Quavivel.PasswordGenerator.Exceptions;
using Quavivel.Maui.Common.Android.Services;

using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Navigation;

using Microsoft.Maui.ApplicationModel;

namespace Quavivel.PasswordGenerator;

[Activity(Label = "@string/ApplicationName", Icon = "@mipmap/ic_launcher")]
public class MainActivity : AppCompatActivity, NavigationBarView.IOnItemSelectedListener
{
    private IInterstitialService _interstitialService => CrossAndroidServices.InterstitialService;
    private LoggingService _loggingService => LoggingService.Instance;

    /// <summary>
    /// Passed with every share call so ShareHelper receives this screen's source and medium values.
    /// </summary>
    private const string _utmSource = "PG";
    private const string _utmMedium = "Main";

    private BottomNavigationView _navigationBar;
    private Fragment[] _fragments;
    private System.Timers.Timer _uiInitTimer;
    private bool _uiInitialized;
    private Toolbar _toolbar;

    protected override void OnCreate(Bundle savedInstanceState)
    {
        // Applied before base.OnCreate and SetContentView so the layout inflates with this theme.
        SetTheme(Resource.Style.MyTheme_Splash);

        base.OnCreate(savedInstanceState);
        // Platform.Init runs here so MAUI platform APIs have this activity.
        // OnRequestPermissionsResult forwards permission results back to it.
        Platform.Init(this, savedInstanceState);

        SetContentView(Resource.Layout.activity_main);

        // Navigation bar
        _navigationBar = FindViewById<BottomNavigationView>(Resource.Id.bottom_navigation);
        _navigationBar.SetOnItemSelectedListener(this);

        // Toolbar
        _toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
        SetSupportActionBar(_toolbar);
        SupportActionBar.SetIcon(Resource.Drawable.logo);
        SupportActionBar.Title = GetString(Resource.String.page_title_home);

        // Init fragments
        InitFragments();
        // InitFragments must run first, because LoadFragment indexes the array it fills.
        LoadFragment(Resource.Id.home_navigation_page);

        // Start timer
        _uiInitialized = false;
        _uiInitTimer = new System.Timers.Timer();
        // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the handler
        // moves to the UI thread before touching views.
        _uiInitTimer.Interval = 100;
        _uiInitTimer.Elapsed += OnUIInitializeTimerTick;
        _uiInitTimer.Enabled = true;
        _uiInitTimer.Start();
    }

    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
    {
        Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

        base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
    }

    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
    {
        base.OnActivityResult(requestCode, resultCode, data);
    }

    public override bool OnCreateOptionsMenu(IMenu menu)
    {
        MenuInflater.Inflate(Resource.Menu.main, menu);
        return base.OnCreateOptionsMenu(menu);
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
        int id = item.ItemId;
        switch (id)
        {
            case Resource.Id.review:
                _loggingService.TrackEvent(LoggingService.ReviewMenuClicked);
                // The review flag is saved at once, together with the stats, before the app leaves
                // for the store.
                Model.Settings.Instance.Reviewed = true;
                SettingsHelper.SavePasswordStats();

                MarketHelper.NavigateToReview(this);
                break;
            case Resource.Id.share:
                _loggingService.TrackEvent(LoggingService.ShareMenuClicked);
                ShareHelper.Share(this, _utmSource, _utmMedium);
                break;
            case Resource.Id.extra:
                _loggingService.TrackEvent(LoggingService.ExtraMenuClicked);
                var intent = new Intent(this, typeof(PurchaseActivity));
                StartActivity(intent);
                break;
        }

        return base.OnOptionsItemSelected(item);
    }

    public void NavigateToScores()
    {
    }

    public int GetToastVerticalOffset()
    {
        View appBar = FindViewById(Resource.Id.appbar);
        // The sum of both heights in pixels; for example, a 147 px toolbar and a 147 px app bar
        // give 294. Views that have not been measured yet report 0.
        return _toolbar.Height + appBar.Height;
    }

    public void SetTitle(string title)
    {
        SupportActionBar.Title = title;
    }

    public bool OnNavigationItemSelected(IMenuItem item)
    {
        LoadFragment(item.ItemId);
        // Returning true shows the tapped item as selected, even for an id that LoadFragment
        // ignores.
        return true;
    }

    private void OnUIInitializeTimerTick(object sender, ElapsedEventArgs e)
    {
        RunOnUiThread(() =>
        {
            InitializeUI();
        });
    }

    private void InitializeUI()
    {
        // Ticks queued before the timer stopped could call this again; the flag makes the ad setup
        // run only once.
        if (!_uiInitialized)
        {
            _uiInitTimer.Enabled = false;
            _uiInitTimer.Stop();
            _uiInitialized = true;

            InitializeAds();
        }
    }

    private void InitializeAds()
    {
        // Load InterstitialAd
        _interstitialService.Initialize(true, GetString(Resource.String.interstitial_id), CrossAndroidServices.AnalyticsService);
        // Initialize runs before this first load request.
        _interstitialService.LoadInterstitialAsync();
    }

    private void InitFragments()
    {
        _fragments = new Fragment[4];
        _fragments[0] = new HomeFragment();
        _fragments[1] = new SettingsFragment();
        _fragments[2] = new AboutFragment();
        _fragments[3] = new PassManFragment();
    }

    private void LoadFragment(int menuId)
    {
        Fragment newFragment = null;

        // Maps menu ids to array slots. An unknown id leaves the fragment null and returns without
        // changing the screen.
        switch (menuId)
        {
            case Resource.Id.home_navigation_page:
                newFragment = _fragments[0];
                break;
            case Resource.Id.scores_navigation_page:
                newFragment = _fragments[1];
                break;
            case Resource.Id.about_navigation_page:
                newFragment = _fragments[2];
                break;
            case Resource.Id.security_navigation_page:
                newFragment = _fragments[3];
                break;
        }

        if (newFragment == null)
        {
            return;
        }

        // CommitAllowingStateLoss lets the swap go through even after the activity state is saved.
        // Any exception from the transaction is published instead of being thrown.
        try
        {
            // Replace fragment
            SupportFragmentManager
                .BeginTransaction()
                .Replace(Resource.Id.content_frame, newFragment)
                .CommitAllowingStateLoss();
        }
        catch (Exception ex)
        {
            ExceptionHelper.Publish(ex, nameof(LoadFragment));
        }
    }
}
