// Stand-in for Unity IAP's UnityEngine.Purchasing.UnityPurchasing: starts the store (the stand-in
// store, StandInStore) with the game's products and hands it to the game's listener at once.
namespace UnityEngine.Purchasing
{
	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			StandInStore.Initialize(listener, builder);
		}
	}
}
