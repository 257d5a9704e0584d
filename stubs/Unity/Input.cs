// Stand-in for Unity's Input System: the keyboard and mouse whose keys and buttons the host presses and releases
// between frames, input actions and their callback context, PlayerInput with its action maps.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Escape, Backspace, LeftShift, RightShift, LeftCtrl, RightCtrl, LeftAlt, RightAlt,
        UpArrow, DownArrow, LeftArrow, RightArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit0, Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
    }

    public class InputControl { }
    public class AxisControl : InputControl
    {
        internal float m_value;
        public float ReadValue() => m_value;
    }
    public class ButtonControl : AxisControl
    {
        internal bool m_pressedThisFrame, m_releasedThisFrame;
        public bool isPressed => m_value > 0.5f;
        public bool wasPressedThisFrame => m_pressedThisFrame;
        public bool wasReleasedThisFrame => m_releasedThisFrame;
        /// <summary>Host: presses or releases the button before the next frame.</summary>
        public void Press() => Set(true);
        public void Release() => Set(false);
        internal void Set(bool down)
        {
            if (down == isPressed) return;
            m_value = down ? 1 : 0;
            if (down) m_pressedThisFrame = true; else m_releasedThisFrame = true;
            InputState.s_touched.Add(this);
        }
    }
    public class KeyControl : ButtonControl { public Key keyCode { get; internal set; } }
    public class Vector2Control : InputControl
    {
        public AxisControl x { get; } = new AxisControl();
        public AxisControl y { get; } = new AxisControl();
        public Vector2 ReadValue() => new Vector2(x.m_value, y.m_value);
        internal void Set(Vector2 v) { x.m_value = v.x; y.m_value = v.y; }
    }

    public class InputDevice { }

    public class Keyboard : InputDevice
    {
        readonly Dictionary<Key, KeyControl> m_keys = Enum.GetValues<Key>().ToDictionary(k => k, k => new KeyControl { keyCode = k });
        /// <summary>
        /// Always present in this stub. In Unity, Keyboard.current is null when no keyboard device
        /// has been added.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();
        public KeyControl this[Key key] => m_keys[key];
        /// <summary>Host: presses or releases a key before the next frame.</summary>
        public void Press(Key key) => m_keys[key].Set(true);
        public void Release(Key key) => m_keys[key].Set(false);
        public KeyControl bKey => m_keys[Key.B];
        public KeyControl eKey => m_keys[Key.E];
        public KeyControl pKey => m_keys[Key.P];
        public KeyControl qKey => m_keys[Key.Q];
        public KeyControl enterKey => m_keys[Key.Enter];
        public KeyControl upArrowKey => m_keys[Key.UpArrow];
        public KeyControl downArrowKey => m_keys[Key.DownArrow];
        public KeyControl leftShiftKey => m_keys[Key.LeftShift];
        public KeyControl leftCtrlKey => m_keys[Key.LeftCtrl];
        public KeyControl numpad1Key => m_keys[Key.Numpad1];
        public KeyControl numpad2Key => m_keys[Key.Numpad2];
        public KeyControl numpad3Key => m_keys[Key.Numpad3];
        public KeyControl numpad4Key => m_keys[Key.Numpad4];
        public KeyControl numpad5Key => m_keys[Key.Numpad5];
        public KeyControl numpad6Key => m_keys[Key.Numpad6];
        public KeyControl numpad7Key => m_keys[Key.Numpad7];
        public KeyControl numpad8Key => m_keys[Key.Numpad8];
        public KeyControl numpad9Key => m_keys[Key.Numpad9];
        internal void ReleaseAll() { foreach (var k in m_keys.Values) k.m_value = 0; }
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public ButtonControl middleButton { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control delta { get; } = new Vector2Control();
        /// <summary>Host: moves the pointer (screen pixels) and sets this frame's movement.</summary>
        public void Move(Vector2 to, Vector2 movement = default) { position.Set(to); delta.Set(movement); }
    }

    public static class InputState
    {
        internal static readonly HashSet<ButtonControl> s_touched = new HashSet<ButtonControl>();
        internal static void EndFrame()
        {
            foreach (var b in s_touched) { b.m_pressedThisFrame = false; b.m_releasedThisFrame = false; }
            s_touched.Clear();
            Mouse.current.delta.Set(Vector2.zero);
        }
        internal static void Reset()
        {
            EndFrame();
            Keyboard.current.ReleaseAll();
            foreach (var b in new[] { Mouse.current.leftButton, Mouse.current.rightButton, Mouse.current.middleButton }) b.m_value = 0;
        }
    }

    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public class InputAction
    {
        public string name { get; }
        internal bool m_pressed;
        public InputAction(string name = null) { this.name = name; }
        public bool IsPressed() => m_pressed;
        /// <summary>Host: holds or lets go of the action's button.</summary>
        public void Press(bool pressed) => m_pressed = pressed;
        public struct CallbackContext
        {
            readonly object m_value;
            public InputActionPhase phase { get; }
            public InputAction action { get; }
            public CallbackContext(InputAction action, InputActionPhase phase, object value = null) { this.action = action; this.phase = phase; m_value = value; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            public T ReadValue<T>() where T : struct => m_value is T t ? t : default;
            public bool ReadValueAsButton() => m_value is float f ? f > 0.5f : m_value is bool b && b;
        }
    }

    public class InputActionMap
    {
        public string name { get; }
        public bool enabled { get; private set; }
        readonly List<InputAction> m_actions = new List<InputAction>();
        public InputActionMap(string name) { this.name = name; }
        public InputAction AddAction(string actionName) { var a = new InputAction(actionName); m_actions.Add(a); return a; }
        public InputAction FindAction(string actionName) => m_actions.FirstOrDefault(a => a.name == actionName);
        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
    }

    public class InputActionAsset : ScriptableObject
    {
        public List<InputActionMap> actionMaps = new List<InputActionMap>();
        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false) =>
            actionMaps.FirstOrDefault(m => m.name == nameOrId) ?? (throwIfNotFound ? throw new ArgumentException(nameOrId) : null);
        /// <summary>
        /// Only a bare action name matches here. Unity's FindAction also accepts "map/action" paths
        /// and action IDs.
        /// </summary>
        public InputAction FindAction(string actionNameOrId) => actionMaps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
    }

    public class PlayerInput : Behaviour
    {
        public InputActionAsset actions;
        [SerializeField] string m_DefaultActionMap;
        InputActionMap m_current;
        public string defaultActionMap { get => m_DefaultActionMap; set => m_DefaultActionMap = value; }
        public InputActionMap currentActionMap
        {
            // The first read looks up the default map but does not enable it. Unity's PlayerInput
            // enables its default action map when the component is enabled.
            get => m_current ??= actions?.FindActionMap(m_DefaultActionMap);
            set { m_current?.Disable(); m_current = value; m_current?.Enable(); }
        }
        public void SwitchCurrentActionMap(string mapNameOrId) => currentActionMap = actions.FindActionMap(mapNameOrId, true);
    }
}
