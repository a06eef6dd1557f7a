/*
 * Runs a real-money purchase in three hops. Purchase asks the server for a payload, passes it with
 * the product id to BillingStore, and on store success hands the receipt to Verify. Verify asks
 * the server to check the receipt and raises PurchaseSuccessfulEvent only if it is accepted.
 * RequestProducts caches the store's products by id so that Verify can send the price and currency
 * with the receipt and to analytics. Initialize must run before Purchase, and Shutdown clears both
 * the flag and the cache.
 */
using System;
using System.Collections.Generic;
using Billing;
using Store.Model;
using TelreVo.Net;
using TelreVo.Game.ServiceModel.Dtos;

namespace TelreVo.Purchase {
    /// <summary>
    /// 課金処理. Real-money purchases through the platform store: the server hands out a payload
    /// for the product, the store takes the payment, and the server verifies the receipt before
    /// PurchaseSuccessfulEvent is raised.
    /// </summary>
    public static class PurchaseManager {
        public static event Action<List<Product>> ProductListReceivedEvent;
        public static event Action<PurchaseError> ProductListRequestFailedEvent;
        public static event Action<string> PurchaseSuccessfulEvent;
        public static event Action<PurchaseError> PurchaseFailedEvent;
        public static event Action<PurchaseError> PurchaseCancelledEvent;

        /// <summary>
        /// Only Purchase reads this flag; RequestProducts and Verify run whether or not Initialize
        /// was called.
        /// </summary>
        private static bool initialized;
        /// <summary>
        /// Filled by RequestProducts and read by Verify. An id seen twice keeps the latest store
        /// entry, and entries stay until Shutdown.
        /// </summary>
        private static Dictionary<string, Product> products = new Dictionary<string, Product>();

        public static void Initialize() {
            initialized = true;
        }

        public static void Shutdown() {
            initialized = false;
            products.Clear();
        }

        /// <summary>
        /// Asks the store for the products (the shop asks before it initializes the store); ids that it doesn't
        /// sell are left out of the list.
        /// </summary>
        public static void RequestProducts(List<string> productIds) {
            BillingStore.RequestProducts(productIds, delegate(List<BillingProduct> found) {
                // Only the id, price and currency code are copied from each store product. An
                // empty store answer gives an empty list, which is still raised.
                List<Product> list = found.ConvertAll(p => new Product { Id = p.Id, Price = p.Price, CurrencyCode = p.CurrencyCode });
                foreach (Product product in list) {
                    products[product.Id] = product;
                }
                if (ProductListReceivedEvent != null) {
                    ProductListReceivedEvent(list);
                }
            });
        }

        public static void Purchase(string productId) {
            // Fails synchronously, before any server or store call, so handlers run inside the
            // caller's Purchase call.
            if (!initialized) {
                Raise(PurchaseFailedEvent, new PurchaseError("The store is not initialized", productId));
                return;
            }
            // The payload comes from the server first, and the store purchase starts only inside
            // this callback.
            Connection.Instance.Server.GetPurchasePayload(productId, delegate(Response response) {
                GetPurchasePayloadResponseDto payload = response.Object as GetPurchasePayloadResponseDto;
                // A response whose object is not a GetPurchasePayloadResponseDto is treated like a
                // missing payload.
                if (payload == null) {
                    Raise(PurchaseFailedEvent, new PurchaseError("No payload for the purchase", productId));
                    return;
                }
                // On success the store calls back with a transaction id and receipt; both other
                // callbacks pass the store's reason on to PurchaseFailedEvent.
                BillingStore.Purchase(productId, payload.Payload,
                    delegate(string transactionId, string receipt) {
                        Verify(new Transaction { TransactionId = transactionId, ProductId = productId, Receipt = receipt });
                    },
                    delegate(string reason) {
                        Raise(PurchaseFailedEvent, new PurchaseError(reason, productId));
                    },
                    delegate(string reason) {
                        Raise(PurchaseFailedEvent, new PurchaseError(reason, productId));
                    });
            }, delegate(ErrorResponse error) {
                // A server error reports the same message as a missing payload, so handlers cannot
                // tell the two apart by text.
                Raise(PurchaseFailedEvent, new PurchaseError("No payload for the purchase", productId));
                return true;
            });
        }

        /// <summary>
        /// The purchase counts only when the server finds the receipt valid for that product.
        /// </summary>
        private static void Verify(Transaction transaction) {
            Product product;
            // If RequestProducts never returned this id, product stays null and the price and
            // currency go to the server as null.
            products.TryGetValue(transaction.ProductId, out product);
            var request = new VerifyPayment {
                TransactionReceipt = transaction.Receipt,
                Price = product != null ? product.Price : null,
                CurrencyCode = product != null ? product.CurrencyCode : null
            };
            Connection.Instance.Server.VerifyPayment(request, delegate(Response response) {
                VerifyPaymentResponseDto result = response.Object as VerifyPaymentResponseDto;
                // The server's answer must name the same product, so a receipt that is valid for a
                // different product id still fails.
                if (result == null || !result.IsValid || result.ProductId != transaction.ProductId) {
                    Raise(PurchaseFailedEvent, new PurchaseError("The receipt was not accepted", transaction.ProductId));
                    return;
                }
                // Analytics is recorded only when the cached product supplies the price, and it
                // runs before the success handlers.
                if (product != null) {
                    Analytics.TrackPayment(product.Id, product.Price, product.CurrencyCode);
                }
                if (PurchaseSuccessfulEvent != null) {
                    PurchaseSuccessfulEvent(transaction.ProductId);
                }
            }, delegate(ErrorResponse error) {
                Raise(PurchaseFailedEvent, new PurchaseError("The receipt was not accepted", transaction.ProductId));
                return true;
            });
        }

        /// <summary>
        /// Skips the call when nobody has subscribed, so raising an event with no handlers does
        /// nothing.
        /// </summary>
        private static void Raise(Action<PurchaseError> handler, PurchaseError error) {
            if (handler != null) {
                handler(error);
            }
        }
    }
}
