/*
 * Runs the main generator screen. A seek bar picks the password length, a button generates a
 * password, and the result is shown with a four-bar strength meter and can be copied to the
 * clipboard with a coloured toast. Settings and password statistics are loaded in OnCreate so
 * OnResume can sync the length label and seek bar from them. Generating raises a usage counter and
 * may bring up a review prompt and an interstitial ad before the new password appears. The banner
 * follows the license state across OnResume, OnPause and OnDestroy, and every handler attached in
 * SetupControls is detached in OnDestroy.
 */
using System;

using Android.OS;
using Android.Views;
using Android.Gms.Ads;
using Android.Widget;
using Android.Content;
using AndroidX.Fragment.App;
using AndroidX.AppCompat.App;
using Android.Text;

using Quavivel.PasswordGenerator.Model;
using Quavivel.PasswordGenerator.Services;
using Quavivel.PasswordGenerator.Helpers;
using Quavivel.Maui.Common.Android.Services;

using Google.Android.Material.FloatingActionButton;

namespace Quavivel.PasswordGenerator;

public class HomeFragment : Fragment
{
    private IInterstitialService _interstitialService => CrossAndroidServices.InterstitialService;
    private LicenseService _licenseService => LicenseService.Instance;
    private LoggingService _loggingService => LoggingService.Instance;

    private View _view;
    private Button _generateButton;
    private Button _copyButton;
    private SeekBar _seekBar;
    private LinearLayout _llPassStrength;
    private TextView _labelPasswordLength;
    private TextView _tvPassword;
    private TextView _tvStrengthResult;
    private FloatingActionButton _fabExtra;
    private AdView _adView;

    /// <summary>
    /// Held only in memory and null until the first generate; OnPasswordChanged and CopyPassword
    /// treat that as nothing to show or copy. Because MainActivity reuses this fragment instance,
    /// the value stays on the object when the view is recreated.
    /// </summary>
    private string _generatedPassword;

    public override void OnCreate(Bundle bundle)
    {
        base.OnCreate(bundle);

        HasOptionsMenu = true;

        // Loaded here, before any view exists, so OnResume reads the stored length rather than a
        // default.
        SettingsHelper.LoadSettings();
        SettingsHelper.LoadPasswordStats();
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        _view = inflater.Inflate(Resource.Layout.fragment_home, container, false);
        SetupControls();
        InitializeAds();
        
        (Activity as MainActivity).SetTitle(GetString(Resource.String.page_title_home));
        return _view;
    }

    public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
    {
        inflater.Inflate(Resource.Menu.menu_copy_pass, menu);
        base.OnCreateOptionsMenu(menu, inflater);
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
        if (item.ItemId == Resource.Id.copy_pass)
        {
            _loggingService.TrackEvent(LoggingService.CopyMenuClicked);
            CopyPassword();
        }

        return base.OnOptionsItemSelected(item);
    }

    private void SetupControls()
    {
        _generateButton = _view.FindViewById<Button>(Resource.Id.button1);
        _copyButton = _view.FindViewById<Button>(Resource.Id.copyPasswordButton);
        _seekBar = _view.FindViewById<SeekBar>(Resource.Id.seekBarOfChars);
        _llPassStrength = _view.FindViewById<LinearLayout>(Resource.Id.llPassStrength);
        _labelPasswordLength = _view.FindViewById<TextView>(Resource.Id.LabelPasswordLength);
        _tvPassword = _view.FindViewById<TextView>(Resource.Id.tvPassword);
        _tvStrengthResult = _view.FindViewById<TextView>(Resource.Id.tvStrengthResult);
        _adView = _view.FindViewById<AdView>(Resource.Id.adView);
        _fabExtra = _view.FindViewById<FloatingActionButton>(Resource.Id.fabExtra);

        _seekBar.ProgressChanged += OnProgressChanged;
        _generateButton.Click += OnGenerateClick;
        _copyButton.Click += OnCopyClick;
        _fabExtra.Click += OnExtraClick;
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
        if (!_licenseService.RemoveAdsActive)
        {
            _adView?.Resume();

            // Every resume without the license also requests an interstitial, so one may be ready
            // when the next generate wants to show it.
            _interstitialService?.LoadInterstitialAsync();
        }
        else if (_adView != null)
        {
            // When the license is active and a banner still exists, it is destroyed and the field
            // cleared. OnPause and OnDestroy then skip it through their null checks.
            _adView.Destroy();
            _adView.Visibility = ViewStates.Gone;
            _adView = null;
        }

        // Re-renders the last password and the meter into a freshly inflated view, whose TextViews
        // start empty.
        OnPasswordChanged();
        _labelPasswordLength.Text = $"{Model.Settings.Instance.NumberOfChars}";
        // The seek bar is offset by 5, so a stored length of 12 gives progress 7. Setting Progress
        // in code raises ProgressChanged with FromUser false, so this value is not saved back.
        _seekBar.Progress = Model.Settings.Instance.NumberOfChars - 5;
    }

