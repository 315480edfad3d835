/// <summary>
/// A parameterless notification, such as a popup's confirmation handler.
/// </summary>
public delegate void Callback();
