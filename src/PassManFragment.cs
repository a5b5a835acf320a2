/*
 * Shows a page promoting a separate password manager app. A download button opens that app's store
 * listing and a more-info button opens a web page, and each tap is logged first. Handlers attached
 * in SetupControls are detached in OnDestroy.
 */
using System;

using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

using Quavivel.PasswordGenerator.Helpers;
using Quavivel.PasswordGenerator.Services;

namespace Quavivel.PasswordGenerator;

public class PassManFragment : Fragment
{
    private LoggingService _loggingService => LoggingService.Instance;

    private View _view;
    private Button _downloadButton;
    private Button _moreInfoButton;

    public override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        _view = inflater.Inflate(Resource.Layout.fragment_password_manager, container, false);

        SetupControls();

        (Activity as MainActivity).SetTitle(GetString(Resource.String.password_manager));
        return _view;
    }

    public override void OnDestroy()
    {
        // The null checks cover a fragment whose view was never created, so the buttons were never
        // found.
        if (_downloadButton != null)
        {
            _downloadButton.Click -= OnDownloadClick;
        }

        if (_moreInfoButton != null)
        {
            _moreInfoButton.Click -= OnMoreInfoClick;
        }
        base.OnDestroy();
    }

    private void SetupControls()
    {
        _downloadButton = _view.FindViewById<Button>(Resource.Id.btnDownload);
        _moreInfoButton = _view.FindViewById<Button>(Resource.Id.btnMoreInfo);

        _downloadButton.Click += OnDownloadClick;
        _moreInfoButton.Click += OnMoreInfoClick;
    }

    private void OnMoreInfoClick(object sender, EventArgs e)
    {
        _loggingService.TrackEvent(LoggingService.MoreInfoButtonClicked);
        MarketHelper.NavigateToUrl(Context, "https://www.vendor.example/passwordmanager/");
    }

    private void OnDownloadClick(object sender, EventArgs e)
    {
        _loggingService.TrackEvent(LoggingService.DownloadButtonClicked);
        // The argument is the other app's package id, not this app's.
        MarketHelper.NavigateToApp(Context, "com.quavivel.passwordmanager");
    }
}