    public override void OnDestroy()
    {
        _adView?.Destroy();
        if (_seekBar != null)
        {
            _seekBar.ProgressChanged -= OnProgressChanged;
        }

        if (_generateButton != null)
        {
            _generateButton.Click -= OnGenerateClick;
        }

        if (_copyButton != null)
        {
            _copyButton.Click -= OnCopyClick;
        }

        if (_fabExtra != null)
        {
            _fabExtra.Click -= OnExtraClick;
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
            _adView.Visibility = ViewStates.Gone;
            _adView = null;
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

    private void OnProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
    {
        // Only user drags are saved; the programmatic update in OnResume raises this event too.
        if (e.FromUser)
        {
            // Set and Save NumberOfChars
            Model.Settings.Instance.NumberOfChars = e.Progress + 5;
            // Progress 0 maps to a length of 5 and progress 10 to 15. The setting is written to
            // storage on every change the user makes while dragging.
            SettingsHelper.SaveSettings();

            _labelPasswordLength.Text = $"{Model.Settings.Instance.NumberOfChars}";
        }
    }

    private async void OnGenerateClick(object sender, EventArgs e)
    {
        _loggingService.TrackEvent(LoggingService.GenerateButtonClicked);

        // The counter is raised before the checks below, so any check that reads it already counts
        // this click. SavePasswordStats stores it further down.
        Model.Settings.Instance.PasswordsGenerated++;

        if (SettingsHelper.ShouldAskToReview())
        {
            // The dialog does not block: Show returns at once, and the rest of the handler runs
            // while the dialog is open.
            var builder = new AlertDialog.Builder(Context);
            builder.SetTitle("#1 Password Generator");
            builder.SetMessage(Resource.String.review_message);
            builder.SetNeutralButton(Resource.String.review_btn, (dialog, args) =>
            {
                // Only the review button marks the app as reviewed and opens the store. The later
                // button just closes the dialog.
                Model.Settings.Instance.Reviewed = true;
                MarketHelper.NavigateToReview(Context);
            });
            builder.SetNegativeButton(Resource.String.later_btn, (dialog, args) =>
            {
                // Just Close dialog
            });

            builder.Show();

            _loggingService.TrackEvent(LoggingService.AskedForReview);
        }
        
        // The interstitial needs all three conditions: the helper's go-ahead, no ad-removal
        // license, and a loaded ad. The new password is generated only after the awaited show and
        // reload complete.
        if (SettingsHelper.ShouldShowInterstitialAd() &&
            !_licenseService.RemoveAdsActive &&
            _interstitialService.IsReadyToShow())
        {
            await _interstitialService.ShowInterstitialAsync(Activity);
            await _interstitialService.LoadInterstitialAsync();
        }

        SettingsHelper.SavePasswordStats();

        _generatedPassword = Helpers.PasswordGenerator.GeneratePassword();
        OnPasswordChanged();

        (Activity as MainActivity).SetTitle(GetString(Resource.String.password_generated));
    }

    /// <summary>
    /// Shared by OnResume and OnGenerateClick. With no password, the strength area is hidden but
    /// keeps its space; otherwise the text and the meter are refreshed.
    /// </summary>
    private void OnPasswordChanged()
    {
        if (string.IsNullOrEmpty(_generatedPassword))
        {
            _llPassStrength.Visibility = ViewStates.Invisible;
            return;
        }
        _llPassStrength.Visibility = ViewStates.Visible;

        _tvPassword.Text = _generatedPassword;
        SetPasswordStrength();
    }

    private void OnCopyClick(object sender, EventArgs e)
    {
        _loggingService.TrackEvent(LoggingService.CopyButtonClicked);
        CopyPassword();
    }

    private void OnExtraClick(object sender, EventArgs e)
    {
        _loggingService.TrackEvent(LoggingService.ExtraButtonClicked);
        var intent = new Intent(Activity, typeof(PurchaseActivity));
		Activity.StartActivity(intent);
    }

    /// <summary>
    /// Used by both the copy button and the toolbar item. With no password it returns without
    /// copying or showing a toast.
    /// </summary>
    private void CopyPassword()
    {
        // If no password copy
        if (string.IsNullOrEmpty(_generatedPassword))
        {
            return;
        }

        // Copy Password
        var clipboard = (Android.Content.ClipboardManager)Context.GetSystemService(Context.ClipboardService);
        // "P" is only the clip's label; the password is the copied text.
        var clip = ClipData.NewPlainText("P", _generatedPassword);
        clipboard.PrimaryClip = clip;

        // Toast
        int offsetY = (Activity as MainActivity).GetToastVerticalOffset();
        var inflaterView = LayoutInflater.Inflate(Resource.Layout.my_custom_toast, _view.FindViewById<ViewGroup>(Resource.Id.custom_toast_container));

        var tvToast = inflaterView.FindViewById<TextView>(Resource.Id.tvToast);
        tvToast.Text = GetString(Resource.String.password_copied);
        var complexity = Helpers.PasswordGenerator.CheckComplexity(_generatedPassword);
        // Strong and Best share the same green here. A value outside the four cases leaves the
        // layout's own background.
        switch (complexity)
        {
            case PasswordStrength.Weak:
                inflaterView.SetBackgroundColor(Android.Graphics.Color.Red);
                break;
            case PasswordStrength.Medium:
                inflaterView.SetBackgroundColor(Android.Graphics.Color.Orange);
                break;
            case PasswordStrength.Strong:
                inflaterView.SetBackgroundColor(Android.Graphics.Color.SeaGreen);
                break;
            case PasswordStrength.Best:
                inflaterView.SetBackgroundColor(Android.Graphics.Color.SeaGreen);
                break;
        }

        var toast = new Toast(Context);
        // Spans the full width at the top, pushed down by the toolbar plus app bar height from
        // MainActivity so the toast sits just below the bars.
        toast.SetGravity(GravityFlags.FillHorizontal | GravityFlags.Top, 0, offsetY);
        toast.Duration = ToastLength.Short;
        toast.View = inflaterView;
        toast.Show();
    }

    /// <summary>
    /// Fills the four bars from the left by level: Weak colours one, Medium two, Strong three and
    /// Best all four, and the rest stay light gray. The bars are looked up on each call rather than
    /// cached, and a level outside the switch leaves the previous colours.
    /// </summary>
    private void SetPasswordStrength()
    {
        var rl1 = _view.FindViewById<RelativeLayout>(Resource.Id.imageViewStrength1);
        var rl2 = _view.FindViewById<RelativeLayout>(Resource.Id.imageViewStrength2);
        var rl3 = _view.FindViewById<RelativeLayout>(Resource.Id.imageViewStrength3);
        var rl4 = _view.FindViewById<RelativeLayout>(Resource.Id.imageViewStrength4);

        var complexity = Helpers.PasswordGenerator.CheckComplexity(_generatedPassword);
        switch (complexity)
        {
            case PasswordStrength.Weak:
                _tvStrengthResult.Text = GetString(Resource.String.pass_strength_weak);
                _tvStrengthResult.SetTextColor(Android.Graphics.Color.Red);
                rl1.SetBackgroundColor(Android.Graphics.Color.Red);
                rl2.SetBackgroundColor(Android.Graphics.Color.LightGray);
                rl3.SetBackgroundColor(Android.Graphics.Color.LightGray);
                rl4.SetBackgroundColor(Android.Graphics.Color.LightGray);
                break;
            case PasswordStrength.Medium:
                _tvStrengthResult.Text = GetString(Resource.String.pass_strength_medium);
                _tvStrengthResult.SetTextColor(Android.Graphics.Color.Orange);
                rl1.SetBackgroundColor(Android.Graphics.Color.Orange);
                rl2.SetBackgroundColor(Android.Graphics.Color.Orange);
                rl3.SetBackgroundColor(Android.Graphics.Color.LightGray);
                rl4.SetBackgroundColor(Android.Graphics.Color.LightGray);
                break;
            case PasswordStrength.Strong:
                _tvStrengthResult.Text = GetString(Resource.String.pass_strength_strong);
                _tvStrengthResult.SetTextColor(Android.Graphics.Color.SeaGreen);
                rl1.SetBackgroundColor(Android.Graphics.Color.SeaGreen);
                rl2.SetBackgroundColor(Android.Graphics.Color.SeaGreen);
                rl3.SetBackgroundColor(Android.Graphics.Color.SeaGreen);
                rl4.SetBackgroundColor(Android.Graphics.Color.LightGray);
                break;
            case PasswordStrength.Best:
                _tvStrengthResult.Text = GetString(Resource.String.pass_strength_best);
                _tvStrengthResult.SetTextColor(Android.Graphics.Color.SeaGreen);
                rl1.SetBackgroundColor(Android.Graphics.Color.SeaGreen);
                rl2.SetBackgroundColor(Android.Graphics.Color.SeaGreen);
                rl3.SetBackgroundColor(Android.Graphics.Color.SeaGreen);
                rl4.SetBackgroundColor(Android.Graphics.Color.SeaGreen);
                break;
        }
    }
}
