#nullable enable

/// <summary>
/// Takes the press of a pointer.
/// </summary>
public interface IPointerDown : IInputReceiver
{
    void OnPointerDown(PointerData data);
}
