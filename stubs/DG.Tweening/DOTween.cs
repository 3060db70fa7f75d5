// Stand-in for DOTween (DG.Tweening): the shortcut tweens src starts (DOFade, DOAnchorPos/Y, DOScale, DOShakeScale)
// really move their value over the duration with the engine's frames, after their delay, with their ease, then run
// OnComplete. A tween whose target is destroyed is killed silently (DOTween's safe mode). Running tweens keep the
// frame loop busy.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    // Only the eases src names. DOTween's default ease is OutQuad.
    public enum Ease { OutQuad, OutQuint }

    public abstract class Tween
    {
        internal Object target;
        internal float duration, delay, elapsed;
        internal Ease? ease = Ease.OutQuad;  // null: linear (shakes)
        internal TweenCallback onComplete;
        internal bool active = true, begun;
        internal Action begin;               // reads the start value when the tween starts (after its delay)
        internal Action<float> apply;        // sets the value for an eased progress 0..1

        static readonly List<Tween> running = new List<Tween>();
        static readonly Func<bool> busy = () => running.Count > 0;
        static Tween()
        {
            Engine.BeforeFrame += () => { foreach (var t in running.ToArray()) if (!t.Update(Time.deltaTime)) running.Remove(t); };
            Engine.ResetActions.Add(() => { foreach (var t in running) t.active = false; running.Clear(); });
        }
        internal static T Play<T>(T t) where T : Tween
        {
            running.Add(t);
            if (!Engine.BusyChecks.Contains(busy)) Engine.BusyChecks.Add(busy);
            return t;
        }
        bool Update(float dt)
        {
            if (!active) return false;
            if (!target) { active = false; return false; }
            elapsed += dt;
            if (elapsed < delay - 1e-5f) return true;
            if (!begun) { begun = true; Engine.Guard(begin, "DOTween start"); }
            float p = duration <= 0f ? 1f : Mathf.Clamp01((elapsed - delay) / duration);
            float e = ease == Ease.OutQuad ? 1f - (1f - p) * (1f - p) : ease == Ease.OutQuint ? 1f - Mathf.Pow(1f - p, 5f) : p;
            Engine.Guard(() => apply(e), "DOTween update");
            if (p < 1f) return true;
            active = false;
            if (onComplete != null) Engine.Guard(() => onComplete(), "DOTween OnComplete");
            return false;
        }
    }

    public abstract class Tweener : Tween { }
    sealed class Driven : Tweener
    {
        internal Driven(Object target, float duration, Action begin, Action<float> apply)
        {
            this.target = target; this.duration = duration; this.begin = begin; this.apply = apply;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>
        /// This stub has no pause, so IsPlaying is false only once a tween has finished or been
        /// killed; DOTween also answers false while a tween is paused.
        /// </summary>
        public static bool IsPlaying(this Tween t) { return t.active; }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            var from = Vector3.zero;
            return Tween.Play(new Driven(target, duration, () => from = target.localScale,
                e => target.localScale = Vector3.LerpUnclamped(from, endValue, e)));
        }
        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            return DOShakeScale(target, duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut);
        }
        // Shakes the scale through vibrato-per-second random offsets of the given strength (shrinking to nothing when
        // fadeOut) and ends at the scale it started from. Each offset turns away from the last by up to `randomness`
        // degrees from straight back. Random is the engine's seeded one.
        public static Tweener DOShakeScale(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            var from = Vector3.zero;
            var points = new List<Vector3>();
            Action begin = () =>
            {
                from = target.localScale;
                int n = Math.Max(2, Mathf.RoundToInt(vibrato * duration));
                var dir = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)).normalized;
                if (dir == Vector3.zero) dir = Vector3.one.normalized;
                points.Add(Vector3.zero);
                for (int i = 1; i < n; i++)
                {
                    float k = Mathf.Clamp(randomness, 0f, 180f) / 180f;
                    var jitter = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
                    dir = (-dir + jitter * (2f * k)).normalized;
                    if (dir == Vector3.zero) dir = Vector3.one.normalized;
                    float size = fadeOut ? 1f - (float)i / n : 1f;
                    points.Add(Vector3.Scale(dir, strength) * size);
                }
                points.Add(Vector3.zero);
            };
            Action<float> apply = e =>
            {
                float x = e * (points.Count - 1);
                int i = Math.Min((int)x, points.Count - 2);
                target.localScale = from + Vector3.LerpUnclamped(points[i], points[i + 1], x - i);
            };
            var t = new Driven(target, duration, begin, apply);
            t.ease = null;
            return Tween.Play(t);
        }
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float from = 0f;
            return Tween.Play(new Driven(target, duration, () => from = target.alpha, e => target.alpha = Mathf.LerpUnclamped(from, endValue, e)));
        }
        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            float from = 0f;
            return Tween.Play(new Driven(target, duration, () => from = target.color.a, e =>
            {
                var c = target.color; c.a = Mathf.LerpUnclamped(from, endValue, e); target.color = c;
            }));
        }
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            var from = Vector2.zero;
            return Tween.Play(new Driven(target, duration, () => from = target.anchoredPosition, e =>
            {
                var v = Vector2.LerpUnclamped(from, endValue, e);
                target.anchoredPosition = snapping ? new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)) : v;
            }));
        }
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            float from = 0f;
            return Tween.Play(new Driven(target, duration, () => from = target.anchoredPosition.y, e =>
            {
                float y = Mathf.LerpUnclamped(from, endValue, e);
                target.anchoredPosition = new Vector2(target.anchoredPosition.x, snapping ? Mathf.Round(y) : y);
            }));
        }
    }
}
