/*
 * Plain data passed to input receivers: pointer positions in pixel, viewport and world space, hit
 * object, ray, drag deltas and drop details.
 */
using UnityEngine;

public class DragData
{
    public Vector2 pixelDelta;
    public Vector3 worldSpaceDelta;
    public Vector2 viewportDelta;
    public float dragDuration;
    public PointerData pointerData;
}

public class DropData
{
    public IDrag dropped;
    public PointerData pointerData;
}

public class PointerData
{
    public Vector2 pixelPosition;
    public Vector2 viewportPosition;
    public Vector3 worldPosition;
    public GameObject hit;
    public Ray ray;
}
