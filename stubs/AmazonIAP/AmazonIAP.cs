// Stand-in for the Amazon in-app purchasing plug-in (Prime31 AmazonIAP): records requests; a purchase fails unless a test sets AnswerPaid.
using System;
using System.Collections.Generic;

public class AmazonReceipt
{
	public string sku;
	public string token;
}

public static class AmazonIAPManager
{
	public static event Action<AmazonReceipt> purchaseSuccessfulEvent;
	public static event Action<string> purchaseFailedEvent;

	internal static void answer(string sku)
	{
		if (AmazonIAP.AnswerPaid)
		{
			AmazonIAP.orders++;
			AmazonReceipt r = new AmazonReceipt { sku = sku, token = "amzn-stand-in-" + AmazonIAP.orders };
			if (purchaseSuccessfulEvent != null) purchaseSuccessfulEvent(r);
		}
		else if (purchaseFailedEvent != null)
			purchaseFailedEvent("FAILED");
	}
}

public static class AmazonIAP
{
	public static bool AnswerPaid = false;	// only a test's own call sets it
	public static int orders = 0;
	public static List<string> calls = new List<string>();

	public static void initiatePurchaseRequest(string sku)
	{
		calls.Add("purchase " + sku);
		AmazonIAPManager.answer(sku);
	}
}
