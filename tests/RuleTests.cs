/*
 * Checks the core rules through the shared Settings.Instance object: password generation, strength
 * grading, the counters behind interstitials and review prompts, and saving and reloading
 * settings. Each test writes the fields it needs onto that object before calling the helpers,
 * because the helpers read it and it keeps whatever an earlier call left.
 */
using Quavivel.PasswordGenerator.Helpers;
using Quavivel.PasswordGenerator.Model;

namespace Quavivel.PasswordGenerator.Tests;

/// <summary>The rules the jobs rest on.</summary>
public class RuleTests : AppTest
{
    /// <summary>
    /// Assigns all five generation fields on every call, so nothing left by a previous call or test
    /// leaks into the next password.
    /// </summary>
    static string Generate(int length, bool numbers, bool specialChars, bool excludeAmbiguous, string special)
    {
        var settings = Settings.Instance;
        (settings.NumberOfChars, settings.IncludeNumbers, settings.IncludeSpecialChars, settings.ExcludeAmbiguousChars, settings.SpecialChars) =
            (length, numbers, specialChars, excludeAmbiguous, special);
        return Helpers.PasswordGenerator.GeneratePassword();
    }

    [Fact]
    public void GeneratorFollowsTheSettings()
    {
        // Generation is random, so each check repeats 50 times instead of trusting one lucky pass.
        for (var i = 0; i < 50; i++)
        {
            var password = Generate(5, true, true, false, "#");
            Assert.Matches("^[a-zA-Z0-9#]{5}$", password);
            // With length 5 and "#" as the only special character, the password must still hold a
            // lowercase letter, an uppercase letter, a digit and '#', leaving one free position.
            Assert.Matches("[a-z]", password);
            Assert.Matches("[A-Z]", password);
            Assert.Matches("[0-9]", password);
            Assert.Contains('#', password);

            Assert.Matches("^[a-zA-Z]{8}$", Generate(8, false, false, false, "#"));
            // Special characters switched on with an empty set gives letters and digits only.
            Assert.Matches("^[a-zA-Z0-9]{12}$", Generate(12, true, true, false, ""));
            Assert.DoesNotMatch("[Il1O0o]", Generate(64, true, true, true, "#"));
        }
    }

    [Fact]
    public void StrengthLevels()
    {
        static PasswordStrength Check(string password) => Helpers.PasswordGenerator.CheckComplexity(password);

        // Length caps the grade: seven characters with all four classes stay Weak, and sixteen
        // lowercase letters are Weak but become Medium once uppercase is added.
        Assert.Equal(PasswordStrength.Weak, Check("aB3$xY7"));
        Assert.Equal(PasswordStrength.Weak, Check("abcdefghijklmnop"));
        Assert.Equal(PasswordStrength.Medium, Check("abcdEFGHijklmnop"));
        Assert.Equal(PasswordStrength.Medium, Check("abcDEF123"));
        // Three classes are Medium at 9 characters and Strong at 12; four classes at 16 characters
        // reach Best.
        Assert.Equal(PasswordStrength.Strong, Check("abcDEF123456"));
        Assert.Equal(PasswordStrength.Strong, Check("abcDEF12345$"));
        Assert.Equal(PasswordStrength.Best, Check("abcDEF12345$%^&*"));
    }

    [Fact]
    public void InterstitialEveryFifthAndReviewEveryTwentiethUntilReviewed()
    {
        static bool Ad(int count)
        {
            Settings.Instance.PasswordsGenerated = count;
            return SettingsHelper.ShouldShowInterstitialAd();
        }
        static bool Review(int count, bool reviewed)
        {
            (Settings.Instance.PasswordsGenerated, Settings.Instance.Reviewed) = (count, reviewed);
            return SettingsHelper.ShouldAskToReview();
        }

        // Interstitial at 5 and 10 but not 4 or 6; review prompt at 20 and 40 but not 19 or 21,
        // and not at 20 once Reviewed is true.
        Assert.Equal([false, true, false, true], new[] { 4, 5, 6, 10 }.Select(Ad));
        Assert.Equal([false, true, false, true], new[] { 19, 20, 21, 40 }.Select(count => Review(count, false)));
        Assert.False(Review(20, true));
    }

    [Fact]
    public void SettingsAndStatsAreKeptAcrossARestartAndDefaultWhenNoneSaved()
    {
        Launch();
        var settings = Settings.Instance;
        Assert.Equal((16, true, true, false, 0, false),
            (settings.NumberOfChars, settings.IncludeNumbers, settings.IncludeSpecialChars, settings.ExcludeAmbiguousChars, settings.PasswordsGenerated, settings.Reviewed));

        (settings.NumberOfChars, settings.IncludeNumbers, settings.IncludeSpecialChars, settings.ExcludeAmbiguousChars, settings.SpecialChars) =
            (30, false, false, true, "%");
        (settings.PasswordsGenerated, settings.Reviewed) = (7, true);
        // Settings and generation stats are saved by separate calls, and the reload checks fields
        // from both.
        SettingsHelper.SaveSettings();
        SettingsHelper.SavePasswordStats();
        (settings.NumberOfChars, settings.PasswordsGenerated) = (0, 0);

        Launch();
        // This reads through the reference taken before the relaunch, so it holds only if the
        // relaunch leaves the loaded values on that same object.
        Assert.Equal((30, false, false, true, "%", 7, true),
            (settings.NumberOfChars, settings.IncludeNumbers, settings.IncludeSpecialChars, settings.ExcludeAmbiguousChars, settings.SpecialChars, settings.PasswordsGenerated, settings.Reviewed));
    }
}
