/*
 * Drives the purchase screen against the device's store, whose next purchase answer and owned set
 * each test chooses, and checks product state, the remove-ads licence, dialogs, analytics and ad
 * visibility. OpenPurchaseScreen launches, sets the answer, opens the screen and waits for
 * loading; tests then click the one product and assert through NoAds and Licensed.
 */
using Android.Views;
using Android.Widget;
using AndroidDevice;
using Quavivel.PasswordGenerator.Model;
using Quavivel.PasswordGenerator.Services;

namespace Quavivel.PasswordGenerator.Tests;

/// <summary>The purchase screen, restore and the remove-ads licence, on the store stand-in.</summary>
public class StoreTests : AppTest
{
    /// <summary>
    /// Single() throws unless the store lists exactly one product.
    /// </summary>
    static Product NoAds => ProductManagementService.Instance.ListOfProducts.Single();

    static bool Licensed => LicenseService.Instance.RemoveAdsActive;

    /// <summary>
    /// The answer is set before the screen opens, and waiting on the loading message keeps
    /// assertions from running before the products arrive.
    /// </summary>
    void OpenPurchaseScreen(PurchaseAnswer answer = PurchaseAnswer.Unpaid)
    {
        Launch();
        Device.Store.NextPurchaseAnswer = answer;
        Device.SelectMenu("extra");
        Device.WaitUntil(() => Device.Find<View>("tvLoadingMessage").Visibility == ViewStates.Gone);
    }

    [Fact]
    public void PurchaseScreenListsTheStoresProductAndTheFreeApps()
    {
        OpenPurchaseScreen();

        // The loading text is still set after the view is hidden.
        Assert.Equal("Connecting to the store…", Text("tvLoadingMessage"));
        Assert.Contains("itemTitle: Remove ads\n    itemDescription: No more banner and interstitial ads\n    itemPrice: $1.99\n    tvBuy: Get", Device.Screen());
        Assert.Equal(ProductState.Available, NoAds.State);
        Assert.Equal(3, Device.Find<ListView>("lvFreeProducts").Adapter.Count);
        Device.ClickItem("lvFreeProducts", 2);
        Assert.True(Opened("market://details?id=com.quavivel.fruitmatch"));
    }

    [Fact]
    public void BuyingFromTheStoreAsItIsShowsTheErrorAndTracksIt()
    {
        OpenPurchaseScreen();
        // The default Unpaid answer makes the purchase fail: an error dialog titled with the
        // product, no state change, no licence, and a tracked exception.
        Device.ClickItem("lvInAppProducts", 0);

        Assert.Equal("Remove ads", Device.Dialog.Title);
        Assert.EndsWith("Billing unavailable: no payment method on this device", Device.Dialog.Message);
        Assert.Equal(ProductState.Available, NoAds.State);
        Assert.False(Licensed);
        Assert.Contains(Device.Analytics, e => e.StartsWith("app_exception Where=OnProdcutItemClick Type=InAppPurchaseException"));
    }

    [Fact]
    public void ABoughtPurchaseRemovesTheBannerAndInterstitials()
    {
        OpenPurchaseScreen(PurchaseAnswer.Bought);
        Device.ClickItem("lvInAppProducts", 0);

        Assert.Null(Device.Dialog);
        Assert.Equal(ProductState.Purchased, NoAds.State);
        Assert.Contains("tvBuy: Purchased", Device.Screen());
        Device.Back();
        Assert.Equal(ViewStates.Gone, Device.Find<View>("adView").Visibility);
        // Count 4 is one below 5, where ShouldShowInterstitialAd returns true, so the tap on
        // button1 would reach that case; zero interstitials shows the licence suppresses it.
        Settings.Instance.PasswordsGenerated = 4;
        Device.Tap("button1");
        Assert.Equal(0, Interstitials);
    }

    [Fact]
    public void AlreadyOwnedIsSilentAndPendingAwaitsConfirmation()
    {
        OpenPurchaseScreen(PurchaseAnswer.AlreadyOwned);
        Device.ClickItem("lvInAppProducts", 0);
        Assert.Null(Device.Dialog);
        // An already-owned answer raises no dialog and leaves the product Available rather than
        // Purchased.
        Assert.Equal(ProductState.Available, NoAds.State);

        // Pending on the same screen shows awaiting confirmation but grants no licence.
        Device.Store.NextPurchaseAnswer = PurchaseAnswer.Pending;
        Device.ClickItem("lvInAppProducts", 0);
        Assert.Equal(ProductState.AwaitingConfirmation, NoAds.State);
        Assert.Contains("itemIndicator: Awaiting confirmation", Device.Screen());
        Assert.False(Licensed);
    }

    [Fact]
    public void RestoreWithNothingOwnedSaysSo()
    {
        OpenPurchaseScreen();
        Device.SelectMenu("mi_restore");

        Assert.Equal("No purchases were found to restore.", Device.Dialog.Message);
    }

    [Fact]
    public void RestoreMarksWhatIsOwnedPurchased()
    {
        OpenPurchaseScreen();
        // Ownership is added after the screen has loaded, so it is restore that must pick it up.
        Device.Store.Owned.Add("noads");
        Device.SelectMenu("mi_restore");

        Assert.Null(Device.Dialog);
        Assert.Equal(ProductState.Purchased, NoAds.State);
        Assert.True(Licensed);
    }

    [Fact]
    public void APurchaseOwnedAtStartRemovesEveryBannerAndInterstitial()
    {
        // The callback marks the product owned before startup, so the licence is already active at
        // launch.
        Launch(device => device.Store.Owned.Add("noads"));

        Assert.True(Licensed);
        // The check runs before each navigation, covering the launch page, scores and about, and
        // leaves the app on home for the tap.
        foreach (var page in new[] { "scores_navigation_page", "about_navigation_page", "home_navigation_page" })
        {
            Assert.DoesNotContain("banner ad", Device.Screen());
            Device.Navigate(page);
        }
        Settings.Instance.PasswordsGenerated = 4;
        Device.Tap("button1");
        Assert.Equal(0, Interstitials);
    }
}
