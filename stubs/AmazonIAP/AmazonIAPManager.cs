// Stand-in for the Amazon In-App Purchasing plugin's AmazonIAPManager: the store's answers, raised as events on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AmazonIAPManager : MonoBehaviour
{
	public static event Action itemDataRequestFailedEvent;
	public static event Action<List<string>, List<AmazonItem>> itemDataRequestFinishedEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<AmazonReceipt> purchaseSuccessfulEvent;
	public static event Action<string> onGetUserIdResponseEvent;

	// The player answers the store's purchase sheet after this long.
	internal const float PurchaseSheetSeconds = 1f;

	static readonly List<KeyValuePair<float, Action>> pending = new List<KeyValuePair<float, Action>>();
	static AmazonIAPManager instance;

	void Awake()
	{
		instance = this;
	}

	internal static void Post(Action answer)
	{
		Post(answer, 0f);
	}

	// The store answers asynchronously, as the device's Amazon service does: on a later frame, delaySeconds on.
	internal static void Post(Action answer, float delaySeconds)
	{
		if (instance == null)
		{
			GameObject go = new GameObject("AmazonIAPManager");
			instance = go.AddComponent<AmazonIAPManager>();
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
		itemDataRequestFailedEvent = null;
		itemDataRequestFinishedEvent = null;
		purchaseFailedEvent = null;
		purchaseSuccessfulEvent = null;
		onGetUserIdResponseEvent = null;
		pending.Clear();
	}

	internal static void RaiseItemDataRequestFinished(List<string> unavailableSkus, List<AmazonItem> items)
	{
		if (itemDataRequestFinishedEvent != null) itemDataRequestFinishedEvent(unavailableSkus, items);
	}

	internal static void RaisePurchaseFailed(string reason)
	{
		if (purchaseFailedEvent != null) purchaseFailedEvent(reason);
	}

	internal static void RaisePurchaseSuccessful(AmazonReceipt receipt)
	{
		if (purchaseSuccessfulEvent != null) purchaseSuccessfulEvent(receipt);
	}

	internal static void RaiseGetUserIdResponse(string userId)
	{
		if (onGetUserIdResponseEvent != null) onGetUserIdResponseEvent(userId);
	}
}
