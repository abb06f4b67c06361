/*
 * Keeps this object at a fixed world offset from a viewport point: enabling records the offset
 * from that point, and each screen size change moves the object to the recomputed point plus that
 * offset.
 */
using UnityEngine;

public class AnchorToViewportPos : MonoBehaviour
{
    public Vector2 viewportAnchorPos;
    Vector3 worldOffsetToAnchor;
    public Event screenSizeChanged;
    private void OnEnable()
    {
        screenSizeChanged.AddPersistentObserver(ResetPosition);
        ResetAnchor();
    }
    void ResetAnchor()
    {

        var wsPoint = MainCamera.current.ViewportToWorldPoint(viewportAnchorPos);
        worldOffsetToAnchor = transform.position - wsPoint;
    }
    void ResetPosition()
    {
        var wsPoint = MainCamera.current.ViewportToWorldPoint(viewportAnchorPos);
        transform.position = wsPoint + worldOffsetToAnchor;
    }
    private void OnDisable()
    {
        screenSizeChanged.RemovePersistentObserver(ResetPosition);
    }
}
