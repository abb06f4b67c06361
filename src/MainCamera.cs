#nullable enable

using UnityEngine;

/// <summary>
/// The camera the game views and casts pointer rays through; CameraRig sets it.
/// </summary>
public static class MainCamera
{
    public static Camera current = null!;
}
