// Stand-in for Unity IAP's product types (UnityEngine.Purchasing Product, ProductDefinition,
// ProductMetadata, ProductCollection, PurchaseEventArgs): a product the store sells, its id and kind,
// its price text, and the store's list of them.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public class ProductDefinition
	{
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }

		public ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; private set; }

		public ProductMetadata(string priceString)
		{
			localizedPriceString = priceString;
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }

		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
		}
	}

	public class ProductCollection
	{
		readonly List<Product> products;

		internal ProductCollection(List<Product> products)
		{
			this.products = products;
		}

		// The product with that id (or that store-specific id), or null.
		public Product WithID(string id)
		{
			foreach (Product product in products)
			{
				if (product.definition.id == id || product.definition.storeSpecificId == id)
					return product;
			}
			return null;
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}
	}
}
