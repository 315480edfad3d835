/// <summary>
/// Receives the outcome of a purchase; LtoFlashSaleItem reads its Successful flag.
/// </summary>
public delegate void IAPCompleteCallback(IAPResult result);
