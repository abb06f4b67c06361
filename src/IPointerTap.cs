#nullable enable

/// <summary>
/// Takes a tap: a press released without a drag.
/// </summary>
public interface IPointerTap : IInputReceiver
{
    void OnPointerTap(PointerData data);
}
