/*
 * Turns input from a PointerControls map into calls on scene objects that receive pointer down,
 * up, tap, drag and scroll. Each event raycasts from the main camera through the pointer and picks
 * the nearest enabled receiver of the wanted type. Press-down records the down target, a possible
 * drag target and the starting viewport position. Movement while pressed starts a drag once the
 * pointer leaves that position over the same target, or a scroll when a second touch is down, then
 * feeds OnDrag. Release ends the scroll or drag. A wheel scroll ends after 0.2 s without wheel
 * input, counted in Update. Handlers return early while MainCamera.current is unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

public class InputRaycaster : MonoBehaviour
{
    public LayerMask mask;

    /// <summary>
    /// Zero means any viewport movement away from the press position starts a drag.
    /// </summary>
    const float dragThreshold = 0f;
    /// <summary>
    /// Seconds without wheel events before the scroll target gets OnFinishedScrolling.
    /// </summary>
    const float scrollFinishedThreshold = 0.2f;
    const float touchScrollThreshold = 0f;

    [NonSerialized]
    public Vector2 lastPointerPos;
    /// <summary>
    /// A zero value means no sample yet. All three are reset on release, so the first move after a
    /// press reports zero deltas.
    /// </summary>
    Vector3 lastWorldPos;
    Vector2 lastViewportPos;
    Vector2 origViewportPos;
    Vector2 delta;

    /// <summary>
    /// Drag receiver under the pointer at press; a drag may begin only on this same receiver, and
    /// it is cleared once the drag starts.
    /// </summary>
    IDrag startedDraggingTarget;
    IDrag draggingTarget;
    IScroll scrollingTarget;

    /// <summary>
    /// Cleared in every Update, so other scripts see it only until then.
    /// </summary>
    public IPointerTap tappedTarget;

    public IPointerDown pointerDownTarget;

    float dragStartTime;
    float scrollFinishedTimer;

    public PointerControls input;

    public Action onPointerDown;
    public Action onPointerUp;
    public Action onPointerTapped;
    public Action onPointerUpdated;

    /// <summary>
    /// Set in Awake; the last instance to wake becomes current.
    /// </summary>
    public static InputRaycaster current;

    private void Awake()
    {
        current = this;
    }

    private void OnEnable()
    {
        // A new control set on each enable; OnDisable unsubscribes and disposes it.
        input = new PointerControls();
        input.Enable();
        
        input.pointer.press.started += PointerPressedDown;
        input.pointer.press.canceled += PointerPressedUp;
        input.pointer.tap.performed += PointerTapped;
        input.pointer.point.performed += PointerUpdated;
        input.pointer.scroll.performed += Scrolled;
    }

    private void PointerUpdated(InputAction.CallbackContext context)
    {
        if (!MainCamera.current) { return; }

        Vector2 currentPos = context.ReadValue<Vector2>();
        delta = currentPos - lastPointerPos;

        if (input.pointer.press.phase == InputActionPhase.Performed) {
            IDrag dragTarget = null;
            PointerData data = CastRayAt(input.pointer.point.ReadValue<Vector2>(), ref dragTarget, mask);
            Vector3 delta3 = Vector3.zero;
            if (lastWorldPos != Vector3.zero) {
                delta3 = lastWorldPos - data.worldPosition;
            }

            Vector2 viewportDelta = Vector2.zero;
            // The total offset from the press point decides the drag threshold, but the step
            // offset is what is passed on. Press at (0.5,0.5), previous (0.51,0.5), now
            // (0.52,0.5): the threshold test uses (-0.02,0) and receivers get (-0.01,0).
            if (origViewportPos != Vector2.zero) {
                viewportDelta = origViewportPos - data.viewportPosition;
            }

            Vector2 viewportStepDelta = Vector2.zero;
            if (lastViewportPos != Vector2.zero) {
                viewportStepDelta = lastViewportPos - data.viewportPosition;
            }

            DragData dragData = new()
            {
                pixelDelta = delta,
                worldSpaceDelta = delta3,
                pointerData = data,
                viewportDelta = viewportStepDelta
            };

            if (draggingTarget == null) {
                // if we begin scrolling on touch screens
                if (Touchscreen.current != null && Touchscreen.current.touches[1].press.ReadValue() == 1f) {
                    if (scrollingTarget == null) {
                        Vector2 touch1 = Touchscreen.current.touches[0].startPosition.ReadValue();
                        Vector2 touch2 = Touchscreen.current.touches[1].startPosition.ReadValue();
                        Vector2 midPoint = (touch1 + touch2) / 2f;
                        CastRayAt(midPoint, ref scrollingTarget, mask);
                        if (scrollingTarget != null) {
                            scrollingTarget.OnScroll((touch2-touch1).sqrMagnitude);
                            if (draggingTarget != null) {
                                draggingTarget.OnDragEnd(data);
                                draggingTarget = null;
                                startedDraggingTarget = null;
                            }
                        }
                    }
                }
                // if something is being dragged and we move the same drag target from when the pointer was pressed,
                else if (dragTarget != null && startedDraggingTarget == dragTarget && (Mathf.Abs(viewportDelta.x) > dragThreshold || Mathf.Abs(viewportDelta.y) > dragThreshold)) {
                    // Clearing startedDraggingTarget means only one OnDragStart fires per press.
                    draggingTarget = dragTarget;
                    draggingTarget.OnDragStart(dragData);
                    startedDraggingTarget = null;
                }
            }
            else {
                // keep dragging
                draggingTarget?.OnDrag(dragData);
            }

            lastWorldPos = data.worldPosition;
            lastViewportPos = data.viewportPosition;
        }

        lastPointerPos = currentPos;

        onPointerUpdated?.Invoke();
    }

    private void PointerPressedDown(InputAction.CallbackContext context)
    {
        if (!MainCamera.current) { return; }

        pointerDownTarget = null;

        // The down target and the drag target are picked by separate raycasts, so they can be
        // different objects under the same pointer.
        PointerData data = CastRayAt(input.pointer.point.ReadValue<Vector2>(), ref pointerDownTarget, mask);
        pointerDownTarget?.OnPointerDown(data);

        // only allow dragging after pointer is down
        data = CastRayAt(data, ref startedDraggingTarget, mask);
        // Origin for the drag threshold test in PointerUpdated.
        origViewportPos = data.viewportPosition;

        onPointerDown?.Invoke();
    }

    private void PointerPressedUp(InputAction.CallbackContext context)
    {
        if (!MainCamera.current) { return; }

        IPointerUp pointerUpTarget = null;
        PointerData data = CastRayAt(input.pointer.point.ReadValue<Vector2>(), ref pointerUpTarget, mask);
        // Scroll end takes precedence over drag end, which takes precedence over a plain
        // pointer-up on whatever lies under the pointer now, unless that took the press and gets
        // its pointer-up below.
        if (scrollingTarget != null) {
            scrollingTarget.OnFinishedScrolling();
            scrollingTarget = null;
        }
        else if (draggingTarget != null) {
            draggingTarget.OnDragEnd(data);
            draggingTarget = null;
        }
        else if (pointerUpTarget != null && pointerUpTarget != pointerDownTarget) {
            pointerUpTarget.OnPointerUp(data);
        }

        (pointerDownTarget as IPointerUp)?.OnPointerUp(data);

        // Resets the zero-means-unset samples for the next press.
        origViewportPos = default;
        lastWorldPos = default;
        lastViewportPos = default;

        onPointerUp?.Invoke();
    }

    private void PointerTapped(InputAction.CallbackContext context)
    {
        if (!MainCamera.current) { return; }
        
        tappedTarget = null;

        PointerData data = CastRayAt(input.pointer.point.ReadValue<Vector2>(), ref tappedTarget, mask);
        tappedTarget?.OnPointerTap(data);

        onPointerTapped?.Invoke();
    }

    private void Scrolled(InputAction.CallbackContext context)
    {
        if (!MainCamera.current) { return; }
        
        // Each wheel event picks the target under the pointer again and restarts the quiet timer.
        scrollingTarget = null;
        Vector2 pointerPos = input.pointer.point.ReadValue<Vector2>();
        CastRayAt(pointerPos, ref scrollingTarget, mask);

        if (scrollingTarget != null) {
            scrollingTarget.OnScroll(context.ReadValue<float>());
            scrollFinishedTimer = scrollFinishedThreshold;
        }
    }

    /// <summary>
    /// Builds the ray and viewport position from the screen point, then finds a single receiver.
    /// </summary>
    public PointerData CastRayAt<T>(Vector2 screenPos, ref T target, LayerMask mask) where T : IInputReceiver
    {
        PointerData data = new();
        data.ray = MainCamera.current.ScreenPointToRay(screenPos);
        data.pixelPosition = screenPos;
        data.viewportPosition = MainCamera.current.ScreenToViewportPoint(screenPos);

        return CastRayAt(data, ref target, mask);
    }

    public PointerData CastRayAt<T>(Vector2 screenPos, ref List<T> targets, LayerMask mask) where T : IInputReceiver
    {
        PointerData data = new();
        // worldPosition starts as ScreenToWorldPoint at depth zero and is replaced by the hit
        // point when a receiver is found.
        data.worldPosition = MainCamera.current.ScreenToWorldPoint(screenPos);
        data.pixelPosition = screenPos;
        data.viewportPosition = MainCamera.current.ScreenToViewportPoint(screenPos);
        
        return CastRayAt<T>(data, ref targets, mask);
    }

    PointerData CastRayAt<T>(PointerData data, ref T target, LayerMask mask) where T : IInputReceiver
    {
        List<T> targets = new();
        CastRayAt<T>(data, ref targets, mask);

        // default is null for interface types, which callers test for.
        target = (targets.Count > 0) ? targets.First() : default;

        return data;
    }

    PointerData CastRayAt<T>(PointerData data, ref List<T> targets, LayerMask mask) where T : IInputReceiver
    {
        Camera mainCam = MainCamera.current;

        // RaycastAll returns hits in no set order, so they are sorted by depth in camera space,
        // and hits on disabled colliders are dropped.
        RaycastHit[] results = Physics.RaycastAll(mainCam.ScreenPointToRay(data.pixelPosition), Mathf.Infinity, mask).Where(hit => hit.collider.enabled)
            .OrderBy(hit => mainCam.transform.InverseTransformPoint(hit.point).z)
            .ToArray();

        for (int i = 0; i < results.Length; i++) {
            T receiver;
            // Colliders attached to a rigidbody are resolved through the body, so child colliders
            // reach the receiver on the body's object.
            if (results[i].rigidbody) {
                receiver = results[i].rigidbody.GetComponent<T>();
            }
            else {
                receiver = results[i].collider.GetComponent<T>();
            }

            // Nearer hits without an enabled receiver are skipped, not blocking. The loop stops at
            // the first match, so targets gains at most one entry.
            if (receiver != null && receiver.enabled) {
                data.hit = results[i].collider.gameObject;
                data.worldPosition = results[i].point;

                targets.Add(receiver);
                break;
            }
        }

        return data;
    }

    private void Update()
    {
        // Counts down only after a wheel scroll set the timer; touch scrolls end on release.
        if (scrollingTarget != null && scrollFinishedTimer > 0) {
            scrollFinishedTimer -= Time.deltaTime;
            if (scrollFinishedTimer <= 0) {
                scrollingTarget.OnFinishedScrolling();
                scrollingTarget = null;
            }
        }

        tappedTarget = null;
    }

    private void OnDisable()
    {
        input.pointer.press.started -= PointerPressedDown;
        input.pointer.press.canceled -= PointerPressedUp;
        input.pointer.tap.performed -= PointerTapped;
        input.pointer.point.performed -= PointerUpdated;
        input.pointer.scroll.performed -= Scrolled;
        input.Dispose();
    }
}
