using System;
using UnityEngine;

namespace DigitalRuby.Tween
{
    /// <summary>
    /// Tween extension for Quaternion
    /// </summary>
    public class QuaternionTween : Tween<Quaternion>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public QuaternionTween() : base(LerpFunc) { }

        /// <summary>
        /// Lerp function for quaternion
        /// </summary>
        /// <param name="t">Tween</param>
        /// <param name="start">Start value</param>
        /// <param name="end">End value</param>
        /// <param name="progress">Progress (0 to 1, inclusive)</param>
        /// <returns>Lerped value</returns>
        private static Quaternion LerpQuaternion(ITween<Quaternion> t, Quaternion start, Quaternion end, float progress)
        {
            // Quaternion.Lerp normalizes its result; it is cheaper than Slerp but its angular
            // speed is not constant.
            return Quaternion.Lerp(start, end, progress);
        }

        /// <summary>
        /// A static initializer runs before any instance constructor, so the base constructor
        /// receives a non-null delegate.
        /// </summary>
        private static readonly System.Func<ITween<Quaternion>, Quaternion, Quaternion, float, Quaternion> LerpFunc = LerpQuaternion;
    }
}
