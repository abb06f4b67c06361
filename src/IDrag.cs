#nullable enable

/// <summary>
/// Takes a drag that started on it, step by step.
/// </summary>
public interface IDrag : IInputReceiver
{
    void OnDragStart(DragData data);
    void OnDrag(DragData data);
    void OnDragEnd(PointerData data);
}
