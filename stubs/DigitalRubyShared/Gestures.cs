// Stand-in for Fingers - Touch Gestures (DigitalRubyShared): FingersScript feeds its gestures from the engine's
// Input each frame. A pan follows the one touch: Began at the first move, Executing with DeltaX/DeltaY for each
// move, Ended on release. The stand-in's Input has a single touch, so gestures that need two touches (the scale
// gesture, or a pan with MinimumNumberOfTouchesToTrack = 2) never fire from input.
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

    // Needs two touches; with the stand-in's single touch it stays Possible and ScaleMultiplier stays 1.
    public class ScaleGestureRecognizer : GestureRecognizer
    {
        public ScaleGestureRecognizer() { MinimumNumberOfTouchesToTrack = 2; MaximumNumberOfTouchesToTrack = 2; }
        public float ZoomSpeed { get; set; } = 3f;
        public float ScaleMultiplier { get { return 1f; } }
    }

    // Made in the current scene on first use, so its gestures go when the scene unloads.
    public class FingersScript : MonoBehaviour
    {
        static FingersScript instance;
        readonly List<GestureRecognizer> gestures = new List<GestureRecognizer>();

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
            foreach (var g in gestures.ToArray()) g.Process(count, touch, gestures);
        }
    }
}
