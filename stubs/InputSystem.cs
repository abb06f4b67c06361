// Stand-in for the Input System package (UnityEngine.InputSystem): actions grouped in maps and an asset,
// with the phases and callbacks the package gives them, and a touchscreen. No device is read: the host
// presses, releases and performs the actions, as the bound devices would.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }
    public enum InputActionType { Value, Button, PassThrough }

    public sealed class InputAction
    {
        public struct CallbackContext
        {
            public InputAction action { get; internal set; }
            public TValue ReadValue<TValue>() where TValue : struct => action.ReadValue<TValue>();
        }

        object value;
        public string name { get; }
        public InputActionType type { get; }
        /// <summary>The control path it is bound to, and its interactions, such as "tap".</summary>
        public string binding { get; }
        public string interactions { get; }
        public InputActionPhase phase { get; private set; }
        public bool enabled => phase != InputActionPhase.Disabled;
        public bool inProgress => phase is InputActionPhase.Started or InputActionPhase.Performed;

        Action<CallbackContext> onStarted, onPerformed, onCanceled;

        // As in the package, adding a callback that is there already has no effect.
        static void Add(ref Action<CallbackContext> callbacks, Action<CallbackContext> callback)
        {
            if (callbacks == null || Array.IndexOf(callbacks.GetInvocationList(), callback) < 0) callbacks += callback;
        }
        public event Action<CallbackContext> started { add => Add(ref onStarted, value); remove => onStarted -= value; }
        public event Action<CallbackContext> performed { add => Add(ref onPerformed, value); remove => onPerformed -= value; }
        public event Action<CallbackContext> canceled { add => Add(ref onCanceled, value); remove => onCanceled -= value; }

        public InputAction(string name = null, InputActionType type = default, string binding = null, string interactions = null)
        {
            this.name = name;
            this.type = type;
            this.binding = binding;
            this.interactions = interactions;
        }

        public void Enable()
        {
            if (phase == InputActionPhase.Disabled) phase = InputActionPhase.Waiting;
        }
        public void Disable() => phase = InputActionPhase.Disabled;

        public TValue ReadValue<TValue>() where TValue : struct => value is TValue typed ? typed : default;

        void Raise(Action<CallbackContext> callbacks, InputActionPhase newPhase)
        {
            phase = newPhase;
            callbacks?.Invoke(new CallbackContext { action = this });
        }

        /// <summary>The bound control is pressed: the action starts, and is performed while held.</summary>
        public void Press(object pressValue = null)
        {
            if (!enabled) return;
            value = pressValue ?? 1f;
            Raise(onStarted, InputActionPhase.Started);
            Raise(onPerformed, InputActionPhase.Performed);
        }

        /// <summary>The bound control is released: the action is canceled.</summary>
        public void Release()
        {
            if (!inProgress) return;
            value = null;
            Raise(onCanceled, InputActionPhase.Canceled);
            phase = InputActionPhase.Waiting;
        }

        /// <summary>The action is performed once with this value (a position, a scroll, a completed tap).</summary>
        public void Perform(object performValue)
        {
            if (!enabled) return;
            value = performValue;
            Raise(onPerformed, InputActionPhase.Performed);
            phase = InputActionPhase.Waiting;
        }
    }

    public sealed class InputActionMap
    {
        readonly List<InputAction> actions = new();
        public string name { get; }
        public InputActionMap(string name) { this.name = name; }

        public InputAction AddAction(string name, InputActionType type = default, string binding = null, string interactions = null)
        {
            var action = new InputAction(name, type, binding, interactions);
            actions.Add(action);
            return action;
        }
        public InputAction FindAction(string actionName) => actions.FirstOrDefault(action => string.Equals(action.name, actionName, StringComparison.OrdinalIgnoreCase));
        public void Enable() => actions.ForEach(action => action.Enable());
    }

    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> maps = new();

        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name);
            maps.Add(map);
            return map;
        }

        /// <summary>Finds an action by its name or by "map/action".</summary>
        public InputAction FindAction(string actionNameOrPath, bool throwIfNotFound = false)
        {
            string[] parts = actionNameOrPath.Split('/');
            InputAction found = parts.Length == 2
                ? maps.FirstOrDefault(map => string.Equals(map.name, parts[0], StringComparison.OrdinalIgnoreCase))?.FindAction(parts[1])
                : maps.Select(map => map.FindAction(actionNameOrPath)).FirstOrDefault(action => action != null);
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrPath}' in {name}");
            return found;
        }
        public void Enable() => maps.ForEach(map => map.Enable());
    }

    public class Touchscreen
    {
        public static Touchscreen current { get; private set; }
        public TouchControl[] touches { get; } = Enumerable.Range(0, 10).Select(_ => new TouchControl()).ToArray();
        public void MakeCurrent() => current = this;
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        /// <summary>1 while pressed; set by the host as the device would.</summary>
        public float value;
        public float ReadValue() => value;
    }

    public class Vector2Control
    {
        public Vector2 value;
        public Vector2 ReadValue() => value;
    }

    public class TouchControl
    {
        public ButtonControl press { get; } = new();
        public Vector2Control startPosition { get; } = new();
    }
}
