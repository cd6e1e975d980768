/*
 * Stand-in for Plugin.InAppBilling. There is no app store here, so the billing service answers
 * unpaid: it connects, and a purchase returns none. Current may be replaced, which only tests do.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; set; } = new InAppBillingImplementation();
    }

    public class InAppBillingImplementation : IInAppBilling
    {
        public Task<bool> ConnectAsync(ItemType itemType = ItemType.InAppPurchase) => Task.FromResult(true);

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload) => Task.FromResult<InAppBillingPurchase>(null);

        public Task DisconnectAsync() => Task.CompletedTask;

        /// <summary>No store activity hands results back here.</summary>
        public static void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }
    }
}

namespace Plugin.InAppBilling.Abstractions
{
    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(ItemType itemType = ItemType.InAppPurchase);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload);
        Task DisconnectAsync();
    }

    public enum ItemType
    {
        InAppPurchase,
    }

    public class InAppBillingPurchase
    {
    }

    public enum PurchaseError
    {
        AlreadyOwned,
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base(error.ToString())
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }
}
