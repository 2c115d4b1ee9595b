// Stand-in for the Google Play in-app billing plug-in (Prime31 GoogleIAB): records requests; a purchase fails unless a test sets AnswerPaid.
using System;
using System.Collections.Generic;

public enum GooglePurchaseState { Purchased, Canceled, Refunded }

public class GooglePurchase
{
	public string orderId;
	public string productId;
	public GooglePurchaseState purchaseState;
}

public static class GoogleIABManager
{
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;

	internal static void answer(string sku)
	{
		if (GoogleIAB.AnswerPaid)
		{
			GoogleIAB.orders++;
			GooglePurchase p = new GooglePurchase { orderId = "GPA.stand-in." + GoogleIAB.orders, productId = sku, purchaseState = GooglePurchaseState.Purchased };
			if (purchaseSucceededEvent != null) purchaseSucceededEvent(p);
		}
		else if (purchaseFailedEvent != null)
			purchaseFailedEvent("User canceled");
	}
}

public static class GoogleIAB
{
	public static bool AnswerPaid = false;	// only a test's own call sets it
	public static int orders = 0;
	public static List<string> calls = new List<string>();

	public static void purchaseProduct(string sku)
	{
		calls.Add("purchase " + sku);
		GoogleIABManager.answer(sku);
	}

	public static void consumeProduct(string sku)
	{
		calls.Add("consume " + sku);
	}
}
