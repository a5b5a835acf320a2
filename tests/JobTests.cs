/*
 * Drives the app through the text-mode Device as a user would, one job per test, and checks screen
 * texts, the device's event and analytics logs, the clipboard and the Settings singleton. Settings
 * counters are set directly between taps to reach the thresholds under test, and a second Launch
 * in a test restarts on the same data folder to check what was saved.
 */
using Android.Gms.Ads;
using Android.Graphics;
using Android.Views;
using Quavivel.PasswordGenerator.Model;

namespace Quavivel.PasswordGenerator.Tests;

/// <summary>The jobs, one test each, driven as the example drives the device.</summary>
public class JobTests : AppTest
{
    [Fact]
    public void StartShowsHomeWithNoSplashBehindIt()
    {
        Launch();

        // Assert.Single fails if any other activity, such as a launch screen, is still on the
        // stack.
        Assert.IsType<MainActivity>(Assert.Single(Device.Activities));
        Assert.Equal("Password Generator", Title);
        Assert.Equal("Generate", Text("button1"));
        Assert.Equal("16", Text("LabelPasswordLength"));
        Assert.Contains("adView: banner ad", Device.Screen());
        Assert.Contains("bottom_navigation: home_navigation_page scores_navigation_page about_navigation_page security_navigation_page", Device.Screen());
    }

    [Fact]
    public void BottomNavigationShowsEachPage()
    {
        Launch();

        // Home comes last, so the loop ends where it started and each page is checked after
        // leaving another one.
        foreach (var (item, title, page) in new[]
        {
            ("scores_navigation_page", "Settings", typeof(SettingsFragment)),
            ("about_navigation_page", "About", typeof(AboutFragment)),
            ("security_navigation_page", "Password Manager", typeof(PassManFragment)),
            ("home_navigation_page", "Password Generator", typeof(HomeFragment))
        })
        {
            Device.Navigate(item);
            Assert.Equal(title, Title);
            Assert.IsType(page, Device.Top.Shown);
        }
    }

    [Fact]
    public void GenerateShowsThePasswordWithItsStrengthAndSavesTheCount()
    {
        Launch();
        Device.Tap("button1");

        // The default length of 16, shown by LabelPasswordLength at start, gives a 16-character
        // password rated very strong, with all four strength bars sea green.
        Assert.Equal(16, Text("tvPassword").Length);
        Assert.Equal("Very strong", Text("tvStrengthResult"));
        Assert.All(Enumerable.Range(1, 4), i => Assert.Equal(Color.SeaGreen, Device.Find<View>($"imageViewStrength{i}").Background));
        Assert.Equal("Password generated", Title);
        // Restarting on the same data folder checks that the one generation was saved.
        Launch();
        Assert.Equal(1, Settings.Instance.PasswordsGenerated);
    }

    [Fact]
    public void LengthSliderSetsAndSavesTheLength()
    {
        Launch();
        // Slider position 3 gives length 8, as the asserts below check: the label and the next
        // password both follow it, and the length survives a restart.
        Device.Seek("seekBarOfChars", 3);
        Device.Tap("button1");

        Assert.Equal("8", Text("LabelPasswordLength"));
        Assert.Equal(8, Text("tvPassword").Length);
        Launch();
        Assert.Equal("8", Text("LabelPasswordLength"));
    }

    [Fact]
    public void CopyPutsThePasswordOnTheClipboardWithAToastOfItsStrength()
    {
        Launch();
        Device.SelectMenu("copy_pass");
        Assert.Null(Device.Clipboard.PrimaryClip);

        Device.Tap("button1");
        Device.Tap("copyPasswordButton");
        Assert.Equal(Text("tvPassword"), Device.Clipboard.PrimaryClip.Text);
        Assert.Equal("toast: Password copied [SeaGreen]", Device.Events.Last());

        // At position 0, the lowest the slider allows, the next password's copy toast is red
        // instead of sea green.
        Device.Seek("seekBarOfChars", 0);
        Device.Tap("button1");
        Device.SelectMenu("copy_pass");
        Assert.Equal(Text("tvPassword"), Device.Clipboard.PrimaryClip.Text);
        Assert.Equal("toast: Password copied [Red]", Device.Events.Last());
    }

