// Stand-in for the device's app store behind Unity IAP. There is no billing here: the store sells the
// products the game registered (each priced with the same plain placeholder price), and answers every
// purchase at once as unpaid (OnPurchaseFailed with PaymentDeclined) - unless a test has called
// SetNextPurchasePaid for that product, which makes its next purchase paid (ProcessPurchase). A
// restore finds nothing. Each answer is printed.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public static class StandInStore
	{
		public const string PlaceholderPriceString = "$0.99";

		static readonly HashSet<string> paidNext = new HashSet<string>();

		// For tests only: the next purchase of this product (package id or store id) is paid.
		public static void SetNextPurchasePaid(string productId)
		{
			paidNext.Add(productId);
		}

		internal static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (builder.products.Count == 0)
			{
				Debug.Log("[Store] no products to sell");
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			List<Product> products = new List<Product>();
			foreach (ProductDefinition definition in builder.products)
				products.Add(new Product(definition, new ProductMetadata(PlaceholderPriceString)));
			Debug.Log("[Store] initialized with " + products.Count + " products");
			Controller controller = new Controller(listener, new ProductCollection(products));
			listener.OnInitialized(controller, controller);
		}

		static bool TakePaid(Product product)
		{
			return paidNext.Remove(product.definition.id) || paidNext.Remove(product.definition.storeSpecificId);
		}

		class Controller : IStoreController, IExtensionProvider, IAppleExtensions
		{
			readonly IStoreListener listener;

			public Controller(IStoreListener listener, ProductCollection products)
			{
				this.listener = listener;
				this.products = products;
			}

			public ProductCollection products { get; private set; }

			public void InitiatePurchase(string productId)
			{
				Product product = products.WithID(productId);
				if (product == null)
				{
					Debug.Log("[Store] purchase of " + productId + ": no such product");
					listener.OnPurchaseFailed(new Product(new ProductDefinition(productId, productId, ProductType.Consumable), new ProductMetadata("")), PurchaseFailureReason.ProductUnavailable);
					return;
				}
				if (TakePaid(product))
				{
					Debug.Log("[Store] purchase of " + productId + ": paid");
					listener.ProcessPurchase(new PurchaseEventArgs(product));
				}
				else
				{
					Debug.Log("[Store] purchase of " + productId + ": not paid");
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				}
			}

			public T GetExtension<T>() where T : IStoreExtension
			{
				return (T)(object)this;
			}

			public void RestoreTransactions(Action<bool> callback)
			{
				Debug.Log("[Store] restore: nothing to restore");
				if (callback != null)
					callback(true);
			}
		}
	}
}
