// Stand-in for DigitalRuby.Tween's GameObject.Tween extension: a float tween that belongs to the GameObject (it
// stops when the object is destroyed; keys are per object). Declared in the global namespace because
// src/Geolocation/GeolocationUI.cs calls it without `using DigitalRuby.Tween;`.
using System;
using DigitalRuby.Tween;
using UnityEngine;

public static class GameObjectTweenExtensions
{
    public static FloatTween Tween(this GameObject obj, object key, float start, float end, float duration,
        Func<float, float> scaleFunc, Action<ITween<float>> progress, Action<ITween<float>> completion = null)
    {
        return TweenFactory.Start(new FloatTween(), obj, key, start, end, duration, scaleFunc, progress, completion);
    }
}
