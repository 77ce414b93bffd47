// Stand-in for the Prime31 Google billing plug-in: no store is reachable, so billing is unsupported and nothing is ever bought.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePurchase
{
	public string productId { get; set; }
	public string developerPayload { get; set; }
}

public class GoogleSkuInfo
{
	public string title { get; set; }
	public string price { get; set; }
	public string type { get; set; }
	public string description { get; set; }
	public string productId { get; set; }
	public string priceCurrencyCode { get; set; }
}

public static class GoogleIAB
{
	/// <summary>
	/// Ignores the key and raises billingNotSupportedEvent a frame later, where the real plug-in
	/// binds to Google Play billing.
	/// </summary>
	public static void init(string publicKey) { GoogleIABManager.Answer(() => GoogleIABManager.billingNotSupportedEvent?.Invoke(GoogleIABManager.Unavailable)); }

	public static void queryInventory(string[] skus) { GoogleIABManager.Answer(() => GoogleIABManager.queryInventoryFailedEvent?.Invoke(GoogleIABManager.Unavailable)); }

	/// <summary>
	/// Only raises purchaseFailedEvent a frame later, where the real plug-in opens the Google Play
	/// purchase flow.
	/// </summary>
	public static void purchaseProduct(string sku, string developerPayload)
	{
		GoogleIABManager.Answer(() => GoogleIABManager.purchaseFailedEvent?.Invoke(GoogleIABManager.Unavailable, GoogleIABManager.BillingUnavailable));
	}

	public static void consumeProduct(string sku) { GoogleIABManager.Answer(() => GoogleIABManager.consumePurchaseFailedEvent?.Invoke(GoogleIABManager.Unavailable)); }

	public static void setAutoVerifySignatures(bool shouldVerify) { Debug.Log("GoogleIAB: signature checking " + (shouldVerify ? "on" : "off")); }
}

/// <summary>The billing events, raised on the main thread in a later frame.</summary>
public static class GoogleIABManager
{
	internal const string Unavailable = "Billing is not available";
	internal const int BillingUnavailable = 3;

	public static Action billingSupportedEvent;
	public static Action<string> billingNotSupportedEvent;
	public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static Action<string> queryInventoryFailedEvent;
	public static Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static Action<GooglePurchase> purchaseSucceededEvent;
	public static Action<string, int> purchaseFailedEvent;
	public static Action<string> consumePurchaseFailedEvent;

	internal static void Answer(Action raise)
	{
		Debug.Log("GoogleIAB: " + Unavailable);
		PluginRunner.Later(raise);
	}
}

public static class EtceteraAndroid
{
	public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isAmazonAppStore)
	{
		Debug.Log("EtceteraAndroid: review prompt: " + title);
	}

	public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML)
	{
		Debug.Log("EtceteraAndroid: e-mail to " + toAddress + ": " + subject);
	}
}
