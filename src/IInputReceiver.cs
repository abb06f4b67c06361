#nullable enable

/// <summary>
/// An object that takes pointer input while enabled.
/// </summary>
public interface IInputReceiver
{
    bool enabled { get; set; }
}
