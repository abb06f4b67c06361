#nullable enable

/// <summary>
/// Takes the release of a pointer.
/// </summary>
public interface IPointerUp : IInputReceiver
{
    void OnPointerUp(PointerData data);
}