    [Fact]
    public void ReviewPromptEveryTwentiethPasswordUntilReviewed()
    {
        Launch();
        // Setting the count to 19 makes this tap the 20th password, which shows the review dialog;
        // 39 and 59 likewise reach the 40th and 60th.
        Settings.Instance.PasswordsGenerated = 19;
        Device.Tap("button1");
        Assert.Equal("#1 Password Generator", Device.Dialog.Title);
        // Declining leaves Reviewed false, so the prompt comes back at 40; the neutral button
        // opens the store page and sets Reviewed, and at 60 no dialog appears.
        Device.PressDialog("negative");
        Assert.False(Settings.Instance.Reviewed);

        Settings.Instance.PasswordsGenerated = 39;
        Device.Tap("button1");
        Device.PressDialog("neutral");
        Assert.True(Settings.Instance.Reviewed);
        Assert.True(Opened("market://details?id=com.quavivel.passwordgenerator"));

        Settings.Instance.PasswordsGenerated = 59;
        Device.Tap("button1");
        Assert.Null(Device.Dialog);
    }

    [Fact]
    public void InterstitialOnTheFifthPassword()
    {
        Launch();
        // From 3, the first tap makes the 4th password with no interstitial and the second the
        // 5th, which shows one and still generates a full password.
        Settings.Instance.PasswordsGenerated = 3;
        Device.Tap("button1");
        Assert.Equal(0, Interstitials);

        Device.Tap("button1");
        Assert.Equal(1, Interstitials);
        Assert.Equal(16, Text("tvPassword").Length);
    }

    [Fact]
    public void SettingsPageShapesTheNextPasswordAcrossARestart()
    {
        Launch();
        Device.Navigate("scores_navigation_page");
        // Each Tap on a switch flips it, so the asserts below expect numbers turned off and
        // ambiguous characters excluded.
        Device.Tap("switchIncludeNumbers");
        Device.Tap("switchExcludeAmbiguousChars");
        Device.TypeText("editTextSpecialChars", "#");
        Device.Seek("seekBar1", 20);
        Device.SelectMenu("menu_settings_save");
        Assert.Equal("toast: Settings saved [SeaGreen]", Device.Events.Last());
        Device.Navigate("home_navigation_page");

        Launch();
        Device.Tap("button1");
        var password = Text("tvPassword");
        // seekBar1 at 20 gives 25 characters, drawn only from letters and '#', with '#' present
        // and none of Il1O0o.
        Assert.Matches("^[a-zA-Z#]{25}$", password);
        Assert.Contains('#', password);
        Assert.DoesNotMatch("[Il1O0o]", password);
    }

    [Fact]
    public void AboutPageShowsTheVersionSupportLinkBannerAndAds()
    {
        Launch();
        Device.Navigate("about_navigation_page");

        Assert.Equal("Version 1.0", Text("tvVersion"));
        Assert.Contains("adView: banner ad", Device.Screen());
        Device.Tap("tvEmail");
        Assert.True(Opened("mailto:support@vendor.example"));
        // The button and the menu item each show one interstitial, so two in all.
        Device.Tap("btnWatchAd");
        Device.SelectMenu("watch_ad");
        Assert.Equal(2, Interstitials);
    }

    [Fact]
    public void PasswordManagerPageOpensItsStorePageAndWebPage()
    {
        Launch();
        Device.Navigate("security_navigation_page");
        Device.Tap("btnDownload");
        Device.Tap("btnMoreInfo");

        Assert.True(Opened("market://details?id=com.quavivel.passwordmanager"));
        Assert.True(Opened("https://www.vendor.example/passwordmanager/"));
    }

    [Fact]
    public void MainMenuReviewsSharesAndOpensThePurchaseScreen()
    {
        Launch();
        Device.SelectMenu("review");
        Assert.True(Opened("market://details?id=com.quavivel.passwordgenerator"));
        Device.SelectMenu("share");
        Assert.Contains("shared https://play.google.com/store/apps/details?id=com.quavivel.passwordgenerator&referrer=utm_source%3DPG%26utm_medium%3DMain", Device.Events);

        Device.SelectMenu("extra");
        Assert.IsType<PurchaseActivity>(Device.Top);
        // Back finishes the purchase screen, so fabExtra is found on the main screen again.
        Device.Back();
        Device.Tap("fabExtra");
        Assert.IsType<PurchaseActivity>(Device.Top);

        // The restart checks that the review from the menu was saved.
        Launch();
        Assert.True(Settings.Instance.Reviewed);
    }

    [Fact]
    public void AnalyticsGetTapsAndFailedBannerLoads()
    {
        Launch();
        Device.Tap("button1");
        var adView = Device.Find<AdView>("adView");
        // Do calls the listener on the UI thread, as the ads SDK would on a failed load; each
        // analytics line is the event name followed by key=value pairs.
        Device.Do(() => adView.AdListener.OnAdFailedToLoad(new LoadAdError(3, "No fill")));

        Assert.Contains("generate_clicked", Device.Analytics);
        Assert.Contains("ad_banner_error Code=3 Message=No fill", Device.Analytics);
    }
}
