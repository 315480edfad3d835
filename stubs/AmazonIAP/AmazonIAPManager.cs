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

	static readonly Queue<Action> pending = new Queue<Action>();
	static AmazonIAPManager instance;

	void Awake()
	{
		instance = this;
	}

	// The store answers asynchronously, as the device's Amazon service does: on the next frame.
	internal static void Post(Action answer)
	{
		if (instance == null)
		{
			GameObject go = new GameObject("AmazonIAPManager");
			instance = go.AddComponent<AmazonIAPManager>();
			DontDestroyOnLoad(go);
		}
		pending.Enqueue(answer);
	}

	void Update()
	{
		// Answers posted while these run wait for the next frame.
		int count = pending.Count;
		for (int i = 0; i < count; i++)
		{
			pending.Dequeue()();
		}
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
