/*
 * Maps a named input action onto pointer callbacks for a fixed list of target objects. Action
 * start calls OnPointerDown on every matching component of the targets. Cancel calls OnPointerUp
 * and then OnPointerTap. Each call passes null as the pointer data, so handlers must accept a null
 * argument.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

public class TranslateInputToPointer : MonoBehaviour
{
    public string inputPath;

    InputAction action;

    public List<GameObject> targets;

    IPointerDown[] pointerDownHandlers;
    IPointerUp[] pointerUpHandlers;
    IPointerTap[] pointerTapHandlers;

    void OnEnable()
    {
        // The action and handler arrays are resolved only on the first enable, from
        // InputRaycaster.current's controls, so components added to targets later are not seen.
        if (action == null) {
            action = InputRaycaster.current.input.FindAction(inputPath, false);
            pointerDownHandlers = targets.SelectMany(target => target.GetComponents<IPointerDown>()).ToArray();
            pointerUpHandlers = targets.SelectMany(target => target.GetComponents<IPointerUp>()).ToArray();
            pointerTapHandlers = targets.SelectMany(target => target.GetComponents<IPointerTap>()).ToArray();
            if (action == null) {
                Debug.LogError("Control " + inputPath + " not found");
                // With no action found, nothing is subscribed and the next enable searches again.
                return;
            }
        }
        action.started += CallPointerDown;
        action.canceled += CallPointerUp;
    }

    void OnDisable()
    {
        // Covers the case where the lookup failed on enable and nothing was subscribed.
        if (action == null) {
            return;
        }
        action.started -= CallPointerDown;
        action.canceled -= CallPointerUp;
    }

    void CallPointerDown(InputAction.CallbackContext callbackContext)
    {
        foreach (var pointerDownHandler in pointerDownHandlers) {
            pointerDownHandler.OnPointerDown(null);
        }
    }

    void CallPointerUp(InputAction.CallbackContext callbackContext)
    {
        foreach (var pointerUpHandler in pointerUpHandlers) {
            pointerUpHandler.OnPointerUp(null);
        }
        foreach (var pointerTapHandler in pointerTapHandlers) {
            pointerTapHandler.OnPointerTap(null);
        }
    }
}
