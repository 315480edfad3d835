using UnityEngine;

/// <summary>
/// Utility class to standardize purchase results
/// </summary>
public class IAPResult
{
	/// <summary>
	/// Defaults to failure; only a completed purchase path sets it to true.
	/// </summary>
	public bool Successful = false;
	public string Message = null;
	public InAppPurchaseComponent AttemptedPurchase = null;
}
