// Stand-in for the Prime31 Google IAB plugin's GoogleIABManager: the store's answers, raised as events on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoogleIABManager : MonoBehaviour
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;

	// The player answers the store's purchase sheet after this long.
	internal const float PurchaseSheetSeconds = 1f;

	static readonly List<KeyValuePair<float, Action>> pending = new List<KeyValuePair<float, Action>>();
	static GoogleIABManager instance;

	internal static void Post(Action answer)
	{
		Post(answer, 0f);
	}

	// The store answers asynchronously, as the device's billing service does: on a later frame, delaySeconds on.
	internal static void Post(Action answer, float delaySeconds)
	{
		if (instance == null)
		{
			GameObject go = new GameObject("GoogleIABManager");
			instance = go.AddComponent<GoogleIABManager>();
			DontDestroyOnLoad(go);
		}
		pending.Add(new KeyValuePair<float, Action>(Time.time + delaySeconds, answer));
	}

	void Update()
	{
		// The answers due now; answers posted while these run wait for the next frame.
		List<KeyValuePair<float, Action>> due = pending.FindAll(p => p.Key <= Time.time);
		pending.RemoveAll(p => p.Key <= Time.time);
		foreach (KeyValuePair<float, Action> answer in due)
		{
			answer.Value();
		}
	}

	// The plug-in goes with the engine (a reset between tests): so do its listeners and unsent answers.
	void OnDestroy()
	{
		if (!ReferenceEquals(instance, this)) return;
		billingSupportedEvent = null;
		billingNotSupportedEvent = null;
		queryInventorySucceededEvent = null;
		queryInventoryFailedEvent = null;
		purchaseCompleteAwaitingVerificationEvent = null;
		purchaseSucceededEvent = null;
		purchaseFailedEvent = null;
		pending.Clear();
	}

	internal static void RaiseBillingSupported()
	{
		if (billingSupportedEvent != null) billingSupportedEvent();
	}

	internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus);
	}

	internal static void RaisePurchaseSucceeded(GooglePurchase purchase)
	{
		if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase);
		if (purchaseCompleteAwaitingVerificationEvent != null) purchaseCompleteAwaitingVerificationEvent(purchase.originalJson, purchase.signature);
	}

	internal static void RaisePurchaseFailed(string error)
	{
		if (purchaseFailedEvent != null) purchaseFailedEvent(error);
	}
}
