// Stand-in for the Unity engine's in-app purchasing (products, failure reasons and the purchase
// button), for local runs and tests. The button asks a store stand-in, which answers unpaid unless a
// test has told it otherwise.
using UnityEngine.Events;

namespace UnityEngine.Purchasing
{
    public class ProductDefinition
    {
        public ProductDefinition(string id) { this.id = id; }

        public string id { get; private set; }
    }

    public class Product
    {
        public Product(ProductDefinition definition) { this.definition = definition; }

        public ProductDefinition definition { get; private set; }
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    /// <summary>
    /// The store's answer. Unpaid unless answer_paid is set, which only tests can do (it is
    /// internal); Host.Init resets it.
    /// </summary>
    internal static class StoreStandIn
    {
        internal static bool answer_paid;

        internal static void Reset() { answer_paid = false; }
    }

    /// <summary>A purchase button for one product; its click calls PurchaseProduct.</summary>
    public class IAPButton : MonoBehaviour
    {
        public string productId;
        public UnityEvent<Product> onPurchaseComplete = new UnityEvent<Product>();
        public UnityEvent<Product, PurchaseFailureReason> onPurchaseFailed = new UnityEvent<Product, PurchaseFailureReason>();

        /// <summary>Asks the store; its answer arrives next frame through one of the two events.</summary>
        public void PurchaseProduct()
        {
            Product product = new Product(new ProductDefinition(productId));
            FrameLoop.NextFrame(() =>
            {
                if (StoreStandIn.answer_paid)
                {
                    Host.Write("store: " + productId + " paid");
                    onPurchaseComplete.Invoke(product);
                }
                else
                {
                    Host.Write("store: " + productId + " " + PurchaseFailureReason.PaymentDeclined);
                    onPurchaseFailed.Invoke(product, PurchaseFailureReason.PaymentDeclined);
                }
            });
        }
    }
}
