using UnityEngine;

// Amazon billing: buys a bank pack and credits it once for each receipt the store sends.
public class AmazonIAPEventListener : MonoBehaviour
{
	public static AmazonIAPEventListener instance;

	void Awake()
	{
		if (instance != null)
		{
			AmazonIAPManager.purchaseSuccessfulEvent -= instance.purchaseSuccessful;
			AmazonIAPManager.purchaseFailedEvent -= instance.purchaseFailed;
		}
		instance = this;
		AmazonIAPManager.purchaseSuccessfulEvent += purchaseSuccessful;
		AmazonIAPManager.purchaseFailedEvent += purchaseFailed;
	}

	// sku: the pack's tag (BankAssets)
	public void purchase(string sku)
	{
		AmazonIAP.initiatePurchaseRequest(sku);
	}

	void purchaseSuccessful(AmazonReceipt receipt)
	{
		if (Profile.hasOrder(receipt.token))
			return;
		PlayerItems.purchase(receipt.sku, receipt.token);
	}

	void purchaseFailed(string reason)
	{
		Debug.Log("Purchase failed: " + reason);
	}
}
