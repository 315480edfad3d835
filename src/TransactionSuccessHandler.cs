/// <summary>
/// Declares a callback type that receives a BaseTransaction and returns nothing.
/// </summary>
public delegate void TransactionSuccessHandler(BaseTransaction transaction);
