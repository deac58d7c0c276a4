// Stand-in for Plugin.InAppBilling: a store that answers unpaid (connects, knows no product, a purchase
// fails with BillingUnavailable, holds no purchase). Only a test's NextPurchaseError/RecordPurchase change that.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; set; } = new InAppBillingImplementation();
    }

    public class InAppBillingImplementation : IInAppBilling
    {
        private readonly List<string> _purchases = new List<string>();

        // Test hook: the next purchase or restore throws this error.
        public PurchaseError? NextPurchaseError { get; set; }

        // Test hook: a purchase that GetPurchasesAsync then returns.
        public void RecordPurchase(string productId)
        {
            lock (_purchases)
            {
                _purchases.Add(productId);
            }
        }

        /// <summary>
        /// Always true without contacting any store; the real plugin returns false when it cannot
        /// connect.
        /// </summary>
        public Task<bool> ConnectAsync() => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        /// <summary>
        /// Always empty, whatever ids are asked for; the real plugin asks the store and returns the
        /// products it knows.
        /// </summary>
        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds) =>
            Task.FromResult(Enumerable.Empty<InAppBillingProduct>());

        public async Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
        {
            var error = TakeError() ?? PurchaseError.BillingUnavailable;
            Console.Out.WriteLine("[store] purchase " + productId + ": " + error);
            // Every purchase throws here, with BillingUnavailable unless a test set
            // NextPurchaseError; the real plugin can return a completed purchase.
            throw new InAppBillingPurchaseException(error);
        }

        public async Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            var error = TakeError();
            lock (_purchases)
            {
                Console.Out.WriteLine("[store] restore: " + (error?.ToString() ?? string.Join(", ", _purchases.DefaultIfEmpty("none"))));
                if (error != null)
                {
                    throw new InAppBillingPurchaseException(error.Value);
                }
                return _purchases.Select(p => new InAppBillingPurchase { ProductId = p, State = PurchaseState.Purchased }).ToList();
            }
        }

        private PurchaseError? TakeError()
        {
            var error = NextPurchaseError;
            NextPurchaseError = null;
            return error;
        }
    }
}

namespace Plugin.InAppBilling.Abstractions
{
    public interface IInAppBilling
    {
        Task<bool> ConnectAsync();
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
    }

    public enum ItemType { InAppPurchase, Subscription }

    public enum PurchaseState { Purchased, Canceled }

    public enum PurchaseError
    {
        BillingUnavailable, DeveloperError, ItemUnavailable, GeneralError, UserCancelled, AppStoreUnavailable,
        PaymentNotAllowed, PaymentInvalid, InvalidProduct, ProductRequestFailed, RestoreFailed, ServiceUnavailable
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public PurchaseState State { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error, string message = null)
            : base(message ?? error.ToString())
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }
}
