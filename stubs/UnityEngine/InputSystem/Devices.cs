// Stand-in for the Unity engine: UnityEngine.InputSystem (Keyboard, Mouse, Touchscreen). Their state is set by the
// host (stubs/Player's commands, tests) and takes effect at the start of the next frame, as device events do.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        internal bool next, now, before;
        public bool isPressed => now;
        public bool wasPressedThisFrame => now && !before;
        public bool wasReleasedThisFrame => !now && before;
        internal void Tick() { before = now; now = next; }
    }
    public sealed class KeyControl : ButtonControl { }

    public class Vector2Control
    {
        internal Vector2 next, now;
        public Vector2 ReadValue() => now;
        internal void Tick() { now = next; }
    }

    public sealed class TouchControl
    {
        public ButtonControl press { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control();
    }

    public sealed class Keyboard
    {
        public static Keyboard current { get; internal set; }
        internal readonly Dictionary<string, KeyControl> keys = new Dictionary<string, KeyControl>();
        KeyControl Key(string name) { if (!keys.TryGetValue(name, out KeyControl k)) keys[name] = k = new KeyControl(); return k; }
        /// <summary>
        /// Only these sixteen keys exist, so SetKey returns false for any other name. Unity's
        /// Keyboard has a control for every key.
        /// </summary>
        internal Keyboard() { foreach (string k in new[] { "space", "left", "right", "up", "down", "a", "d", "w", "s", "c", "f9", "1", "2", "3", "q", "e" }) Key(k); }
        public KeyControl spaceKey => Key("space");
        public KeyControl leftArrowKey => Key("left");
        public KeyControl rightArrowKey => Key("right");
        public KeyControl upArrowKey => Key("up");
        public KeyControl downArrowKey => Key("down");
        public KeyControl aKey => Key("a");
        public KeyControl dKey => Key("d");
        public KeyControl wKey => Key("w");
        public KeyControl sKey => Key("s");
        public KeyControl cKey => Key("c");
        public KeyControl f9Key => Key("f9");
        public KeyControl digit1Key => Key("1");
        public KeyControl digit2Key => Key("2");
        public KeyControl digit3Key => Key("3");
        public KeyControl qKey => Key("q");
        public KeyControl eKey => Key("e");
    }

    public sealed class Mouse
    {
        public static Mouse current { get; internal set; }
        public ButtonControl leftButton { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();
    }

    public sealed class Touchscreen
    {
        public static Touchscreen current { get; internal set; }
        readonly TouchControl[] touchControls = new TouchControl[10];
        internal Touchscreen() { for (int i = 0; i < touchControls.Length; i++) touchControls[i] = new TouchControl(); }
        public IReadOnlyList<TouchControl> touches => touchControls;
        /// <summary>
        /// Here primaryTouch is simply the first touch slot. In Unity it is a separate control that
        /// follows whichever finger went down first.
        /// </summary>
        public TouchControl primaryTouch => touchControls[0];
    }

    // The host's side: what a person does with the devices.
    public static class InputDevices
    {
        public static bool SetKey(string name, bool down)
        {
            if (!Keyboard.current.keys.TryGetValue(name, out KeyControl key)) return false;
            key.next = down;
            return true;
        }
        public static void SetTouch(int finger, bool down, Vector2 position)
        {
            TouchControl t = Touchscreen.current.touches[finger];
            t.press.next = down;
            t.position.next = position;
        }
        internal static void Reset() { Keyboard.current = new Keyboard(); Mouse.current = new Mouse(); Touchscreen.current = new Touchscreen(); }
        internal static void BeginFrame()
        {
            foreach (KeyControl k in Keyboard.current.keys.Values) k.Tick();
            Mouse.current.leftButton.Tick(); Mouse.current.position.Tick(); Mouse.current.scroll.Tick();
            foreach (TouchControl t in Touchscreen.current.touches) { t.press.Tick(); t.position.Tick(); }
        }
    }
}
