// Stand-in for Unity IAP's set-up types (UnityEngine.Purchasing ConfigurationBuilder,
// StandardPurchasingModule, IDs, AppleAppStore, GooglePlay): the list of products the game asks the
// store for, each with its id on each store.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public class AppleAppStore
	{
		public const string Name = "AppleAppStore";
	}

	public class GooglePlay
	{
		public const string Name = "GooglePlay";
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

		public static StandardPurchasingModule Instance()
		{
			return instance;
		}
	}

	// A product's id on each store, by store name.
	public class IDs
	{
		internal readonly Dictionary<string, string> idsByStore = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (string store in stores)
				idsByStore[store] = id;
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		// This device is Android, so a product's store id is its Google Play id when it has one.
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			string storeId = id;
			if (storeIDs != null && storeIDs.idsByStore.ContainsKey(GooglePlay.Name))
				storeId = storeIDs.idsByStore[GooglePlay.Name];
			products.Add(new ProductDefinition(id, storeId, type));
			return this;
		}
	}
}
