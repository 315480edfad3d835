/// <summary>
/// Callback signature for events that report the DraggableElement they concern.
/// </summary>
public delegate void DraggableElementEventHandler(DraggableElement element);
