// Stand-in for the Unity engine (not Unity): the keyboard and mouse that the host sets each frame,
// and input actions with bindings that fire started/performed and read a 2D vector.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public class ButtonControl
    {
        bool down, pressEvent;

        // Set by the host between frames; a press lasts until the end of the next frame.
        public bool isPressed
        {
            get => down;
            set
            {
                if (value && !down) pressEvent = true;
                down = value;
            }
        }

        public bool wasPressedThisFrame => pressEvent;

        internal void EndFrame() => pressEvent = false;
    }

    public abstract class InputDevice
    {
        internal readonly Dictionary<string, ButtonControl> controls = new Dictionary<string, ButtonControl>();

        protected InputDevice(params string[] names)
        {
            foreach (var n in names) controls[n] = new ButtonControl();
        }

        /// <summary>
        /// An unknown control name gives null here, whereas the Input System's indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public ButtonControl this[string name] => controls.TryGetValue(name, out var c) ? c : null;

        internal static void EndFrame()
        {
            foreach (var c in Keyboard.current.controls.Values.Concat(Mouse.current.controls.Values)) c.EndFrame();
        }

        internal static void ResetAll()
        {
            foreach (var c in Keyboard.current.controls.Values.Concat(Mouse.current.controls.Values))
            {
                c.isPressed = false;
                c.EndFrame();
            }
        }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; } = new Keyboard();

        /// <summary>
        /// Only these keys exist, so a binding to any other key makes Resolve throw, whereas the
        /// Input System's keyboard has every key.
        /// </summary>
        Keyboard() : base("w", "a", "s", "d", "q", "e", "escape", "upArrow", "downArrow", "leftArrow", "rightArrow") { }

        public ButtonControl eKey => this["e"];
        public ButtonControl escapeKey => this["escape"];
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; } = new Mouse();

        Mouse() : base("leftButton") { }

        public ButtonControl leftButton => this["leftButton"];
    }

    public class InputAction
    {
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();

        readonly List<ButtonControl> buttons = new List<ButtonControl>();
        readonly List<Dictionary<string, ButtonControl>> composites = new List<Dictionary<string, ButtonControl>>();

        public string name { get; }
        public bool enabled => enabledActions.Contains(this);

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;

        /// <summary>
        /// The type is ignored: every action fires started and then performed on a press of a plain
        /// binding, never fires canceled, and composite parts fire nothing.
        /// </summary>
        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name;
            if (binding != null) buttons.Add(Resolve(binding));
        }

        // "<Keyboard>/w", "<Mouse>/leftButton"
        static ButtonControl Resolve(string path)
        {
            string[] parts = path.Split('/');
            InputDevice device = parts[0] == "<Mouse>" ? Mouse.current : Keyboard.current;
            return device[parts[1]] ?? throw new ArgumentException("No control " + path);
        }

        public CompositeSyntax AddCompositeBinding(string composite)
        {
            var parts = new Dictionary<string, ButtonControl>();
            composites.Add(parts);
            return new CompositeSyntax(parts);
        }

        public void Enable()
        {
            if (!enabled) enabledActions.Add(this);
        }

        public void Disable() => enabledActions.Remove(this);

        /// <summary>
        /// Reads only composite parts and only as a Vector2, summing several composites, and any
        /// other TValue fails the cast.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            Vector2 v = Vector2.zero;
            foreach (var parts in composites)
                v += new Vector2(Axis(parts, "Left", "Right"), Axis(parts, "Down", "Up"));
            v = new Vector2(Mathf.Clamp(v.x, -1f, 1f), Mathf.Clamp(v.y, -1f, 1f));
            if (v.magnitude > 1f) v = v.normalized;
            return (TValue)(object)v;
        }

        static float Axis(Dictionary<string, ButtonControl> parts, string negative, string positive) =>
            (parts.TryGetValue(positive, out var p) && p.isPressed ? 1f : 0f) - (parts.TryGetValue(negative, out var n) && n.isPressed ? 1f : 0f);

        // Buttons pressed this frame start and perform their actions, before the scripts' Update.
        internal static void Poll()
        {
            foreach (var action in enabledActions.ToList())
                if (action.buttons.Any(b => b.wasPressedThisFrame))
                {
                    var ctx = new CallbackContext { action = action };
                    Engine.Call(() => action.started?.Invoke(ctx));
                    Engine.Call(() => action.performed?.Invoke(ctx));
                }
        }

        public struct CallbackContext
        {
            public InputAction action;
        }

        public struct CompositeSyntax
        {
            readonly Dictionary<string, ButtonControl> parts;

            internal CompositeSyntax(Dictionary<string, ButtonControl> parts) { this.parts = parts; }

            public CompositeSyntax With(string part, string binding)
            {
                parts[part] = Resolve(binding);
                return this;
            }
        }
    }
}
