/*
 * Builds one InputActionAsset in the constructor with a pointer map and a keyboard map, each
 * action bound to one control path. The actions are exposed through struct views that look them up
 * by name on each access. Enable must run before any action fires, and Dispose destroys the asset.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The project's input actions, in the shape of the wrapper the Input System generates: the pointer map
/// (press, tap, point, scroll) and the keyboard map that switches the point of view.
/// </summary>
public class PointerControls : IDisposable
{
    public InputActionAsset asset { get; }
    public PointerActions pointer { get; }
    public KeyboardActions keyboard { get; }

    public PointerControls()
    {
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        asset.name = "PointerControls";

        InputActionMap pointerMap = asset.AddActionMap("pointer");
        pointerMap.AddAction("press", InputActionType.Button, "<Pointer>/press");
        // Same control as press, but the tap interaction performs it only when the press is
        // released within the tap time, so one touch can fire both actions.
        pointerMap.AddAction("tap", InputActionType.Button, "<Pointer>/press", "tap");
        // Pass-through, so each position change is performed at once, with no start or cancel
        // phase.
        pointerMap.AddAction("point", InputActionType.PassThrough, "<Pointer>/position");
        pointerMap.AddAction("scroll", InputActionType.PassThrough, "<Mouse>/scroll/y");
        pointer = new PointerActions(pointerMap);

        InputActionMap keyboardMap = asset.AddActionMap("keyboard");
        keyboardMap.AddAction("switchPOVUp", InputActionType.Button, "<Keyboard>/upArrow");
        keyboardMap.AddAction("switchPOVDown", InputActionType.Button, "<Keyboard>/downArrow");
        keyboardMap.AddAction("switchPOVLeft", InputActionType.Button, "<Keyboard>/leftArrow");
        keyboardMap.AddAction("switchPOVRight", InputActionType.Button, "<Keyboard>/rightArrow");
        keyboardMap.AddAction("confirm", InputActionType.Button, "<Keyboard>/enter");
        keyboard = new KeyboardActions(keyboardMap);
    }

    public void Enable()
    {
        // Actions are created disabled, so neither map fires until this runs.
        asset.Enable();
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(asset);
    }

    /// <summary>
    /// Takes a name or a "map/action" path; an unknown action gives null unless throwIfNotFound is
    /// true.
    /// </summary>
    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
    {
        return asset.FindAction(actionNameOrId, throwIfNotFound);
    }

    /// <summary>
    /// Keeps only the map and searches it by name on each property read, so code that runs every
    /// frame may keep the returned InputAction instead.
    /// </summary>
    public readonly struct PointerActions
    {
        private readonly InputActionMap map;
        public PointerActions(InputActionMap map) { this.map = map; }
        public InputAction press => map.FindAction("press");
        public InputAction tap => map.FindAction("tap");
        public InputAction point => map.FindAction("point");
        public InputAction scroll => map.FindAction("scroll");
    }

    public readonly struct KeyboardActions
    {
        private readonly InputActionMap map;
        public KeyboardActions(InputActionMap map) { this.map = map; }
        public InputAction switchPOVUp => map.FindAction("switchPOVUp");
        public InputAction switchPOVDown => map.FindAction("switchPOVDown");
        public InputAction switchPOVLeft => map.FindAction("switchPOVLeft");
        public InputAction switchPOVRight => map.FindAction("switchPOVRight");
        public InputAction confirm => map.FindAction("confirm");
    }
}
