// Stand-in for the Unity engine's Input: the player's tap, drag and key commands set the mouse, the touches
// and the keys for the frames they last.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }
    /// <summary>
    /// Only a few keys exist in this stub; the values given are the same as Unity's.
    /// </summary>
    public enum KeyCode { None = 0, Escape = 27, A = 97, D = 100, R = 114, S = 115, T = 116, U = 117, W = 119, LeftCommand = 310 }

    public static partial class Input
    {
        class Frame { public Touch? touch, second; public KeyCode key; }
        static readonly Queue<Frame> script = new Queue<Frame>();
        static Frame current = new Frame(), previous = new Frame();
        static Vector3 mouse;

        /// <summary>
        /// Setting this to false changes nothing in this stub: touches still move the mouse and
        /// press button 0, unlike Unity, where false stops that.
        /// </summary>
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static int touchCount { get { return (current.touch != null ? 1 : 0) + (current.second != null ? 1 : 0); } }
        /// <summary>
        /// With one touch down, index 1 and any other index give that touch here, unlike Unity,
        /// which throws for any index that is not below touchCount.
        /// </summary>
        public static Touch GetTouch(int index) { if (index == 1 && current.second != null) return current.second.Value; if (current.touch == null) throw new ArgumentException("Index out of bounds."); return current.touch.Value; }
        public static Vector3 mousePosition { get { return mouse; } }
        public static bool GetMouseButtonDown(int button) { return button == 0 && Phase() == TouchPhase.Began; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && Phase() == TouchPhase.Ended; }
        public static bool GetMouseButton(int button) { return button == 0 && current.touch != null; }
        public static bool GetKey(KeyCode key) { return current.key == key; }
        public static bool GetKeyDown(KeyCode key) { return current.key == key && previous.key != key; }
        static TouchPhase? Phase() { return current.touch?.phase; }

        // One tap: pressed in one frame, released in the next.
        public static void Tap(Vector2 at)
        {
            Enqueue(at, Vector2.zero, TouchPhase.Began);
            Enqueue(at, Vector2.zero, TouchPhase.Ended);
        }
        // A drag from a to b over the given number of moving frames.
        public static void Drag(Vector2 a, Vector2 b, int steps = 10)
        {
            Enqueue(a, Vector2.zero, TouchPhase.Began);
            var last = a;
            for (int i = 1; i <= steps; i++)
            {
                var p = Vector2.Lerp(a, b, (float)i / steps);
                Enqueue(p, p - last, TouchPhase.Moved);
                last = p;
            }
            Enqueue(b, Vector2.zero, TouchPhase.Ended);
        }
        public static void Key(KeyCode key)
        {
            script.Enqueue(new Frame { key = key });
            script.Enqueue(new Frame());
        }
        static void Enqueue(Vector2 p, Vector2 delta, TouchPhase phase)
        {
            script.Enqueue(new Frame { touch = new Touch { position = p, deltaPosition = delta, phase = phase } });
        }
        internal static void Clear() { script.Clear(); current = new Frame(); previous = new Frame(); }
        public static bool Pending { get { return script.Count > 0; } }
        internal static void NextFrame()
        {
            previous = current;
            current = script.Count > 0 ? script.Dequeue() : new Frame();
            if (current.touch != null) mouse = current.touch.Value.position;
        }
    }
}
