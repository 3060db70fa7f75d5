// Stand-in for DigitalRuby.Tween (Tween for Unity): keyed value tweens that advance with the engine's frames
// (Time.deltaTime), call their progress callback each frame and their completion callback at the end, and keep
// the frame loop busy while they run. src/DigitalRuby/Tween/QuaternionTween.cs (the package's own file) derives
// from Tween<T> here.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRuby.Tween
{
    public interface ITween { float CurrentProgress { get; } }
    public interface ITween<T> : ITween { T CurrentValue { get; } }

    public class Tween<T> : ITween<T>, TweenFactory.IRunning
    {
        readonly Func<ITween<T>, T, T, float, T> lerp;
        T start, end;
        float duration, elapsed;
        Func<float, float> scale;
        Action<ITween<T>> progress, completion;
        object key;
        GameObject owner;
        bool ownerBound;

        public Tween(Func<ITween<T>, T, T, float, T> lerpFunc) { lerp = lerpFunc; }
        public T CurrentValue { get; private set; }
        // The share of the duration that has passed (0 to 1), before the scale function.
        public float CurrentProgress { get; private set; }

        internal void Setup(GameObject owner, object key, T start, T end, float duration, Func<float, float> scaleFunc,
            Action<ITween<T>> progress, Action<ITween<T>> completion)
        {
            this.owner = owner; ownerBound = owner != null;
            this.key = key; this.start = start; this.end = end; this.duration = duration;
            scale = scaleFunc ?? (x => x);
            this.progress = progress; this.completion = completion;
            CurrentValue = start;
        }
        object TweenFactory.IRunning.Key { get { return key; } }
        GameObject TweenFactory.IRunning.Owner { get { return owner; } }
        // Moves the tween on by dt; false once it has finished (or its GameObject is gone).
        bool TweenFactory.IRunning.Advance(float dt)
        {
            if (ownerBound && !owner) return false;
            elapsed += dt;
            CurrentProgress = duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration);
            CurrentValue = CurrentProgress >= 1f ? end : lerp(this, start, end, scale(CurrentProgress));
            if (progress != null) Engine.Guard(() => progress(this), "tween progress");
            if (CurrentProgress < 1f) return true;
            if (completion != null) Engine.Guard(() => completion(this), "tween completion");
            return false;
        }
    }

    public class FloatTween : Tween<float> { public FloatTween() : base((t, a, b, p) => a + (b - a) * p) { } }
    public class Vector2Tween : Tween<Vector2> { public Vector2Tween() : base((t, a, b, p) => Vector2.LerpUnclamped(a, b, p)) { } }
    public class Vector3Tween : Tween<Vector3> { public Vector3Tween() : base((t, a, b, p) => Vector3.LerpUnclamped(a, b, p)) { } }
    public class ColorTween : Tween<Color> { public ColorTween() : base((t, a, b, p) => Color.LerpUnclamped(a, b, p)) { } }

    public static class TweenFactory
    {
        internal interface IRunning { object Key { get; } GameObject Owner { get; } bool Advance(float dt); }
        static readonly List<IRunning> running = new List<IRunning>();
        static readonly Func<bool> busy = () => running.Count > 0;

        static TweenFactory()
        {
            Engine.BeforeFrame += () => { foreach (var t in running.ToArray()) if (running.Contains(t) && !t.Advance(Time.deltaTime)) running.Remove(t); };
            Engine.ResetActions.Add(running.Clear);
        }

        internal static TTween Start<TTween, T>(TTween tween, GameObject owner, object key, T start, T end, float duration,
            Func<float, float> scaleFunc, Action<ITween<T>> progress, Action<ITween<T>> completion) where TTween : Tween<T>
        {
            // A new tween with the key of a running one stops that one where it is. Keys that are values (a float, a
            // Vector2, a Color passed as key) are boxed anew at each call and so never match, as in the package.
            if (key != null && !key.GetType().IsValueType)
                running.RemoveAll(r => r.Owner == owner && Equals(r.Key, key));
            tween.Setup(owner, key, start, end, duration, scaleFunc, progress, completion);
            running.Add(tween);
            if (!Engine.BusyChecks.Contains(busy)) Engine.BusyChecks.Add(busy);
            return tween;
        }

        public static FloatTween Tween(object key, float start, float end, float duration, Func<float, float> scaleFunc,
            Action<ITween<float>> progress, Action<ITween<float>> completion = null)
        { return Start(new FloatTween(), null, key, start, end, duration, scaleFunc, progress, completion); }
        public static Vector2Tween Tween(object key, Vector2 start, Vector2 end, float duration, Func<float, float> scaleFunc,
            Action<ITween<Vector2>> progress, Action<ITween<Vector2>> completion = null)
        { return Start(new Vector2Tween(), null, key, start, end, duration, scaleFunc, progress, completion); }
        public static Vector3Tween Tween(object key, Vector3 start, Vector3 end, float duration, Func<float, float> scaleFunc,
            Action<ITween<Vector3>> progress, Action<ITween<Vector3>> completion = null)
        { return Start(new Vector3Tween(), null, key, start, end, duration, scaleFunc, progress, completion); }
        public static ColorTween Tween(object key, Color start, Color end, float duration, Func<float, float> scaleFunc,
            Action<ITween<Color>> progress, Action<ITween<Color>> completion = null)
        { return Start(new ColorTween(), null, key, start, end, duration, scaleFunc, progress, completion); }
    }

    public static class TweenScaleFunctions
    {
        public static readonly Func<float, float> Linear = p => p;
        public static readonly Func<float, float> QuadraticEaseIn = p => p * p;
        public static readonly Func<float, float> QuadraticEaseOut = p => 1f - (1f - p) * (1f - p);
        public static readonly Func<float, float> CubicEaseIn = p => p * p * p;
        public static readonly Func<float, float> CubicEaseOut = p => 1f - Mathf.Pow(1f - p, 3f);
        public static readonly Func<float, float> CubicEaseInOut = p => p < 0.5f ? 4f * p * p * p : 1f - Mathf.Pow(2f - 2f * p, 3f) / 2f;
        public static readonly Func<float, float> QuinticEaseOut = p => 1f - Mathf.Pow(1f - p, 5f);
    }
}
