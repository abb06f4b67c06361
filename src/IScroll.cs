#nullable enable

/// <summary>
/// Takes mouse-wheel and two-finger scrolls.
/// </summary>
public interface IScroll : IInputReceiver
{
    void OnScroll(float amount);
    void OnFinishedScrolling();
}
