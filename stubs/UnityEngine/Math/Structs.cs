// Stand-in for UnityEngine (maths): plain value structs the scripts read, JointLimits (hinge limits) and Resolution (screen size).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct JointLimits
    {
        public float min { get; set; }
        public float max { get; set; }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }

        public override string ToString() { return width + " x " + height; }
    }
}
