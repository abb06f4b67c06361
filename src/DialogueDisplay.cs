/*
 * A floating dialogue panel that shows the current line of a Dialogue and lets the player advance
 * it by tapping, keyboard confirm, or vertical drag and keyboard scrolling. Text changes go
 * through UpdateDisplay, which waits a frame, fades the label out, swaps the text, waits for
 * layout, tweens the background to the new size and fades the label back in. A lock counter,
 * raised by camera movement and by these tweens, turns input off and back on. While revealed,
 * every camera move re-faces the panel, keeps it at least a minimum on-screen width, and points an
 * edge arrow at it when it is off screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

/// <summary>
/// Fades are layered: label alpha is its own fade multiplied by fadeOverride, while background and
/// icons follow fadeOverride alone.
/// </summary>
public class DialogueDisplay : MonoBehaviour, IPointerTap, IInputReceiver, IDrag {
    public TMPro.TMP_Text label;
    public RectTransform labelRect;
    public SpriteRenderer background;
    public BoxCollider inputCollider;
    public Transform appearance;
    public SharedAnimCurve sizeEasing;
    public SharedAnimCurve colorEasing;
    public Event onCameraStartedMoving;
    public Event onCameraStoppedMoving;
    public Event onCameraMoved;
    public DialogueDirectionArrow dirArrow;
    public DialogueDisplayEvent onFocusedDialogueDisplay;
    public DialogueDisplayEvent onUnfocusedDialogueDisplay;
    public Transform iconContainer;
    public List<SpriteRenderer> iconElements;
    /// <summary>
    /// Base local Y for the icon container; the size tween places icons at this plus half of the
    /// extra background height above one unit.
    /// </summary>
    float iconContainerOffset;

    [FormerlySerializedAs("disabledBorder")]
    public Sprite disabledBackground;
    [FormerlySerializedAs("enabledBorder")]
    public Sprite enabledBackground;

    public const float defaultWidth = 2f;
    const float paddingX = 0.5f;
    const float paddingY = 0.2f;
    const float defaultFadeSpeed = 0.5f;
    const float changeColorSpeed = 0.2f;
    [NonSerialized]
    public float curWidth = defaultWidth;
    /// <summary>
    /// Minimum on-screen width in pixels before RepositionDisplay scales the appearance up.
    /// </summary>
    const float minWidthScreenSpace = 250;
    const float minArrowScale = 0.2f;
    const float dragMinYOnScreen = 0.1f;
    public const string invisibleKey = "invisible";

    public Dialogue dialogue;
    /// <summary>
    /// Visibility multiplier from 0 to 1 applied on top of the label fade and used directly for
    /// background and icon alpha.
    /// </summary>
    float fadeOverride;

    [NonSerialized]
    public Vector2 targetSize;

    /// <summary>
    /// True only while a camera rig exists and has this instance as its focused display.
    /// </summary>
    public bool focused => CameraRig.current != null && CameraRig.current.focusedDisplay == this;

    bool cameraMoving;

    /// <summary>
    /// Turns the panel to face the same way the camera looks back, and ties the lock counter to
    /// camera movement so input is off while the camera travels.
    /// </summary>
    void OnEnable() {
        if (MainCamera.current) {
            transform.forward = -(MainCamera.current.transform.forward);
        }

        onCameraStartedMoving.AddPersistentObserver(Lock);
        onCameraStoppedMoving.AddPersistentObserver(Unlock);

        // Displays the player should not see start fully transparent with appearance and arrow
        // hidden.
        if (!visibleToPlayer) {
            SetFadeOverride(0f);
            appearance.gameObject.SetActive(false);
            dirArrow.gameObject.SetActive(false);
            TryConceal();
        }

        if (debug) {
            Debug.Log($"Enabling display on {dialogue.name}");
        }
    }

    /// <summary>
    /// Undoes the OnEnable and TryReveal subscriptions and stops every tween so no callback runs on
    /// a disabled panel.
    /// </summary>
    void OnDisable() {
        if (debug) {
            Debug.Log($"Disabling display on {dialogue.name}");
        }
        onCameraStartedMoving.RemovePersistentObserver(Lock);
        onCameraStoppedMoving.RemovePersistentObserver(Unlock);
        onCameraMoved.RemovePersistentObserver(RepositionDisplay);
        fadeTween.Cancel();
        moveTween.Cancel();
        sizeTween.Cancel();
        fadeTweenOverride.Cancel();

        if (debug) {
            Debug.Log($"Canceling size tween on {dialogue.name}");
        }



        onFocusedDialogueDisplay.RemovePersistentObserver(OnDialogueFocused);
        onUnfocusedDialogueDisplay.RemovePersistentObserver(OnDialogueUnfocused);
        
    }

    /// <summary>
    /// Paired with the subscription in Awake, so the handler lives for the object's whole lifetime
    /// and still fires while disabled.
    /// </summary>
    void OnDestroy () {
        dialogue.variables.onBoolChanged -= OnBoolVarChanged;
    }

    void Awake() {
         dialogue.variables.onBoolChanged += OnBoolVarChanged;
    }
    /// <summary>
    /// Repositions once the camera rig reports it is ready; after this, TryConceal no longer hides
    /// instantly.
    /// </summary>
    void Start() {
        onCameraRigInit.AddTemporaryObserver(RepositionDisplay);
        initialized = true;
    }

    /// <summary>
    /// Shows the panel unless the player cannot see it, it is already showing, or the dialogue's
    /// "invisible" variable is set, in which case it is concealed instead.
    /// </summary>
    public void TryReveal() {
        if (!visibleToPlayer) return;
        if (visible) return;

        if (dialogue.variables.runtimeInstance.GetBool(invisibleKey)) {
            TryConceal();
            return;
        }

        appearance.gameObject.SetActive(true);

        if (debug) {
            Debug.Log(
                $"Revealing display {dialogue.name} that's visible {visible} and visible to player {visibleToPlayer} and engaged? {dialogue.engaged}");
        }

        // A dialogue the player is not engaged with is reset to its description before it appears.
        if (!dialogue.engaged) {
            dialogue.ResetToDescription();
        }

        onCameraMoved.AddPersistentObserver(RepositionDisplay);

        enabled = true;
        concealAfterUnfocused = false;

        FadeOverrideTo(1f, defaultFadeSpeed);
        // Repositions once more when the fade-in ends, as extents depend on the now visible label.
        fadeTweenOverride.onFinished += () => { RepositionDisplay(); };

        visible = true;

        EnableInput();
        onFocusedDialogueDisplay.AddPersistentObserver(OnDialogueFocused);
        onUnfocusedDialogueDisplay.AddPersistentObserver(OnDialogueUnfocused);
    }

    bool initialized;
    bool concealAfterUnfocused;
    public bool debug;

    public bool visibleToPlayer;
    public bool visible;
    /// <summary>
    /// Hides the panel with a half-length fade; objects, arrow and component are turned off only
    /// after the fade ends.
    /// </summary>
    public void TryConceal(bool evenIfEngaged = false) {
        if (debug) {
            Debug.Log(
                $"Trying to conceal {dialogue.name} with visible {visible} and is current loc {dialogue.isCurrentLocation} and is engaged {dialogue.engaged}");
        }

        // Before Start has run, the panel is hidden at once, and the fade below can still follow
        // if it is marked visible.
        if (!initialized) {
            ConcealInstantly();
        }
        
        if (!visible) return;

        // An engaged dialogue away from the current location is not hidden now; the flag makes
        // OnUnfocused deactivate it later. evenIfEngaged skips this deferral.
        if (!dialogue.isCurrentLocation && dialogue.engaged && !evenIfEngaged) {
            concealAfterUnfocused = true;
            return;
        }

        visible = false;


        FadeOverrideTo(0f, defaultFadeSpeed * 0.5f);
        fadeTweenOverride.onFinished += () => {
            onCameraMoved.RemovePersistentObserver(RepositionDisplay);
            dirArrow.gameObject.SetActive(false);
            appearance.gameObject.SetActive(false);
            enabled = false;
        };

        DisableInput();
        onFocusedDialogueDisplay.RemovePersistentObserver(OnDialogueFocused);
        onUnfocusedDialogueDisplay.RemovePersistentObserver(OnDialogueUnfocused);
    }

    void ConcealInstantly() {
        dirArrow.gameObject.SetActive(false);
        appearance.gameObject.SetActive(false);
        enabled = false;
        
        DisableInput();
    }

    /// <summary>
    /// The focused panel takes keyboard confirm and scroll bindings; other panels check depth in
    /// camera space.
    /// </summary>
    void OnDialogueFocused(DialogueDisplay displayTarget) {
        if (displayTarget == this) {
            InputRaycaster.current.input.keyboard.confirm.performed += ConfirmOnKeyboard;
            InputRaycaster.current.input.keyboard.switchPOVUp.performed += ScrollUp;
            InputRaycaster.current.input.keyboard.switchPOVDown.performed += ScrollDown;
            return;
        }

        //If the focused display is behind this one, fade to disabled color
        Vector3 p1 = CameraRig.current.mainCam.transform.InverseTransformPoint(displayTarget.transform.position);
        Vector3 p2 = CameraRig.current.mainCam.transform.InverseTransformPoint(transform.position);

        // p2.z > 0 means this panel is in front of the camera; if it is also nearer than the
        // focused one it is dimmed to 0.1 so it does not cover it.
        if (p2.z > 0 && p2.z < p1.z) {
            FadeOverrideTo(0.1f, defaultFadeSpeed);
        }
    }

    /// <summary>
    /// Removes the keyboard bindings from the panel losing focus and restores any panel that was
    /// dimmed.
    /// </summary>
    void OnDialogueUnfocused(DialogueDisplay displayTarget) {
        if (displayTarget == this) {
            InputRaycaster.current.input.keyboard.confirm.performed -= ConfirmOnKeyboard;
            InputRaycaster.current.input.keyboard.switchPOVUp.performed -= ScrollUp;
            InputRaycaster.current.input.keyboard.switchPOVDown.performed -= ScrollDown;
            return;
        }

        if (label.color.a < 1)
            FadeOverrideTo(1f, defaultFadeSpeed);
    }

    /// <summary>
    /// At the current location the dialogue is deactivated; a deferred conceal deactivates with
    /// true; otherwise the panel just scrolls back to its rest position.
    /// </summary>
    public void OnUnfocused() {
        dialogue.OnUnfocused();

        if (dialogue.isCurrentLocation) {
            dialogue.Deactivate();
            return;
        }

        if (concealAfterUnfocused) {
            concealAfterUnfocused = false;
            dialogue.Deactivate(true);
            return;
        }

        ResetAppearance();
    }

    void ScrollUp(InputAction.CallbackContext callbackContext) {
        StartScrolling(InputRaycaster.current.input.keyboard.switchPOVUp, 1f);
    }
    void ScrollDown(InputAction.CallbackContext callbackContext) {
        StartScrolling(InputRaycaster.current.input.keyboard.switchPOVDown, -1f);
    }

    /// <summary>
    /// Scrolls every frame while the key is held, at scrollSpeed units per second; at 60 fps each
    /// frame moves about 0.017 units.
    /// </summary>
    async Awaitable StartScrolling(InputAction action, float direction) {
        while (action.inProgress) {
           Scroll(new Vector3(0, direction * Time.deltaTime * scrollSpeed, 0));
           await Awaitable.NextFrameAsync();
        }
    }
    
    const float scrollSpeed = 1f;

    void ConfirmOnKeyboard(InputAction.CallbackContext callbackContext) {
        OnPointerTap(null);
    }

    /// <summary>
    /// Tweens the scrolled appearance back to the origin over resetPosDuration from the position
    /// captured now, then stops any fade or size change in progress.
    /// </summary>
    void ResetAppearance() {
        if (appearance.localPosition != Vector3.zero) {
            var curPos = appearance.localPosition;
            moveTween.Set((value) => {
                appearance.localPosition = Vector3.LerpUnclamped(curPos, Vector3.zero, value);
            }, resetPosDuration, resetMovement.curve, 0, 1f);

            moveTween.Start();
        }

        fadeTween.Cancel();
        sizeTween.Cancel();
    }

    /// <summary>
    /// Screen-space overlap tests: each axis counts as on screen if any part of the panel lies
    /// between the screen edges on that axis.
    /// </summary>
    bool onScreenX => screenSpaceDR.x >= 0 && screenSpaceUL.x <= Screen.width;
    bool onScreenY => screenSpaceUL.y >= 0 && screenSpaceDR.y <= Screen.height;
    bool onScreen => onScreenX && onScreenY;

    /// <summary>
    /// Runs at most once per frame; LateUpdate clears the flag. A destroyed instance removes its
    /// own camera observer.
    /// </summary>
    public void RepositionDisplay() {
        if (MainCamera.current == null) {
            return;
        }
        if (repositionedThisFrame) return;

        if (this == null) {
            onCameraMoved.RemovePersistentObserver(RepositionDisplay);
            return;
        }

        if (!enabled) return;

        transform.forward = -MainCamera.current.transform.forward;

        UpdateExtents();
        RepositionDirectionArrow();

        if (debug) {
            Debug.Log($"Screen space extents on {dialogue.name} are {screenSpaceExtents.x} vs min width {minWidthScreenSpace}");
        }
        // Keeps the panel readable: if its projected width is below 250 pixels it is scaled up by
        // the ratio, e.g. a 125 pixel width gives scale 2. A zero width gives infinity and leaves
        // the scale unchanged.
        if (screenSpaceExtents.x < minWidthScreenSpace) {
            float r = Mathf.Abs(minWidthScreenSpace / screenSpaceExtents.x);
            if (!float.IsPositiveInfinity(r)) {
                appearance.localScale = Vector3.one * r;
            }
        }
        else {
            appearance.localScale = Vector3.one;
        }

        repositionedThisFrame = true;
    }

    bool repositionedThisFrame;
    
    void LateUpdate() {
        repositionedThisFrame = false;
    }

    /// <summary>
    /// Shows an arrow at the screen edge nearest an off-screen panel; the arrow is hidden while the
    /// panel overlaps the screen.
    /// </summary>
    void RepositionDirectionArrow() {
        var screenSpaceCenter = (screenSpaceDR + screenSpaceUL) / 2;

        void DisableArrow() { dirArrow.gameObject.SetActive(false); }
        void EnableArrow() { dirArrow.gameObject.SetActive(true); }

        void PlaceLeftSide() {
            PlaceAtPosSS(new Vector2(0, screenSpaceCenter.y));
            RotRelativeToCamera(180);
            ScaleByDelta(deltaXLeft, Screen.width);
        }
        void PlaceRightSide() {
            PlaceAtPosSS(new Vector2(Screen.width, screenSpaceCenter.y));
            RotRelativeToCamera(0);
            ScaleByDelta(deltaXRight, Screen.width);
        }
        void PlaceBotSide() {
            PlaceAtPosSS(new Vector2(screenSpaceCenter.x, 0));
            RotRelativeToCamera(270);
            ScaleByDelta(deltaYBot, Screen.height);
        }
        void PlaceTopSide() {
            PlaceAtPosSS(new Vector2(screenSpaceCenter.x, Screen.height));
            RotRelativeToCamera(90);
            ScaleByDelta(deltaYTop, Screen.height);
        }

        // Clamps the point to the screen and puts it just beyond the near clip plane so the arrow
        // draws in front of the scene.
        void PlaceAtPosSS(Vector2 posSS) {
            var clampedScreenSpace = new Vector3(Mathf.Clamp(posSS.x, 0, Screen.width), 
                Mathf.Clamp(posSS.y, 0, Screen.height), MainCamera.current.nearClipPlane + 0.01f);
            
            var posWS = MainCamera.current.ScreenToWorldPoint(clampedScreenSpace);
            dirArrow.transform.position = posWS;
            dirArrow.transform.rotation = Quaternion.identity;

            EnableArrow();
        }

        void RotRelativeToCamera(float z) {
            dirArrow.transform.rotation = MainCamera.current.transform.rotation * Quaternion.Euler(0, 0, z);
        }

        // Behind the camera the arrow is shrunk to minArrowScale; otherwise it shrinks the further
        // the panel is past the edge, e.g. delta 960 on a 1920 wide screen gives 1.2 - 0.5 = 0.7.
        void ScaleByDelta(float delta, float max) {
            if (dot < 0) {
                dirArrow.transform.localScale = new Vector3(minArrowScale, minArrowScale, minArrowScale);
                return;
            }

            dirArrow.transform.localScale = Vector3.one * (1.2f - (Mathf.Min(delta, max) / Screen.width));
        }

        if (onScreen) {
            DisableArrow();
            return;
        }

        // Each delta is how far the panel lies past that edge in pixels; a positive value means it
        // is fully beyond it.
        deltaYBot = -screenSpaceUL.y;
        deltaYTop = screenSpaceDR.y - Screen.height;

        deltaXLeft = -screenSpaceDR.x;
        deltaXRight = screenSpaceUL.x - Screen.width;

        Vector3 dirCamSpace = Vector3.Normalize(transform.position - MainCamera.current.transform.position);
        // dot below zero means the panel is behind the camera, where projected sides are mirrored,
        // so the left and right tests below swap.
        dot = Vector3.Dot(MainCamera.current.transform.forward, dirCamSpace);
        var maxDeltaY = Mathf.Max(deltaYBot, deltaYTop);

        //Left
        if (deltaXLeft > 0 && dot > 0F || deltaXRight > 0 && dot <= 0F) {
            // When the panel is off screen on both axes, the side it is furthest past wins: the
            // horizontal side if that overshoot beats the larger vertical one, otherwise top or
            // bottom.
            if (onScreenY || dot < 0) {
                PlaceLeftSide();
            } else if (Mathf.Abs(screenSpaceDR.x) > maxDeltaY) {
                PlaceLeftSide();
            } else if (deltaYBot > deltaYTop) {
                PlaceBotSide();
            } else {
                PlaceTopSide();
            }
        }//Right
        else if (deltaXRight > 0 && dot > 0 || deltaXLeft > 0 && dot <= 0F) {
            if (onScreenY || dot < 0) {
                PlaceRightSide();
            } else if (screenSpaceUL.x - Screen.width > maxDeltaY) {
                PlaceRightSide();
            } else if (deltaYBot > deltaYTop) {
                PlaceBotSide();
            } else {
                PlaceTopSide();
            }
        }//Bottom
        else if (deltaYBot > deltaYTop) {
            PlaceBotSide();
        }//Top
        else {
            PlaceTopSide();
        }

        dirArrow.gameObject.SetActive(true);
    }

    /// <summary>
    /// Tweens only the label's own alpha from its present value; the lock taken before is released
    /// when the tween ends or is canceled.
    /// </summary>
    void FadeTo(float alpha, float time = defaultFadeSpeed) {
        float labelAlphaStart = label.color.a;
        fadeTween.Set((value) => {
            float t = Mathf.Lerp(labelAlphaStart, alpha, value);
            SetFade(t);
        }, time, colorEasing.curve, 0, 1f);

        fadeTween.onFinished += Unlock;
        fadeTween.onCanceled += Unlock;

        fadeTween.Start();
    }

    void SetFade(float alpha) {
        Color c = label.color;
        // The label shows fade times override, e.g. fade 1 with override 0.1 gives alpha 0.1.
        c.a = alpha * fadeOverride;
        label.color = c;
    }

    void SetFadeOverride(float alpha) {
        fadeOverride = alpha;
        // While text is being regenerated the label keeps its own fade, so override changes do not
        // bring back a label faded out for the swap.
        if (!regenerating) {
            SetFade(alpha);
        }

        Color b = background.color;
        b.a = alpha;
        background.color = b;
        foreach (var icon in iconElements) {
            Color c = icon.color;
            c.a = alpha;
            icon.color = c;
        }
    }

    /// <summary>
    /// Renderers are turned on before a fade to a visible value, and off only after a fade to zero
    /// ends.
    /// </summary>
    void FadeOverrideTo(float alpha, float time = defaultFadeSpeed) {
        float startOverride = fadeOverride;
        fadeTweenOverride.Set((value) => {
            float t = Mathf.Lerp(startOverride, alpha, value);
            SetFadeOverride(t);
        }, time, colorEasing.curve, 0, 1f);
        
        if (alpha > 0) {
            EnableElements(true);
        }
        else {
            fadeTweenOverride.onFinished += () => {
                EnableElements(false);
            };
        }

        fadeTweenOverride.Start();
    }

    void EnableElements(bool state) {
        foreach (var icon in iconElements) {
            icon.enabled = state;
        }
        background.enabled = state;
        label.enabled = state;
    }
    
    /// <summary>
    /// Reacts only to the "invisible" variable: true conceals the panel, false asks the dialogue to
    /// activate again if the player can see it.
    /// </summary>
    void OnBoolVarChanged(string key, bool value) {
        if (key != invisibleKey) return;

        Debug.Log($"Logging invisibility change on {dialogue.name} with value {value}");
        if (value) {
            TryConceal();
            return;
        }
        if (visibleToPlayer) {
            dialogue.Activate();
        }
    }
    
    Coroutine displayRoutine;

    /// <summary>
    /// Starts a new text refresh; a refresh still running is stopped and its lock released so the
    /// count stays balanced before the new lock.
    /// </summary>
    public void UpdateDisplay() {
        if (displayRoutine != null) {
            StopCoroutine(displayRoutine);
            Unlock();
        }

        Lock();

        displayRoutine = StartCoroutine(WaitAndDisplay());
    }

    bool regenerating;
    /// <summary>
    /// The one-frame wait lets other changes in this frame settle before the shape is rebuilt.
    /// </summary>
    IEnumerator WaitAndDisplay() {
        regenerating = true;
        yield return null;
        RegenerateShape();
    }

    /// <summary>
    /// If no label fade is running the label fades out first and the text changes after; if one is
    /// running the text changes at once.
    /// </summary>
    void RegenerateShape() {
        void FadeColorOut() {
            if (fadeTween.isFinished) {
                FadeTo(0f);
                fadeTween.onFinished += () => {
                    if (this != null) {
                        StartCoroutine(RegenerateText());
                    }
                };
            }
            else {
                StartCoroutine(RegenerateText());
            }
        }

        FadeColorOut();
    }

    public Tween fadeTween = new Tween();
    Tween fadeTweenOverride = new Tween();
    public Tween sizeTween = new Tween();
    Tween moveTween = new Tween();

    /// <summary>
    /// Sets text and wrap width, then waits a frame so the text component has laid out and
    /// renderedHeight is current before sizing.
    /// </summary>
    IEnumerator RegenerateText() {
        label.text = dialogue.currentLine;
        labelRect.sizeDelta = new Vector2(curWidth + paddingX * 2, 1);
        yield return null;
        SetDisplaySize();
    }

    /// <summary>
    /// Tween length grows with the size change, e.g. from (3, 1) to (3, 2.2) the distance is 1.2,
    /// giving 0.6 seconds.
    /// </summary>
    void SetDisplaySize() {
        if (!enabled) {
            return;
        }

        ResetAppearance();

        Lock();

        //If we're already changing size, cancel that tween before retargetting
        sizeTween.Cancel();

        var initSize = background.size;
        targetSize = idealBackgroundSize;
        

        var extentsDistance = Vector2.Distance(initSize, targetSize);

        var initIconPos = iconContainer.transform.localPosition.y;
        sizeTween.Set((value) => {
            background.size = Vector2.Lerp(initSize, targetSize, value);
            iconContainer.transform.localPosition = new Vector3(0, Mathf.Lerp(initIconPos, iconContainerOffset + (targetSize.y - 1f) * 0.5f, value));
        }, defaultFadeSpeed * extentsDistance, sizeEasing.curve, 0, 1f);

        // A finished resize fades the label in, and that fade's Unlock releases the lock taken
        // here; a canceled resize releases it directly.
        sizeTween.onFinished += FadeInLabel;
        sizeTween.onCanceled += Unlock;
        sizeTween.Start();

        labelRect.sizeDelta = new Vector2(labelRect.sizeDelta.x, targetSize.y);

        inputCollider.size = new Vector3(targetSize.x, targetSize.y, 0.1f);

        // A focused panel asks the camera rig to refocus, since its size has changed.
        if (focused) {
            CameraRig.current.FocusOnDialogue(this);
        }
    }

    void FadeInLabel() {
        FadeTo(1f);
        fadeTween.onFinished += () => {
            regenerating = false;
        };
    }

    public void DisableInput() {
        inputCollider.enabled = false;
        background.sprite = disabledBackground;
    }

    /// <summary>
    /// Input is turned on only when the story can continue or offers choices; otherwise the
    /// collider stays off.
    /// </summary>
    public void EnableInput() {
        if (dialogue.story.canContinue || dialogue.story.currentChoices.Count > 0) {
            inputCollider.enabled = true;
            background.sprite = enabledBackground;
        }
    }

    /// <summary>
    /// Ignores taps while input is off, a fade, resize or camera move is running, or another panel
    /// has focus.
    /// </summary>
    public void OnPointerTap(PointerData data) {
        if (!inputCollider.enabled) return;
        if (!fadeTween.isFinished) return;
        if (!sizeTween.isFinished) return;
        if (CameraRig.current.focusedDisplay && CameraRig.current.focusedDisplay != this) return;
        if (!CameraRig.current.moveTween.isFinished) return;

        // An unfocused tap focuses the dialogue and either picks a random thought at once or
        // continues the story after the camera has moved.
        if (!focused) {
            dialogue.Focus();
            if (dialogue.thoughtCandidates.Count > 0) {
                dialogue.PickRandomChoice();
                return;
            }

            CameraRig.current.moveTween.onFinished += () => {
                dialogue.ContinueStory();
            };
        }
        else {
            if (dialogue.thoughtCandidates.Count == 0) {
                dialogue.ContinueStory();
                return;
            }

            // With thoughts available, a focused tap picks one only when none is current.
            if (dialogue.curThought == null) {
                dialogue.PickRandomChoice();
            }
        }
    }

    /// <summary>
    /// Exposes the component's enabled flag to the input system.
    /// </summary>
    bool IInputReceiver.enabled {
        get => base.enabled;
        set => base.enabled = value;
    }
    
    Vector3 lastIntersectionPt;
    Vector3 intersectionPt;
    
    public void OnDragStart(DragData evt) {
        if (!focused) {
            return;
        }
        
        CalculateInputIntersection(evt.pointerData);
        lastIntersectionPt = intersectionPt;
    }

    /// <summary>
    /// Intersects the pointer ray with the panel's own plane; when the ray misses, the previous
    /// point is kept.
    /// </summary>
    void CalculateInputIntersection(PointerData evt) {
        var trans = transform;
        Plane p = new Plane(trans.forward, trans.position);
        if (p.Raycast(evt.ray, out float t)) {
            intersectionPt = evt.ray.GetPoint(t);
        }
    }

    public void OnDrag(DragData evt) {
        if (!focused) {
            return;
        }
        
        CalculateInputIntersection(evt.pointerData);

        // The drag vector is converted to the panel's local space and its x part dropped, so
        // dragging only scrolls vertically.
        var delta = transform.InverseTransformVector(intersectionPt - lastIntersectionPt);
        delta.x = 0;
        Scroll(delta);

        lastIntersectionPt = intersectionPt;
    }

    /// <summary>
    /// Rejects a move that takes the panel below its rest position or, going upward, more than its
    /// height less dragMinYOnScreen away, e.g. 2.9 units for a 3 unit tall background.
    /// </summary>
    void Scroll(Vector3 localSpaceDelta) {
        Vector3 appearancePos = appearance.localPosition;
        
        appearancePos += localSpaceDelta;
        
        float extentY = appearancePos.magnitude;
        if (appearancePos.y > 0 && extentY > idealBackgroundSize.y - dragMinYOnScreen) {
            return;
        }
        if (appearancePos.y < 0) {
            return;
        }
        appearance.localPosition = appearancePos;
    }

    public void OnDragEnd(PointerData evt) { }

    Vector2 screenSpaceDR;
    Vector2 screenSpaceUL;
    Vector2 screenSpaceExtents;

    float deltaYBot;
    float deltaYTop;
    float deltaXLeft;
    float deltaXRight;
    float dot;

    Vector3 extentsWSR;
    Vector3 extentsWSL;

    public Event onCameraRigInit;

    /// <summary>
    /// The panel faces back toward the camera, so its local +x maps to screen left: the +x,+y
    /// corner projects to upper left and its mirror through the center to lower right.
    /// </summary>
    public void UpdateExtents() {
        var halfSize = idealBackgroundSize * 0.5f;
        extentsWSR = transform.TransformPoint(halfSize);
        extentsWSL = transform.position - (extentsWSR - transform.position);

        screenSpaceUL = MainCamera.current.WorldToScreenPoint(extentsWSR);
        screenSpaceDR = MainCamera.current.WorldToScreenPoint(extentsWSL);

        // Pixel size divided by the root scale; x is the width checked in RepositionDisplay.
        screenSpaceExtents = (screenSpaceDR - screenSpaceUL) / transform.localScale.x;
    }

    /// <summary>
    /// Wrap width plus side padding by rendered text height plus vertical padding; default width 2
    /// gives 3 units wide.
    /// </summary>
    Vector2 idealBackgroundSize => new Vector2(curWidth + paddingX * 2, label.renderedHeight + paddingY * 2);

    public SharedAnimCurve resetMovement;
    const float resetPosDuration = 0.5f;

    int _locks;

    /// <summary>
    /// Never drops below zero. Input is turned off when locks are held on a disabled component and
    /// turned back on when the count reaches zero on an enabled one.
    /// </summary>
    int locks {
        get => _locks;
        set {
            _locks = Mathf.Max(0, value);
            if (!enabled && locks > 0) {
                DisableInput();
            }
            else if (enabled && locks == 0) {
                EnableInput();
            }
        }
    }

    void Lock() {
        locks++;
    }

    /// <summary>
    /// A destroyed instance removes itself from the camera event rather than changing the count.
    /// </summary>
    void Unlock() {
        if (this == null) {
            onCameraStoppedMoving.RemovePersistentObserver(Unlock);
            return;
        }
        locks--;
    }
}
