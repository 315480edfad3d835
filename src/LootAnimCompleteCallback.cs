/// <summary>
/// Takes no arguments and returns nothing, so it only signals completion.
/// </summary>
public delegate void LootAnimCompleteCallback();
