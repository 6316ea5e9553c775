/*
 * Easing curves that blend start toward end: each one works out a shaped progress t from value and
 * returns start + (end - start) * t, so value 0 gives start and value 1 gives end.
 * GetEasingFunction turns an Ease choice into one of these as a Function delegate.
 * EaseOutExpoInverse runs EaseOutExpo backwards, giving the progress at which a value is reached.
 * The Back curves share inBack.
 */
using System;
using UnityEngine;

/// <summary>
/// Easing curves. Each function maps value (0 to 1) to a point from start to end; the "Back" and
/// "Elastic" curves overshoot, so callers that need the overshoot use LerpUnclamped.
/// </summary>
public static class EasingFunction
{
    public enum Ease
    {
        Linear,
        EaseInSine,
        EaseOutSine,
        EaseOutQuad,
        EaseOutCubic,
        EaseInOutCubic,
        EaseInQuart,
        EaseOutQuart,
        EaseInExpo,
        EaseOutExpo,
        EaseInBack,
        EaseOutBack,
        EaseInBackDouble,
        EaseOutBackDouble,
        EaseOutElastic,
        EaseOutBounce,
    }

    /// <summary>
    /// The shared signature of every curve, so callers can hold and swap a curve chosen at run
    /// time.
    /// </summary>
    public delegate float Function(float start, float end, float value);

    // Overshoot of the Back curves; the Double variants overshoot twice as far.
    private const float c_BackOvershoot = 1.70158f;

    public static float Linear(float start, float end, float value)
    {
        return start + (end - start) * value;
    }

    public static float EaseInSine(float start, float end, float value)
    {
        return start + (end - start) * (1f - Mathf.Cos(value * Mathf.PI * 0.5f));
    }

    public static float EaseOutSine(float start, float end, float value)
    {
        return start + (end - start) * Mathf.Sin(value * Mathf.PI * 0.5f);
    }

    public static float EaseOutQuad(float start, float end, float value)
    {
        float inv = 1f - value;
        return start + (end - start) * (1f - inv * inv);
    }

    public static float EaseOutCubic(float start, float end, float value)
    {
        float inv = 1f - value;
        return start + (end - start) * (1f - inv * inv * inv);
    }

    public static float EaseInOutCubic(float start, float end, float value)
    {
        // The two halves meet at 0.5: 4 * 0.125 = 0.5 and 1 - 1^3 * 0.5 = 0.5.
        float t = value < 0.5f ? 4f * value * value * value : 1f - Mathf.Pow(-2f * value + 2f, 3f) * 0.5f;
        return start + (end - start) * t;
    }

    public static float EaseInQuart(float start, float end, float value)
    {
        return start + (end - start) * value * value * value * value;
    }

    public static float EaseOutQuart(float start, float end, float value)
    {
        float inv = 1f - value;
        return start + (end - start) * (1f - inv * inv * inv * inv);
    }

    public static float EaseInExpo(float start, float end, float value)
    {
        // The formula gives 2^-10, about 0.001, at value 0, so that end is pinned to exactly
        // start.
        float t = value <= 0f ? 0f : Mathf.Pow(2f, 10f * (value - 1f));
        return start + (end - start) * t;
    }

    public static float EaseOutExpo(float start, float end, float value)
    {
        // The formula gives 1 - 2^-10 at value 1, so that end is pinned to exactly end.
        float t = value >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * value);
        return start + (end - start) * t;
    }

    /// <summary>
    /// The progress (0 to 1) at which EaseOutExpo(start, end, progress) reaches value.
    /// </summary>
    public static float EaseOutExpoInverse(float start, float end, float value)
    {
        // Equal ends would divide by zero; the curve is then counted as already done.
        if (end == start) return 1f;
        float ratio = Mathf.Clamp01((value - start) / (end - start));
        if (ratio >= 1f) return 1f;
        // Solves ratio = 1 - 2^(-10p) for p; for example, ratio 0.5 gives -log2(0.5) / 10 = 0.1. A
        // ratio of 1 would take the log of 0, so it returns 1 on the line above.
        return Mathf.Clamp01(-Mathf.Log(1f - ratio, 2f) / 10f);
    }

    public static float EaseInBack(float start, float end, float value)
    {
        return start + (end - start) * inBack(value, c_BackOvershoot);
    }

    public static float EaseOutBack(float start, float end, float value)
    {
        // Mirrors inBack in time and value, so the overshoot comes past end instead of before
        // start.
        return start + (end - start) * (1f - inBack(1f - value, c_BackOvershoot));
    }

    public static float EaseInBackDouble(float start, float end, float value)
    {
        return start + (end - start) * inBack(value, c_BackOvershoot * 2f);
    }

    public static float EaseOutBackDouble(float start, float end, float value)
    {
        return start + (end - start) * (1f - inBack(1f - value, c_BackOvershoot * 2f));
    }

    public static float EaseOutElastic(float start, float end, float value)
    {
        float t;
        // Both ends are pinned so the curve lands exactly on start and end.
        if (value <= 0f) t = 0f;
        else if (value >= 1f) t = 1f;
        else t = Mathf.Pow(2f, -10f * value) * Mathf.Sin((value * 10f - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;
        return start + (end - start) * t;
    }

    public static float EaseOutBounce(float start, float end, float value)
    {
        const float n = 7.5625f;
        const float d = 2.75f;
        float t;
        // Four parabola pieces, split at 1/d, 2/d and 2.5/d. Each later piece is centred in its
        // span and lifted by an offset. The last piece reaches 1 at value 1: (0.125/d)^2 * n =
        // 0.015625, plus 0.984375.
        if (value < 1f / d) t = n * value * value;
        else if (value < 2f / d) { value -= 1.5f / d; t = n * value * value + 0.75f; }
        else if (value < 2.5f / d) { value -= 2.25f / d; t = n * value * value + 0.9375f; }
        else { value -= 2.625f / d; t = n * value * value + 0.984375f; }
        return start + (end - start) * t;
    }

    public static Function GetEasingFunction(Ease ease)
    {
        switch (ease)
        {
            case Ease.EaseInSine: return EaseInSine;
            case Ease.EaseOutSine: return EaseOutSine;
            case Ease.EaseOutQuad: return EaseOutQuad;
            case Ease.EaseOutCubic: return EaseOutCubic;
            case Ease.EaseInOutCubic: return EaseInOutCubic;
            case Ease.EaseInQuart: return EaseInQuart;
            case Ease.EaseOutQuart: return EaseOutQuart;
            case Ease.EaseInExpo: return EaseInExpo;
            case Ease.EaseOutExpo: return EaseOutExpo;
            case Ease.EaseInBack: return EaseInBack;
            case Ease.EaseOutBack: return EaseOutBack;
            case Ease.EaseInBackDouble: return EaseInBackDouble;
            case Ease.EaseOutBackDouble: return EaseOutBackDouble;
            case Ease.EaseOutElastic: return EaseOutElastic;
            case Ease.EaseOutBounce: return EaseOutBounce;
            // Linear and any Ease value not listed above fall back to the straight line.
            default: return Linear;
        }
    }

    private static float inBack(float t, float overshoot)
    {
        // t^2 * ((o + 1)t - o) is 0 at t = 0 and 1 at t = 1. It dips below 0 in between; for
        // example, at t = 0.5 with o = 1.70158 it gives about -0.088.
        return t * t * ((overshoot + 1f) * t - overshoot);
    }
}
