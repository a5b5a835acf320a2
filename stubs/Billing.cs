// Stand-in of Play Billing (the store), on the text-mode device stand-in: it lists one in-app product
// and answers every purchase unpaid (billing unavailable). Only a test's own call sets an owned
// purchase or the next purchase answer, through Device.Store.
using Android.App;
using Android.Content;
using AndroidDevice;

namespace AndroidDevice
{
    public enum PurchaseAnswer { Unpaid, Bought, AlreadyOwned, Pending }

    /// <summary>The store's side: its listing, the purchases owned, the answer to the next purchase.</summary>
    public class PlayStore
    {
        internal readonly Android.BillingClient.Api.ProductDetails[] Listing =
            [new("noads", "Remove ads", "No more banner and interstitial ads", "$1.99")];

        public List<string> Owned { get; } = new();
        public PurchaseAnswer NextPurchaseAnswer { get; set; }
    }
}

namespace Android.BillingClient.Api
{
    public enum BillingResponseCode { Ok, BillingUnavailable, ItemAlreadyOwned }

    public enum PurchaseState { Purchased, Pending }

    public record BillingResult(BillingResponseCode ResponseCode, string DebugMessage);

    public record ProductDetails(string ProductId, string Title, string Description, string FormattedPrice);

    public record Purchase(string ProductId, PurchaseState PurchaseState);

    public class BillingClient
    {
        static readonly BillingResult Ok = new(BillingResponseCode.Ok, "");

        static PlayStore Store => Device.Current.Store;

        public BillingClient(Context context) { }

        public Task<BillingResult> StartConnectionAsync() => Task.FromResult(Ok);

        public void EndConnection() { }

        public Task<(BillingResult, List<ProductDetails>)> QueryProductDetailsAsync(IEnumerable<string> productIds) =>
            Task.FromResult((Ok, Store.Listing.Where(p => productIds.Contains(p.ProductId)).ToList()));

        public Task<(BillingResult, List<Purchase>)> QueryPurchasesAsync() =>
            Task.FromResult((Ok, Store.Owned.Select(id => new Purchase(id, PurchaseState.Purchased)).ToList()));

        /// <summary>Answers with the store's next purchase answer, then unpaid again.</summary>
        public Task<(BillingResult, List<Purchase>)> LaunchBillingFlowAsync(Activity activity, ProductDetails product)
        {
            var answer = Store.NextPurchaseAnswer;
            Store.NextPurchaseAnswer = PurchaseAnswer.Unpaid;
            if (answer == PurchaseAnswer.Bought) Store.Owned.Add(product.ProductId);
            return Task.FromResult(answer switch
            {
                PurchaseAnswer.Bought => (Ok, [new Purchase(product.ProductId, PurchaseState.Purchased)]),
                PurchaseAnswer.Pending => (Ok, [new Purchase(product.ProductId, PurchaseState.Pending)]),
                PurchaseAnswer.AlreadyOwned => (new(BillingResponseCode.ItemAlreadyOwned, "Item already owned"), []),
                _ => (new BillingResult(BillingResponseCode.BillingUnavailable, "Billing unavailable: no payment method on this device"),
                    new List<Purchase>()),
            });
        }
    }
}
