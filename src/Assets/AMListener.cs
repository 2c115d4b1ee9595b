using UnityEngine;

// Google Play billing: buys a bank pack and credits it once for each order the store reports paid.
public class AMListener : MonoBehaviour
{
	public static AMListener instance;

	void Awake()
	{
		if (instance != null)
		{
			GoogleIABManager.purchaseSucceededEvent -= instance.purchaseSucceeded;
			GoogleIABManager.purchaseFailedEvent -= instance.purchaseFailed;
		}
		instance = this;
		GoogleIABManager.purchaseSucceededEvent += purchaseSucceeded;
		GoogleIABManager.purchaseFailedEvent += purchaseFailed;
	}

	// sku: the pack's tag (BankAssets)
	public void purchase(string sku)
	{
		GoogleIAB.purchaseProduct(sku);
	}

	void purchaseSucceeded(GooglePurchase order)
	{
		if (order.purchaseState != GooglePurchaseState.Purchased || Profile.hasOrder(order.orderId))
			return;
		PlayerItems.purchase(order.productId, order.orderId);
		GoogleIAB.consumeProduct(order.productId);
	}

	void purchaseFailed(string error)
	{
		Debug.Log("Purchase failed: " + error);
	}
}
