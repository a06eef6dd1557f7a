// Stands in for the platform's in-app billing (the app store): it lists the products registered with it, and answers every purchase unpaid unless a test has set it paid.
using System;
using System.Collections.Generic;

namespace Billing
{
	public static class BillingStore
	{
		private static readonly Dictionary<string, BillingProduct> products = new Dictionary<string, BillingProduct>();
		private static bool paid;

		/// <summary>
		/// Puts a product on sale; for the host or a test.
		/// </summary>
		public static void AddProduct(string id, string price, string currencyCode)
		{
			products[id] = new BillingProduct { Id = id, Price = price, CurrencyCode = currencyCode };
		}

		/// <summary>
		/// Whether purchases are paid; only a test's own call sets it.
		/// </summary>
		public static void SetPaid(bool isPaid)
		{
			paid = isPaid;
		}

		/// <summary>
		/// Answers, on the next frame, with the requested products that are on sale; ids the store doesn't sell are left out.
		/// </summary>
		public static void RequestProducts(IList<string> productIds, Action<List<BillingProduct>> onReceived)
		{
			List<BillingProduct> found = new List<BillingProduct>();
			foreach (string id in productIds)
			{
				BillingProduct product;
				if (products.TryGetValue(id, out product))
				{
					found.Add(product);
				}
			}
			BillingListener.Post(() => onReceived(found));
		}

		/// <summary>
		/// Buys a product: onPaid gets the transaction id and the receipt (product, payload and transaction)
		/// when paid, onUnpaid the reason when the payment wasn't made, onFailed the reason when the
		/// product isn't on sale.
		/// </summary>
		public static void Purchase(string productId, string payload, Action<string, string> onPaid, Action<string> onUnpaid, Action<string> onFailed)
		{
			if (!products.ContainsKey(productId))
			{
				onFailed("Product not on sale: " + productId);
				return;
			}
			if (!paid)
			{
				onUnpaid("Payment not made");
				return;
			}
			string transactionId = Guid.NewGuid().ToString("N");
			onPaid(transactionId, productId + ";" + payload + ";" + transactionId);
		}
	}
}
