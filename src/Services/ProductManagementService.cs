/*
 * Keeps one BillingClient in a shared instance. StartAsync connects and remembers the activity,
 * and every query or purchase needs it to run first. LoadProductsAsync asks only for
 * LicenseService.RemoveAdsSku, caches the details by id for PurchaseAsync, and refreshes
 * ListOfProducts in place with owned ids marked Purchased. Each store answer goes through Check,
 * and LicenseService.OnPurchased is called for each id that is bought or found owned.
 */
using Android.App;
using Android.BillingClient.Api;
using Quavivel.PasswordGenerator.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Quavivel.PasswordGenerator.Services
{
    /// <summary>
    /// Reads the store's products and purchases into lists that the purchase screen's adapters hold,
    /// buys and restores, and turns licences on for what is owned.
    /// </summary>
    public class ProductManagementService
    {
        public static ProductManagementService Instance { get; } = new();

        /// <summary>
        /// Made on the first StartAsync and kept after StopAsync. Until then it is null, so a query
        /// or purchase throws NullReferenceException.
        /// </summary>
        private BillingClient _billingClient;
        /// <summary>
        /// Null after InitializeLicenses, which starts with no activity. PurchaseAsync launches the
        /// flow on whatever activity the last StartAsync passed.
        /// </summary>
        private Activity _activity;
        /// <summary>
        /// Indexed by PurchaseAsync, so buying an id the last load didn't return throws
        /// KeyNotFoundException. The catch there sets that product back to Available.
        /// </summary>
        private readonly Dictionary<string, ProductDetails> _productDetails = new();

        /// <summary>
        /// Filled in place, since the adapters keep these list objects.
        /// </summary>
        public List<Product> ListOfProducts { get; } = new();

        /// <summary>
        /// No State is set, so each entry stays Available, the enum's zero value; no method here
        /// changes these entries.
        /// </summary>
        public List<Product> ListOfFreeProducts { get; } = new()
        {
            new() { ProductId = "com.quavivel.passwordmanager", Name = "Password Manager", Description = "Keep all your passwords safe in one place", FormattedPrice = "Free" },
            new() { ProductId = "com.quavivel.alphabetmatchplus", Name = "Alphabet Match Plus", Description = "Learn the alphabet with a matching game", FormattedPrice = "Free" },
            new() { ProductId = "com.quavivel.fruitmatch", Name = "Fruit Match", Description = "Match the fruits in this puzzle game", FormattedPrice = "Free" }
        };

        private ProductManagementService()
        {
        }

        /// <summary>
        /// Returns at once: owned purchases turn their licences on when the store answers.
        /// </summary>
        public async void InitializeLicenses()
        {
            // As an async void method, nothing can await or catch this, so every failure, a non-Ok
            // Check included, is published here.
            try
            {
                await StartAsync(null);
                foreach (var productId in await QueryOwnedProductsAsync())
                {
                    LicenseService.Instance.OnPurchased(productId);
                }
                await StopAsync();
            }
            catch (Exception ex)
            {
                ExceptionHelper.Publish(ex, nameof(InitializeLicenses));
            }
        }

        public async Task StartAsync(Activity activity)
        {
            _activity = activity;
            _billingClient ??= new BillingClient(Application.Context);
            Check(await _billingClient.StartConnectionAsync());
        }

        public Task StopAsync()
        {
            _billingClient?.EndConnection();
            return Task.CompletedTask;
        }

        public async Task LoadProductsAsync(ProductType productType)
        {
            var (result, productDetails) = await _billingClient.QueryProductDetailsAsync(new[] { LicenseService.RemoveAdsSku });
            Check(result);
            // This second store call is also checked, and it lets each State be set in the same
            // pass.
            var owned = await QueryOwnedProductsAsync();

            foreach (var details in productDetails)
            {
                _productDetails[details.ProductId] = details;
                // Products are updated in place so list objects already handed out see the change,
                // and a repeat load finds the id and adds no duplicate.
                var product = ListOfProducts.Find(p => p.ProductId == details.ProductId);
                if (product == null)
                {
                    product = new Product { ProductId = details.ProductId };
                    ListOfProducts.Add(product);
                }
                product.Name = details.Title;
                product.Description = details.Description;
                product.FormattedPrice = details.FormattedPrice;
                // This overwrites any earlier state, so an InProcessing or AwaitingConfirmation
                // product becomes Available unless the store lists it as owned.
                product.State = owned.Contains(details.ProductId) ? ProductState.Purchased : ProductState.Available;
            }
        }

        /// <summary>
        /// InProcessing during the store's flow; then Purchased with its licence, or
        /// AwaitingConfirmation when pending; on an error Available again.
        /// </summary>
        public async Task PurchaseAsync(Product product)
        {
            product.State = ProductState.InProcessing;
            try
            {
                var (result, purchases) = await _billingClient.LaunchBillingFlowAsync(_activity, _productDetails[product.ProductId]);
                Check(result);
                // Only a Pending entry for this product's id stops here; any other Ok answer goes
                // on to Purchased.
                if (purchases.Any(p => p.ProductId == product.ProductId && p.PurchaseState == PurchaseState.Pending))
                {
                    product.State = ProductState.AwaitingConfirmation;
                    return;
                }
                product.State = ProductState.Purchased;
                LicenseService.Instance.OnPurchased(product.ProductId);
            }
            catch
            {
                // Any failure, such as a Check throw of BillingUnavailable or ItemAlreadyOwned,
                // resets the state before the exception is rethrown.
                product.State = ProductState.Available;
                throw;
            }
        }

        /// <summary>
        /// True when something was restored.
        /// </summary>
        public async Task<bool> RestoreAsync(ProductType productType)
        {
            // Every owned id is licensed even when ListOfProducts lacks it; only listed products
            // get their State changed.
            var owned = await QueryOwnedProductsAsync();
            foreach (var productId in owned)
            {
                LicenseService.Instance.OnPurchased(productId);
                var product = ListOfProducts.Find(p => p.ProductId == productId);
                if (product != null)
                {
                    product.State = ProductState.Purchased;
                }
            }
            // Counts owned ids, not newly restored ones, so repeating a restore with the same
            // purchases returns true again.
            return owned.Count > 0;
        }

        private async Task<List<string>> QueryOwnedProductsAsync()
        {
            var (result, purchases) = await _billingClient.QueryPurchasesAsync();
            Check(result);
            return purchases.Where(p => p.PurchaseState == PurchaseState.Purchased).Select(p => p.ProductId).ToList();
        }

        /// <summary>
        /// Any answer but Ok is thrown as the PurchaseError of the same name, else GeneralError.
        /// </summary>
        private static void Check(BillingResult result)
        {
            if (result.ResponseCode == BillingResponseCode.Ok)
            {
                return;
            }
            // For example, ItemAlreadyOwned parses to PurchaseError.ItemAlreadyOwned, while a code
            // whose name PurchaseError lacks fails TryParse and gives GeneralError. The store's
            // DebugMessage becomes the exception message.
            throw new InAppPurchaseException(
                Enum.TryParse(result.ResponseCode.ToString(), out PurchaseError error) ? error : PurchaseError.GeneralError,
                result.DebugMessage);
        }
    }
}
