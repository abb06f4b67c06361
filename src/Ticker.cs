#nullable enable

using System;
using UnityEngine;

/// <summary>
/// Calls onUpdate once a frame, for the code that runs outside components (tweens, action queues).
/// </summary>
public class Ticker : MonoBehaviour
{
    public static Action? onUpdate;

    /// <summary>
    /// Clears the subscribers when the subsystem initialises, so a play session started without a domain
    /// reload does not tick stale tweens.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void InitStatics()
    {
        onUpdate = null;
    }

    void Update()
    {
        onUpdate?.Invoke();
    }
}
