// Stand-in for Unity's Mathf: float clamping, rounding, interpolation, angles and spring smoothing.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;
        public const float Epsilon = float.Epsilon;

        public static float Abs(float f) => Math.Abs(f);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static float Round(float f) => MathF.Round(f);
        public static float Floor(float f) => MathF.Floor(f);
        public static int RoundToInt(float f) => (int)MathF.Round(f);

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;
        public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0f, length);
        public static float PingPong(float t, float length) => length - Abs(Repeat(t, length * 2f) - length);

        public static float DeltaAngle(float current, float target)
        {
            float delta = Repeat(target - current, 360f);
            return delta > 180f ? delta - 360f : delta;
        }

        // One exact step of a critically damped spring: the offset from the target decays with time
        // constant smoothTime / 2, the speed is carried in currentVelocity, and the target is never passed.
        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime)
        {
            float rate = 2f / Max(0.0001f, smoothTime);
            float dt = Time.deltaTime;
            float offset = current - target;
            float drift = currentVelocity + rate * offset;
            // Unity computes this decay factor with a polynomial approximation of the exponential
            // and also caps the speed by a maxSpeed argument, so its steps differ slightly from
            // these exact ones.
            float decay = MathF.Exp(-rate * dt);
            float next = (offset + drift * dt) * decay;
            currentVelocity = (currentVelocity - rate * drift * dt) * decay;
            if (offset * next < 0f)
            {
                currentVelocity = 0f;
                return target;
            }
            return target + next;
        }

        public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime) =>
            SmoothDamp(current, current + DeltaAngle(current, target), ref currentVelocity, smoothTime);
    }
}
