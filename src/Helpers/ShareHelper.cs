using Android.App;
using Android.Content;

namespace Quavivel.PasswordGenerator.Helpers;

public static class ShareHelper
{
    private const string StoreUrl = "https://play.google.com/store/apps/details?id=";

    /// <summary>
    /// Shares the app's store link, with the utm source and medium as its referrer, through a
    /// chooser.
    /// </summary>
    public static void Share(Activity activity, string utmSource, string utmMedium)
    {
        var link = $"{StoreUrl}{activity.PackageName}&referrer=utm_source%3D{utmSource}%26utm_medium%3D{utmMedium}";
        var intent = new Intent(Intent.ActionSend);
        intent.SetType("text/plain");
        intent.PutExtra(Intent.ExtraText, link);
        activity.StartActivity(Intent.CreateChooser(intent, activity.GetString(Resource.String.ApplicationName)));
    }
}
