/*
 * Moves and rotates the main camera inside this rig to frame dialogue displays, and returns it to
 * the rig position and a stored rotation on unfocus. Keyboard input either turns toward a visible
 * dialogue in a direction or taps the one nearest screen centre, and pointer taps elsewhere
 * unfocus. All motion runs through tweens that raise camera movement events. Awake publishes the
 * rig and its camera as current, disabling saves to disk, and the unfocused rotation, camera
 * angles and background color index persist as JSON.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;
using System.Collections.Generic;

public class CameraRig : MonoBehaviour, ISaveable
{
    /// <summary>
    /// Extra height per unit of focus distance, added to a display's height in FocusOnDialogue.
    /// </summary>
    const float heightBuffer = 0.1f;
    /// <summary>
    /// Lower bound on how far the camera stands from a focused display.
    /// </summary>
    const float minDistance = 5f;
    public const float moveDuration = 0.75f;
    public Event cameraRigInitDependency;
    public Event onCameraMoved;
    public Event onCameraStartedMoving;
    public Event onCameraStoppedMoving;
    public Event playerInitLocDependency;
    public DialogueDisplayEvent onFocusedDialogueDisplay;
    public DialogueDisplayEvent onUnfocusedDialogueDisplay;
    public SharedAnimCurve movementEasing;
    public SharedAnimCurve rotationEasing;
    public SharedAnimCurve backgroundColorEasing;
    [System.NonSerialized]
    public float rotDuration = 0.5f;
    [System.NonSerialized]
    public float focusDuration = moveDuration;
    public Camera mainCam;
    public ThoughtDisplay thoughtDisplay;
    Transform audioLoc;
    Tween rotTween = new Tween();
    public Tween moveTween = new Tween();
    Tween colorTween = new Tween();
    public ActionQueue movementQueue;
    Quaternion _unfocusedRot;
    /// <summary>
    /// Rotation Unfocus returns to; captured by SetStartPos when focusing begins from an unfocused
    /// state.
    /// </summary>
    public Quaternion unfocusedRot { get => _unfocusedRot; set => _unfocusedRot = value; }
    [System.NonSerialized]
    public DialogueDisplay focusedDisplay;
    public List<ColorID> backgroundColors = new List<ColorID>();
    int currentBackgroundColor;

    public static CameraRig current;
    void Awake()
    {
        current = this;
        MainCamera.current = mainCam;

        // Raised only after current and MainCamera.current are set, so dependents can read them.
        cameraRigInitDependency.Raise();


    }

    void OnEnable()
    {
        InputRaycaster.current.input.pointer.tap.performed += OnPointerTapped;
        InputRaycaster.current.input.keyboard.switchPOVUp.performed += SwitchPOVUp;
        InputRaycaster.current.input.keyboard.switchPOVDown.performed += SwitchPOVDown;
        InputRaycaster.current.input.keyboard.switchPOVLeft.performed += SwitchPOVLeft;
        InputRaycaster.current.input.keyboard.switchPOVRight.performed += SwitchPOVRight;
        // OnDisable removes these same handlers; any handler added here must be removed there too.
        InputRaycaster.current.input.keyboard.confirm.performed += ConfirmPOV;
    }
    void OnDisable()
    {
        InputRaycaster.current.input.pointer.tap.performed -= OnPointerTapped;
        InputRaycaster.current.input.keyboard.switchPOVUp.performed -= SwitchPOVUp;
        InputRaycaster.current.input.keyboard.switchPOVDown.performed -= SwitchPOVDown;
        InputRaycaster.current.input.keyboard.switchPOVLeft.performed -= SwitchPOVLeft;
        InputRaycaster.current.input.keyboard.switchPOVRight.performed -= SwitchPOVRight;
        InputRaycaster.current.input.keyboard.confirm.performed -= ConfirmPOV;

        ((ISaveable)this).SaveToDisk();
    }
    private void SwitchPOVUp(InputAction.CallbackContext callbackContext)
    {
        LookAtDialogueClosestToAxis(Vector3.up);
    }
    private void SwitchPOVDown(InputAction.CallbackContext callbackContext)
    {
        LookAtDialogueClosestToAxis(Vector3.down);
    }
    private void SwitchPOVLeft(InputAction.CallbackContext callbackContext)
    {
        LookAtDialogueClosestToAxis(Vector3.left);
    }
    private void SwitchPOVRight(InputAction.CallbackContext callbackContext)
    {
        LookAtDialogueClosestToAxis(Vector3.right);
    }
    private void ConfirmPOV(InputAction.CallbackContext callbackContext)
    {
        InteractWithDialogueClosestToForward();

    }
    /// <summary>
    /// Filters by on-screen direction, then keeps displays outside the confirm cone, then turns
    /// toward the one nearest to forward. For example, with axis right, a display up and right at
    /// screen angle 45° scores about 0.71 and passes the 0.3 cut, while one dead ahead with forward
    /// dot 0.99 is dropped. Does nothing while a display is focused.
    /// </summary>
    void LookAtDialogueClosestToAxis(Vector3 axis)
    {

        if (focusedDisplay)
            return;
        var sortedLookTargets = GetVisibleDialogues().Select(dialogue => new DialogueDisplayByDot
        {
            display = dialogue.display,
            dot = GetCameraRelativeDot(dialogue.display, axis),
            dotFwd = Vector3.Dot(mainCam.transform.forward, (dialogue.display.transform.position - mainCam.transform.position).normalized)

        }).Where(dialogueByDot => dialogueByDot.dot > povDotThreshold).Where(dialogueByDot => dialogueByDot.dotFwd < confirmDotThreshold).OrderByDescending(dialogueByDot => dialogueByDot.dotFwd);
        var target = sortedLookTargets.FirstOrDefault();
        if (target != null)
        {
            LookAtDisplay(target);
        }
    }
    /// <summary>
    /// A forward dot above 0.98 means the display is within about 11.5 degrees of the view
    /// direction.
    /// </summary>
    const float confirmDotThreshold = 0.98f;
    void InteractWithDialogueClosestToForward()
    {

        if (focusedDisplay)
            return;
        // The direction here is taken from the rig's position, while the filter in
        // LookAtDialogueClosestToAxis uses the camera's position.
        var sortedLookTargets = GetVisibleDialogues().Select(dialogue => new DialogueDisplayByDot { display = dialogue.display, dotFwd = Vector3.Dot(mainCam.transform.forward, (dialogue.display.transform.position - transform.position).normalized) }).Where(dialogueByDot => dialogueByDot.dotFwd > confirmDotThreshold).OrderByDescending(dialogueByDot => dialogueByDot.dotFwd);
        var target = sortedLookTargets.FirstOrDefault();
        // Acts as a tap without pointer context; nothing happens when no display is inside the
        // cone.
        target?.display.OnPointerTap(null);
    }
    /// <summary>
    /// Depth is dropped in camera space, so the result is the cosine of the on-screen angle between
    /// the display and the axis. For example, local (1, 1, 5) becomes (0.71, 0.71), which scores
    /// 0.71 against up. A display on the view axis normalizes to zero and scores 0.
    /// </summary>
    float GetCameraRelativeDot(DialogueDisplay display, Vector3 fromDirection)
    {
        var displayLocalPos = mainCam.transform.InverseTransformPoint(display.transform.position);
        displayLocalPos.z = 0;
        var displayDir = displayLocalPos.normalized;
        return Vector2.Dot(fromDirection, displayDir);
    }
    class DialogueDisplayByDot
    {
        public DialogueDisplay display;
        public float dot;
        public float dotFwd;
    }
    const float povDotThreshold = 0.3f;
    /// <summary>
    /// Combines the dialogue of each non-null linked location with every occupant's dialogues at
    /// the player's location. It then drops nulls and hidden displays and builds a list, so the
    /// query runs once per call.
    /// </summary>
    static List<Dialogue> GetVisibleDialogues()
    {
        return Player.current.character.location.linkedLocations.Where(loc => loc != null).Select(loc => loc.dialogue).Concat(Player.current.character.location.occupants.SelectMany(occupant => occupant.dialogues)).Where(dialogue => dialogue != null).Where(dialogue => dialogue.display.visible).ToList();
    }
    /// <summary>
    /// Aims from the rig position, not from the camera's current offset within it.
    /// </summary>
    void LookAtDisplay(DialogueDisplayByDot lookTarget)
    {
        var dir = lookTarget.display.transform.position - transform.position;
        var rot = Quaternion.LookRotation(dir.normalized);
        RotCameraToQuat(rot, moveDuration);
    }

    /// <summary>
    /// Picks a distance that fits the display's width, at least minDistance, then widens it if the
    /// height doesn't fit. For example, with width 4, maxUV (0.5, 0.2) and height 3: the width
    /// needs 8, so height is 3 + 0.8 = 3.8 and the fitting height is 0.2·8·2 = 3.2. That gives a
    /// ratio of 1.1875, so the distance becomes 9.5, the fitting height 3.8, and there is no
    /// vertical shift.
    /// </summary>
    public void FocusOnDialogue(DialogueDisplay focus)
    {
        var diff = Vector3.Normalize(transform.position - focus.transform.position);
        // Only the first focus captures the return rotation, so moving between displays keeps the
        // original.
        if (!focusedDisplay)
            SetStartPos();
        var minUV = mainCam.transform.InverseTransformPoint(mainCam.ViewportToWorldPoint(Vector3.zero));
        var maxUV = mainCam.transform.InverseTransformPoint(mainCam.ViewportToWorldPoint(Vector3.one)) - minUV;

        //Width check
        float requiredDistanceForWidth = focus.curWidth / maxUV.x;


        Vector3 fromLookForward = diff;
        // Flattened so the camera approaches horizontally and ends up looking level at the
        // display.
        fromLookForward.y = 0;
        fromLookForward = fromLookForward.normalized;
        float dist = Mathf.Max(requiredDistanceForWidth, minDistance);
        float height = focus.targetSize.y + heightBuffer * dist;

        //Height check
        float maxHeight = maxUV.y * dist * 2;
        float currentRatio = height / maxHeight;
        if (currentRatio > 1)
        {
            dist *= currentRatio;
            maxHeight = maxUV.y * dist * 2;
        }

        Vector3 destination = focus.transform.position + fromLookForward * dist;
        float topToBottomDist = (maxHeight * 0.5f) - (height * 0.5f);
        // Lowers the camera by half the spare vertical room; it is zero when the height exactly
        // fills the view.
        destination.y -= topToBottomDist;

        MoveToPos(mainCam.transform, destination, focusDuration);
        RotCameraToQuat(Quaternion.LookRotation(-fromLookForward, Vector3.up), moveDuration);
        focusedDisplay = focus;
        onFocusedDialogueDisplay.Raise(focusedDisplay);
        // Any one-off focusDuration a caller set is used for this move only, then reset to the
        // default.
        focusDuration = moveDuration;
    }

    /// <summary>
    /// Reuses the shared moveTween from the target's position at call time; LerpUnclamped lets
    /// easing curves that pass 1 overshoot the destination.
    /// </summary>
    Tween MoveToPos(Transform target, Vector3 pos, float duration = moveDuration)
    {
        Vector3 startPos = target.position;
        moveTween.Set((float value) =>
        {
            target.position = Vector3.LerpUnclamped(startPos, pos, value);
        }, duration, movementEasing.curve, 0, 1);
        moveTween.onFinished += onCameraStoppedMoving.Raise;
        moveTween.onUpdatedLate += (_) => { onCameraMoved.Raise(); };
        moveTween.Start();
        onCameraStartedMoving.Raise();
        return moveTween;
    }
    /// <summary>
    /// Deferred until the player's location dependency fires, then snaps the camera to the rig
    /// origin with the unfocused rotation and cancels any move or turn in progress.
    /// </summary>
    public void OnCharacterChanged()
    {
        playerInitLocDependency.AddTemporaryObserver(() =>
        {
            RecenterOnLocation(Player.current.character.location);
            moveTween.Cancel();
            rotTween.Cancel();
            mainCam.transform.localPosition = Vector3.zero;
            mainCam.transform.rotation = unfocusedRot;
        });
    }

    /// <summary>
    /// Moves the rig but puts the camera back at its old world position, so only its local offset
    /// changes and nothing jumps.
    /// </summary>
    public void RecenterOnLocation(Location target)
    {
        var camTransform = mainCam.transform;
        Vector3 camPos = camTransform.position;

        transform.position = target.transform.position;
        camTransform.position = camPos;
        if (target.forceLookDir)
            unfocusedRot = target.forceLookDir.rotation;
        Debug.Log($"Recentering camera on location {target.name} with main cam position {mainCam.transform.position}");


    }
    /// <summary>
    /// The duration is kept in rotDuration, which is then passed to the tween.
    /// </summary>
    void RotCameraToQuat(Quaternion rot, float duration = moveDuration)
    {
        rotDuration = duration;
        var startRot = mainCam.transform.rotation;

        rotTween.Set((float value) =>
        {
            mainCam.transform.rotation = Quaternion.SlerpUnclamped(startRot, rot, value);
        }, rotDuration, rotationEasing.curve, 0, 1);
        rotTween.onUpdatedLate += (float f) => { onCameraMoved.Raise(); };
        rotTween.Start();
    }
    /// <summary>
    /// Unfocuses only when a display is focused, the tap missed it, and its dialogue isn't engaged.
    /// </summary>
    void OnPointerTapped(InputAction.CallbackContext context)
    {
        if (!focusedDisplay)
            return;
        if (InputRaycaster.current.tappedTarget == focusedDisplay)
            return;
        if (focusedDisplay.dialogue.engaged)
            return;
        Unfocus();
    }
    /// <summary>
    /// Returns the camera to the rig origin and unfocusedRot. The unfocus event is raised before
    /// focusedDisplay is cleared, so listeners receive the display that is losing focus.
    /// </summary>
    public void Unfocus()
    {
        Debug.Log($"Unfocusing camera.  Moving from old position {mainCam.transform.position} to new position {transform.position} with focus duration {focusDuration}");
        MoveToPos(mainCam.transform, transform.position, focusDuration);
        RotCameraToQuat(unfocusedRot, moveDuration);
        onUnfocusedDialogueDisplay.Raise(focusedDisplay);
        if (focusedDisplay)
            focusedDisplay.OnUnfocused();
        focusedDisplay = null;
        focusDuration = moveDuration;
    }

    /// <summary>
    /// While movementQueue is running, the previous unfocusedRot is kept instead of the current
    /// rotation.
    /// </summary>
    void SetStartPos()
    {
        if (movementQueue.running)
            return;
        unfocusedRot = mainCam.transform.rotation;
    }
    [System.Serializable]
    public class ColorID
    {
        public string identifier;
        public Color color;
    }

    public void SetBackgroundColor(string identifier, float duration)
    {
        // Matching ignores case and uses the first entry whose identifier matches.
        int index = backgroundColors.FindIndex(bColor => string.Equals(bColor.identifier, identifier, System.StringComparison.CurrentCultureIgnoreCase));
        if (index == -1)
        {
            Debug.LogWarning("Could not find background color with identifier " + identifier);
            return;
        }

        // Only the index is stored, and it is what SaveToJson writes.
        currentBackgroundColor = index;
        var colorID = backgroundColors[index];
        var startColor = mainCam.backgroundColor;
        var endColor = colorID.color;

        // The fade starts from the current color, so interrupting a fade continues from its
        // midpoint.
        colorTween.Cancel();
        colorTween.Set((float value) =>
        {
            mainCam.backgroundColor = Color.Lerp(startColor, endColor, value);
        }, duration, backgroundColorEasing.curve, 0, 1);
        colorTween.Start();

    }
    #region saveLoad
    class SaveData
    {
        public Quaternion unfocusedRot;
        public Vector3 currentRot;
        public int currentBackgroundColor;
    }
    public string SaveToJson()
    {
        var save = new SaveData()
        {
            unfocusedRot = unfocusedRot,
            currentRot = mainCam.transform.eulerAngles,
            currentBackgroundColor = currentBackgroundColor
        };
        return JsonUtility.ToJson(save);
    }
    public bool loading { get;  set; }
    public void Load(string json)
    {
        var save = JsonUtility.FromJson<SaveData>(json);
        // Rotation is restored from Euler angles, and the color index is used directly, so it must
        // lie within backgroundColors.
        mainCam.transform.eulerAngles = save.currentRot;
        unfocusedRot = save.unfocusedRot;
        mainCam.backgroundColor = backgroundColors[save.currentBackgroundColor].color;
        currentBackgroundColor = save.currentBackgroundColor;
    }
    public string path { get; set; }
    #endregion
}
