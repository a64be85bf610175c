// Stand-ins for the few UnityEngine and TextMeshPro members the mod uses, not Unity's own code.
using System;

namespace UnityEngine
{
    public class Animator { public float speed = 1; }

    public static class Mathf
    {
        public static bool Approximately(float a, float b) => Math.Abs(a - b) <= 1e-6f * Math.Max(1, Math.Max(Math.Abs(a), Math.Abs(b)));
    }

    /// <summary>The host program advances it with its frames.</summary>
    public static class Time { public static double timeAsDouble; }

    public struct Vector3 { public float x, y, z; }
}

namespace TMPro
{
    public class TextMeshProUGUI { public string text = ""; }
}
