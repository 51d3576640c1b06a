using System;
using UnityEngine;

// A range of values whose course from Min to Max follows a curve: the curve's value 0 gives Min, 1 gives Max.
[Serializable]
public class CurvedFloatRange
{
    public float Min;
    public float Max;
    public AnimationCurve Curve;

    public float Evaluate(float t)
    {
        // Unclamped, so a curve value of 1.2 gives Max + 0.2 * (Max - Min).
        return Mathf.LerpUnclamped(Min, Max, Curve.Evaluate(t));
    }
}
