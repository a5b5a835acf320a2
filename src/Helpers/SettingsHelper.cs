/*
 * Copies Settings.Instance to and from one private preferences file, in two separate groups: the
 * generator options, and the count of passwords made with the reviewed flag. Loading overwrites
 * the shared instance's fields. Saving stores them under keys equal to the property names, so
 * renaming a property loses its stored value. The two Should methods read only the count held in
 * memory, so they answer from whatever was last loaded or set.
 */
using Android.App;
using Android.Content;
using Quavivel.PasswordGenerator.Model;

namespace Quavivel.PasswordGenerator.Helpers;

/// <summary>
/// Keeps the settings and the password stats in the shared preferences of the application context.
/// </summary>
public static class SettingsHelper
{
    private const string PreferencesName = "settings";
    /// <summary>
    /// With the count at 0, both checks below are true, since 0 % 5 and 0 % 20 are 0. At 20 or 40,
    /// an interstitial and a review request are both due.
    /// </summary>
    private const int InterstitialAdFrequency = 5;
    private const int ReviewFrequency = 20;

    /// <summary>
    /// Fetched again from Application.Context on each use, so that context must be set before any
    /// method here runs.
    /// </summary>
    private static ISharedPreferences Preferences => Application.Context.GetSharedPreferences(PreferencesName, FileCreationMode.Private);

    public static void LoadSettings()
    {
        var preferences = Preferences;
        // A fresh Settings carries the defaults, so a missing key resets its field to the default,
        // not to what Instance held before.
        var defaults = new Settings();
        var settings = Settings.Instance;
        settings.NumberOfChars = preferences.GetInt(nameof(Settings.NumberOfChars), defaults.NumberOfChars);
        settings.IncludeNumbers = preferences.GetBoolean(nameof(Settings.IncludeNumbers), defaults.IncludeNumbers);
        settings.IncludeSpecialChars = preferences.GetBoolean(nameof(Settings.IncludeSpecialChars), defaults.IncludeSpecialChars);
        settings.ExcludeAmbiguousChars = preferences.GetBoolean(nameof(Settings.ExcludeAmbiguousChars), defaults.ExcludeAmbiguousChars);
        settings.SpecialChars = preferences.GetString(nameof(Settings.SpecialChars), defaults.SpecialChars);
    }

    public static void SaveSettings()
    {
        var settings = Settings.Instance;
        Preferences.Edit()
            .PutInt(nameof(Settings.NumberOfChars), settings.NumberOfChars)
            .PutBoolean(nameof(Settings.IncludeNumbers), settings.IncludeNumbers)
            .PutBoolean(nameof(Settings.IncludeSpecialChars), settings.IncludeSpecialChars)
            .PutBoolean(nameof(Settings.ExcludeAmbiguousChars), settings.ExcludeAmbiguousChars)
            .PutString(nameof(Settings.SpecialChars), settings.SpecialChars)
            .Apply();
    }

    public static void LoadPasswordStats()
    {
        var preferences = Preferences;
        Settings.Instance.PasswordsGenerated = preferences.GetInt(nameof(Settings.PasswordsGenerated), 0);
        Settings.Instance.Reviewed = preferences.GetBoolean(nameof(Settings.Reviewed), false);
    }

    public static void SavePasswordStats()
    {
        Preferences.Edit()
            .PutInt(nameof(Settings.PasswordsGenerated), Settings.Instance.PasswordsGenerated)
            .PutBoolean(nameof(Settings.Reviewed), Settings.Instance.Reviewed)
            .Apply();
    }

    /// <summary>
    /// True on every 5th password.
    /// </summary>
    public static bool ShouldShowInterstitialAd() => Settings.Instance.PasswordsGenerated % InterstitialAdFrequency == 0;

    /// <summary>
    /// True on every 20th password, until the user has reviewed the app.
    /// </summary>
    public static bool ShouldAskToReview() =>
        !Settings.Instance.Reviewed && Settings.Instance.PasswordsGenerated % ReviewFrequency == 0;
}
