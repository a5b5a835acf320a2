/*
 * Settings screen for password generation. Each control writes to the shared Settings.Instance as
 * soon as it changes, OnResume refills the controls from it, and SettingsHelper saves it on stop
 * or from the save menu item. A banner ad is loaded when the view is created unless ad removal is
 * active, and if removal becomes active later, OnResume destroys and hides the ad.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Quavivel.PasswordGenerator.Helpers;
using Quavivel.PasswordGenerator.Model;
using Quavivel.PasswordGenerator.Services;
using System.Diagnostics.CodeAnalysis;

namespace Quavivel.PasswordGenerator
{
    public class SettingsFragment : AndroidX.Fragment.App.Fragment
    {
        #region Services
        private LicenseService _licenseService { get => LicenseService.Instance; }
        private LoggingService _loggingService { get => LoggingService.Instance; }
        #endregion
        private View _view = null;
        private Switch _switchIncludeNumbers = null;
        private Switch _switchIncludeSpecialChars = null;
        private Switch _switchExcludeAmbiguousChars = null;
        private TextView _labelPasswordLength = null;
        private EditText _editTextSpecialChars = null;
        private SeekBar _seekBar = null;
        private Android.Gms.Ads.AdView _adView = null;

        /// <summary>
        /// Settings and password stats are loaded here, before OnCreateView and OnResume read
        /// Settings.Instance.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Without this, OnCreateOptionsMenu is not called for this fragment.
            HasOptionsMenu = true;
            SettingsHelper.LoadSettings();
            SettingsHelper.LoadPasswordStats();
        }

        /// <summary>
        /// SetupControls must run before InitializeAds, which uses the ad view that SetupControls
        /// finds.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _view = inflater.Inflate(Resource.Layout.fragment_settings, container, false);

            SetupControls();
            InitializeAds();
            (Activity as MainActivity).SetTitle(GetString(Resource.String.title_settings));

            return _view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.menu_settings, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// Save writes the current Settings.Instance through SettingsHelper and shows a green
        /// custom toast; the base result is returned for every item, save included.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menu_settings_save:
                    _loggingService.TrackEvent(LoggingService.SaveMenuClicked);
                    SettingsHelper.SaveSettings();
                    // The host is cast to MainActivity to get the toast's vertical offset.
                    var y = (Activity as MainActivity).GetToastVerticalOffset();
                    var layout = LayoutInflater.Inflate(Resource.Layout.toast_layout, _view.FindViewById<ViewGroup>(Resource.Id.custom_toast_container));
                    var text = layout.FindViewById<TextView>(Resource.Id.text);
                    text.Text = GetString(Resource.String.SettingSaved);
                    layout.SetBackgroundColor(Android.Graphics.Color.SeaGreen);

                    var toast = new Toast(Context);
                    // Top with FillHorizontal stretches the toast across the top of the screen,
                    // moved down by y.
                    toast.SetGravity(GravityFlags.Top | GravityFlags.FillHorizontal, 0, y);
                    toast.Duration = ToastLength.Short;
                    toast.View = layout;
                    toast.Show();
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Finds every control in the inflated view and attaches handlers, which OnDestroy detaches
        /// again.
        /// </summary>
        private void SetupControls()
        {
            _labelPasswordLength = _view.FindViewById<TextView>(Resource.Id.labelPasswordLength);
            _editTextSpecialChars = _view.FindViewById<EditText>(Resource.Id.editTextSpecialChars);
            _switchIncludeNumbers = _view.FindViewById<Switch>(Resource.Id.switchIncludeNumbers);
            _switchIncludeSpecialChars = _view.FindViewById<Switch>(Resource.Id.switchIncludeSpecialChars);
            _switchExcludeAmbiguousChars = _view.FindViewById<Switch>(Resource.Id.switchExcludeAmbiguousChars);
            _seekBar = _view.FindViewById<SeekBar>(Resource.Id.seekBar1);
            _adView = _view.FindViewById<Android.Gms.Ads.AdView>(Resource.Id.adViewSettings);

            _seekBar.ProgressChanged += OnProgressChanged;
            _switchIncludeNumbers.CheckedChange += OnCheckedChange;
            _switchIncludeSpecialChars.CheckedChange += OnCheckedChange;
            _switchExcludeAmbiguousChars.CheckedChange += OnCheckedChange;
        }

        /// <summary>
        /// The null check covers an ad view that was dropped because ads were removed.
        /// </summary>
        public override void OnPause()
        {
            _adView?.Pause();
            base.OnPause();
        }

        /// <summary>
        /// Runs each time the fragment becomes visible, so a purchase made elsewhere takes effect
        /// here without the view being rebuilt.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            if (_licenseService.RemoveAdsActive)
            {
                // NOTE: Destroy Ad/AdView
                if (_adView != null)
                {
                    // The ad view is destroyed, hidden and set to null, so later Pause, Resume and
                    // Destroy calls skip it.
                    _adView.Destroy();
                    _adView.Visibility = ViewStates.Gone;
                    _adView = null;
                }
            }
            else
            {
                _adView?.Resume();
            }

            // The controls show Settings.Instance as it stands now, so changes made while the
            // fragment was paused appear here.
            _switchIncludeNumbers.Checked = Settings.Instance.IncludeNumbers;
            _switchIncludeSpecialChars.Checked = Settings.Instance.IncludeSpecialChars;
            _switchExcludeAmbiguousChars.Checked = Settings.Instance.ExcludeAmbiguousChars;
            _editTextSpecialChars.Text = Settings.Instance.SpecialChars;
            _labelPasswordLength.Text = $"{Settings.Instance.NumberOfChars}";
            // The seek bar is offset by 5 characters: for NumberOfChars 16 the progress is 11, and
            // OnProgressChanged adds the 5 back. This assignment is not user input, so
            // OnProgressChanged ignores it.
            _seekBar.Progress = Settings.Instance.NumberOfChars - 5;
        }

        /// <summary>
        /// The null checks let this run even if OnCreateView never filled the fields.
        /// </summary>
        public override void OnDestroy()
        {
            _adView?.Destroy();

            if (_seekBar != null)
                _seekBar.ProgressChanged -= OnProgressChanged;

            if (_switchIncludeNumbers != null)
                _switchIncludeNumbers.CheckedChange -= OnCheckedChange;

            if (_switchIncludeSpecialChars != null)
                _switchIncludeSpecialChars.CheckedChange -= OnCheckedChange;

            if (_switchExcludeAmbiguousChars != null) 
                _switchExcludeAmbiguousChars.CheckedChange -= OnCheckedChange;

            base.OnDestroy();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// The special-character field has no change listener, so its text reaches Settings only
        /// here, and it is then saved along with the rest.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();
            Settings.Instance.SpecialChars = _editTextSpecialChars.Text;
            SettingsHelper.SaveSettings();
        }

        /// <summary>
        /// With ad removal active, the ad view is hidden and dropped and no ad is requested;
        /// otherwise a default request is loaded and the view is shown.
        /// </summary>
        private void InitializeAds()
        {
            // NOTE: Do not init ads with a premium user
            if (_licenseService.RemoveAdsActive)
            {
                // NOTE: Destroy Ad/AdView
                if (_adView != null)
                {
                    _adView.Visibility = ViewStates.Gone;
                    _adView = null;
                }
                return;
            }

            // NOTE: AdView - Init
            var adRequest = new Android.Gms.Ads.AdRequest.Builder().Build();
            _adView.LoadAd(adRequest);
            // The listener is attached after LoadAd has been called.
            _adView.AdListener = new AdListenerHelper();
            _adView.Visibility = ViewStates.Visible;
        }

        [SuppressMessage("CodeQuality", "IDE0051", Justification = "<Pending>")]
        private void OnProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            // Only user drags change the setting, so the programmatic set in OnResume is ignored;
            // progress 0 gives 5 characters.
            if (e.FromUser)
            {
                Settings.Instance.NumberOfChars = e.Progress + 5;
                _labelPasswordLength.Text = $"{Settings.Instance.NumberOfChars}";
            }
        }

        /// <summary>
        /// One handler serves all three switches; the sender's reference decides which setting gets
        /// the new checked state.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051", Justification = "<Pending>")]
        private void OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (sender == _switchIncludeNumbers)
            {
                Settings.Instance.IncludeNumbers = e.IsChecked;
            }
            if (sender == _switchIncludeSpecialChars)
            {
                Settings.Instance.IncludeSpecialChars = e.IsChecked;
            }

            if (sender == _switchExcludeAmbiguousChars)
            {
                Settings.Instance.ExcludeAmbiguousChars = e.IsChecked;
            }
        }
    }
}
