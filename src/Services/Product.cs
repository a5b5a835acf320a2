/*
 * Plain data for one store listing or free listing: its id, texts and a ready-to-show price, plus
 * a state the purchase service moves as a purchase starts, waits or ends.
 */
namespace Quavivel.PasswordGenerator.Services
{
    public enum ProductState
    {
        Available,
        InProcessing,
        AwaitingConfirmation,
        Purchased
    }

    public enum ProductType
    {
        All
    }

    public class Product
    {
        public string ProductId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string FormattedPrice { get; set; }
        public ProductState State { get; set; }
    }
}
