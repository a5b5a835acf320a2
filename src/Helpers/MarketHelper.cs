using Android.Content;

namespace Quavivel.PasswordGenerator.Helpers;

/// <summary>
/// Opens store pages and web pages through ACTION_VIEW intents.
/// </summary>
public static class MarketHelper
{
    private const string MarketUrl = "market://details?id=";

    /// <summary>
    /// Opens this app's own store page, found by its package name.
    /// </summary>
    public static void NavigateToReview(Context context) => NavigateToApp(context, context.PackageName);

    /// <summary>
    /// The package name is appended to the market url unencoded.
    /// </summary>
    public static void NavigateToApp(Context context, string packageName) => NavigateToUrl(context, MarketUrl + packageName);

    public static void NavigateToUrl(Context context, string url) =>
        context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
}
