/*
 * Holds, in a single process-wide instance, whether ad removal is active; OnPurchased sets it only
 * for the remove-ads id, and this class never clears it.
 */
namespace Quavivel.PasswordGenerator.Services
{
    public class LicenseService
    {
        public const string RemoveAdsSku = "noads";
        private bool _removeAdsActive = false;

        public bool RemoveAdsActive { get => _removeAdsActive; }

        internal static LicenseService Instance { get; } = new();

        private LicenseService()
        {}

        internal void OnPurchased(string productId)
        {
            if (productId == RemoveAdsSku)
            {
                _removeAdsActive = true;
            }
        }
    }
}
