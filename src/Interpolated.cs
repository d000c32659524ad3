/*
 * Smooths a value updated in fixed steps by blending the last two fixed-step values at render
 * time.
 */
using System;
using UnityEngine;

public class Interpolated<T>
{
    public T Current { get; set; }
    private readonly Func<T, T, float, T> lerpFunc;
    private T previous;

    private Interpolated() { }
    public Interpolated(Func<T, T, float, T> lerpFunc)
    {
        this.lerpFunc = lerpFunc;
    }

    public T GetInterpolated()
    {
        // Example: with fixedDeltaTime 0.02, Time.time 0.105 and fixedTime 0.1, the factor is
        // 0.25.
        float interpolationFactor = (Time.time - Time.fixedTime) / Time.fixedDeltaTime;
        return lerpFunc(previous, Current, interpolationFactor);
    }

    /// <summary>
    /// Call this at the start of each fixed step, before assigning the new Current. Otherwise
    /// previous and Current are equal and no blending occurs.
    /// </summary>
    public void FixedUpdate()
    {
        previous = Current;
    }
}
