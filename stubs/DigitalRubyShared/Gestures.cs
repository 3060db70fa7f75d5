// Stand-in for Fingers - Touch Gestures (DigitalRubyShared): FingersScript feeds its gestures from the engine's
// Input each frame. A pan follows the touch (two touches: their midpoint): Began at the first move, Executing with
// DeltaX/DeltaY for each move, Ended on release. The scale gesture follows the distance between two touches:
// ScaleMultiplier is its change since the last move.
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRubyShared
{
    public enum GestureRecognizerState { Possible, Began, Executing, Ended }
    public delegate void GestureRecognizerStateUpdatedDelegate(GestureRecognizer gesture);

    public class GestureRecognizer
    {
        public GestureRecognizerStateUpdatedDelegate StateUpdated;
        public int MinimumNumberOfTouchesToTrack { get; set; } = 1;
        public int MaximumNumberOfTouchesToTrack { get; set; } = 1;
        public GestureRecognizerState State { get; private set; }
        public float DeltaX { get; protected set; }
        public float DeltaY { get; protected set; }
        internal bool simultaneous;

        public void AllowSimultaneousExecutionWithAllGestures() { simultaneous = true; }
        internal bool Running { get { return State == GestureRecognizerState.Began || State == GestureRecognizerState.Executing; } }
        // A gesture may start while another runs only if one of the two allows simultaneous execution.
        protected bool CanBegin(List<GestureRecognizer> all)
        {
            foreach (var g in all) if (g != this && g.Running && !g.simultaneous && !simultaneous) return false;
            return true;
        }
        protected void SetState(GestureRecognizerState state)
        {
            State = state;
            if (StateUpdated != null) Engine.Guard(() => StateUpdated(this), "gesture " + GetType().Name);
        }
        protected void Reset() { State = GestureRecognizerState.Possible; DeltaX = DeltaY = 0f; }
        internal virtual void Process(int touchCount, Touch touch, List<GestureRecognizer> all) { }
    }

    public class PanGestureRecognizer : GestureRecognizer
    {
        bool tracking;
        Vector2 last;
        internal override void Process(int touchCount, Touch touch, List<GestureRecognizer> all)
        {
            bool fits = touchCount >= MinimumNumberOfTouchesToTrack && touchCount <= MaximumNumberOfTouchesToTrack;
            if (!fits || touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
            {
                if (Running) { DeltaX = DeltaY = 0f; SetState(GestureRecognizerState.Ended); }
                Reset();
                tracking = false;
                return;
            }
            if (!tracking) { tracking = true; last = touch.position; return; }
            var d = touch.position - last;
            if (d.x == 0f && d.y == 0f) return;
            // Any change in position begins the pan in this stub, with no minimum distance; in
            // Fingers a pan begins only after the touch has moved past the recognizer's threshold.
            if (!Running)
            {
                if (!CanBegin(all)) return;
                DeltaX = DeltaY = 0f;
                SetState(GestureRecognizerState.Began);
            }
            last = touch.position;
            DeltaX = d.x; DeltaY = d.y;
            SetState(GestureRecognizerState.Executing);
        }
    }

    public class ScaleGestureRecognizer : GestureRecognizer
    {
        float last;
        public ScaleGestureRecognizer() { MinimumNumberOfTouchesToTrack = 2; MaximumNumberOfTouchesToTrack = 2; }
        /// <summary>
        /// ZoomSpeed is stored but never read by this stub, whose ScaleMultiplier is the plain
        /// ratio of the two spreads; in Fingers it changes how strongly the multiplier follows the
        /// fingers.
        /// </summary>
        public float ZoomSpeed { get; set; } = 3f;
        public float ScaleMultiplier { get; private set; } = 1f;
        internal override void Process(int touchCount, Touch touch, List<GestureRecognizer> all)
        {
            if (touchCount != 2 || touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
            {
                ScaleMultiplier = 1f;
                if (Running) SetState(GestureRecognizerState.Ended);
                Reset();
                last = 0f;
                return;
            }
            float spread = FingersScript.Spread;
            if (last == 0f) { last = spread; return; }
            if (spread == last) return;
            if (!Running)
            {
                if (!CanBegin(all)) return;
                SetState(GestureRecognizerState.Began);
            }
            ScaleMultiplier = spread / last;
            last = spread;
            SetState(GestureRecognizerState.Executing);
        }
    }

    // Made in the current scene on first use, so its gestures go when the scene unloads.
    public class FingersScript : MonoBehaviour
    {
        static FingersScript instance;
        readonly List<GestureRecognizer> gestures = new List<GestureRecognizer>();
        internal static float Spread;   // the distance between the two touches this frame

        public static FingersScript Instance
        {
            get
            {
                if (!instance) instance = FindObjectOfType<FingersScript>();
                if (!instance) instance = new GameObject("FingersScript").AddComponent<FingersScript>();
                return instance;
            }
        }
        public bool AddGesture(GestureRecognizer gesture)
        {
            if (gesture == null || gestures.Contains(gesture)) return false;
            gestures.Add(gesture);
            return true;
        }
        void Update()
        {
            int count = Input.touchCount;
            var touch = count > 0 ? Input.GetTouch(0) : new Touch { phase = TouchPhase.Canceled };
            if (count == 2)
            {
                var other = Input.GetTouch(1);
                Spread = Vector2.Distance(touch.position, other.position);
                touch.position = (touch.position + other.position) / 2f;
            }
            foreach (var g in gestures.ToArray()) g.Process(count, touch, gestures);
        }
    }
}
