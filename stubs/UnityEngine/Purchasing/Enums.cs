// Stand-in for Unity IAP's enums (UnityEngine.Purchasing): product kinds, what ProcessPurchase
// answers, and why a purchase or the store's start failed.
namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable
	}

	public enum PurchaseProcessingResult
	{
		Complete
	}

	public enum PurchaseFailureReason
	{
		ProductUnavailable,
		PaymentDeclined
	}

	public enum InitializationFailureReason
	{
		NoProductsAvailable
	}
}
